/*
 * Where a message is forwarded: SMTP 0, a server file 1 or the event log 2.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum VelrivikForwardingTypes
    {
        ForwardToSmtp = 0,
        ForwardToServerFile,
        ForwardToEventLog
    }
}
