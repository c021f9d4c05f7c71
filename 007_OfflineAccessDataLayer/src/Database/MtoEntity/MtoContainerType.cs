namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Kind of a container. The first six are the offline store's own kinds; the others are the names the client
    /// layer maps the server's container types to.
    /// </summary>
    public enum MtoContainerType
    {
        Container = 0,
        ContainerStandard,
        ContainerPassword,
        ContainerFormular,
        ContainerDocument,
        ContainerDefault,

        None,
        Standard,
        Secure,
        RemoteConnectConfig,
        MailConnectConfig
    }
}
