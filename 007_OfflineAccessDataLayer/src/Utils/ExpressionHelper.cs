using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace OfflineAccessDataLayer.Utils
{
    public static class ExpressionHelper
    {
        /// <summary>The property a member lambda such as x => x.Name (or x => (object)x.Count) reads.</summary>
        public static PropertyInfo GetPropertyInfoFromExpression<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return (PropertyInfo)((MemberExpression)body).Member;
        }

        public static string GetPropertyNameFromExpression<T>(Expression<Func<T, object>> expression)
        {
            return GetPropertyInfoFromExpression(expression).Name;
        }

        /// <summary>x => ids.Contains(key(x)), as one expression the query provider can translate.</summary>
        public static Expression<Func<S, bool>> Contains<S>(List<Guid> ids, Expression<Func<S, Guid>> key)
        {
            var contains = Expression.Call(Expression.Constant(ids), typeof(List<Guid>).GetMethod(nameof(List<Guid>.Contains)), key.Body);
            return Expression.Lambda<Func<S, bool>>(contains, key.Parameters);
        }
    }
}
