/*
 * Passes data binding lookups straight to the server API. There is no re-login retry here, so
 * session errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineBindingOperations : OnlineBaseOperations
    {
        public OnlineBindingOperations(OnlineOperations operations) : base(operations)
        {
        }

        public Task<IEnumerable<VelrivikDataBinding>> GetDataBindingsByData(Guid dataId, VelrivikEntityObjectType? parentType = null)
        {
            return Api.DataBindingManager.GetDataBindingsByData(dataId, parentType);
        }
    }
}
