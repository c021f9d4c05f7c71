namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// The state an entity asks to be saved in (Repository.UpdateByEntityState maps it to the EF state). The client
    /// layer names some states differently; those names stand for the same states.
    /// </summary>
    public enum MtoEntityState
    {
        Unchanged = 0,
        Added,
        Modified,
        Deleted,
        Detatched,
        NotTracked,

        New = Added,
        Created = Added,
        Insert = Added,
        Changed = Modified,
        Updated = Modified,
        Delete = Deleted,
        Verified = Unchanged
    }
}
