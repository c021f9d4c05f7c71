using System;
using System.Linq.Expressions;

namespace OfflineAccessDataLayer.Handler
{
    public static class NegationExpressionHelper
    {
        /// <summary>The predicate negated: x => !predicate(x).</summary>
        public static Expression<Func<T, bool>> Invert<T>(this Expression<Func<T, bool>> predicate)
        {
            // The original parameters are reused so that the body's references to them stay bound.
            // A new ParameterExpression would leave the body pointing at unbound parameters.
            return Expression.Lambda<Func<T, bool>>(Expression.Not(predicate.Body), predicate.Parameters);
        }
    }

    public static class DatePeriodHandler
    {
        /// <summary>Midnight of the Monday of the date's week.</summary>
        public static DateTime GetFirstDayOfWeek(DateTime date)
        {
            // Monday counts 0 days back and Sunday 6: Wednesday (3) gives (3 + 6) % 7 = 2 days
            // back. Date keeps the Kind.
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        public static DateTime GetFirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
        }

        public static DateTime GetFirstDayOfYear(DateTime date)
        {
            return new DateTime(date.Year, 1, 1, 0, 0, 0, date.Kind);
        }
    }
}
