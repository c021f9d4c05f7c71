/*
 * System task kinds marked for data contract serialisation, which writes each EnumMember by its
 * name. Renaming a member changes the serialised form, while the explicit codes 0 to 5 fix the
 * numbers.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum MtoSystemTaskType
    {
        [EnumMember]
        SystemTaskOfflineViewExport = 0,
        [EnumMember]
        SystemTaskReport = 1,
        [EnumMember]
        SystemTaskPasswordReset = 2,
        [EnumMember]
        SystemTaskDiscoverService = 3,
        [EnumMember]
        SystemTaskActiveDirectorySync = 4,
        [EnumMember]
        SystemTaskDesasterHtmlWebViewer = 5
    }
}
