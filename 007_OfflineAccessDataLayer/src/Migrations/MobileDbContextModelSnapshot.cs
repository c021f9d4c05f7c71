/*
 * Describes the full shape of the MobileDbContext database as EF Core migrations see it: every
 * entity with its columns and store types, keys, indexes, inheritance and foreign keys. Two
 * table-per-hierarchy families share tables. JalrotorData and its subtypes live in one table, told
 * apart by a string Discriminator. JalrotorOption and its subtypes live in another, told apart by
 * the integer Type column. BuildModel first declares each entity's properties, keys and indexes,
 * then adds all relationships in a second block over the same entity names. When a migration is
 * added, the migrations tooling diffs the current model against this snapshot, so a hand edit here
 * changes what the next migration will create or drop.
 */
using System;
using OfflineAccessDataLayer.Database.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace OfflineAccessDataLayer.Migrations
{
    /// <summary>
    /// The attribute binds this snapshot to MobileDbContext. The migrations tooling uses it to pick
    /// the snapshot for that context, so another context in the same assembly is not affected by
    /// anything declared below.
    /// </summary>
    [DbContext(typeof(MobileDbContext))]
    internal class MobileDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Builds the model entirely from entity type names given as strings and property names
        /// with explicit CLR types. Nothing here depends on the entity classes compiling in their
        /// current form, so renaming a C# property does not change this model until a new migration
        /// is added.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // The product version is stored only as a model annotation. It creates no table or
            // column and has no effect on the schema itself.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.8");

            // Holds at most one check record per container. The key column ContainerId is also the
            // foreign key to JalrotorContainer, as configured in the relationship block further
            // down.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorCredentialCheck", b =>
                {
                    // This Guid is both the primary key and the foreign key. Stored as TEXT, it
                    // must match the container Id text exactly for the join to succeed.
                    b.Property<Guid>("ContainerId")
                        .HasColumnType("TEXT");

                    // ExistsOnServer, HadErrorWhileSyncToServer, HasLocalChanges, IsDeleted,
                    // LastSyncToServerError and RequireResync recur on most entities below. They
                    // are plain columns with no index or check constraint. Any combination of
                    // values can be stored, and what the combinations mean comes only from the
                    // code that sets them. Each bool is stored as an INTEGER, 0 or 1.
                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HadErrorWhileSyncToServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    // LastCheckUtc is nullable, so a row can exist before any check has run.
                    // Because it is stored as TEXT, SQL comparisons on it are text comparisons,
                    // not date arithmetic.
                    b.Property<DateTime?>("LastCheckUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastError")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastSyncToServerError")
                        .HasColumnType("TEXT");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    // Result is stored as a bare INTEGER. Whatever enum or code it carries is not
                    // constrained by the schema, so any int value can be written.
                    b.Property<int>("Result")
                        .HasColumnType("INTEGER");

                    // TimeStampUtc is a string here, not a DateTime, so its format is fixed by
                    // whoever writes it. IsRequired makes the column NOT NULL, so a save with a
                    // null value fails at the database.
                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("ContainerId");

                    b.ToTable("JalrotorCredentialCheck");
                });

            // Base of the main inheritance hierarchy. Every subtype declared further down with
            // HasBaseType pointing here adds its columns to this same JalrotorData table, so the
            // table ends up with the union of all subtype columns.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // Optional link to the organisation unit that last changed the row.
                    // OrganisationUnit is itself a subtype of JalrotorData, so this foreign key
                    // points back into the same table.
                    b.Property<Guid?>("ChangedOrganisationUnitId")
                        .HasColumnType("TEXT");

                    // DataStates is a base property, so every row of every subtype has a value.
                    // The index on it is declared from the container block below.
                    b.Property<int>("DataStates")
                        .HasColumnType("INTEGER");

                    // Because the discriminator is required, a row inserted by raw SQL without it
                    // is rejected. A row with an unknown value cannot be materialised as any known
                    // type.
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

                    // PublicKey sits on the base type, so any subtype row can carry one. It is a
                    // nullable BLOB with no index.
                    b.Property<byte[]>("PublicKey")
                        .HasColumnType("BLOB");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    // RightTemplateGroupId has no relationship configured in this model. The
                    // database therefore holds no foreign key for it, and it may name a template
                    // group that does not exist.
                    b.Property<Guid?>("RightTemplateGroupId")
                        .HasColumnType("TEXT");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // ValidTimeStampUtc is a nullable DateTime, unlike the string TimeStampUtc
                    // beside it. Null means no value has been set.
                    b.Property<DateTime?>("ValidTimeStampUtc")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ChangedOrganisationUnitId");

                    b.ToTable("JalrotorData");

                    // JalrotorData and all its subtypes share one table. The Discriminator column
                    // holds the class name as a string, for example "JalrotorContainer". Renaming
                    // one of these classes without rewriting the stored discriminator values
                    // leaves existing rows unreadable as that type.
                    b.HasDiscriminator<string>("Discriminator").HasValue("JalrotorData");
                });

            // Links one JalrotorData row to another as child and parent. Both ends are plain
            // JalrotorData ids, so a binding can join any two subtypes.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataBinding", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ParentDataId")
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

                    // The composite key allows only one binding per (DataId, ParentDataId) pair.
                    // Adding the same child under the same parent twice fails with a key
                    // violation. The same two rows with roles swapped count as a different
                    // binding.
                    b.HasKey("DataId", "ParentDataId");

                    b.HasIndex("DataId");

                    // ParentDataId is the second key column, so the key alone does not help
                    // lookups by parent. This index serves queries for all children of a given
                    // parent.
                    b.HasIndex("ParentDataId");

                    b.ToTable("JalrotorDataBinding");
                });

            // Grants rights on one JalrotorData row, DataId, to another, LegitimateId. Both ends
            // cascade on delete, as configured in the relationship block.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRight", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("LegitimateId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HadErrorWhileSyncToServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    // HashCode is indexed, so it can be used to find rights by a stored hash. The
                    // schema does not keep it in step with the other columns.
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

                    // RightKey is a nullable BLOB. It is not part of the key, so rows for the same
                    // pair cannot differ only by key.
                    b.Property<byte[]>("RightKey")
                        .HasColumnType("BLOB");

                    b.Property<int>("Rights")
                        .HasColumnType("INTEGER");

                    // SealId is optional and indexed. A null SealId means the right is not tied to
                    // a seal.
                    b.Property<Guid?>("SealId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("SecuredData")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // ValidFromUtc and ValidToUtc are both nullable and separately indexed. Either
                    // end of the validity window can be open, and range queries on one bound can
                    // use its own index.
                    b.Property<DateTime?>("ValidFromUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ValidToUtc")
                        .HasColumnType("TEXT");

                    // The composite key allows one right row per (DataId, LegitimateId) pair.
                    // Different rights for the same pair must be folded into that single row's
                    // Rights value, not stored as several rows.
                    b.HasKey("DataId", "LegitimateId");

                    b.HasIndex("DataId");

                    b.HasIndex("HashCode");

                    b.HasIndex("LegitimateId");

                    b.HasIndex("Rights");

                    b.HasIndex("SealId");

                    b.HasIndex("ValidFromUtc");

                    b.HasIndex("ValidToUtc");

                    b.ToTable("JalrotorDataRight");
                });

            // A right template is tied to a template group, a target and a data type. It lets
            // rights be described per group before they exist as JalrotorDataRight rows.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRightTemplate", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("LegitimateId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TargetId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TemplateGroupId")
                        .HasColumnType("TEXT");

                    // The property DataTypeInDb is stored under the column name DataType. Raw SQL
                    // must use DataType, while LINQ queries use DataTypeInDb.
                    b.Property<int>("DataTypeInDb")
                        .HasColumnType("INTEGER")
                        .HasColumnName("DataType");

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

                    // The five-column key means a template row is unique only for the full
                    // combination. The same data, legitimate, target and group can appear once per
                    // distinct DataType value.
                    b.HasKey("DataId", "LegitimateId", "TargetId", "TemplateGroupId", "DataTypeInDb");

                    b.HasIndex("LegitimateId");

                    b.HasIndex("TargetId");

                    b.HasIndex("TemplateGroupId");

                    b.ToTable("JalrotorDataRightTemplate");
                });

            // Attaches a tag to a JalrotorData row, optionally scoped to an organisation unit. The
            // surrogate Id key does not stop two rows from holding the same DataId and TagId.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTag", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("DataId")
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

                    b.Property<Guid?>("OrganisationUnitId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("TagId")
                        .HasColumnType("TEXT");

                    // Unlike most entities, TimeStampUtc here is a DateTime and not a required
                    // string. Code that treats timestamps the same way across entities has to
                    // handle both kinds.
                    b.Property<DateTime>("TimeStampUtc")
                        .HasColumnType("TEXT");

                    // Lookups by data, organisation unit or tag each have their own index below,
                    // since the key covers only Id.
                    b.HasKey("Id");

                    b.HasIndex("DataId");

                    b.HasIndex("OrganisationUnitId");

                    b.HasIndex("TagId");

                    b.ToTable("JalrotorDataTag");
                });

            // Per-group template for tags. The tag list is held as one serialized string, not as
            // separate rows.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTagTemplate", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TargetId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TemplateGroupId")
                        .HasColumnType("TEXT");

                    b.Property<int>("DataTypeInDb")
                        .HasColumnType("INTEGER")
                        .HasColumnName("DataType");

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

                    // SerializedTagIds is a single TEXT value. The database cannot index or
                    // enforce foreign keys on the tag ids inside it, so deleting a tag does not
                    // touch this string.
                    b.Property<string>("SerializedTagIds")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("TimeStampUtc")
                        .HasColumnType("TEXT");

                    // The four-column key gives one tag template per combination of data, target,
                    // template group and DataType column value.
                    b.HasKey("DataId", "TargetId", "TemplateGroupId", "DataTypeInDb");

                    b.HasIndex("TargetId");

                    b.HasIndex("TemplateGroupId");

                    b.ToTable("JalrotorDataTagTemplate");
                });

            // Maps discovered item names and types to container item types. It carries only part
            // of the sync columns: there is no RequireResync, HadErrorWhileSyncToServer or
            // LastSyncToServerError here.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDiscoveredRemapping", b =>
                {
                    // DiscoveredItemName is a key column with a declared maximum of 448. SQLite
                    // does not enforce lengths on TEXT columns, so longer names are stored unless
                    // other code rejects them.
                    b.Property<string>("DiscoveredItemName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(448);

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

                    // The same discovered name may appear once per DiscoveredType. Two different
                    // types with the same name are separate rows.
                    b.HasKey("DiscoveredItemName", "DiscoveredType");

                    b.ToTable("JalrotorDiscoveredRemapping");
                });

            // Keeps document contents in a separate table keyed by Id. Containers reach it through
            // their DocumentDataId column, so queries over containers do not read this BLOB unless
            // they join it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDocumentData", b =>
                {
                    b.Property<Guid>("Id")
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

            // Records events against a JalrotorData row along with client details. Each entry must
            // reference an existing data row through DataId.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorLogbook", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // The declared maximum lengths on these client fields are model metadata.
                    // SQLite stores longer TEXT values without truncating or rejecting them.
                    b.Property<string>("ClientComputerName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("ClientIpAdress")
                        .HasColumnType("TEXT")
                        .HasMaxLength(46);

                    b.Property<string>("ClientMacAdress")
                        .HasColumnType("TEXT")
                        .HasMaxLength(20);

                    b.Property<string>("ClientType")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("ClientUser")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<Guid?>("DataActiveDirectoryProfileId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<string>("DataName")
                        .HasColumnType("TEXT");

                    // DataType is nullable here, unlike the int DataType-style columns on the
                    // template tables. An entry can be written without knowing the type.
                    b.Property<int?>("DataType")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HadErrorWhileSyncToServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    // This HashCode has no index, unlike the one on JalrotorDataRight. Searches by
                    // it scan the table.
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

                    b.Property<Guid?>("OrganisationUnitId")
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

            // Base of the option hierarchy, held in its own JalrotorOption table. Each subtype
            // below stores its value in one or more shared Value columns, chosen by the integer
            // Type discriminator.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("Category")
                        .HasColumnType("TEXT")
                        .HasMaxLength(500);

                    // DataId is optional, so an option can exist without belonging to any
                    // JalrotorData row.
                    b.Property<Guid?>("DataId")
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
                        .HasColumnType("TEXT")
                        .HasMaxLength(450);

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Type is a mapped int and also the discriminator. Setting it by hand to
                    // another subtype's value makes the row load as that subtype the next time it
                    // is read.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("DataId");

                    b.ToTable("JalrotorOption");

                    // A row whose Type is 14 loads as the plain JalrotorOption base. Every subtype
                    // below claims a different value from 0 to 13, so each value maps to exactly
                    // one type.
                    b.HasDiscriminator<int>("Type").HasValue(14);
                });

            // Password policy settings as columns. Its Id is referenced by
            // JalrotorContainerItem.PolicyId without cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorPolicy", b =>
                {
                    b.Property<Guid>("Id")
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
                        .HasColumnType("TEXT")
                        .HasMaxLength(100);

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

                    // The property and column name PasswordLenght is used as it stands. Queries
                    // and raw SQL must spell it the same way.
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

            // Links a seal to a legitimate JalrotorData row together with key bytes. Both SealId
            // and LegitimateId are required.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKey", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("LegitimateId")
                        .HasColumnType("TEXT");

                    // Required is a plain int with no constraint, so any value is storable.
                    b.Property<int>("Required")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("SealId")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("SealKey")
                        .HasColumnType("BLOB");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The key is a surrogate Id, so nothing in the schema prevents two key rows
                    // for the same seal and legitimate. SealId and LegitimateId are indexed
                    // separately for lookups from either side.
                    b.HasKey("Id");

                    b.HasIndex("LegitimateId");

                    b.HasIndex("SealId");

                    b.ToTable("JalrotorSealKey");
                });

            // One release record for a seal key, with request, reaction and break steps recorded
            // as description and timestamp pairs.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKeyRelease", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("BreakDescription")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("BreakTimeStampUtc")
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

                    b.Property<Guid>("LegitimateId")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("LegitimateSealKey")
                        .HasColumnType("BLOB");

                    b.Property<string>("ReactionDescription")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ReactionTimeStampUtc")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ReleaseId")
                        .HasColumnType("TEXT");

                    b.Property<string>("RequestDescription")
                        .HasColumnType("TEXT");

                    // RequestTimeStampUtc is a non-nullable DateTime, while ReactionTimeStampUtc
                    // and BreakTimeStampUtc are nullable. A release always has a request time, and
                    // the later steps stay null until set.
                    b.Property<DateTime>("RequestTimeStampUtc")
                        .HasColumnType("TEXT");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("SealKeyId")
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

            // Counts how often a tag was used as a filter per organisation unit, with the time of
            // the last use.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTagFilterUsageCount", b =>
                {
                    b.Property<Guid>("TagId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("OrganisationUnitId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("LastUsageUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("UsagesCount")
                        .HasColumnType("INTEGER");

                    // The key allows one counter row per (TagId, OrganisationUnitId). Recording
                    // another use must update that row, because inserting a second one fails.
                    b.HasKey("TagId", "OrganisationUnitId");

                    b.HasIndex("OrganisationUnitId");

                    b.ToTable("JalrotorTagFilterUsageCount");
                });

            // Named template groups owned by an organisation unit and optionally nested under a
            // parent group.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", b =>
                {
                    b.Property<Guid>("Id")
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
                        .HasColumnType("TEXT")
                        .HasMaxLength(255);

                    b.Property<Guid>("OrganisationUnitId")
                        .HasColumnType("TEXT");

                    // ParentGroupId is nullable. Null marks a top-level group. The schema does not
                    // stop a group from naming itself or forming a cycle through its parents.
                    b.Property<Guid?>("ParentGroupId")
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

            // Subtype of JalrotorData stored in the shared table. Its properties without a column
            // name keep their plain names, so later subtypes with the same property names must
            // take prefixed columns.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<Guid?>("ActiveDirectoryProfileId")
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

                    b.Property<DateTime?>("LastRunUtc")
                        .HasColumnType("TEXT");

                    // MasterKeyModus is a plain flag, and MasterKeyUserId optionally points at a
                    // JalrotorOrganisationUnitUser row in the same table. The schema does not tie
                    // the two together.
                    b.Property<bool>("MasterKeyModus")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("MasterKeyUserId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<Guid?>("ServerKeyId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("UseSsl")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserDomain")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("UserName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    // UserPassword is stored as a BLOB, not text. Its bytes are whatever the
                    // writing code produced.
                    b.Property<byte[]>("UserPassword")
                        .HasColumnType("BLOB");

                    b.Property<string>("ValueMasterKeyAdditionalLegitimates")
                        .HasColumnType("TEXT");

                    b.HasIndex("MasterKeyUserId");

                    b.HasIndex("ServerKeyId");

                    // The parameterless HasDiscriminator reuses the string Discriminator column
                    // declared on JalrotorData and assigns this type's value.
                    b.HasDiscriminator().HasValue("JalrotorActiveDirectoryProfile");
                });

            // Application rows share the JalrotorData table. Their Description and Name go to
            // prefixed columns.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorApplication", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<string>("ApplicationSettings")
                        .HasColumnType("TEXT");

                    b.Property<int>("ApplicationType")
                        .HasColumnType("INTEGER");

                    // Subtypes of JalrotorData share one table, so properties with the same name
                    // in sibling types need different column names. Here Description becomes
                    // JalrotorApplication_Description so it does not collide with
                    // ActiveDirectoryProfile's unprefixed Description column.
                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorApplication_Description");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255)
                        .HasColumnName("JalrotorApplication_Name");

                    // The index is on JalrotorApplication_Name.
                    b.HasIndex("Name");

                    b.HasDiscriminator().HasValue("JalrotorApplication");
                });

            // Container rows share the JalrotorData table. Containers own items, one optional
            // credential check, and optionally a base container and a document.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    // BaseContainerId points at another container in the same table. No cascade is
                    // configured on that link, so deleting a base container does not delete
                    // containers derived from it.
                    b.Property<Guid?>("BaseContainerId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ContainerInfoConfig")
                        .HasColumnType("TEXT");

                    b.Property<int>("ContainerType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorContainer_Description");

                    b.Property<int>("DocumentCacheDeleteTime")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("DocumentDataId")
                        .HasColumnType("TEXT");

                    b.Property<string>("DocumentMeta")
                        .HasColumnType("TEXT");

                    b.Property<string>("DocumentParams")
                        .HasColumnType("TEXT")
                        .HasMaxLength(200);

                    b.Property<string>("DocumentPath")
                        .HasColumnType("TEXT")
                        .HasMaxLength(450);

                    // DocumentSize is a long, held in an INTEGER column, which is large enough for
                    // any 64-bit size.
                    b.Property<long>("DocumentSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DocumentType")
                        .HasColumnType("TEXT")
                        .HasMaxLength(10);

                    // Container's EncryptionKeyType keeps the plain column name. The other
                    // subtypes with an EncryptionKeyType property map theirs to prefixed columns.
                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255)
                        .HasColumnName("JalrotorContainer_Name");

                    b.HasIndex("BaseContainerId");

                    b.HasIndex("ContainerType");

                    // DataStates is declared on JalrotorData, but the index is added from the
                    // container type. It still covers the whole shared table.
                    b.HasIndex("DataStates");

                    b.HasIndex("DocumentDataId");

                    b.HasIndex("DocumentPath");

                    // The index is on JalrotorContainer_Name.
                    b.HasIndex("Name");

                    // TimeStampUtc is declared on the base, so this index covers the timestamp of
                    // every row in the shared table, not only containers. As a string column, it
                    // orders values as text.
                    b.HasIndex("TimeStampUtc");

                    // Container rows in the shared table carry the discriminator value
                    // "JalrotorContainer".
                    b.HasDiscriminator().HasValue("JalrotorContainer");
                });

            // Container items share the JalrotorData table. Each item belongs to exactly one
            // container through ContainerId.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<string>("AdditionalData")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AllowOnlyGeneratedPasswords")
                        .HasColumnType("INTEGER");

                    b.Property<string>("AllowedChars")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("BaseContainerItemId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("CheckPolicy")
                        .HasColumnType("INTEGER");

                    // ContainerId is a non-nullable Guid on the item. Because other subtypes share
                    // the table, the column itself must accept null for their rows.
                    b.Property<Guid>("ContainerId")
                        .HasColumnType("TEXT");

                    b.Property<int>("ContainerItemDescHighlightType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ContainerItemType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorContainerItem_Description");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorContainerItem_EncryptionKeyType");

                    b.Property<bool>("Mandatory")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MaxLength")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MinLength")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255)
                        .HasColumnName("JalrotorContainerItem_Name");

                    b.Property<Guid?>("PolicyId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Position")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Quality")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Regex")
                        .HasColumnType("TEXT");

                    b.Property<bool>("SecretValueRequiredReason")
                        .HasColumnType("INTEGER");

                    // Value is limited to 450 in the model and indexed, so lookups by value can
                    // use the index. Longer text is not cut off by SQLite.
                    b.Property<string>("Value")
                        .HasColumnType("TEXT")
                        .HasMaxLength(450);

                    b.Property<bool?>("ValueBool")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("ValueDateUtc")
                        .HasColumnType("TEXT");

                    // decimal values are stored as TEXT. SQL comparisons and ordering on this
                    // column are therefore text-based, not numeric.
                    b.Property<decimal?>("ValueDecimal")
                        .HasColumnType("TEXT");

                    b.Property<string>("ValueHash")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ValueInt")
                        .HasColumnType("INTEGER");

                    // The column type name ntext contains TEXT, so SQLite gives it text affinity
                    // and stores the value as text like the other string columns.
                    b.Property<string>("ValueMemo")
                        .HasColumnType("ntext");

                    b.HasIndex("BaseContainerItemId");

                    b.HasIndex("ContainerId");

                    b.HasIndex("ContainerItemType");

                    // Name is indexed on the prefixed column JalrotorContainerItem_Name.
                    b.HasIndex("Name");

                    b.HasIndex("PolicyId");

                    b.HasIndex("Position");

                    b.HasIndex("Value");

                    // The string discriminator "JalrotorContainerItem" is what makes a row load as
                    // an item.
                    b.HasDiscriminator().HasValue("JalrotorContainerItem");
                });

            // Images share the JalrotorData table. Icon and Logo are BLOBs with separate size
            // columns that are not checked against the BLOB lengths.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataImage", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<byte[]>("Icon")
                        .HasColumnType("BLOB");

                    b.Property<long>("IconSize")
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Logo")
                        .HasColumnType("BLOB");

                    b.Property<long>("LogoSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255)
                        .HasColumnName("JalrotorDataImage_Name");

                    // SearchValue has its own plain column and index, so lookups by it do not need
                    // to read the image BLOBs.
                    b.Property<string>("SearchValue")
                        .HasColumnType("TEXT")
                        .HasMaxLength(450);

                    // The index is on JalrotorDataImage_Name.
                    b.HasIndex("Name");

                    b.HasIndex("SearchValue");

                    b.HasDiscriminator().HasValue("JalrotorDataImage");
                });

            // Organisation units share the JalrotorData table. Groups and users derive from this
            // type, so their rows also appear in queries for organisation units.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    // ActiveDirectoryObjektId keeps the plain column name here, while JalrotorRole
                    // maps its property of the same name to a prefixed column.
                    b.Property<Guid?>("ActiveDirectoryObjektId")
                        .HasColumnType("TEXT");

                    // This is prefixed because JalrotorActiveDirectoryProfile already owns an
                    // ActiveDirectoryProfileId column in the same table. Without the prefix the
                    // two properties would write into one column.
                    b.Property<Guid?>("ActiveDirectoryProfileId")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorOrganisationUnit_ActiveDirectoryProfileId");

                    b.Property<bool>("ActiveDirectorySync")
                        .HasColumnType("INTEGER");

                    // Color keeps the plain column, so JalrotorTag maps its own Color elsewhere.
                    b.Property<int>("Color")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorOrganisationUnit_EncryptionKeyType");

                    b.Property<byte[]>("Image")
                        .HasColumnType("BLOB");

                    // This index is on the prefixed column
                    // JalrotorOrganisationUnit_ActiveDirectoryProfileId.
                    b.HasIndex("ActiveDirectoryProfileId");

                    b.HasDiscriminator().HasValue("JalrotorOrganisationUnit");
                });

            // Roles share the JalrotorData table. Every role property that collides with another
            // subtype's property goes to a JalrotorRole_ prefixed column.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<string>("ActiveDirectoryDomain")
                        .HasColumnType("TEXT")
                        .HasMaxLength(100)
                        .HasColumnName("JalrotorRole_ActiveDirectoryDomain");

                    b.Property<Guid?>("ActiveDirectoryObjektId")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorRole_ActiveDirectoryObjektId");

                    b.Property<Guid?>("ActiveDirectoryProfileId")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorRole_ActiveDirectoryProfileId");

                    b.Property<bool>("ActiveDirectorySync")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorRole_ActiveDirectorySync");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorRole_EncryptionKeyType");

                    // RoleDescription and RoleName are unique to roles, so they keep plain column
                    // names.
                    b.Property<string>("RoleDescription")
                        .HasColumnType("TEXT");

                    b.Property<string>("RoleName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.HasIndex("ActiveDirectoryProfileId");

                    b.HasDiscriminator().HasValue("JalrotorRole");
                });

            // Seals share the JalrotorData table. Their keys live in JalrotorSealKey and are
            // removed when the seal is deleted.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<bool>("AllowMultiBreak")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BreakRunTime")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorSeal_Description");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorSeal_EncryptionKeyType");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255)
                        .HasColumnName("JalrotorSeal_Name");

                    // ReleaseRequiredAll, ReleaseRunTime and RequiredReleases are independent
                    // columns. The schema does not check RequiredReleases against the number of
                    // keys on the seal.
                    b.Property<bool>("ReleaseRequiredAll")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ReleaseRunTime")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RequiredReleases")
                        .HasColumnType("INTEGER");

                    b.HasDiscriminator().HasValue("JalrotorSeal");
                });

            // Server keys share the JalrotorData table. Active directory profiles can point at one
            // through ServerKeyId.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorServerKey_EncryptionKeyType");

                    b.Property<int>("KeyType")
                        .HasColumnType("INTEGER");

                    // The server key Name has a declared maximum of 250, unlike the 255 used for
                    // other subtype names. As with the others, SQLite does not enforce it.
                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(250)
                        .HasColumnName("JalrotorServerKey_Name");

                    // The index is on JalrotorServerKey_Name, which is limited to 250.
                    b.HasIndex("Name");

                    b.HasDiscriminator().HasValue("JalrotorServerKey");
                });

            // Tags share the JalrotorData table. Data tags, tag templates and usage counters all
            // refer to tag rows here.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData");

                    // Tag's Color is prefixed because JalrotorOrganisationUnit already uses the
                    // plain Color column.
                    b.Property<int>("Color")
                        .HasColumnType("INTEGER")
                        .HasColumnName("JalrotorTag_Color");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorTag_Description");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255)
                        .HasColumnName("JalrotorTag_Name");

                    // SystemTag is a plain flag with no index or constraint.
                    b.Property<bool>("SystemTag")
                        .HasColumnType("INTEGER");

                    // The index is on JalrotorTag_Name.
                    b.HasIndex("Name");

                    b.HasDiscriminator().HasValue("JalrotorTag");
                });

            // Boolean options use their own ValueBoolean column and discriminator value 2.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionBoolean", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    // ValueBoolean is a non-nullable bool on the type, but rows of other option
                    // types leave this column empty. The column therefore has to accept null.
                    b.Property<bool>("ValueBoolean")
                        .HasColumnType("INTEGER");

                    b.HasDiscriminator().HasValue(2);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDateTime", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    b.Property<DateTime>("ValueDateTimeUtc")
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue(1);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDouble", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    b.Property<double>("ValueDouble")
                        .HasColumnType("REAL");

                    b.HasDiscriminator().HasValue(8);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionFile", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    // File, folder, list, password and string options all write to the single
                    // ValueString column. Only the row's Type decides which property that text is
                    // read into.
                    b.Property<string>("ValueFilePath")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(4);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionFolder", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    b.Property<string>("ValueFolderPath")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(5);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionGlobalEncrypted", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    b.Property<byte[]>("ValueEncrypted")
                        .HasColumnType("BLOB")
                        .HasColumnName("ValueEncrypted");

                    b.HasDiscriminator().HasValue(12);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionInteger", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    // ValueInteger and the time option's ValueTime both use the ValueInt column.
                    // For example, a row with Type 7 reads ValueInt as ValueInteger, and a row
                    // with Type 6 reads it as ValueTime.
                    b.Property<int>("ValueInteger")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueInt");

                    b.HasDiscriminator().HasValue(7);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionList", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    // ValueItems holds the list entries in one TEXT column, and the selected entry
                    // goes to ValueString.
                    b.Property<string>("ValueItems")
                        .HasColumnType("TEXT");

                    b.Property<string>("ValueSelectedItem")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(3);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionPassword", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    // The encrypted password is stored as text in ValueString, the same column
                    // plain string options use. Only the Type value of 9 tells them apart.
                    b.Property<string>("EncryptedPassword")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(9);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionString", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    b.Property<string>("ValueString")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    // String options use discriminator 0. The signed option derives from this type
                    // and also reads ValueString.
                    b.HasDiscriminator().HasValue(0);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionTime", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption");

                    b.Property<int>("ValueTime")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueInt");

                    b.HasDiscriminator().HasValue(6);
                });

            // Organisation unit groups are a second level of the JalrotorData hierarchy, under
            // JalrotorOrganisationUnit.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnitGroup", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit");

                    // The group's ActiveDirectoryDomain keeps the plain column name, while the
                    // role and user versions of this property use prefixed columns.
                    b.Property<string>("ActiveDirectoryDomain")
                        .HasColumnType("TEXT")
                        .HasMaxLength(100);

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorOrganisationUnitGroup_Description");

                    b.Property<string>("GroupName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255);

                    // Group rows are returned by queries for JalrotorOrganisationUnit too.
                    b.HasDiscriminator().HasValue("JalrotorOrganisationUnitGroup");
                });

            // Users are stored in the shared JalrotorData table under JalrotorOrganisationUnit.
            // Most of their contact fields are unique to this type and keep plain column names.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnitUser", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit");

                    b.Property<string>("ActiveDirectoryDomain")
                        .HasColumnType("TEXT")
                        .HasMaxLength(100)
                        .HasColumnName("JalrotorOrganisationUnitUser_ActiveDirectoryDomain");

                    // CheckHash and UserSalt are BLOBs. The schema stores the bytes without
                    // interpreting them.
                    b.Property<byte[]>("CheckHash")
                        .HasColumnType("BLOB");

                    b.Property<string>("Country")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("JalrotorOrganisationUnitUser_Description");

                    b.Property<string>("FirstName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<bool>("HasToChangePasswordOnNextLogin")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Initials")
                        .HasColumnType("TEXT")
                        .HasMaxLength(5);

                    b.Property<string>("Language")
                        .HasColumnType("TEXT")
                        .HasMaxLength(10);

                    b.Property<DateTime?>("LastLoginUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    // LastPasswordChangeUtc is non-nullable on the type, but the shared column
                    // must accept null for rows of other subtypes.
                    b.Property<DateTime>("LastPasswordChangeUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("Mail")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255);

                    b.Property<string>("Mobilephone")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("Office")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("Phone")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("Place")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("Province")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<bool>("RestrictiveUser")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Street")
                        .HasColumnType("TEXT")
                        .HasMaxLength(200);

                    // UserName is prefixed because JalrotorActiveDirectoryProfile already maps a
                    // plain UserName column with its own length of 50.
                    b.Property<string>("UserName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50)
                        .HasColumnName("JalrotorOrganisationUnitUser_UserName");

                    b.Property<byte[]>("UserSalt")
                        .HasColumnType("BLOB");

                    b.Property<int>("UserType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ZipCode")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    // User rows are returned by queries for JalrotorOrganisationUnit too.
                    b.HasDiscriminator().HasValue("JalrotorOrganisationUnitUser");
                });

            // Extended doubles derive from JalrotorOptionDouble, so they read ValueDouble and add
            // min and max columns. A query for JalrotorOptionDouble returns rows with Type 8 and
            // 11.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDoubleExt", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionDouble");

                    b.Property<double>("ValueDoubleMax")
                        .HasColumnType("REAL")
                        .HasColumnName("ValueDoubleMax");

                    b.Property<double>("ValueDoubleMin")
                        .HasColumnType("REAL")
                        .HasColumnName("ValueDoubleMin");

                    b.HasDiscriminator().HasValue(11);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionIntegerExt", b =>
                {
                    // Extended integers derive from JalrotorOptionInteger. They keep ValueInt for
                    // the value and add ValueIntMin and ValueIntMax, and they are returned by
                    // queries for the integer option type as well.
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionInteger");

                    b.Property<int>("ValueMaxInteger")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueIntMax");

                    b.Property<int>("ValueMinInteger")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueIntMin");

                    b.HasDiscriminator().HasValue(10);
                });

            // Signed options derive from JalrotorOptionString, so they keep the text in
            // ValueString and add a Signature BLOB. The schema does not check the signature
            // against the text.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionSigned", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOptionString");

                    b.Property<byte[]>("Signature")
                        .HasColumnType("BLOB")
                        .HasColumnName("Signature");

                    b.HasDiscriminator().HasValue(13);
                });

            // With ContainerId as both key and foreign key, a container has at most one credential
            // check. Deleting the container deletes its check through the cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorCredentialCheck", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", "Container")
                        .WithOne("CredentialCheck")
                        .HasForeignKey("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorCredentialCheck", "ContainerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // No delete behaviour is given for this optional link, so EF's default for optional
            // relationships applies. Tracked dependents get ChangedOrganisationUnitId set to null,
            // and the database takes no cascading action.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "ChangedOrganisationUnit")
                        .WithMany()
                        .HasForeignKey("ChangedOrganisationUnitId");
                });

            // Each subtype collection named ParentDataBindings is keyed on DataId. For a given
            // row, it lists the bindings in which that row is the child, that is, its parents.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataBinding", b =>
                {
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

                    // DataId is the foreign key in a dozen relationships: one to JalrotorData and
                    // one to each subtype's collection. The explicit constraint name gives this
                    // relationship a name distinct from the others that target the same table and
                    // column.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_JalrotorDataBinding_JalrotorData_DataId1");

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

                    // Each ChildDataBindings collection is keyed on ParentDataId. It lists the
                    // bindings in which that row is the parent. Deleting a row cascades to
                    // bindings on either side.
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

                    // The ParentData navigation on the base type also uses ParentDataId, with its
                    // own constraint name. SQLite accepts several cascading foreign keys on the
                    // same column.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "ParentData")
                        .WithMany()
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_JalrotorDataBinding_JalrotorData_ParentDataId1");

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

            // Every subtype exposes its rights through a DataRights collection keyed on DataId, in
            // addition to the base Data navigation. All of them cascade, so deleting any data row
            // removes the rights granted on it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRight", b =>
                {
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
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_JalrotorDataRight_JalrotorData_DataId1");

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

                    // Rights also cascade from the legitimate side. Deleting the JalrotorData row
                    // that holds a right removes that right as well, not only rights on deleted
                    // data.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The seal link is optional and has no delete behaviour given. Deleting a seal
                    // through EF clears SealId on tracked rights rather than deleting them.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", "Seal")
                        .WithMany()
                        .HasForeignKey("SealId");
                });

            // All four links of a right template are required and cascade. Deleting the data, the
            // legitimate, the target or the template group removes the template row.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataRightTemplate", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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

            // Deleting a data row removes its tag links through DataTags. Deleting a tag removes
            // them through Tag.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTag", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", null)
                        .WithMany("DataTags")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The organisation unit on a data tag is optional, with no cascade, so
                    // removing the unit does not remove the tag link.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId");

                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", "Tag")
                        .WithMany()
                        .HasForeignKey("TagId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Tag templates cascade from their data, target and template group. Deleting an
            // organisation unit cascades to its template groups and from there to these templates.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDataTagTemplate", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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
                    // Logbook entries are required to point at a JalrotorData row and are deleted
                    // with it, so the audit trail for a data item does not outlive the item here.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", null)
                        .WithMany("LogbookEntries")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The organisation unit on a logbook entry is optional and does not cascade.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId");
                });

            // An option's link to JalrotorData is optional and has no delete behaviour given.
            // Deleting the data row through EF clears DataId on tracked options instead of
            // removing them.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOption", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId");
                });

            // A seal key is removed when its legitimate row is deleted.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKey", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a seal removes its keys through Keys, and each key removal cascades
                    // on to its releases.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSeal", "Seal")
                        .WithMany("Keys")
                        .HasForeignKey("SealId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The legitimate, release and seal key links are all required and cascade. A release
            // row disappears if any one of the three rows it names is deleted.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKeyRelease", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Release points at any JalrotorData row and cascades, so deleting that row
                    // removes the release records referring to it.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorData", "Release")
                        .WithMany()
                        .HasForeignKey("ReleaseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // For example, deleting one seal with two keys, each holding three releases,
                    // removes the two keys and all six releases.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorSealKey", "SealKey")
                        .WithMany("KeyReleases")
                        .HasForeignKey("SealKeyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A usage counter is removed when either its organisation unit or its tag is deleted.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTagFilterUsageCount", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTag", "Tag")
                        .WithMany()
                        .HasForeignKey("TagId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Template groups are owned by an organisation unit and removed with it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The parent link is optional and does not cascade. Deleting a parent group
                    // through EF clears ParentGroupId on tracked child groups, which then become
                    // top-level.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorTemplateGroup", "ParentGroup")
                        .WithMany()
                        .HasForeignKey("ParentGroupId");
                });

            // Both profile links are optional and do not cascade. Deleting the master key user or
            // the server key clears the reference on tracked profiles.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnitUser", "MasterKeyUser")
                        .WithMany()
                        .HasForeignKey("MasterKeyUserId");

                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorServerKey", "ServerKey")
                        .WithMany()
                        .HasForeignKey("ServerKeyId");
                });

            // The base container link is a self-reference within the shared table and does not
            // cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", "BaseContainer")
                        .WithMany()
                        .HasForeignKey("BaseContainerId");

                    // DocumentDataId links to JalrotorDocumentData in its own table, so large
                    // document blobs stay out of the shared data table.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorDocumentData", "DocumentData")
                        .WithMany()
                        .HasForeignKey("DocumentDataId");
                });

            // An item can name a base item and a policy, both optional and without cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainerItem", "BaseContainerItem")
                        .WithMany()
                        .HasForeignKey("BaseContainerItemId");

                    // Items is the one required, cascading link here. Deleting a container removes
                    // all of its items, and through them their bindings, rights, tags and logbook
                    // entries.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorContainer", "Container")
                        .WithMany("Items")
                        .HasForeignKey("ContainerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a policy through EF clears PolicyId on tracked items. It does not
                    // delete them.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorPolicy", "Policy")
                        .WithMany()
                        .HasForeignKey("PolicyId");
                });

            // The organisation unit's profile link uses its prefixed ActiveDirectoryProfileId
            // column and does not cascade. Group and user rows inherit it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", "ActiveDirectoryProfile")
                        .WithMany()
                        .HasForeignKey("ActiveDirectoryProfileId");
                });

            // A role's profile link uses the JalrotorRole_ActiveDirectoryProfileId column.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorRole", b =>
                {
                    // The link is optional and does not cascade. Because profiles and roles share
                    // the JalrotorData table, this foreign key points back into the table it sits
                    // in.
                    b.HasOne("OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorActiveDirectoryProfile", "ActiveDirectoryProfile")
                        .WithMany()
                        .HasForeignKey("ActiveDirectoryProfileId");
                });
#pragma warning restore 612, 618
        }
    }
}
