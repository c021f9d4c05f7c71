/*
 * Ways to group a report, numbered by position from Default at 0 to Quality at 9.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoReportGroupTypes
    {
        Default = 0,
        Legitimate,
        Parent,
        ReportItem,
        LogbookOu,
        Date,
        Popularity,
        OrganizationalUnit,
        Policy,
        Quality
    }
}
