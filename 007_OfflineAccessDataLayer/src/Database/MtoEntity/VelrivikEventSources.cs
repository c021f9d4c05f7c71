namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum VelrivikEventSources
    {
        /// <summary>
        /// VelrivikTracing is 0 and VelrivikNotification is 1.
        /// </summary>
        VelrivikTracing = 0,
        VelrivikNotification
    }
}
