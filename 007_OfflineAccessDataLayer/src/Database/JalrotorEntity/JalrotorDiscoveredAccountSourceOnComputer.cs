namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>An account source discovered on a computer (not held in the offline store).</summary>
    public abstract class JalrotorDiscoveredAccountSourceOnComputer : JalrotorDiscoveredAccountSource
    {
    }

    /// <summary>The notify trigger a trigger configuration belongs to (not held in the offline store).</summary>
    public class JalrotorNotifyTrigger
    {
    }
}
