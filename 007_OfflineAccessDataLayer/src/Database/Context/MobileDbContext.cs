/*
 * Sets up the Entity Framework Core context for the offline database. The fluent calls below add
 * non-unique indexes first, then the relationships, composite keys, a text conversion for the
 * TimeStampUtc columns and a single-table option hierarchy. Queries made through the context are
 * untracked by default. Each instance adds one to a shared static count when constructed, and each
 * Dispose call subtracts one and closes the database connection before the base context is
 * released.
 */
using System;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.MtoEntity;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;
using System.Globalization;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.Context
{
    public class MobileDbContext : DbContext
    {
        #region Fields
        /// <summary>
        /// Static, so the count is shared by all contexts in the process. It goes up once per
        /// construction and down once per Dispose call, which together give the number of contexts
        /// that have not yet been disposed.
        /// </summary>
        private static int InstanceCount = 0;    
        #endregion

        #region Constructor
        /// <summary>
        /// Interlocked keeps the shared count correct when contexts are created on several threads
        /// at once, since a plain ++ could lose updates.
        /// </summary>
        public MobileDbContext(DbContextOptions<MobileDbContext> options) : base(options) => Interlocked.Increment(ref InstanceCount);
        #endregion

        #region ContextOverrides
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Entities returned by queries are not tracked by the change tracker. Changing a
            // loaded object therefore does nothing on SaveChanges until it is attached or passed
            // to Update.
            optionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        }

        /// <summary>
        /// Both helpers write to the same ModelBuilder, so the finished model is the sum of their
        /// calls.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            CreateIndizes(modelBuilder);
            CreateMappings(modelBuilder);
        }
        #endregion

        #region OverrideMethods
        /// <summary>
        /// Returned as an expression tree rather than a plain delegate because HasConversion takes
        /// expressions. Each DateTime becomes fixed-width text with zero-padded fields, so
        /// comparing two stored strings character by character orders them the same way as the
        /// times they hold (within years 0001–9999).
        /// </summary>
        Expression<Func<DateTime, string>> DateToStringExpr()
        {
            // The fraction is the tick remainder within the current second, from 0 to 9,999,999,
            // so it always fills the seven-digit pattern. For example, a remainder of 2,500,000
            // ticks (a quarter second) is written as ".2500000", and 42 ticks as ".0000042". The
            // text stores no offset or DateTimeKind.
            return (date => date.Year.ToString("0000") + "-" + date.Month.ToString("00") + "-" + date.Day.ToString("00") + " " +
                                date.Hour.ToString("00") + ":" + date.Minute.ToString("00") + ":" + date.Second.ToString("00") + "." +
                                (date.Ticks % TimeSpan.TicksPerSecond).ToString("0000000"));
        }

        Expression<Func<string, DateTime>> StringToDateExpr()
        {
            // Parsing uses a fixed German culture instead of the thread's current culture, so
            // reading a value back does not depend on the device's locale settings.
            return dateString => Convert.ToDateTime(dateString, new CultureInfo("de-DE"));
        }

        /// <summary>
        /// Pairs the two expressions as a value converter, so the property is stored as text in the
        /// format above and parsed back into a DateTime when read.
        /// </summary>
        void HasDateTimeWithPresision7(PropertyBuilder<DateTime> property)
        {
            property.HasConversion(DateToStringExpr(), StringToDateExpr());
        }

        /// <summary>
        /// HasMany with only a collection leaves EF to find the inverse navigation and foreign key
        /// by convention. Each type configured this way exposes the same five collections:
        /// ParentDataBindings, ChildDataBindings, DataRights, DataTags and LogbookEntries.
        /// </summary>
        private void CreateMappings(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MtoContainer>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoContainer>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoContainer>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoContainer>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoContainer>().HasMany(c => c.LogbookEntries);

            // Only the TimeStampUtc properties listed here get the text conversion. Any other
            // DateTime property keeps the provider's default mapping.
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoData>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoCredentialCheck>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoDataBinding>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoDataRight>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoDataRightTemplate>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoDiscoveredRemapping>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoDocumentData>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoLogbook>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<JalrotorOption>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoPolicy>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoSealKey>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoSealKeyRelease>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoTagFilterUsageCount>().Property(x => x.TimeStampUtc));
            HasDateTimeWithPresision7(modelBuilder.Entity<MtoTemplateGroup>().Property(x => x.TimeStampUtc));

            modelBuilder.Entity<MtoContainerItem>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoContainerItem>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoContainerItem>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoContainerItem>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoContainerItem>().HasMany(c => c.LogbookEntries);

            modelBuilder.Entity<MtoApplication>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoApplication>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoApplication>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoApplication>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoApplication>().HasMany(c => c.LogbookEntries);

            modelBuilder.Entity<MtoDataImage>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoDataImage>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoDataImage>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoDataImage>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoDataImage>().HasMany(c => c.LogbookEntries);

            modelBuilder.Entity<MtoOrganisationUnitUser>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoOrganisationUnitUser>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoOrganisationUnitUser>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoOrganisationUnitUser>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoOrganisationUnitUser>().HasMany(c => c.LogbookEntries);
            // WithMany() with no argument declares no collection on the profile side, so many unit
            // users can point to one profile while the profile holds no list of them.
            modelBuilder.Entity<MtoOrganisationUnitUser>().HasOne(c => c.ActiveDirectoryProfile).WithMany();
            // The container keeps the plain EncryptionKeyType column (as the migrations create it), the unit the
            // prefixed one.
            modelBuilder.Entity<JalrotorOrganisationUnit>().Property(c => c.EncryptionKeyType).HasColumnName("JalrotorOrganisationUnit_EncryptionKeyType");

            modelBuilder.Entity<JalrotorOrganisationUnitGroup>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<JalrotorOrganisationUnitGroup>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<JalrotorOrganisationUnitGroup>().HasMany(c => c.DataRights);
            modelBuilder.Entity<JalrotorOrganisationUnitGroup>().HasMany(c => c.DataTags);
            modelBuilder.Entity<JalrotorOrganisationUnitGroup>().HasMany(c => c.LogbookEntries);
            modelBuilder.Entity<JalrotorOrganisationUnitGroup>().HasOne(c => c.ActiveDirectoryProfile).WithMany();

            modelBuilder.Entity<MtoRole>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoRole>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoRole>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoRole>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoRole>().HasMany(c => c.LogbookEntries);
            modelBuilder.Entity<MtoRole>().HasOne(c => c.ActiveDirectoryProfile).WithMany();

            // Both Data and ParentData are references from a binding. Their key columns, DataId
            // and ParentDataId, also form the binding's composite key further down.
            modelBuilder.Entity<MtoDataBinding>().HasOne(dataBinding => dataBinding.Data);
            modelBuilder.Entity<MtoDataBinding>().HasOne(dataBinding => dataBinding.ParentData);

            // Legitimate is the second reference of a right, and its LegitimateId is part of the
            // right's composite key.
            modelBuilder.Entity<MtoDataRight>().HasOne(dataRight => dataRight.Data);
            modelBuilder.Entity<MtoDataRight>().HasOne(dataRight => dataRight.Legitimate);

            modelBuilder.Entity<MtoSeal>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoSeal>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoSeal>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoSeal>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoSeal>().HasMany(c => c.LogbookEntries);
            // Rights reference a seal through SealId; HasMany without a navigation means the seal
            // has no collection for this relation.
            modelBuilder.Entity<MtoSeal>().HasMany<MtoDataRight>().WithOne(dr => dr.Seal).HasForeignKey(dr => dr.SealId);

            modelBuilder.Entity<MtoServerKey>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoServerKey>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoServerKey>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoServerKey>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoServerKey>().HasMany(c => c.LogbookEntries);

            modelBuilder.Entity<MtoTag>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoTag>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoTag>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoTag>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoTag>().HasMany(c => c.LogbookEntries);

            modelBuilder.Entity<MtoActiveDirectoryProfile>().HasMany(c => c.ParentDataBindings);
            modelBuilder.Entity<MtoActiveDirectoryProfile>().HasMany(c => c.ChildDataBindings);
            modelBuilder.Entity<MtoActiveDirectoryProfile>().HasMany(c => c.DataRights);
            modelBuilder.Entity<MtoActiveDirectoryProfile>().HasMany(c => c.DataTags);
            modelBuilder.Entity<MtoActiveDirectoryProfile>().HasMany(c => c.LogbookEntries);

            // The composite key allows at most one right row per combination of data and
            // legitimate, so adding a second right for the same pair conflicts on save.
            modelBuilder.Entity<MtoDataRight>().HasKey(r => new { r.DataId, r.LegitimateId });
            // Five columns make up this key, so templates differ by target, template group and
            // DataTypeInDb as well as by data and legitimate.
            modelBuilder.Entity<MtoDataRightTemplate>().HasKey(r => new { r.DataId, r.LegitimateId, r.TargetId, r.TemplateGroupId, r.DataTypeInDb });
            modelBuilder.Entity<JalrotorDataTagTemplate>().HasKey(r => new { r.DataId, r.TargetId, r.TemplateGroupId, r.DataTypeInDb });
            // The pair (DataId, ParentDataId) is unique, so the same data can be bound under a
            // given parent only once.
            modelBuilder.Entity<MtoDataBinding>().HasKey(c => new { c.DataId, c.ParentDataId });
            // Holds at most one usage row for each pair of tag and organisation unit.
            modelBuilder.Entity<MtoTagFilterUsageCount>().HasKey(c => new { c.TagId, c.OrganisationUnitId });
            // Maps the option classes as one table-per-hierarchy. An int column named "Type" tells
            // which CLR type to build for each row. The base type is written with 14, and each
            // derived type with its value from MtoOptionTypes cast to int.
            modelBuilder.Entity<JalrotorOption>().HasDiscriminator<int>("Type")
                .HasValue<JalrotorOption>(14)
                .HasValue<JalrotorOptionString>((int)MtoOptionTypes.MtoOptionString)
                .HasValue<JalrotorOptionDateTime>((int)MtoOptionTypes.MtoOptionDateTime)
                .HasValue<JalrotorOptionBoolean>((int)MtoOptionTypes.MtoOptionBoolean)
                .HasValue<JalrotorOptionList>((int)MtoOptionTypes.MtoOptionList)
                .HasValue<JalrotorOptionFile>((int)MtoOptionTypes.MtoOptionFile)
                .HasValue<JalrotorOptionFolder>((int)MtoOptionTypes.MtoOptionFolder)
                .HasValue<JalrotorOptionTime>((int)MtoOptionTypes.MtoOptionTime)
                .HasValue<JalrotorOptionInteger>((int)MtoOptionTypes.MtoOptionInteger)
                .HasValue<JalrotorOptionDouble>((int)MtoOptionTypes.MtoOptionDouble)
                .HasValue<JalrotorOptionPassword>((int)MtoOptionTypes.MtoOptionPassword)
                .HasValue<JalrotorOptionIntegerExt>((int)MtoOptionTypes.MtoOptionIntegerExt)
                .HasValue<JalrotorOptionDoubleExt>((int)MtoOptionTypes.MtoOptionDoubleExt)
                .HasValue<JalrotorOptionGlobalEncrypted>((int)MtoOptionTypes.MtoOptionGlobalEncrypted)
                .HasValue<JalrotorOptionSigned>((int)MtoOptionTypes.MtoOptionSigned);
            // The whole hierarchy, base and derived types alike, is stored in one table named
            // "MtoOption".
            modelBuilder.Entity<JalrotorOption>().ToTable("MtoOption");

            // Discovered remappings are identified by the combination of item name and type, not
            // by a single id.
            modelBuilder.Entity<MtoDiscoveredRemapping>().HasKey(r => new { r.DiscoveredItemName, r.DiscoveredType });
            // The key is ContainerId alone, so there is at most one credential check row per
            // container id.
            modelBuilder.Entity<MtoCredentialCheck>().HasKey(c => new { c.ContainerId });
            // Called after the custom configuration, so anything the base class adds is applied to
            // the model built so far.
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// HasIndex without IsUnique creates ordinary, non-unique indexes, so duplicate values in
        /// these columns are still allowed.
        /// </summary>
        private void CreateIndizes(ModelBuilder modelBuilder)
        {
            // Indexes on MtoContainer cover its timestamp, state and organisation unit columns,
            // its name and path, and the ids that link it to base containers and document data.
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoData => mtoData.TimeStampUtc);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoData => mtoData.DataStates);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoData => mtoData.ChangedOrganisationUnitId);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoContainer => mtoContainer.Name);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoContainer => mtoContainer.BaseContainerId);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoContainer => mtoContainer.DocumentDataId);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoContainer => mtoContainer.DocumentPath);
            modelBuilder.Entity<MtoContainer>().HasIndex(mtoContainer => mtoContainer.ContainerType);
            // Container item indexes include the ContainerId and PolicyId link columns as well as
            // name, value and position.
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.Name);
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.Value);
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.Position);
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.PolicyId);
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.ContainerId);
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.BaseContainerItemId);
            modelBuilder.Entity<MtoContainerItem>().HasIndex(mtoContainerItem => mtoContainerItem.ContainerItemType);
            modelBuilder.Entity<MtoApplication>().HasIndex(mtoContainer => mtoContainer.Name);
            modelBuilder.Entity<MtoDataImage>().HasIndex(mtoContainer => mtoContainer.Name);
            modelBuilder.Entity<MtoDataImage>().HasIndex(mtoContainer => mtoContainer.SearchValue);
            // The binding key already starts with DataId, and these two calls add a separate index
            // on each column of that key.
            modelBuilder.Entity<MtoDataBinding>().HasIndex(mtoDataBinding => mtoDataBinding.DataId);
            modelBuilder.Entity<MtoDataBinding>().HasIndex(mtoDataBinding => mtoDataBinding.ParentDataId);
            // Rights get indexes on their key parts, on the Rights value, on both ends of the
            // validity window, on SealId and on HashCode.
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.LegitimateId);
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.DataId);
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.Rights);
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.ValidFromUtc);
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.ValidToUtc);
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.SealId);
            modelBuilder.Entity<MtoDataRight>().HasIndex(mtoDataBinding => mtoDataBinding.HashCode);
            // Data tags are indexed by data, by tag and by organisation unit separately.
            modelBuilder.Entity<JalrotorDataTag>().HasIndex(mtoDataTag => mtoDataTag.DataId);
            modelBuilder.Entity<JalrotorDataTag>().HasIndex(mtoDataTag => mtoDataTag.TagId);
            modelBuilder.Entity<JalrotorDataTag>().HasIndex(mtoDataTag => mtoDataTag.OrganisationUnitId);
            modelBuilder.Entity<MtoTag>().HasIndex(mtoTag => mtoTag.Name);
            modelBuilder.Entity<MtoServerKey>().HasIndex(mtoServerKey => mtoServerKey.Name);
        }

        /// <summary>
        /// Calling Dispose more than once decrements the shared count each time.
        /// </summary>
        public override void Dispose()
        {
            // The count is lowered before any disposal work, so it has already changed even if a
            // later step throws.
            Interlocked.Decrement(ref InstanceCount);
            // The connection is closed while the context is still alive, because reaching Database
            // after base.Dispose would fail with ObjectDisposedException.
            Database.CloseConnection();
            base.Dispose();
        }
        #endregion

    }
}
