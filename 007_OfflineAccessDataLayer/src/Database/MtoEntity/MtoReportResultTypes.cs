/*
 * Report output format: Html at 0, which is also the default, or Csv at 1.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoReportResultTypes
    {
        Html = 0,
        Csv
    }
}
