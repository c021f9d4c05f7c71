/*
 * Reads per-user options from the server as strings and adds a Guid helper on top of them.
 */
using System;
using System.Threading.Tasks;
using VelrivikApi.Data;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineOptionOperations : OnlineBaseOperations
    {
        public OnlineOptionOperations(OnlineOperations operations) : base(operations)
        {
        }

        public async Task<string> GetUserStringOption(string optionName, string defaultValue = "")
        {
            var option = await Api.OptionManager.GetUserOption<VelrivikOptionString>(optionName);
            // A missing option and a null string value both return defaultValue.
            return option?.ValueString ?? defaultValue;
        }

        public async Task<Guid> GetGuidOption(string optionName)
        {
            // A null default marks a missing option, which becomes Guid.Empty. A present value is
            // parsed by the Guid constructor, which throws FormatException on malformed text.
            var op = await GetUserStringOption(optionName, null);
            return op != null ? new Guid(op) : Guid.Empty;
        }
    }
}
