using AppUtils.Exceptions;
using Newtonsoft.Json;
using System;

namespace MobileApp.Utils.Extensions
{
    public static class ExceptionExtension
    {
        /// <summary>
        /// In Anwesenheit eines LoginLocks sind nur eingeschränkte Kommandos möglich.
        /// In HasLoginLock wird eine serverseitige Ausnahme analysiert. 
        /// Falls darin ein Hinweis auf LoginLock(s) gefunden wird, werden diese in lockInfo abgelegt.
        /// </summary>
        /// <param name="exception">Die zu prüfende Ausnahme.</param>
        /// <param name="lockInfo">Hier werden die LoginLock-Infos eingehängt, falls welche erkannt werden.</param>
        /// <returns>true, wenn LockInfos vorgefunden wurden.</returns>
        public static bool HasLoginLock(this System.Exception exception, out LoginLockInfo lockInfo)
        {
            try
            {
                // exception ist in diesem Zweig immer zu prüfen.
                if (exception == null)
                {
                    lockInfo = null;
                    return false;
                }

                var currException = exception;

                // Walks the whole inner-exception chain, and the first match wins.
                while (currException != null)
                {
                    var exceptionText = currException.Message;

                    /* Die Idee ist folgende: Bei einem VelrivikService gibt es manchmal in der FaultNameSpace-Eigenschaft was leckeres.
                     */
                    if (currException is VelrivikApi.VelrivikServiceException velrivikServiceEx && !string.IsNullOrEmpty(velrivikServiceEx.FaultNameSpace))
                    {
                        try
                        {
                            // The fault namespace may carry the lock information as JSON.
                            lockInfo = JsonConvert.DeserializeObject<LoginLockInfo>(velrivikServiceEx.FaultNameSpace);
                            if (lockInfo != null)
                                return true;
                        }
                        catch (JsonException)
                        {
                        }
                    }

                    // Vergleiche die Nachricht mit dem Json(!). Ist die Exception so deserialisierbar, haben wir einen Login-Locked.
                    try
                    {
                        if (!string.IsNullOrEmpty(exceptionText))
                        {
                            // A message that is not JSON throws a JsonException and is
                            // skipped. A JSON message that maps to no fields can still produce a
                            // non-null object and count as a lock.
                            lockInfo = JsonConvert.DeserializeObject<LoginLockInfo>(exceptionText);
                            if (lockInfo != null)
                                return true;
                        }
                    }
                    catch (JsonException)
                    {
                    }

                    currException = currException.InnerException;
                }

                // Kein LoginLock
                lockInfo = null;
                return false;
            }
            catch (System.Exception)
            {
                lockInfo = null;
                return false;
            }
        }
    }
}
