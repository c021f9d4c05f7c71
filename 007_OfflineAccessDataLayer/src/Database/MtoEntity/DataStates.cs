namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// State of a data record. StateNone/StateDefault mean "not set" in a filter; the server's states (Valid,
    /// Invalid, Deleted, Current, Expired) come through the client layer's mapper, Valid being the active state.
    /// </summary>
    public enum DataStates
    {
        StateNone = 0,
        StateDefault = StateNone,
        StateActive = 1,
        StateDeleted = 2,
        Invalid = 4,
        Current = 8,
        Expired = 16,

        Valid = StateActive,
        Deleted = StateDeleted
    }
}
