using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Filter
{
    /// <summary>A list filter for containers of one container type.</summary>
    public class ContainerListFilter : ListFilter
    {
        public MtoContainerType ContainerType { get; set; }
    }
}
