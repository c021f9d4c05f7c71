using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    // For each group in the group tree one group object exist in the Groups table in the database. Group inheritance is represented by the Path field of the group object.
    // (If ParentGroupId is set to NULL the group is a tree root node)
    public class JalrotorOrganisationUnitGroup : JalrotorOrganisationUnit, IActiveDirectoryMtoData
    {
        #region Properties
        // Group name. It has to be unique on each tree level. For example, same name "Mitarbeiter" can be used in different subtrees. 
        [Index]
        [MaxLength(255)]
        public string GroupName { get; set; }

        // Description of the group
        public string Description { get; set; }

        // NULL: The group is synchronized with the local Active Directory
        // ad.domain.example: The group is synchronized with the Active Directory domain ad.domain.example
        [MaxLength(100)]
        public string ActiveDirectoryDomain { get; set; }
        #endregion

        /// <summary>
        /// The object type that marks this data as a group.
        /// </summary>
        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.JalrotorOrganisationUnitGroup;
        }

        public override string DataName()
        {
            return GroupName;
        }

        /// <summary>
        /// The cast assumes otherData is a group, otherwise it throws InvalidCastException. It
        /// checks group fields and directory-service link fields, including the Color field that is
        /// no longer used.
        /// </summary>
        protected override bool Compare2(MtoData otherData)
        {
            if (GroupName != ((JalrotorOrganisationUnitGroup)otherData).GroupName)
                return false;
            if (Description != ((JalrotorOrganisationUnitGroup)otherData).Description)
                return false;
            if (Color != ((JalrotorOrganisationUnitGroup)otherData).Color)
                return false;
            if (ActiveDirectoryDomain != ((JalrotorOrganisationUnitGroup)otherData).ActiveDirectoryDomain)
                return false;
            if (ActiveDirectoryObjektId != ((JalrotorOrganisationUnitGroup)otherData).ActiveDirectoryObjektId)
                return false;
            if (ActiveDirectorySync != ((JalrotorOrganisationUnitGroup)otherData).ActiveDirectorySync)
                return false;
            if (ActiveDirectoryProfileId != ((JalrotorOrganisationUnitGroup)otherData).ActiveDirectoryProfileId)
                return false;

            return true;
        }

        public override string ToString()
        {
            return GroupName;
        }
    }
}
