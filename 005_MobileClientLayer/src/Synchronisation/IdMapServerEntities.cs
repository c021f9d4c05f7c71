namespace MobileClientLayer.Synchronisation
{
    // Server entity classes that have no table in the offline database. IdMap only needs a type
    // to file their id mappings under.
    public class JalrotorApplicationRecord { }
    public class JalrotorApplicationRecordData { }
    public class JalrotorAuthenticator { }
    public class JalrotorForwardingRule { }
    public class JalrotorLoginLock { }
    public class JalrotorMultiFactorConfig { }
    public class JalrotorMultiFactorConfigAuthenticator { }
    public class JalrotorMultiFactorConfigBinding { }
}
