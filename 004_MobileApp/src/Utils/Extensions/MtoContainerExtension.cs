using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Extensions
{
    /// <summary>
    /// Copy and seal check of a stored entry, as the detail page uses them.
    /// </summary>
    public static class MtoContainerExtension
    {
        private static readonly JsonSerializerSettings CopySettings = new JsonSerializerSettings
        {
            // An item's Container points back at the entry; the copy leaves that link out.
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            // Keeps the concrete types behind abstract members such as an organisational unit.
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// A copy that shares no object with the original: items, tags and info are copied too.
        /// </summary>
        public static T DeepCopy<T>(this T data) where T : MtoData
        {
            if (data == null)
                return null;

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data, typeof(T), CopySettings), CopySettings);
        }

        /// <summary>
        /// True when a secret item of the entry can only be read through sealed rights (every right on it
        /// carries a seal), the case in which decrypting it is refused.
        /// </summary>
        public static async Task<bool> IsSealed(this MtoContainer container, Func<Guid, Task<List<MtoDataRight>>> getDataRights)
        {
            if (container?.Items == null)
                return false;

            foreach (var item in container.Items.Where(i => i.IsSecret()))
            {
                var rights = await getDataRights(item.Id);
                if (rights != null && rights.Count > 0 && rights.All(r => r.SealId.HasValue))
                    return true;
            }

            return false;
        }
    }
}
