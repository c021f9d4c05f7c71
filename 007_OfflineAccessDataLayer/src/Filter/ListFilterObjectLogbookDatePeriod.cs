/*
 * Logbook date periods for a filter: None at 0 is the default, then today, week, month and year at
 * 1 to 4.
 */
namespace OfflineAccessDataLayer.Filter
{
    public enum ListFilterObjectLogbookDatePeriod
    {
        LogbookDatePeriodNone = 0,
        LogbookDatePeriodToday,
        LogbookDatePeriodCurrentWeek,
        LogbookDatePeriodCurrentMonth,
        LogbookDatePeriodCurrentYear
    }
}
