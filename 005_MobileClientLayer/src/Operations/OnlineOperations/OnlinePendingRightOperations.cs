/*
 * Asks the server to resolve the pending data right tasks of one data id, awaiting the call
 * directly without the re-login retry used by sync.
 */
using System;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlinePendingRightOperations : OnlineBaseOperations
    {
        public OnlinePendingRightOperations(OnlineOperations operations) : base(operations)
        {
        }

        public async Task ResolvePendingDataRightTasksByDataId(Guid dataId)
        {
            await Api.PendingRightManager.ResolvePendingDataRightTasksByDataId(dataId);
        }
    }
}
