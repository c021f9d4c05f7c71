/*
 * Stores a saved report query configuration: its name, report type, result type, language,
 * grouping, and whether sub-users of an organisation unit are shown. DataName returns ConfigName.
 * ContentSearchExpression builds a search filter on the report type name, and Compare2 checks all
 * six settings one after another.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public class MtoReportQueryConfig : MtoData
    {
        [Index]
        [MaxLength(255)]
        public String ConfigName { get; set; }
        [Index]
        public MtoReportTypes ReportType { get; set; }
        public MtoReportResultTypes ReportResultType { get; set; }
        public VelrivikResourceLanguages ReportLanguage { get; set; }
        public MtoReportGroupTypes ReportGroupType { get; set; }
        /// <summary>
        /// New configurations include sub-users unless this is set to false.
        /// </summary>
        public Boolean DisplayOuSubUsers { get; set; } = true;

        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.MtoReportQueryConfig;
        }

        public override string DataName()
        {
            return ConfigName;
        }

        /// <summary>
        /// Matches on the lowercase name of ReportType, not on ConfigName. Without exactSearch it
        /// is a substring test, so the search "ab" matches any type name that contains "AB" in any
        /// case. With exactSearch the whole lowercase name must equal the lowercase search. A null
        /// search throws when the expression is evaluated in memory, and an item of another type
        /// becomes null through the as cast.
        /// </summary>
        public Expression<Func<T, bool>> ContentSearchExpression<T>(String search, Boolean exactSearch)
        {
            if (exactSearch == false)
            {
                return (d) => (d as MtoReportQueryConfig).ReportType.ToString().ToLower().Contains(search.ToLower());
            }
            else
            {
                return (d) => (d as MtoReportQueryConfig).ReportType.ToString().ToLower() == search.ToLower();
            }
        }

        /// <summary>
        /// Expects otherData to be a MtoReportQueryConfig. Any other type becomes null through the
        /// as cast, and the first member access then throws NullReferenceException.
        /// </summary>
        protected override Boolean Compare2(MtoData otherData)
        {
            if (ConfigName != (otherData as MtoReportQueryConfig).ConfigName)
            {
                return false;
            }

            if (ReportType != (otherData as MtoReportQueryConfig).ReportType)
            {
                return false;
            }

            if (ReportResultType != (otherData as MtoReportQueryConfig).ReportResultType)
            {
                return false;
            }

            if (ReportLanguage != (otherData as MtoReportQueryConfig).ReportLanguage)
            {
                return false;
            }

            if (ReportGroupType != (otherData as MtoReportQueryConfig).ReportGroupType)
            {
                return false;
            }

            if (DisplayOuSubUsers != (otherData as MtoReportQueryConfig).DisplayOuSubUsers)
            {
                return false;
            }

            return true;
        }
    }
}
