/*
 * Maps a JalrotorDiscoveredAccountSourceType between account and Volume onto AdClass by
 * subtracting the numeric value of account, so account becomes AdClass value 0, the next member 1,
 * and so on; any value outside that range throws ArgumentException.
 */
namespace AlleRo 
{
    public static class AdClasses
    {
        public static AdClass FromJalrotorDiscoveredAccountSourceType(JalrotorDiscoveredAccountSourceType accountType)
        {
            if ((int) accountType < (int) JalrotorDiscoveredAccountSourceType.account ||
                (int) accountType > (int) JalrotorDiscoveredAccountSourceType.Volume)
            {
                throw new System.ArgumentException("JalrotorDiscoveredAccountSourceType: " + accountType + " is not a AdClass");
            }

            return (AdClass)((int) accountType - (int) JalrotorDiscoveredAccountSourceType.account);
        }
    }
}
