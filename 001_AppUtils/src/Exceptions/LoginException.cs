/*
 * Turns a login service fault into an MtoException with the InvalidLogin code. When the fault code
 * reports a locked user, the fault namespace text is read as JSON into LoginLockInfo; otherwise
 * that field stays null.
 */
using System;
using Newtonsoft.Json;

namespace AppUtils.Exceptions
{
    public class LoginException : MtoException
    {
        public readonly LoginLockInfo LoginLockInfo;
        public LoginException(VelrivikApi.VelrivikServiceException serviceException) : base($"Login Exception - Wrong password {serviceException.FaultNameSpace}",
            VelrivikApi.VelrivikApiExceptionCode.InvalidLogin)
        {
            if (serviceException.FaultCode == "VelrivikFaultCodeUserIsLocked")
            {
                LoginLockInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginLockInfo>(serviceException.FaultNameSpace);
            }
        }


    }

    public class LoginLockInfo
    {
        public DateTime LockedUntilUtc { get; set; }
        public int LoginTry { get; set; }
    }
}
