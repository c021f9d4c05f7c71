/*
 * Seal states with codes 0 to 7.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoSealState
    {
        MtoSealStateUndecided = 0,
        MtoSealStateGranted = 1,
        MtoSealStateDenied = 2,

        /// <summary>
        /// Counting on from Denied = 2, Release is 3 and Broken is 7.
        /// </summary>
        Release, Requested, Rejected, Released, Broken
    }
}
