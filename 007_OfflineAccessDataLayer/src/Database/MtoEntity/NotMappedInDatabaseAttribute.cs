using System;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Attribute which marks a property as not mapped in the database
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotMappedInDatabaseAttribute : System.Attribute
    {

    }
}
