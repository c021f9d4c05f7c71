/*
 * Option groups, numbered by position from OptionGroupSystem at 0 to OptionGroupUserRights at 6.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoOptionGroup
    {
        OptionGroupSystem,
        OptionGroupSecurity1,
        OptionGroupSecurity2,
        OptionGroupSecurity3,
        OptionGroupSecurity4,
        OptionGroupSecurity5,
        OptionGroupUserRights
    }
}
