using System;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>Outcome of a credential check (flags, like the server's credential-check result).</summary>
    [Flags]
    public enum CredentialCheckResult
    {
    }
}
