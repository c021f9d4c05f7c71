namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Kind of a container. The offline store's named password container (ContainerPassword) is the one the server
    /// and the client layer call Container: the two names share one value. The members after ContainerDefault are
    /// the names the client layer maps the server's other container types to.
    /// </summary>
    public enum MtoContainerType
    {
        Container = 0,
        ContainerPassword = Container,
        ContainerStandard,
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
