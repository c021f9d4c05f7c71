using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using AlleRo;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// System task
    /// </summary>
    [DataContract(IsReference = true)]
    [JsonObject(IsReference = false)]
    public class MtoSystemTask : MtoData
    {
        /// <summary>
        /// The task name
        /// </summary>
        [MaxLength(250)]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The task description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The type of the task
        /// </summary>
        [DataMember]
        public MtoSystemTaskType SystemTaskType { get; set; }

        /// <summary>
        /// True if the task is in active mode
        /// </summary>
        [Index]
        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// The last error which occured while executing the task.
        /// </summary>
        [DataMember]
        public string LastError { get; set; }

        /// <summary>
        /// The serialized system task settings (SystemTaskSetting)
        /// </summary>
        [Column("Settings")]
        public string SettingsSerialized { get; set; }

        /// <summary>
        /// Generic serialized interval data
        /// </summary>
        [DataMember]
        public string IntervalData { get; set; }

        /// <summary>
        /// When was the task las run (UTC)
        /// </summary>
        [DataMember]
        public DateTime? LastRunUtc { get { return _lastRunUtc; } set { _lastRunUtc = value.CorrectDateTimeKind(); } }
        /// <summary>
        /// The setter normalises the DateTime kind so UTC comparisons in Compare2 are not thrown
        /// off by Local or Unspecified values.
        /// </summary>
        private DateTime? _lastRunUtc;

        /// <summary>
        /// The last task duraction in seconds
        /// </summary>
        [DataMember]
        public double? LastDurationInSeconds { get; set; }

        /// <summary>
        /// True if the task is running.
        /// </summary>
        [DataMember]
        public bool IsRunning { get; set; }

        /// <summary>
        /// When will the task be run next (UTC)
        /// </summary>
        [Index]
        [DataMember]
        public DateTime NextRunUtc { get { return _nextRunUtc; } set { _nextRunUtc = value.CorrectDateTimeKind(); } }
        private DateTime _nextRunUtc;

        /// <summary>
        /// The max number of runs (0 = unlimited)
        /// </summary>
        [DataMember]
        public int MaxRunCount { get; set; }

        /// <summary>
        /// The current run count
        /// </summary>
        [DataMember]
        public int RunCount { get; set; }

        /// <summary>
        /// The total run count (eg. never reset)
        /// </summary>
        [DataMember]
        public int TotalRunCount { get; set; }

        /// <summary>
        /// The organisation unit ID which is used to executing the process with the required permissions.
        /// </summary>
        [Index]
        [DataMember]
        public Guid OrganisationUnitId { get; set; }

        /// <summary>
        /// Written to the data contract as raw bytes. Compare2 compares this array by reference, so
        /// two arrays with equal content still count as different.
        /// </summary>
        [DataMember]
        public byte[] OrganisationUnitPassword { get; set; }

        /// <summary>
        /// List of all the server computers names where a task can be run locally (null = unlimited).
        /// </summary>
        [IgnoreDataMember]
        public string AllowedExecuteServerComputerNamesSerialized { get; set; }



        /// <summary>
        /// The server computer name which is currently scheduling the task (if any)
        /// </summary>
        [DataMember]
        public string SchedulingServerComputerName { get; set; }

        /// <inheritdoc />
        protected override bool Compare2(MtoData otherData)
        {
            // Each cast assumes otherData is an MtoSystemTask; any other type throws
            // InvalidCastException.
            if (this.Name != ((MtoSystemTask)otherData).Name) return false;
            if (this.Description != ((MtoSystemTask)otherData).Description) return false;
            if (this.SystemTaskType != ((MtoSystemTask)otherData).SystemTaskType) return false;
            if (this.Active != ((MtoSystemTask)otherData).Active) return false;
            if (this.LastError != ((MtoSystemTask)otherData).LastError) return false;
            if (this.SettingsSerialized != ((MtoSystemTask)otherData).SettingsSerialized) return false;
            if (this.IntervalData != ((MtoSystemTask)otherData).IntervalData) return false;
            if (this.LastRunUtc != ((MtoSystemTask)otherData).LastRunUtc) return false;
            if (this.LastDurationInSeconds != ((MtoSystemTask)otherData).LastDurationInSeconds) return false;
            // RunCount and TotalRunCount are not compared, so changing only those counters does
            // not make two tasks differ.
            if (this.MaxRunCount != ((MtoSystemTask)otherData).MaxRunCount) return false;
            if (this.IsRunning != ((MtoSystemTask)otherData).IsRunning) return false;
            if (this.NextRunUtc != ((MtoSystemTask)otherData).NextRunUtc) return false;
            if (this.OrganisationUnitId != ((MtoSystemTask)otherData).OrganisationUnitId) return false;
            // This is a reference comparison of byte arrays, not a comparison of their contents.
            if (this.OrganisationUnitPassword != ((MtoSystemTask)otherData).OrganisationUnitPassword) return false;
            if (this.SchedulingServerComputerName != ((MtoSystemTask)otherData).SchedulingServerComputerName) return false;
            if (this.AllowedExecuteServerComputerNamesSerialized != ((MtoSystemTask)otherData).AllowedExecuteServerComputerNamesSerialized) return false;
            return true;
        }
        /// <inheritdoc />
        public override MtoEntityObjectType DataType()
        {
            return MtoEntityObjectType.SystemTask;
        }

        /// <summary>
        /// The task name is used as the display name and may be null.
        /// </summary>
        public override string DataName()
        {
            return Name;
        }

        /// <inheritdoc />
        public System.Linq.Expressions.Expression<Func<T, bool>> ContentSearchExpression<T>(string search, bool exactSearch)
        {
            // Exact mode matches the whole name. The other mode does a substring match, which a
            // provider can translate to SQL LIKE.
            if (exactSearch)
            {
                // The (object) cast lets the generic T be cast to the entity type inside the
                // expression tree.
                return (data) => (((MtoSystemTask)(object)data).Name == search);
            }
            else
            {
                return (data) => (((MtoSystemTask)(object)data).Name.Contains(search));
            }
        }
    }
}
