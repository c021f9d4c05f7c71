using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    [DbContext(typeof(OfflineAccessDataLayer.Database.Context.MobileDbContext))]
    [Migration("20200204100301_MobileDbContextInitialMigration")]
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Builds the migration target model.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // This records the EF Core version that produced the snapshot. It must stay in step
            // with the Up and Down code of the same migration.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");
            #region jalrotor
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorCredentialCheck", b =>
            {
                // SQLite has no native Guid type, so EF Core stores the Guid as TEXT. Comparisons
                // and joins are then made on that text form.
                b.Property<System.Guid>("ContainerId")
                    .HasColumnType("TEXT");

                // SQLite has no boolean type, so these flags are stored as INTEGER 0 or 1.
                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<System.DateTime?>("LastCheckUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("LastError")
                    .HasColumnType("TEXT");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<int>("Result")
                    .HasColumnType("INTEGER");

                // Most tables keep TimeStampUtc as required text, not as DateTime. The value is
                // compared as a string, so it must always be written in the same format for
                // ordering and equality to hold.
                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                // The key is the container's id, which enforces at most one credential check per
                // container.
                b.HasKey("ContainerId");

                b.ToTable("JalrotorCredentialCheck");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ChangedOrganisationUnitId")
                    .HasColumnType("TEXT");

                b.Property<int>("DataStates")
                    .HasColumnType("INTEGER");

                b.Property<string>("Discriminator")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("PublicKey")
                    .HasColumnType("BLOB");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("ValidTimeStampUtc")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                // ChangedOrganisationUnitId is indexed because it is a foreign key.
                b.HasIndex("ChangedOrganisationUnitId");

                b.ToTable("JalrotorData");

                // This is table-per-hierarchy mapping. JalrotorData and all the subtypes
                // registered with HasBaseType below share this one table. The Discriminator string
                // picks the CLR type for each row, and a row that is a plain JalrotorData stores
                // "JalrotorData" here. Renaming a subtype class breaks existing rows unless its
                // discriminator value is kept.
                b.HasDiscriminator<string>("Discriminator").HasValue("JalrotorData");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataBinding", b =>
            {
                b.Property<System.Guid>("DataId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ParentDataId")
                    .HasColumnType("TEXT");

                b.Property<int>("DataType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<int>("ParentDataType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                // A binding is unique per child and parent pair. Binding the same two rows twice
                // fails on the key.
                b.HasKey("DataId", "ParentDataId");

                // DataId is the first key column, yet it gets its own index as well. Together with
                // the ParentDataId index, this gives a single-column index for lookups in either
                // direction.
                b.HasIndex("DataId");

                b.HasIndex("ParentDataId");

                b.ToTable("JalrotorDataBinding");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRight", b =>
            {
                b.Property<System.Guid>("DataId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("LegitimateId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<int>("HashCode")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<bool>("OwnerRight")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<byte[]>("RightKey")
                    .HasColumnType("BLOB");

                b.Property<int>("Rights")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("SealId")
                    .HasColumnType("TEXT");

                b.Property<bool>("SecuredData")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("ValidFromUtc")
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("ValidToUtc")
                    .HasColumnType("TEXT");

                // Each legitimate holds at most one right row per data row. Its Rights value and
                // validity window have to be merged into that row, not duplicated.
                b.HasKey("DataId", "LegitimateId");

                b.HasIndex("DataId");

                // HashCode is indexed alongside the key columns for lookups by hash.
                b.HasIndex("HashCode");

                b.HasIndex("LegitimateId");

                b.HasIndex("Rights");

                b.HasIndex("SealId");

                // ValidFromUtc and ValidToUtc are nullable and indexed. A null bound is stored as
                // SQL NULL, so range queries on these columns have to allow for it.
                b.HasIndex("ValidFromUtc");

                b.HasIndex("ValidToUtc");

                b.ToTable("JalrotorDataRight");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRightTemplate", b =>
            {
                b.Property<System.Guid>("DataId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("LegitimateId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("TargetId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("TemplateGroupId")
                    .HasColumnType("TEXT");

                // The CLR property is DataTypeInDb but the column is DataType. The property is
                // also the last part of the composite key, so two templates that differ only in
                // data type are separate rows.
                b.Property<int>("DataTypeInDb")
                    .HasColumnName("DataType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<bool>("OwnerRight")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<int>("Rights")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                // This five-part key makes each template row unique per data, legitimate, target,
                // template group and data type. Inserting the same combination twice fails on the
                // key.
                b.HasKey("DataId", "LegitimateId", "TargetId", "TemplateGroupId", "DataTypeInDb");

                b.HasIndex("LegitimateId");

                b.HasIndex("TargetId");

                b.HasIndex("TemplateGroupId");

                b.ToTable("JalrotorDataRightTemplate");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTag", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("DataId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("OrganisationUnitId")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("TagId")
                    .HasColumnType("TEXT");

                // Here TimeStampUtc is a DateTime, unlike the string used in most other tables. EF
                // Core's SQLite provider stores it as TEXT, but it converts it as a date, not as
                // arbitrary text.
                b.Property<System.DateTime>("TimeStampUtc")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("DataId");

                b.HasIndex("OrganisationUnitId");

                b.HasIndex("TagId");

                b.ToTable("JalrotorDataTag");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTagTemplate", b =>
            {
                b.Property<System.Guid>("DataId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("TargetId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("TemplateGroupId")
                    .HasColumnType("TEXT");

                // DataTypeInDb is stored in a column named DataType and forms part of the
                // four-part key below.
                b.Property<int>("DataTypeInDb")
                    .HasColumnName("DataType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("SerializedTagIds")
                    .HasColumnType("TEXT");

                b.Property<System.DateTime>("TimeStampUtc")
                    .HasColumnType("TEXT");

                // The key allows one tag template per data, target, template group and data type.
                // The tag ids themselves are held as serialized text in SerializedTagIds, not as
                // rows.
                b.HasKey("DataId", "TargetId", "TemplateGroupId", "DataTypeInDb");

                b.HasIndex("TargetId");

                b.HasIndex("TemplateGroupId");

                b.ToTable("JalrotorDataTagTemplate");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDiscoveredRemapping", b =>
            {
                // HasMaxLength is model metadata. SQLite TEXT columns do not enforce a length, so
                // these limits apply only where the application itself checks them.
                b.Property<string>("DiscoveredItemName")
                    .HasMaxLength(448)
                    .HasColumnType("TEXT");

                b.Property<int>("DiscoveredType")
                    .HasColumnType("INTEGER");

                b.Property<int>("ContainerItemType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsUserField")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                // The key includes the discovered name text. SQLite does not enforce the 448
                // length, so longer names are still accepted there.
                b.HasKey("DiscoveredItemName", "DiscoveredType");

                b.ToTable("JalrotorDiscoveredRemapping");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDocumentData", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("DocumentData")
                    .HasColumnType("BLOB");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.ToTable("JalrotorDocumentData");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorLogbook", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<string>("ClientComputerName")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("ClientIpAdress")
                    .HasMaxLength(46)
                    .HasColumnType("TEXT");

                b.Property<string>("ClientMacAdress")
                    .HasMaxLength(20)
                    .HasColumnType("TEXT");

                b.Property<string>("ClientType")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("ClientUser")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("DataActiveDirectoryProfileId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("DataId")
                    .HasColumnType("TEXT");

                b.Property<string>("DataName")
                    .HasColumnType("TEXT");

                b.Property<int?>("DataType")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<int>("HashCode")
                    .HasColumnType("INTEGER");

                b.Property<string>("Info")
                    .HasColumnType("TEXT");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<int>("LogbookEvent")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("OrganisationUnitId")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("DataId");

                b.HasIndex("OrganisationUnitId");

                b.ToTable("JalrotorLogbook");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption", b =>
            {
                b.Property<System.Guid>("Id")
                .HasColumnType("TEXT");

                b.Property<string>("Category")
                    .HasMaxLength(500)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("DataId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<int>("Group")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasMaxLength(450)
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<int>("Type")
                    .HasColumnType("INTEGER");

                b.HasKey("Id");

                b.HasIndex("DataId");

                b.ToTable("JalrotorOption");

                // The option hierarchy uses the integer Type column as its discriminator, not a
                // string. The base JalrotorOption is 13, and each subtype below claims its own
                // number from 0 to 12. Reusing a number or renumbering one makes existing rows
                // load as the wrong subtype.
                b.HasDiscriminator<int>("Type").HasValue(13);
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorPolicy", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<bool>("LowerCase")
                    .HasColumnType("INTEGER");

                b.Property<int>("MinimumPasswordQuality")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<string>("NotAllowedChars")
                    .HasColumnType("TEXT");

                b.Property<int>("NotAllowedPasswordCount")
                    .HasColumnType("INTEGER");

                b.Property<bool>("NotAllowedPasswordUsername")
                    .HasColumnType("INTEGER");

                b.Property<string>("NotAllowedPasswords")
                    .HasColumnType("TEXT");

                b.Property<bool>("Numbers")
                    .HasColumnType("INTEGER");

                b.Property<int>("PasswordLenght")
                    .HasColumnType("INTEGER");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<int>("RequiredCategories")
                    .HasColumnType("INTEGER");

                b.Property<bool>("SimilarChars")
                    .HasColumnType("INTEGER");

                b.Property<bool>("Space")
                    .HasColumnType("INTEGER");

                b.Property<string>("SpecialCharList")
                    .HasColumnType("TEXT");

                b.Property<bool>("SpecialChars")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<bool>("UpperCase")
                    .HasColumnType("INTEGER");

                b.HasKey("Id");

                b.ToTable("JalrotorPolicy");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKey", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("LegitimateId")
                    .HasColumnType("TEXT");

                b.Property<int>("Required")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("SealId")
                    .HasColumnType("TEXT");

                b.Property<byte[]>("SealKey")
                    .HasColumnType("BLOB");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("LegitimateId");

                b.HasIndex("SealId");

                b.ToTable("JalrotorSealKey");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKeyRelease", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<string>("BreakDescription")
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("BreakTimeStampUtc")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("LegitimateId")
                    .HasColumnType("TEXT");

                // The released key material is stored per release as a nullable blob.
                b.Property<byte[]>("LegitimateSealKey")
                    .HasColumnType("BLOB");

                b.Property<string>("ReactionDescription")
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("ReactionTimeStampUtc")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("ReleaseId")
                    .HasColumnType("TEXT");

                b.Property<string>("RequestDescription")
                    .HasColumnType("TEXT");

                b.Property<System.DateTime>("RequestTimeStampUtc")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("SealKeyId")
                    .HasColumnType("TEXT");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("LegitimateId");

                b.HasIndex("ReleaseId");

                b.HasIndex("SealKeyId");

                b.ToTable("JalrotorSealKeyRelease");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTagFilterUsageCount", b =>
            {
                b.Property<System.Guid>("TagId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("OrganisationUnitId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<System.DateTime>("LastUsageUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<int>("UsagesCount")
                    .HasColumnType("INTEGER");

                // One counter row per tag and organisation unit. Recording another use of a pair
                // that already exists has to update this row; inserting a new one fails on the
                // key.
                b.HasKey("TagId", "OrganisationUnitId");

                b.HasIndex("OrganisationUnitId");

                b.ToTable("JalrotorTagFilterUsageCount");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", b =>
            {
                b.Property<System.Guid>("Id")
                    .HasColumnType("TEXT");

                b.Property<bool>("ExistsOnServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HadErrorWhileSyncToServer")
                    .HasColumnType("INTEGER");

                b.Property<bool>("HasLocalChanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsDeleted")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastSyncToServerError")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.Property<System.Guid>("OrganisationUnitId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ParentGroupId")
                    .HasColumnType("TEXT");

                b.Property<bool>("RequireResync")
                    .HasColumnType("INTEGER");

                b.Property<string>("TimeStampUtc")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("OrganisationUnitId");

                b.HasIndex("ParentGroupId");

                b.ToTable("JalrotorTemplateGroup");
            });
            #endregion

            #region Jalrotor Inheritance Tags and implementation stuff
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<System.Guid?>("ActiveDirectoryProfileId")
                    .HasColumnType("TEXT");

                b.Property<string>("AdditionalUserDomains")
                    .HasColumnType("TEXT");

                b.Property<string>("CnFilter")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<bool>("DirectSearch")
                    .HasColumnType("INTEGER");

                b.Property<string>("LastConfig")
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("LastRunUtc")
                    .HasColumnType("TEXT");

                b.Property<bool>("MasterKeyModus")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("MasterKeyUserId")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ServerKeyId")
                    .HasColumnType("TEXT");

                b.Property<bool>("UseSsl")
                    .HasColumnType("INTEGER");

                b.Property<string>("UserDomain")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("UserName")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<byte[]>("UserPassword")
                    .HasColumnType("BLOB");

                b.Property<string>("ValueMasterKeyAdditionalLegitimates")
                    .HasColumnType("TEXT");

                b.HasIndex("MasterKeyUserId");

                b.HasIndex("ServerKeyId");

                b.HasDiscriminator().HasValue("JalrotorActiveDirectoryProfile");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorApplication", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<string>("ApplicationSettings")
                    .HasColumnType("TEXT");

                b.Property<int>("ApplicationType")
                    .HasColumnType("INTEGER");

                // Several subtypes declare a Description or Name property, and they all share the
                // JalrotorData table. Each one after the first unprefixed use therefore gets a
                // column name prefixed with its type, such as JalrotorApplication_Description. The
                // unprefixed Description column belongs to JalrotorActiveDirectoryProfile.
                b.Property<string>("Description")
                    .HasColumnName("JalrotorApplication_Description")
                    .HasColumnType("TEXT");

                // This name column is JalrotorApplication_Name. The unprefixed Name column is used
                // by JalrotorActiveDirectoryProfile, which caps it at 50 characters.
                b.Property<string>("Name")
                    .HasColumnName("JalrotorApplication_Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                // An index declared on a subtype property still lands on the shared JalrotorData
                // table. In this case it covers the JalrotorApplication_Name column.
                b.HasIndex("Name");

                b.HasDiscriminator().HasValue("JalrotorApplication");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<System.Guid?>("BaseContainerId")
                    .HasColumnType("TEXT");

                b.Property<string>("ContainerInfoConfig")
                    .HasColumnType("TEXT");

                b.Property<int>("ContainerType")
                    .HasColumnType("INTEGER");

                b.Property<string>("Description")
                    .HasColumnName("JalrotorContainer_Description")
                    .HasColumnType("TEXT");

                b.Property<int>("DocumentCacheDeleteTime")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid?>("DocumentDataId")
                    .HasColumnType("TEXT");

                b.Property<string>("DocumentMeta")
                    .HasColumnType("TEXT");

                b.Property<string>("DocumentParams")
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                b.Property<string>("DocumentPath")
                    .HasMaxLength(450)
                    .HasColumnType("TEXT");

                // DocumentSize is a long stored as an SQLite INTEGER, which holds 64-bit values.
                b.Property<long>("DocumentSize")
                    .HasColumnType("INTEGER");

                b.Property<string>("DocumentType")
                    .HasMaxLength(10)
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnName("JalrotorContainer_Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.HasIndex("BaseContainerId");

                b.HasIndex("ContainerType");

                // DataStates and TimeStampUtc belong to the base JalrotorData, yet these indexes
                // are declared while configuring JalrotorContainer. They still index those columns
                // for every row in the shared table, not only for containers.
                b.HasIndex("DataStates");

                b.HasIndex("DocumentDataId");

                b.HasIndex("DocumentPath");

                b.HasIndex("Name");

                // This index on the inherited TimeStampUtc column covers every row of the shared
                // table, not only containers.
                b.HasIndex("TimeStampUtc");

                b.HasDiscriminator().HasValue("JalrotorContainer");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<string>("AdditionalData")
                    .HasColumnType("TEXT");

                b.Property<bool>("AllowOnlyGeneratedPasswords")
                    .HasColumnType("INTEGER");

                b.Property<string>("AllowedChars")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("BaseContainerItemId")
                    .HasColumnType("TEXT");

                b.Property<bool>("CheckPolicy")
                    .HasColumnType("INTEGER");

                b.Property<System.Guid>("ContainerId")
                    .HasColumnType("TEXT");

                b.Property<int>("ContainerItemDescHighlightType")
                    .HasColumnType("INTEGER");

                b.Property<int>("ContainerItemType")
                    .HasColumnType("INTEGER");

                b.Property<string>("Description")
                    .HasColumnName("JalrotorContainerItem_Description")
                    .HasColumnType("TEXT");

                b.Property<bool>("Mandatory")
                    .HasColumnType("INTEGER");

                b.Property<int>("MaxLength")
                    .HasColumnType("INTEGER");

                b.Property<int>("MinLength")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasColumnName("JalrotorContainerItem_Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("PolicyId")
                    .HasColumnType("TEXT");

                b.Property<int>("Position")
                    .HasColumnType("INTEGER");

                b.Property<int>("Quality")
                    .HasColumnType("INTEGER");

                b.Property<string>("Regex")
                    .HasColumnType("TEXT");

                b.Property<bool>("SecretValueRequiredReason")
                    .HasColumnType("INTEGER");

                b.Property<string>("Value")
                    .HasMaxLength(450)
                    .HasColumnType("TEXT");

                b.Property<bool?>("ValueBool")
                    .HasColumnType("INTEGER");

                b.Property<System.DateTime?>("ValueDateUtc")
                    .HasColumnType("TEXT");

                // A decimal is stored as TEXT under SQLite. Ordering and arithmetic on this column
                // inside SQL therefore act on text, not on numbers.
                b.Property<decimal?>("ValueDecimal")
                    .HasColumnType("TEXT");

                b.Property<string>("ValueHash")
                    .HasColumnType("TEXT");

                b.Property<int?>("ValueInt")
                    .HasColumnType("INTEGER");

                // The type name "ntext" contains TEXT, so SQLite gives this column text affinity
                // like the others.
                b.Property<string>("ValueMemo")
                    .HasColumnType("ntext");

                b.HasIndex("BaseContainerItemId");

                b.HasIndex("ContainerId");

                b.HasIndex("ContainerItemType");

                b.HasIndex("Name");

                b.HasIndex("PolicyId");

                b.HasIndex("Position");

                // This is the only timestamp on JalrotorData that is both nullable and a DateTime.
                // Rows with no valid timestamp keep NULL here.
                b.HasIndex("Value");

                b.HasDiscriminator().HasValue("JalrotorContainerItem");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataImage", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<byte[]>("Icon")
                    .HasColumnType("BLOB");

                // The size columns are non-nullable, so a row without an icon or logo still stores
                // a number here.
                b.Property<long>("IconSize")
                    .HasColumnType("INTEGER");

                b.Property<byte[]>("Logo")
                    .HasColumnType("BLOB");

                b.Property<long>("LogoSize")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasColumnName("JalrotorDataImage_Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.Property<string>("SearchValue")
                    .HasMaxLength(450)
                    .HasColumnType("TEXT");

                b.HasIndex("Name");

                b.HasIndex("SearchValue");

                b.HasDiscriminator().HasValue("JalrotorDataImage");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<System.Guid?>("ActiveDirectoryObjektId")
                    .HasColumnType("TEXT");

                // The unprefixed ActiveDirectoryProfileId column is taken by
                // JalrotorActiveDirectoryProfile. So the organisation unit's own profile link uses
                // this prefixed column.
                b.Property<System.Guid?>("ActiveDirectoryProfileId")
                    .HasColumnName("JalrotorOrganisationUnit_ActiveDirectoryProfileId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ActiveDirectorySync")
                    .HasColumnType("INTEGER");

                b.Property<int>("Color")
                    .HasColumnType("INTEGER");

                b.Property<byte[]>("Image")
                    .HasColumnType("BLOB");

                // The index targets the property, which maps to the prefixed
                // JalrotorOrganisationUnit_ActiveDirectoryProfileId column.
                b.HasIndex("ActiveDirectoryProfileId");

                b.HasDiscriminator().HasValue("JalrotorOrganisationUnit");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                // Role columns that clash with organisation-unit or profile columns carry the
                // JalrotorRole_ prefix. JalrotorRole derives directly from JalrotorData, not from
                // JalrotorOrganisationUnit.
                b.Property<string>("ActiveDirectoryDomain")
                    .HasColumnName("JalrotorRole_ActiveDirectoryDomain")
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ActiveDirectoryObjektId")
                    .HasColumnName("JalrotorRole_ActiveDirectoryObjektId")
                    .HasColumnType("TEXT");

                b.Property<System.Guid?>("ActiveDirectoryProfileId")
                    .HasColumnName("JalrotorRole_ActiveDirectoryProfileId")
                    .HasColumnType("TEXT");

                b.Property<bool>("ActiveDirectorySync")
                    .HasColumnName("JalrotorRole_ActiveDirectorySync")
                    .HasColumnType("INTEGER");

                b.Property<string>("RoleDescription")
                    .HasColumnType("TEXT");

                b.Property<string>("RoleName")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.HasIndex("ActiveDirectoryProfileId");

                b.HasDiscriminator().HasValue("JalrotorRole");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<bool>("AllowMultiBreak")
                    .HasColumnType("INTEGER");

                b.Property<int>("BreakRunTime")
                    .HasColumnType("INTEGER");

                b.Property<string>("Description")
                    .HasColumnName("JalrotorSeal_Description")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnName("JalrotorSeal_Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.Property<bool>("ReleaseRequiredAll")
                    .HasColumnType("INTEGER");

                b.Property<int>("ReleaseRunTime")
                    .HasColumnType("INTEGER");

                // RequiredReleases, ReleaseRequiredAll and AllowMultiBreak are plain columns.
                // Nothing in the schema ties their values to the number of JalrotorSealKey rows.
                b.Property<int>("RequiredReleases")
                    .HasColumnType("INTEGER");

                b.HasDiscriminator().HasValue("JalrotorSeal");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                b.Property<int>("KeyType")
                    .HasColumnType("INTEGER");

                // This name column is capped at 250, not the 255 used by the other prefixed name
                // columns.
                b.Property<string>("Name")
                    .HasColumnName("JalrotorServerKey_Name")
                    .HasMaxLength(250)
                    .HasColumnType("TEXT");

                b.HasIndex("Name");

                b.HasDiscriminator().HasValue("JalrotorServerKey");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                // Color is prefixed because JalrotorOrganisationUnit already owns the unprefixed
                // Color column.
                b.Property<int>("Color")
                    .HasColumnName("JalrotorTag_Color")
                    .HasColumnType("INTEGER");

                b.Property<string>("Description")
                    .HasColumnName("JalrotorTag_Description")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnName("JalrotorTag_Name")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.Property<bool>("SystemTag")
                    .HasColumnType("INTEGER");

                b.HasIndex("Name");

                b.HasDiscriminator().HasValue("JalrotorTag");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionBoolean", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // ValueBoolean is a non-nullable bool on the subtype. In the shared table it is
                // NULL for every row that is not a Boolean option (Type 2).
                b.Property<bool>("ValueBoolean")
                    .HasColumnType("INTEGER");

                // The Boolean option is stored with Type 2.
                b.HasDiscriminator().HasValue(2);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDateTime", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // This value is non-nullable only for DateTime options (Type 1). Other rows leave
                // the column NULL.
                b.Property<System.DateTime>("ValueDateTimeUtc")
                    .HasColumnType("TEXT");

                // The DateTime option is stored with Type 1.
                b.HasDiscriminator().HasValue(1);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDouble", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // Doubles use REAL, which is SQLite's floating-point storage class. Base rows of
                // other option types leave this column NULL.
                b.Property<double>("ValueDouble")
                    .HasColumnType("REAL");

                // The plain double is stored with Type 8. The extended double uses Type 11.
                b.HasDiscriminator().HasValue(8);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionFile", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // File, Folder, List, Password and String options all map their value to the one
                // ValueString column. This works because a row is exactly one option subtype. The
                // column's meaning depends on Type; for example, with Type 4 it holds a file path,
                // and with Type 9 it holds the encrypted password text.
                b.Property<string>("ValueFilePath")
                    .HasColumnName("ValueString")
                    .HasColumnType("TEXT");

                b.HasDiscriminator().HasValue(4);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionFolder", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                b.Property<string>("ValueFolderPath")
                    .HasColumnName("ValueString")
                    .HasColumnType("TEXT");

                b.HasDiscriminator().HasValue(5);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionGlobalEncrypted", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // The encrypted value gets its own BLOB column and is not shared with the text
                // options.
                b.Property<byte[]>("ValueEncrypted")
                    .HasColumnName("ValueEncrypted")
                    .HasColumnType("BLOB");

                // The global encrypted option is stored with Type 12 in its own ValueEncrypted
                // blob column.
                b.HasDiscriminator().HasValue(12);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionInteger", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // ValueInteger and ValueTime both map to the ValueInt column. For a Time row (Type
                // 6), the column holds the time value as an integer, and for an Integer row (Type
                // 7) it holds the plain integer.
                b.Property<int>("ValueInteger")
                    .HasColumnName("ValueInt")
                    .HasColumnType("INTEGER");
                b.HasDiscriminator().HasValue(7);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionList", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                b.Property<string>("ValueItems")
                    .HasColumnType("TEXT");

                // The selected item of a list shares ValueString with the other text options. The
                // item list itself has its own ValueItems column.
                b.Property<string>("ValueSelectedItem")
                    .HasColumnName("ValueString")
                    .HasColumnType("TEXT");

                // The list option is stored with Type 3. ValueItems holds the items, and
                // ValueString holds the selection.
                b.HasDiscriminator().HasValue(3);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionPassword", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                // This stores encrypted password text in the shared ValueString column. Which row
                // holds a password is told apart only by Type 9.
                b.Property<string>("EncryptedPassword")
                    .HasColumnName("ValueString")
                    .HasColumnType("TEXT");

                b.HasDiscriminator().HasValue(9);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionString", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                b.Property<string>("ValueString")
                    .HasColumnName("ValueString")
                    .HasColumnType("TEXT");

                // This property maps explicitly to the ValueString column that File, Folder, List
                // and Password also reuse. Type 0 marks a plain string option.
                b.HasDiscriminator().HasValue(0);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionTime", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                b.Property<int>("ValueTime")
                    .HasColumnName("ValueInt")
                    .HasColumnType("INTEGER");

                // The time option is stored with Type 6 and shares ValueInt with the integer
                // options.
                b.HasDiscriminator().HasValue(6);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnitGroup", b =>
            {
                // Groups and users derive from JalrotorOrganisationUnit. They inherit its Color,
                // Image and Active Directory columns as well as the DataRights and binding
                // collections. Both still live in the one JalrotorData table.
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit");

                // The group takes the unprefixed ActiveDirectoryDomain column. The user and the
                // role use prefixed columns of their own, so the three domains never share
                // storage.
                b.Property<string>("ActiveDirectoryDomain")
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnName("JalrotorOrganisationUnitGroup_Description")
                    .HasColumnType("TEXT");

                b.Property<string>("GroupName")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.HasDiscriminator().HasValue("JalrotorOrganisationUnitGroup");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnitUser", b =>
            {
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit");

                // The user gets its own prefixed domain column. The unprefixed one already belongs
                // to JalrotorOrganisationUnitGroup.
                b.Property<string>("ActiveDirectoryDomain")
                    .HasColumnName("JalrotorOrganisationUnitUser_ActiveDirectoryDomain")
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                // CheckHash and UserSalt are raw BLOB columns. Their length is not limited by the
                // schema.
                b.Property<byte[]>("CheckHash")
                    .HasColumnType("BLOB");

                b.Property<string>("Country")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnName("JalrotorOrganisationUnitUser_Description")
                    .HasColumnType("TEXT");

                b.Property<string>("FirstName")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<bool>("HasToChangePasswordOnNextLogin")
                    .HasColumnType("INTEGER");

                b.Property<string>("Initials")
                    .HasMaxLength(5)
                    .HasColumnType("TEXT");

                b.Property<string>("Language")
                    .HasMaxLength(10)
                    .HasColumnType("TEXT");

                b.Property<System.DateTime?>("LastLoginUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("LastName")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                // LastPasswordChangeUtc is non-nullable, while LastLoginUtc allows NULL. A user
                // row must therefore always carry a password-change time.
                b.Property<System.DateTime>("LastPasswordChangeUtc")
                    .HasColumnType("TEXT");

                b.Property<string>("Mail")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                b.Property<string>("Mobilephone")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("Office")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("Phone")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("Place")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<string>("Province")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<bool>("RestrictiveUser")
                    .HasColumnType("INTEGER");

                b.Property<string>("Street")
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                // UserName is prefixed because JalrotorActiveDirectoryProfile already owns the
                // unprefixed UserName column.
                b.Property<string>("UserName")
                    .HasColumnName("JalrotorOrganisationUnitUser_UserName")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.Property<byte[]>("UserSalt")
                    .HasColumnType("BLOB");

                b.Property<int>("UserType")
                    .HasColumnType("INTEGER");

                b.Property<string>("ZipCode")
                    .HasMaxLength(50)
                    .HasColumnType("TEXT");

                b.HasDiscriminator().HasValue("JalrotorOrganisationUnitUser");

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDoubleExt", b =>
            {
                // JalrotorOptionDoubleExt derives from JalrotorOptionDouble, not from
                // JalrotorOption directly. It inherits the ValueDouble column and adds a minimum
                // and a maximum. Its rows carry Type 11, while plain doubles carry Type 8.
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDouble");

                // These columns are NULL for every row that is not an extended double.
                b.Property<double>("ValueDoubleMax")
                    .HasColumnName("ValueDoubleMax")
                    .HasColumnType("REAL");

                b.Property<double>("ValueDoubleMin")
                    .HasColumnName("ValueDoubleMin")
                    .HasColumnType("REAL");

                b.HasDiscriminator().HasValue(11);

            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionIntegerExt", b =>
            {
                // JalrotorOptionIntegerExt derives from JalrotorOptionInteger. It keeps the shared
                // ValueInt column and adds ValueIntMin and ValueIntMax. Its rows carry Type 10,
                // while plain integers carry Type 7.
                b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionInteger");

                // The property names differ from the column names ValueIntMax and ValueIntMin.
                // Queries written in raw SQL must use the column names.
                b.Property<int>("ValueMaxInteger")
                    .HasColumnName("ValueIntMax")
                    .HasColumnType("INTEGER");

                b.Property<int>("ValueMinInteger")
                    .HasColumnName("ValueIntMin")
                    .HasColumnType("INTEGER");

                b.HasDiscriminator().HasValue(10);

            });
            #endregion

            #region Jalrotor Inheritance Tags and implementation stuff
            // Relationships are declared only after every entity and subtype above exists in the
            // model. A foreign key can name a subtype such as JalrotorContainer or JalrotorSeal
            // only once that subtype has been registered with its base type.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorCredentialCheck", b =>
            {
                // This is a one-to-one relationship. ContainerId is both the primary key and the
                // foreign key of JalrotorCredentialCheck, so a container has at most one check
                // row, and deleting the container deletes that row.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", "Container")
                    .WithOne("CredentialCheck")
                    .HasForeignKey("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorCredentialCheck", "ContainerId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", b =>
            {
                // ChangedOrganisationUnit references a JalrotorOrganisationUnit, which is itself a
                // row of the same JalrotorData table. This makes the relationship
                // self-referencing. It is optional and does not cascade.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "ChangedOrganisationUnit")
                    .WithMany()
                    .HasForeignKey("ChangedOrganisationUnitId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataBinding", b =>
            {
                // Each subtype exposes its own ParentDataBindings collection with no inverse
                // navigation. As a result, a binding row's DataId is tied to every subtype that
                // declares the collection. All of them cascade, so deleting any JalrotorData row
                // removes the bindings that name it as DataId.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorApplication", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Every subtype of JalrotorData lives in the one JalrotorData table. So this
                // DataId column gets a separate foreign key from each subtype's ParentDataBindings
                // navigation, all pointing at the same table and column. The explicit constraint
                // name with the trailing 1 keeps this general Data relationship apart from the
                // subtype ones, whose derived names would otherwise collide. Changing the name
                // makes the next migration drop and recreate the constraint.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                    .WithMany()
                    .HasForeignKey("DataId")
                    .HasConstraintName("FK_JalrotorDataBinding_JalrotorData_DataId1")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataImage", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", null)
                    .WithMany("ParentDataBindings")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // ChildDataBindings mirrors ParentDataBindings but keys on ParentDataId. Deleting
                // a row therefore also removes every binding that names it as the parent. A
                // binding survives only while both of its ends exist.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorApplication", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // This is the same naming rule as the DataId constraint, applied to ParentDataId.
                // The subtype ChildDataBindings relationships share the column and target table,
                // so this general ParentData relationship carries its own explicit name to stay
                // distinct.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "ParentData")
                    .WithMany()
                    .HasForeignKey("ParentDataId")
                    .HasConstraintName("FK_JalrotorDataBinding_JalrotorData_ParentDataId1")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataImage", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", null)
                    .WithMany("ChildDataBindings")
                    .HasForeignKey("ParentDataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRight", b =>
            {
                // DataRights follows the same per-subtype pattern as the bindings. Each subtype's
                // collection maps to DataId, and all of them cascade, so a deleted data row takes
                // its right rows with it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorApplication", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                    .WithMany()
                    .HasForeignKey("DataId")
                    .HasConstraintName("FK_JalrotorDataRight_JalrotorData_DataId1")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataImage", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", null)
                    .WithMany("DataRights")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // The legitimate is also a JalrotorData row, such as a user, group or role, held
                // in the same table. Deleting that row cascades and removes every right granted to
                // it. So one right row disappears when either its data or its legitimate is
                // deleted.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                    .WithMany()
                    .HasForeignKey("LegitimateId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // SealId is optional, and no delete behavior is set. Deleting a seal therefore
                // does not cascade to the rights that reference it. EF Core's default for optional
                // relationships applies instead.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", "Seal")
                    .WithMany()
                    .HasForeignKey("SealId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRightTemplate", b =>
            {
                // A right template references three JalrotorData rows (data, legitimate and
                // target) plus a template group. Deleting any one of them cascades and removes the
                // template row.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                    .WithMany()
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting the legitimate removes every right template granted to it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                    .WithMany()
                    .HasForeignKey("LegitimateId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // The target is another JalrotorData row. Deleting it removes the templates aimed
                // at it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Target")
                    .WithMany()
                    .HasForeignKey("TargetId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting a template group removes its right templates, even though
                // JalrotorTemplateGroup has no navigation back to them.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", "TemplateGroup")
                    .WithMany()
                    .HasForeignKey("TemplateGroupId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTag", b =>
            {
                // DataTags is the collection on JalrotorData, so every subtype shares it. Deleting
                // the data row removes its tag links.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", null)
                    .WithMany("DataTags")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // OrganisationUnitId is optional and does not cascade. A tag link can exist
                // without an organisation unit.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                    .WithMany()
                    .HasForeignKey("OrganisationUnitId");

                // Deleting a tag removes every data-tag link that uses it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", "Tag")
                    .WithMany()
                    .HasForeignKey("TagId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTagTemplate", b =>
            {
                // Deleting the data, the target or the template group removes the tag template
                // row.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                    .WithMany()
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting the target removes the tag templates aimed at it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Target")
                    .WithMany()
                    .HasForeignKey("TargetId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", "TemplateGroup")
                    .WithMany()
                    .HasForeignKey("TemplateGroupId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorLogbook", b =>
            {
                // Logbook entries cascade with their data row, so deleting the data also deletes
                // its log history. OrganisationUnitId is optional and does not cascade.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", null)
                    .WithMany("LogbookEntries")
                    .HasForeignKey("DataId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                    .WithMany()
                    .HasForeignKey("OrganisationUnitId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption", b =>
             {
                 // An option may be global, with DataId null, or attached to one data row. The
                 // link does not cascade, so deleting the data row leaves the option in place.
                 b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                     .WithMany()
                     .HasForeignKey("DataId");
             });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKey", b =>
            {
                // Deleting the legitimate that holds a seal key removes the key and, through the
                // cascade, its releases.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                    .WithMany()
                    .HasForeignKey("LegitimateId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting a seal removes its keys. Through the SealKeyId cascade below, it also
                // removes each key's releases.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", "Seal")
                    .WithMany("Keys")
                    .HasForeignKey("SealId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKeyRelease", b =>
            {
                // Deleting the legitimate removes the releases recorded for it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                    .WithMany()
                    .HasForeignKey("LegitimateId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Release is any JalrotorData row, referenced through ReleaseId. Deleting that row
                // removes the release record.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Release")
                    .WithMany()
                    .HasForeignKey("ReleaseId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Releases hang off a seal key. Removing the key removes every release recorded
                // against it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKey", "SealKey")
                    .WithMany("KeyReleases")
                    .HasForeignKey("SealKeyId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTagFilterUsageCount", b =>
            {
                // Usage counts are keyed per tag and organisation unit. Deleting either one
                // removes the count row.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                    .WithMany()
                    .HasForeignKey("OrganisationUnitId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting a tag drops its usage counters in every organisation unit.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", "Tag")
                    .WithMany()
                    .HasForeignKey("TagId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", b =>
            {
                // Deleting the organisation unit removes its template groups. Through cascades on
                // TemplateGroupId, that in turn removes their right and tag templates.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                    .WithMany()
                    .HasForeignKey("OrganisationUnitId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // ParentGroupId is nullable, so a top-level group holds null here. Deleting a
                // parent group does not cascade to its child groups, because no delete behavior is
                // set on this optional relationship.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", "ParentGroup")
                    .WithMany()
                    .HasForeignKey("ParentGroupId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", b =>
            {
                // MasterKeyUser points at a user row in the same JalrotorData table. Because it is
                // optional with no delete behavior set, deleting the user does not cascade to the
                // profile.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnitUser", "MasterKeyUser")
                    .WithMany()
                    .HasForeignKey("MasterKeyUserId");

                // ServerKeyId is optional. Deleting the server key does not cascade to the
                // profile.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", "ServerKey")
                    .WithMany()
                    .HasForeignKey("ServerKeyId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", b =>
            {
                // BaseContainerId is a nullable self-reference. A container without a base holds
                // null, and deleting a base container does not cascade to containers derived from
                // it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", "BaseContainer")
                    .WithMany()
                    .HasForeignKey("BaseContainerId");

                // DocumentData is stored in its own JalrotorDocumentData table, so container
                // listings do not load the blob. The reference is optional and does not cascade,
                // so deleting the document row does not delete the container.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDocumentData", "DocumentData")
                    .WithMany()
                    .HasForeignKey("DocumentDataId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", b =>
            {
                // BaseContainerItemId is a nullable self-reference with no cascade, just like
                // BaseContainer.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", "BaseContainerItem")
                    .WithMany()
                    .HasForeignKey("BaseContainerItemId");

                // Items belong to exactly one container. Deleting a container deletes its items,
                // and those deletions cascade further to the items' rights, bindings, tags and
                // logbook entries.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", "Container")
                    .WithMany("Items")
                    .HasForeignKey("ContainerId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // PolicyId is optional. Deleting a policy does not cascade to the items that use
                // it.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorPolicy", "Policy")
                    .WithMany()
                    .HasForeignKey("PolicyId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", b =>
            {
                // The organisation unit's profile link is optional and does not cascade. Deleting
                // a profile leaves its units in place.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", "ActiveDirectoryProfile")
                    .WithMany()
                    .HasForeignKey("ActiveDirectoryProfileId");
            });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", b =>
            {
                // The role's profile link is optional and does not cascade. Deleting a profile
                // leaves its roles in place.
                b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", "ActiveDirectoryProfile")
                    .WithMany()
                    .HasForeignKey("ActiveDirectoryProfileId");
            });
            #endregion
        }
    }
}
