/*
 * Fetches image lists and the icon and logo bytes of single images directly from the server API.
 * It returns the API's tasks without re-login handling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelrivikApi.Data;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineImageOperations : OnlineBaseOperations
    {
        public OnlineImageOperations(OnlineOperations operations) : base(operations)
        {
        }

        public Task<IList<VelrivikDataImage>> GetDataImageList(VelrivikListFilter filter)
        {
            return Api.DataImageManager.GetDataImageList(filter);
        }

        /// <summary>
        /// The icon and the logo of the same image id are fetched by separate calls.
        /// </summary>
        public Task<byte[]> GetDataImageIcon(Guid id)
        {
            return Api.DataImageManager.GetDataImageIcon(id);
        }

        public Task<byte[]> GetDataImageLogo(Guid id)
        {
            return Api.DataImageManager.GetDataImageLogo(id);
        }
    }
}
