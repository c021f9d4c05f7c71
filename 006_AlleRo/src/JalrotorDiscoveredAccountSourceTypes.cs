// ReSharper disable InconsistentNaming
namespace AlleRo
{
    /// <summary>
    ///     Extension class to convert <see cref="WmiClass" /> and <see cref="AdClass" /> to
    ///     <see cref="JalrotorDiscoveredAccountSourceType" />.
    /// </summary>
    public static class JalrotorDiscoveredAccountSourceTypes
    {
        public static JalrotorDiscoveredAccountSourceType FromWmiClass(WmiClass wmiClass)
        {
            return (JalrotorDiscoveredAccountSourceType)wmiClass;
        }

        public static JalrotorDiscoveredAccountSourceType FromAdClass(AdClass adClass)
        {
            // AD values are shifted by 10,000 to keep them apart from WMI values, e.g. 3 becomes
            // 10003.
            return (JalrotorDiscoveredAccountSourceType)((int)adClass + (int)JalrotorDiscoveredAccountSourceType.account);
        }
    }
}
