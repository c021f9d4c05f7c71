/*
 * Resource languages: De at 0, which is also the default, and En at 1.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum VelrivikResourceLanguages
    {
        De = 0,
        En
    }
}
