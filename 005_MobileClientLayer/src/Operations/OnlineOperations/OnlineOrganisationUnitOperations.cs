/*
 * Returns the server's current user mapped to the local entity type, and whether that user must
 * change the password.
 */
using System.Threading.Tasks;
using MobileClientLayer.Helper.Mapper;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineOrganisationUnitOperations : OnlineBaseOperations
    {
        public OnlineOrganisationUnitOperations(OnlineOperations operations) : base(operations)
        {
        }

        public Task<MtoOrganisationUnitUser> GetCurrentUser()
        {
            // The mapping runs on the thread pool over the CurrentUser held by the API client.
            return Task.Run(() => VelrivikApiToEntityMapper.MapOrganisationUnitUser(Api.CurrentUser));
        }

        public Task<bool> DoesCurrentUserNeedToChangePassword()
        {
            return Api.OrganisationUnitManager.DoesCurrentUserNeedToChangePassword();
        }
    }
}
