/*
 * Given a multi-factor authentication request, returns a read-only collection of its fields
 * asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelrivikApi.Data;

namespace MobileClientLayer.Callbacks
{
    public interface IMfaCallback
    {
        Task<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>> OnRequestMfa(VelrivikMultiFactorAuthenticationRequest request);
    }
}
