using System;
using System.Linq;

namespace OfflineAccessDataLayer.Database.MtoEntity.Attribute
{
    /// <summary>
    /// This class implements the index attribute. This is to defines a column in the database which should have an index.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class Index : System.Attribute
    {
    }
}
