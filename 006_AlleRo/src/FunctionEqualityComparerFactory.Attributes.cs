using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LinqKit;

namespace AlleRo
{
    public partial class FunctionEqualityComparerFactory
    {
        /// <summary>
        /// Compares and hashes by every property and field marked [PartOfKey]; null when T has none.
        /// </summary>
        public static FuncEqualityComparer<T> CreateByAttributes<T>()
        {
            Expression<Func<T, T, bool>> equalsExpr = null;
            Expression<Func<T, int>> hashExpr = null;
            // Only public members take part: properties first, then fields.
            var keys = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(PartOfKeyAttribute))).Select(p => Navigate<T>(p))
                .Concat(typeof(T).GetFields().Where(f => f.IsDefined(typeof(PartOfKeyAttribute))).Select(f => Navigate<T>(f)));
            foreach (var key in keys)
            {
                // The static Equals treats two null keys as equal.
                Expression<Func<T, T, bool>> keyEquals = (x, y) => Equals(key.Invoke(x), key.Invoke(y));
                // A null key hashes as the boxed 0.
                Expression<Func<T, int>> keyHash = x => (key.Invoke(x) ?? 0).GetHashCode();
                // The first key starts each expression; later keys are joined to it through And
                // and Add.
                equalsExpr = equalsExpr == null ? keyEquals.Expand() : And(equalsExpr, keyEquals);
                hashExpr = hashExpr == null ? keyHash.Expand() : Add(hashExpr, keyHash);
            }

            if (equalsExpr == null)
            {
                // Without key members there is nothing to compare, so no comparer is built.
                return null;
            }
            return new FuncEqualityComparer<T>(equalsExpr.Compile(), hashExpr.Compile());
        }
    }
}
