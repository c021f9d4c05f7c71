/*
 * Exposes the current user context synchronously.
 */
using OfflineAccessDataLayer.UserContext;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IAuthOperations
    {
        UserContext GetUserContext();
    }
}
