/*
 * Builds IEqualityComparer<T> instances from pairs of delegates. FuncEqualityComparer only
 * forwards Equals and GetHashCode to the functions it holds. The factory supplies those functions
 * by Id, by reference, from the caller, or by choosing a strategy that suits T. Private helpers
 * turn a property or field into an object-returning expression and join two equality or hash
 * expressions into one.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using LinqKit;

namespace AlleRo
{
    public class FuncEqualityComparer<T> : System.Collections.Generic.IEqualityComparer<T>
    {
        private readonly Func<T, int> _hashFunc;
        private readonly Func<T, T, bool> _equalsFunc;

        /// <summary>
        /// Internal, so code outside this assembly gets comparers only from the factory; the two
        /// functions must give equal hashes for any items they call equal.
        /// </summary>
        internal FuncEqualityComparer(Func<T, T, bool> equalsFunc, Func<T, int> hashFunc)
        {
            _equalsFunc = equalsFunc;
            _hashFunc = hashFunc;
        }

        public bool Equals(T x, T y)
        {
            return _equalsFunc(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _hashFunc(obj);
        }
    }

    public partial class FunctionEqualityComparerFactory
    {
        public static FuncEqualityComparer<T> Create<T>() where T : IObjectWithId
        {
            // Two items are equal when their Id values compare equal with ==, and the hash is the
            // Id's own hash.
            return new FuncEqualityComparer<T>((T x, T y) => x.Id == y.Id, (T x) => x.Id.GetHashCode());
        }

        public static FuncEqualityComparer<T> Create<T>(Func<T, T, bool> equals, Func<T, int> hashCode)
        {
            return new FuncEqualityComparer<T>(equals, hashCode);
        }

        public static FuncEqualityComparer<T> CreateByReference<T>()
        {
            // RuntimeHelpers.GetHashCode gives the identity hash and ignores any GetHashCode
            // override, which matches ReferenceEquals.
            return new FuncEqualityComparer<T>((T x, T y) => ReferenceEquals(x, y), (T x) => RuntimeHelpers.GetHashCode(x));
        }

        public static FuncEqualityComparer<T> CreateByMostSuitable<T>()
        {
            var type = typeof(T);
            if (typeof(IObjectWithId).IsAssignableFrom(type))
            {
                // T has no IObjectWithId constraint here, so the constrained Create<T>() is found
                // by reflection; the empty parameter-type array selects it over the two-argument
                // overload.
                var methodInfoCreateIObjectWithID = typeof(FunctionEqualityComparerFactory).GetMethod(nameof(Create), BindingFlags.Static | BindingFlags.Public, Type.DefaultBinder, new Type[] {}, null)?.MakeGenericMethod(typeof(T));
                return (FuncEqualityComparer<T>) methodInfoCreateIObjectWithID?.Invoke(null, new object[] {});
            }

            // A null result from attribute-based creation leads to the exception below.
            var attributeEqualityComparer = CreateByAttributes<T>();
            if (attributeEqualityComparer != null)
            {
                return attributeEqualityComparer;
            }

            throw new InvalidEqualityComparerException(typeof(T));
        }

        private static Expression<Func<T, object>> Navigate<T>(PropertyInfo pInfo)
        {
            var pType = typeof(T);
            var pParam = Expression.Parameter(pType);
            var pExpr = Expression.Property(pParam, pInfo);
            // Builds x => (object)x.Member; Convert boxes value-type members so that any member
            // fits Func<T, object>.
            return (Expression<Func<T, object>>)Expression.Lambda(
                typeof(Func<,>).MakeGenericType(pType, typeof(object)),
                Expression.Convert(pExpr, typeof(object)), pParam);
        }

        private static Expression<Func<T, object>> Navigate<T>(FieldInfo pInfo)
        {
            var pType = typeof(T);
            var pParam = Expression.Parameter(pType);
            var pExpr = Expression.Field(pParam, pInfo);
            return (Expression<Func<T, object>>)Expression.Lambda(
                typeof(Func<,>).MakeGenericType(pType, typeof(object)),
                Expression.Convert(pExpr, typeof(object)), pParam);
        }

        private static Expression<Func<T, T, Boolean>> And<T>(
    Expression<Func<T, T, Boolean>> expr1,
    Expression<Func<T, T, Boolean>> expr2)
        {
            // expr2 is expanded and invoked with expr1's parameters, so both bodies read the same
            // x and y; AndAlso skips expr2 when expr1 is false.
            var secondBody = Expression.Invoke(expr2.Expand(), expr1.Parameters);
            return Expression.Lambda<Func<T, T, Boolean>>
                  (Expression.AndAlso(expr1.Body, secondBody), expr1.Parameters);
        }

        private static Expression<Func<T, Int32>> Add<T>(
            Expression<Func<T, Int32>> expr1,
            Expression<Func<T, Int32>> expr2)
        {
            // Expression.Add is unchecked, so the sum wraps on overflow; hashes 7 and 5 give 12.
            var secondBody = Expression.Invoke(expr2.Expand(), expr1.Parameters);
            return Expression.Lambda<Func<T, Int32>>
                  (Expression.Add(expr1.Body, secondBody), expr1.Parameters);
        }
    }
}
