using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi;

namespace OfflineAccessDataLayer.Sync
{
    /// <summary>
    /// The sync errors of a container: its own, its items', and those of its rights, tag links, tags and bindings.
    /// </summary>
    public class SyncErrorRootContainer
    {
        public SyncErrorRootContainer(MtoContainer container)
        {
            ContainerName = container.DataName();
            Add(ContainerName, container);
            foreach (var item in container.Items ?? new List<MtoContainerItem>())
            {
                Add(item.DataName(), item);
                item.DataRights?.ForEach(r => Add(item.DataName(), r));
            }
            container.DataRights?.ForEach(r => Add(ContainerName, r));
            container.DataTags?.ForEach(t => { Add(t.Tag?.Name ?? ContainerName, t); Add(t.Tag?.Name, t.Tag); });
            container.ParentDataBindings?.ForEach(b => Add(ContainerName, b));
            container.ChildDataBindings?.ForEach(b => Add(ContainerName, b));
        }

        public string ContainerName { get; }

        /// <summary>The action the user chose to resolve the errors.</summary>
        public string SelectedAction { get; set; }

        public List<SyncError> SyncErrors { get; } = new List<SyncError>();

        /// <summary>
        /// The stored error is the server's transaction error as JSON; its exception code names the error and the
        /// recommendation, and its message is shown when there is no code or only the unspecified one.
        /// </summary>
        private void Add(string dataName, ISynchronizable entity)
        {
            if (entity == null || !entity.HadErrorWhileSyncToServer)
                return;
            var error = string.IsNullOrEmpty(entity.LastSyncToServerError) ? new JObject() : JObject.Parse(entity.LastSyncToServerError);
            var code = (VelrivikApiExceptionCode)(error.Value<int?>("ExceptionCode") ?? (int)VelrivikApiExceptionCode.NONE);
            SyncErrors.Add(new SyncError
            {
                DataName = dataName,
                ErrorMessage = code > VelrivikApiExceptionCode.Unspecified ? code.ToString() : error.Value<string>("Message"),
                Recommendation = code.ToString()
            });
        }
    }

    public class SyncError
    {
        public string DataName { get; set; }
        public string ErrorMessage { get; set; }
        public string Recommendation { get; set; }
    }
}
