/*
 * Holds a target table name and a list of item descriptors, which starts empty, for an insert.
 */
using System.Collections.Generic;

namespace OfflineAccessDataLayer.Database.ContextExtension
{
    public class InsertInfo
    {
        public InsertInfo()
        {
            Properties = new List<ItemDescriptor>();
        }
        
        public List<ItemDescriptor> Properties;
        public string TableName;
    }
}
