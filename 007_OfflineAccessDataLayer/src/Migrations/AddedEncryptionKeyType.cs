/*
 * Adds six nullable integer encryption-key-type columns to the shared MtoData table, and records
 * the full model that results from that step. Entity Framework runs Up when this migration is
 * applied and Down when it is rolled back; both touch only those six columns and leave every other
 * table, index and row alone. BuildTargetModel issues no SQL. It rebuilds, in code, the whole
 * model this migration leads to: sixteen entity roots, the MtoData and MtoOption
 * table-per-hierarchy families, and the relationships and cascade rules between them. That model
 * is also what EF compares against when it works with this step.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    /// <summary>
    /// Ties the migration to MobileDbContext, so the migrator only picks it up for that context.
    /// The id string is what EF writes to its migrations history table once Up has run, and EF
    /// applies pending migrations in id order. Renaming the id would make an already updated
    /// database look as if this step were still pending, and Up would then try to add columns that
    /// already exist.
    /// </summary>
    [DbContext(typeof(MobileDbContext))]
    [Migration("20220705103252_AddedEncryptionKeyType")]
    public class AddedEncryptionKeyType : Migration
    {
        /// <summary>
        /// Runs once per database, after every migration whose id sorts before this one. It only
        /// adds columns. It creates no index and copies no data, so it is cheap even on a large
        /// MtoData table, and no existing value changes.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All six columns go into the one MtoData table, because MtoContainer,
            // MtoContainerItem, JalrotorOrganisationUnit, MtoRole, MtoSeal and MtoServerKey are stored
            // there together and told apart by the Discriminator column. The plain name belongs to
            // MtoContainer, and the others carry their type prefix, as the HasColumnName calls in
            // BuildTargetModel record. Each column must be nullable. SQLite's ADD COLUMN fills
            // existing rows with the column default, and with no default a NOT NULL column cannot
            // be added. Rows of types without the property, such as MtoTag rows, also leave it
            // empty.
            migrationBuilder.AddColumn<int>(
                name: "EncryptionKeyType",
                table: "MtoData",
                nullable: true);

            // Each name passed here must match the column name that the model maps the property
            // to. EF builds its SQL from the mapped name, so if the two drift apart, reads and
            // writes of that property refer to a column the database does not have.
            migrationBuilder.AddColumn<int>(
                name: "MtoContainerItem_EncryptionKeyType",
                table: "MtoData",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "JalrotorOrganisationUnit_EncryptionKeyType",
                table: "MtoData",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MtoRole_EncryptionKeyType",
                table: "MtoData",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MtoSeal_EncryptionKeyType",
                table: "MtoData",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MtoServerKey_EncryptionKeyType",
                table: "MtoData",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping the same six columns. The drops do not depend on each other, so
        /// their order carries no meaning. Any key-type values written since Up ran are lost, and
        /// reapplying Up brings the columns back empty.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the plain EncryptionKeyType column removes the values that MtoContainer
            // rows map to it. The other five drops affect only the rows of their own types.
            migrationBuilder.DropColumn(
                name: "EncryptionKeyType",
                table: "MtoData");

            migrationBuilder.DropColumn(
                name: "MtoContainerItem_EncryptionKeyType",
                table: "MtoData");

            migrationBuilder.DropColumn(
                name: "JalrotorOrganisationUnit_EncryptionKeyType",
                table: "MtoData");

            migrationBuilder.DropColumn(
                name: "MtoRole_EncryptionKeyType",
                table: "MtoData");

            migrationBuilder.DropColumn(
                name: "MtoSeal_EncryptionKeyType",
                table: "MtoData");

            migrationBuilder.DropColumn(
                name: "MtoServerKey_EncryptionKeyType",
                table: "MtoData");
        }

        /// <summary>
        /// Describes the complete model as it stands once this migration has been applied. EF reads
        /// it as the migration's target model, and nothing here runs against the database. Entity
        /// types are first declared with their properties, keys and indexes; the later Entity calls
        /// for the same type names only add relationships, and EF merges them into the earlier
        /// declarations.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the version of the EF Core tooling that produced this model. It is metadata
            // only and does not change the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.8");

            // The key of this entity, ContainerId, is also its foreign key to MtoContainer, as the
            // relationship declared further down shows. Each container therefore has at most one
            // credential-check row, and that row shares the container's Id. Deleting the container
            // cascades to it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoCredentialCheck", b =>
                {
                    // Guid properties map to TEXT columns throughout this model. Key lookups and
                    // joins compare the stored text form of the Guid.
                    b.Property<Guid>("ContainerId")
                        .HasColumnType("TEXT");

                    // The group ExistsOnServer, HadErrorWhileSyncToServer, HasLocalChanges,
                    // IsDeleted, LastSyncToServerError and RequireResync recurs on most entities
                    // below. MtoDiscoveredRemapping, MtoSealKey and MtoTagFilterUsageCount carry
                    // only ExistsOnServer, HasLocalChanges and IsDeleted of it. Bools map to
                    // INTEGER columns.
                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HadErrorWhileSyncToServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    // A nullable DateTime maps to a nullable TEXT column. A row that has never
                    // been checked stores null rather than a sentinel date.
                    b.Property<DateTime?>("LastCheckUtc")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastError")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastSyncToServerError")
                        .HasColumnType("TEXT");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    // Stored as a plain int. No check constraint or enum mapping appears in the
                    // model, so the database accepts any integer here.
                    b.Property<int>("Result")
                        .HasColumnType("INTEGER");

                    // TimeStampUtc is a required string here and on most entities, not a DateTime.
                    // Only MtoDataTag, MtoDataTagTemplate and none of the others declare it as
                    // DateTime. IsRequired makes the column NOT NULL, so saving a row whose
                    // timestamp is null fails.
                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("ContainerId");

                    b.ToTable("MtoCredentialCheck");
                });

            // Root of a table-per-hierarchy mapping. MtoData, and every type declared below whose
            // base chain leads to MtoData, is stored in this one table. Properties declared here
            // exist for every row. Properties added by subtypes become columns that are nullable
            // in the table even when the property is a non-nullable bool or int, because rows of
            // other types leave them empty.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoData", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // An optional link from any row in this table to an MtoOrganisationUnit row,
                    // which lives in this same table. It is indexed below, and the relationship
                    // declared further down has no cascade.
                    b.Property<Guid?>("ChangedOrganisationUnitId")
                        .HasColumnType("TEXT");

                    // Declared on the root, but its index is declared in the MtoContainer block.
                    // That index is an ordinary index on the shared table, so it covers the rows
                    // of every type.
                    b.Property<int>("DataStates")
                        .HasColumnType("INTEGER");

                    // EF reads this column to decide which class to build for each row. For
                    // example, a row holding "MtoSeal" loads as MtoSeal, and only then are the
                    // MtoSeal-prefixed columns read. Because it is required, every row must carry
                    // a value, and EF fills it in from the entity's type on insert.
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

                    // Stored as a BLOB. The byte array is written as is, with no length limit in
                    // the model.
                    b.Property<byte[]>("PublicKey")
                        .HasColumnType("BLOB");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("RightTemplateGroupId")
                        .HasColumnType("TEXT");

                    // The string timestamp of the root. It is indexed through the MtoContainer
                    // block together with DataStates.
                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ValidTimeStampUtc")
                        .HasColumnType("TEXT");

                    // Id is the key of the whole hierarchy, so each Guid is unique across every
                    // type in the table: a container and a tag can never share an Id. This is what
                    // lets the binding, right, tag and logbook tables point at a row of any type
                    // through a single DataId column.
                    b.HasKey("Id");

                    b.HasIndex("ChangedOrganisationUnitId");

                    b.ToTable("MtoData");

                    // Plain MtoData rows store "MtoData". Each subtype below calls
                    // HasDiscriminator().HasValue with its own type name. EF rejects a model in
                    // which two types in one hierarchy share a value.
                    b.HasDiscriminator<string>("Discriminator").HasValue("MtoData");
                });

            // Links two rows of the MtoData table, DataId and ParentDataId, which the
            // relationships declared later both point at. The composite key allows one row per
            // ordered pair. Binding A to parent B twice violates the key, while the pairs (A,B)
            // and (B,A) are separate rows.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataBinding", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ParentDataId")
                        .HasColumnType("TEXT");

                    // DataType and ParentDataType store the type of each end as an int next to the
                    // ids. The model does not tie them to the Discriminator column, so they stay
                    // consistent only if the writing code sets them to match.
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

                    // The key order puts DataId first. A lookup by ParentDataId alone relies on
                    // the separate index declared below.
                    b.HasKey("DataId", "ParentDataId");

                    b.HasIndex("DataId");

                    b.HasIndex("ParentDataId");

                    b.ToTable("MtoDataBinding");
                });

            // Grants a legitimate, which is any MtoData row, rights on a data row. The composite
            // key allows one right row per data/legitimate pair, so a second row for the same pair
            // violates the key. Both ends cascade on delete.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataRight", b =>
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

                    // An int column with its own index, declared below. The model puts no
                    // uniqueness on it, so several rows may hold the same value.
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

                    // An optional byte array. A null value stores NULL, which is distinct from an
                    // empty array.
                    b.Property<byte[]>("RightKey")
                        .HasColumnType("BLOB");

                    // Stored as a single int and indexed. The model does not say how the value is
                    // composed.
                    b.Property<int>("Rights")
                        .HasColumnType("INTEGER");

                    // Optional. A right without a seal stores NULL here, and the Seal relationship
                    // declared later has no cascade.
                    b.Property<Guid?>("SealId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("SecuredData")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // ValidFromUtc and ValidToUtc are both optional. The model does not require
                    // ValidFromUtc to lie before ValidToUtc; only the writing code can keep that
                    // order.
                    b.Property<DateTime?>("ValidFromUtc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ValidToUtc")
                        .HasColumnType("TEXT");

                    // The pair DataId and LegitimateId identifies a right. Changing either part
                    // gives the row a new identity rather than editing the old one.
                    b.HasKey("DataId", "LegitimateId");

                    b.HasIndex("DataId");

                    // The indexes here each cover a single column; none is composite. A query
                    // filtering on both ValidFromUtc and ValidToUtc gets no combined index from
                    // this model.
                    b.HasIndex("HashCode");

                    b.HasIndex("LegitimateId");

                    b.HasIndex("Rights");

                    b.HasIndex("SealId");

                    b.HasIndex("ValidFromUtc");

                    b.HasIndex("ValidToUtc");

                    b.ToTable("MtoDataRight");
                });

            // Template rights per template group. The five-part key allows one row per data,
            // legitimate, target, group and data-type combination. All four foreign keys are
            // required and cascade, so deleting any referenced row or the group removes the
            // template rows that point at it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataRightTemplate", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("LegitimateId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TargetId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TemplateGroupId")
                        .HasColumnType("TEXT");

                    // The property is named DataTypeInDb, but the column is named DataType.
                    // Queries in C# use DataTypeInDb while SQL sees DataType. Because it is part
                    // of the key, the same data, legitimate, target and group may appear once per
                    // distinct data-type value.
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

                    // The key order starts with DataId, so lookups by DataId can use the key. The
                    // separate indexes below serve LegitimateId, TargetId and TemplateGroupId on
                    // their own.
                    b.HasKey("DataId", "LegitimateId", "TargetId", "TemplateGroupId", "DataTypeInDb");

                    b.HasIndex("LegitimateId");

                    b.HasIndex("TargetId");

                    b.HasIndex("TemplateGroupId");

                    b.ToTable("MtoDataRightTemplate");
                });

            // Unlike the binding and right tables, a tag assignment has its own Guid key. The key
            // therefore does not stop the same DataId and TagId from appearing in two rows; only
            // the writing code can prevent that.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataTag", b =>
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

                    // Optional organisation unit for the assignment. The relationship declared
                    // later has no cascade, so deleting that unit does not remove the tag rows.
                    b.Property<Guid?>("OrganisationUnitId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("RequireResync")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("TagId")
                        .HasColumnType("TEXT");

                    // Declared as DateTime here, and not as a string as on most other entities.
                    // Reading and comparing it goes through EF's DateTime handling rather than
                    // plain string values.
                    b.Property<DateTime>("TimeStampUtc")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("DataId");

                    b.HasIndex("OrganisationUnitId");

                    b.HasIndex("TagId");

                    b.ToTable("MtoDataTag");
                });

            // The tag counterpart of MtoDataRightTemplate. It has no legitimate, so its key has
            // four parts, and each row carries the tag ids of one template combination in
            // SerializedTagIds.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataTagTemplate", b =>
                {
                    b.Property<Guid>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TargetId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TemplateGroupId")
                        .HasColumnType("TEXT");

                    // Maps to a column named DataType, as in MtoDataRightTemplate, and it is part
                    // of the key.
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

                    // An optional free-text column. The model gives it no length or format, so
                    // parsing it is left entirely to the code that reads it.
                    b.Property<string>("SerializedTagIds")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("TimeStampUtc")
                        .HasColumnType("TEXT");

                    // The four-part key allows one row per data, target, group and data-type
                    // combination. Adding another tag to an existing combination therefore has to
                    // change SerializedTagIds in that row rather than insert a new one.
                    b.HasKey("DataId", "TargetId", "TemplateGroupId", "DataTypeInDb");

                    b.HasIndex("TargetId");

                    b.HasIndex("TemplateGroupId");

                    b.ToTable("MtoDataTagTemplate");
                });

            // Keyed by the pair DiscoveredItemName and DiscoveredType, so the same name may appear
            // once per discovered type. As key columns, both are NOT NULL even though the name is
            // a string. This entity lacks the sync-error and resync columns that most others have.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDiscoveredRemapping", b =>
                {
                    // The length limit is model metadata. The TEXT column it maps to carries no
                    // length, so nothing in this migration rejects longer names.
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

                    // The string part comes first in the key, so a lookup by name alone can use
                    // the key, while a lookup by type alone cannot.
                    b.HasKey("DiscoveredItemName", "DiscoveredType");

                    b.ToTable("MtoDiscoveredRemapping");
                });

            // Stores document bytes in their own table. MtoContainer points here through the
            // optional DocumentDataId, so a container row stays small, and its BLOB is read only
            // when this entity is queried.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDocumentData", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // The full document as one BLOB. The whole array is read whenever this column
                    // is selected.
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

                    b.ToTable("MtoDocumentData");
                });

            // One entry per logged event. DataId is required and cascades, so deleting a data row
            // deletes its logbook entries with it. The optional OrganisationUnitId does not
            // cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoLogbook", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // The client columns carry maximum lengths that are metadata only here, since
                    // they map to plain TEXT columns without a length.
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

                    // Optional, unlike the required DataId, so an entry can record an event
                    // without a data type.
                    b.Property<int?>("DataType")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HadErrorWhileSyncToServer")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLocalChanges")
                        .HasColumnType("INTEGER");

                    // An int with no index in this entity. It is not unique, and rows may repeat
                    // it.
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

                    b.ToTable("MtoLogbook");
                });

            // A second table-per-hierarchy root with its own table. Here the discriminator is the
            // int property Type and not a string column. Every MtoOption subtype declared below
            // shares this table, and several of them map different properties onto the same
            // column.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOption", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // Category and Name carry length limits of 500 and 450 in the model. Neither
                    // is indexed, and neither is part of a key.
                    b.Property<string>("Category")
                        .HasColumnType("TEXT")
                        .HasMaxLength(500);

                    // Optional link to any MtoData row. A null value means the option belongs to
                    // no data row. The relationship declared later does not cascade.
                    b.Property<Guid?>("DataId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ExistsOnServer")
                        .HasColumnType("INTEGER");

                    // An int property named Group. It maps to a column of the same name, which is
                    // an SQL keyword, so EF's generated SQL quotes it.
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

                    // This ordinary int property also serves as the discriminator declared below.
                    // Its value decides the class EF builds for each row, so writing an arbitrary
                    // number here changes how the row loads.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("DataId");

                    b.ToTable("MtoOption");

                    // Plain MtoOption rows use 14, and the subtypes use 0 to 13, one value each. A
                    // row with Type 7 loads as MtoOptionInteger, and a row with Type 13 loads as
                    // MtoOptionSigned. A value with no mapped type cannot be materialised as any
                    // of these classes.
                    b.HasDiscriminator<int>("Type").HasValue(14);
                });

            // One password policy per row. MtoContainerItem refers to it through the optional
            // PolicyId. Apart from Id and TimeStampUtc, every rule column is optional text or a
            // plain bool or int.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoPolicy", b =>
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

                    // The property and column are both spelled PasswordLenght. Any query or raw
                    // SQL must use that exact name.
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

                    b.ToTable("MtoPolicy");
                });

            // A seal key held by one legitimate for one seal. Both foreign keys are required and
            // cascade. SealId and LegitimateId have only separate indexes and no unique combined
            // key, so the same legitimate may hold several keys for one seal.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoSealKey", b =>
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

                    // An int, not a bool. The model sets no range on it.
                    b.Property<int>("Required")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("SealId")
                        .HasColumnType("TEXT");

                    // The key material as an optional BLOB. Deleting the seal or the legitimate
                    // cascades to this row and removes it.
                    b.Property<byte[]>("SealKey")
                        .HasColumnType("BLOB");

                    b.Property<string>("TimeStampUtc")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("LegitimateId");

                    b.HasIndex("SealId");

                    b.ToTable("MtoSealKey");
                });

            // A release recorded against one seal key. It points at the key through SealKeyId, and
            // at two MtoData rows through LegitimateId and ReleaseId. All three links are required
            // and cascade, so removing any of them removes the release.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoSealKeyRelease", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("BreakDescription")
                        .HasColumnType("TEXT");

                    // The break and reaction timestamps are optional, while RequestTimeStampUtc is
                    // required. A release therefore always has a request time, and the other two
                    // stay null until set.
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

                    // A BLOB stored per release. It is copied into this row and not referenced
                    // through MtoSealKey, so it remains after the key's SealKey column changes.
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

                    b.ToTable("MtoSealKeyRelease");
                });

            // One usage counter per tag and organisation unit. The composite key allows exactly
            // one row per pair, so counting a new use has to update that row rather than insert
            // another. Deleting the tag or the unit cascades to the counter.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoTagFilterUsageCount", b =>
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

                    // A plain int counter. The model sets no bound on it and no default value.
                    b.Property<int>("UsagesCount")
                        .HasColumnType("INTEGER");

                    b.HasKey("TagId", "OrganisationUnitId");

                    b.HasIndex("OrganisationUnitId");

                    b.ToTable("MtoTagFilterUsageCount");
                });

            // Template groups belong to an organisation unit and can nest through ParentGroupId.
            // The owner link cascades. The parent link is optional and has no cascade, so deleting
            // a parent group leaves its children pointing at a removed id unless the code clears
            // them.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoTemplateGroup", b =>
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

                    // A null value marks a top-level group. The model does not prevent cycles, so
                    // a group may end up with itself as an ancestor.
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

                    b.ToTable("MtoTemplateGroup");
                });

            // A subtype stored in the MtoData table. The properties it declares without
            // HasColumnName take the plain column names Description, Name and
            // ActiveDirectoryProfileId. That is why other subtypes with properties of the same
            // names map them to type-prefixed columns.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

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

                    b.Property<bool>("MasterKeyModus")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("MasterKeyUserId")
                        .HasColumnType("TEXT");

                    // This Name is the one that owns the plain Name column, with its limit of 50.
                    // Names of the other subtypes are stored in columns such as MtoContainer_Name.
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

                    // Stored as a BLOB and not as text. The model does not say how the bytes are
                    // produced.
                    b.Property<byte[]>("UserPassword")
                        .HasColumnType("BLOB");

                    // A free-text column. Any structure it has is set by the code that writes it.
                    b.Property<string>("ValueMasterKeyAdditionalLegitimates")
                        .HasColumnType("TEXT");

                    b.HasIndex("MasterKeyUserId");

                    b.HasIndex("ServerKeyId");

                    b.HasDiscriminator().HasValue("MtoActiveDirectoryProfile");
                });

            // An application subtype in the MtoData table. Its Description and Name properties are
            // mapped to prefixed columns so that they do not collide with
            // MtoActiveDirectoryProfile's plain ones.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoApplication", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<string>("ApplicationSettings")
                        .HasColumnType("TEXT");

                    b.Property<int>("ApplicationType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoApplication_Description");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoApplication_Name")
                        .HasMaxLength(255);

                    // An index is declared on the property and not on the column, so this builds
                    // an index on the MtoApplication_Name column.
                    b.HasIndex("Name");

                    b.HasDiscriminator().HasValue("MtoApplication");
                });

            // The container subtype. It owns the plain EncryptionKeyType column, links optionally
            // to a base container and to MtoDocumentData, and owns the Items of MtoContainerItem
            // and the one optional MtoCredentialCheck, both of which cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<Guid?>("BaseContainerId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ContainerInfoConfig")
                        .HasColumnType("TEXT");

                    b.Property<int>("ContainerType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoContainer_Description");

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

                    // A long stored in a SQLite INTEGER column, which holds 64-bit values, so
                    // large sizes are not truncated.
                    b.Property<long>("DocumentSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DocumentType")
                        .HasColumnType("TEXT")
                        .HasMaxLength(10);

                    // With no HasColumnName, this property maps to the plain EncryptionKeyType
                    // column. It is an int?, matching the nullable column that Up adds, so
                    // containers that existed before this migration load with a null key type.
                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoContainer_Name")
                        .HasMaxLength(255);

                    b.HasIndex("BaseContainerId");

                    b.HasIndex("ContainerType");

                    // DataStates and TimeStampUtc belong to MtoData. Indexing them from this block
                    // creates ordinary indexes on the shared table, and those indexes cover the
                    // rows of every type in it.
                    b.HasIndex("DataStates");

                    b.HasIndex("DocumentDataId");

                    // Indexes the DocumentPath column, which has a limit of 450 in the model.
                    // Lookups by exact path can use this index.
                    b.HasIndex("DocumentPath");

                    // Resolves to the MtoContainer_Name column, because the index is declared on
                    // the property.
                    b.HasIndex("Name");

                    b.HasIndex("TimeStampUtc");

                    b.HasDiscriminator().HasValue("MtoContainer");
                });

            // An item of a container. ContainerId is required and cascades from MtoContainer. The
            // item also links optionally to a base item and to an MtoPolicy, neither of which
            // cascades. Its many Value* columns are mapped here, and which of them a row uses is
            // not fixed by the model.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoContainerItem", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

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

                    // Required, even though the column lives in the shared table where other types
                    // leave it empty. EF enforces the requirement only for MtoContainerItem rows,
                    // so the column itself stays nullable.
                    b.Property<Guid>("ContainerId")
                        .HasColumnType("TEXT");

                    b.Property<int>("ContainerItemDescHighlightType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ContainerItemType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoContainerItem_Description");

                    // Maps to the prefixed MtoContainerItem_EncryptionKeyType column. The value is
                    // an int?, so an item may have no key type.
                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoContainerItem_EncryptionKeyType");

                    b.Property<bool>("Mandatory")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MaxLength")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MinLength")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoContainerItem_Name")
                        .HasMaxLength(255);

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

                    // Limited to 450 in the model and indexed below, so exact-value lookups can
                    // use the index.
                    b.Property<string>("Value")
                        .HasColumnType("TEXT")
                        .HasMaxLength(450);

                    b.Property<bool?>("ValueBool")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("ValueDateUtc")
                        .HasColumnType("TEXT");

                    // A decimal maps to a TEXT column here. The value is stored as its text form,
                    // so ordering or comparing it inside SQL works on strings, not numbers.
                    b.Property<decimal?>("ValueDecimal")
                        .HasColumnType("TEXT");

                    b.Property<string>("ValueHash")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ValueInt")
                        .HasColumnType("INTEGER");

                    // The type name "ntext" is given as is. SQLite gives any declared type that
                    // contains "TEXT", in any case, text affinity, so values are stored as text.
                    b.Property<string>("ValueMemo")
                        .HasColumnType("ntext");

                    b.HasIndex("BaseContainerItemId");

                    b.HasIndex("ContainerId");

                    b.HasIndex("ContainerItemType");

                    b.HasIndex("Name");

                    b.HasIndex("PolicyId");

                    b.HasIndex("Position");

                    b.HasIndex("Value");

                    b.HasDiscriminator().HasValue("MtoContainerItem");
                });

            // An image subtype with an optional icon and logo BLOB, their sizes and an indexed
            // SearchValue. Its Name uses the prefixed MtoDataImage_Name column.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataImage", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<byte[]>("Icon")
                        .HasColumnType("BLOB");

                    // IconSize and LogoSize are stored next to the BLOBs. The model does not tie
                    // them to the actual lengths of the arrays.
                    b.Property<long>("IconSize")
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Logo")
                        .HasColumnType("BLOB");

                    b.Property<long>("LogoSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoDataImage_Name")
                        .HasMaxLength(255);

                    b.Property<string>("SearchValue")
                        .HasColumnType("TEXT")
                        .HasMaxLength(450);

                    b.HasIndex("Name");

                    b.HasIndex("SearchValue");

                    b.HasDiscriminator().HasValue("MtoDataImage");
                });

            // The base of MtoOrganisationUnitGroup and MtoOrganisationUnitUser, which are declared
            // further down. Rows of those two types are also organisation units, so every foreign
            // key targeting MtoOrganisationUnit accepts a group or a user Id.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<Guid?>("ActiveDirectoryObjektId")
                        .HasColumnType("TEXT");

                    // Prefixed, because MtoActiveDirectoryProfile already owns the plain
                    // ActiveDirectoryProfileId column. The index below is built on this prefixed
                    // column.
                    b.Property<Guid?>("ActiveDirectoryProfileId")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoOrganisationUnit_ActiveDirectoryProfileId");

                    b.Property<bool>("ActiveDirectorySync")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Color")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoOrganisationUnit_EncryptionKeyType");

                    b.Property<byte[]>("Image")
                        .HasColumnType("BLOB");

                    b.HasIndex("ActiveDirectoryProfileId");

                    b.HasDiscriminator().HasValue("MtoOrganisationUnit");
                });

            // A role subtype. Every property it shares a name with another subtype is prefixed,
            // while RoleDescription and RoleName have unique names and keep plain columns.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoRole", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<string>("ActiveDirectoryDomain")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoRole_ActiveDirectoryDomain")
                        .HasMaxLength(100);

                    b.Property<Guid?>("ActiveDirectoryObjektId")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoRole_ActiveDirectoryObjektId");

                    b.Property<Guid?>("ActiveDirectoryProfileId")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoRole_ActiveDirectoryProfileId");

                    b.Property<bool>("ActiveDirectorySync")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoRole_ActiveDirectorySync");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoRole_EncryptionKeyType");

                    b.Property<string>("RoleDescription")
                        .HasColumnType("TEXT");

                    b.Property<string>("RoleName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    // Indexes the MtoRole_ActiveDirectoryProfileId column, which is separate from
                    // the organisation unit's index on its own prefixed column.
                    b.HasIndex("ActiveDirectoryProfileId");

                    b.HasDiscriminator().HasValue("MtoRole");
                });

            // A seal subtype. It is referenced by MtoSealKey, whose required link cascades, and by
            // the optional Seal link of MtoDataRight, which does not.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoSeal", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<bool>("AllowMultiBreak")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BreakRunTime")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoSeal_Description");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoSeal_EncryptionKeyType");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoSeal_Name")
                        .HasMaxLength(255);

                    b.Property<bool>("ReleaseRequiredAll")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ReleaseRunTime")
                        .HasColumnType("INTEGER");

                    // RequiredReleases and ReleaseRequiredAll are stored independently. The model
                    // does not enforce that they agree with each other.
                    b.Property<int>("RequiredReleases")
                        .HasColumnType("INTEGER");

                    b.HasDiscriminator().HasValue("MtoSeal");
                });

            // A server key subtype. KeyType and EncryptionKeyType are separate int columns, and
            // only EncryptionKeyType is nullable.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoServerKey", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<int?>("EncryptionKeyType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoServerKey_EncryptionKeyType");

                    b.Property<int>("KeyType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoServerKey_Name")
                        .HasMaxLength(250);

                    b.HasIndex("Name");

                    b.HasDiscriminator().HasValue("MtoServerKey");
                });

            // A tag subtype. MtoDataTag and MtoTagFilterUsageCount refer to it, and both cascade
            // when the tag is deleted.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoTag", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoData");

                    b.Property<int>("Color")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MtoTag_Color");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoTag_Description");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoTag_Name")
                        .HasMaxLength(255);

                    b.Property<bool>("SystemTag")
                        .HasColumnType("INTEGER");

                    b.HasIndex("Name");

                    b.HasDiscriminator().HasValue("MtoTag");
                });

            // Each option subtype below adds its value property to the MtoOption table. Columns
            // that two subtypes share through HasColumnName hold different meanings, chosen by the
            // Type value of each row.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionBoolean", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    b.Property<bool>("ValueBoolean")
                        .HasColumnType("INTEGER");

                    b.HasDiscriminator().HasValue(2);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionDateTime", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    b.Property<DateTime>("ValueDateTimeUtc")
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue(1);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionDouble", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    b.Property<double>("ValueDouble")
                        .HasColumnType("REAL");

                    b.HasDiscriminator().HasValue(8);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionFile", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    // ValueFilePath writes into the shared ValueString column. The same column
                    // also holds the folder path, the selected list item, the encrypted password
                    // and the plain string of other subtypes.
                    b.Property<string>("ValueFilePath")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(4);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionFolder", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    b.Property<string>("ValueFolderPath")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(5);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionGlobalEncrypted", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    // A BLOB column used only by this subtype, under discriminator 12.
                    b.Property<byte[]>("ValueEncrypted")
                        .HasColumnType("BLOB")
                        .HasColumnName("ValueEncrypted");

                    b.HasDiscriminator().HasValue(12);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionInteger", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    // ValueInteger shares the ValueInt column with MtoOptionTime.ValueTime. A row
                    // with Type 7 reads the column as an integer, and a row with Type 6 reads it
                    // as a time.
                    b.Property<int>("ValueInteger")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueInt");

                    b.HasDiscriminator().HasValue(7);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionList", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    b.Property<string>("ValueItems")
                        .HasColumnType("TEXT");

                    // ValueItems has its own column, while the selected item is stored in the
                    // shared ValueString column.
                    b.Property<string>("ValueSelectedItem")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(3);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionPassword", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    // The encrypted password is stored as text in ValueString. Nothing in the
                    // column itself marks it as encrypted; only the Type value of 9 does.
                    b.Property<string>("EncryptedPassword")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(9);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionString", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    // Declares ValueString under its own name. The other subtypes that map to this
                    // column reuse it through HasColumnName.
                    b.Property<string>("ValueString")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValueString");

                    b.HasDiscriminator().HasValue(0);
                });

            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionTime", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOption");

                    // ValueTime is stored as an int in the shared ValueInt column.
                    b.Property<int>("ValueTime")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueInt");

                    b.HasDiscriminator().HasValue(6);
                });

            // A third level of the MtoData hierarchy: MtoData, then MtoOrganisationUnit, then this
            // type. Its rows carry the MtoOrganisationUnit columns as well as the ones declared
            // here.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnitGroup", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit");

                    // This type owns the plain ActiveDirectoryDomain column. MtoRole and
                    // MtoOrganisationUnitUser map their properties of that name to prefixed
                    // columns.
                    b.Property<string>("ActiveDirectoryDomain")
                        .HasColumnType("TEXT")
                        .HasMaxLength(100);

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoOrganisationUnitGroup_Description");

                    b.Property<string>("GroupName")
                        .HasColumnType("TEXT")
                        .HasMaxLength(255);

                    b.HasDiscriminator().HasValue("MtoOrganisationUnitGroup");
                });

            // The user subtype of MtoOrganisationUnit. Its profile, login and password-related
            // properties all live in the shared MtoData table as nullable columns.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnitUser", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit");

                    b.Property<string>("ActiveDirectoryDomain")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoOrganisationUnitUser_ActiveDirectoryDomain")
                        .HasMaxLength(100);

                    // CheckHash and UserSalt are BLOBs. The model only stores the bytes and does
                    // not say how they are produced.
                    b.Property<byte[]>("CheckHash")
                        .HasColumnType("BLOB");

                    b.Property<string>("Country")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.Property<string>("Description")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoOrganisationUnitUser_Description");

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

                    // A non-nullable DateTime. EF writes its default value for a user created
                    // without setting it, because the property cannot hold null.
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

                    b.Property<string>("UserName")
                        .HasColumnType("TEXT")
                        .HasColumnName("MtoOrganisationUnitUser_UserName")
                        .HasMaxLength(50);

                    b.Property<byte[]>("UserSalt")
                        .HasColumnType("BLOB");

                    b.Property<int>("UserType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ZipCode")
                        .HasColumnType("TEXT")
                        .HasMaxLength(50);

                    b.HasDiscriminator().HasValue("MtoOrganisationUnitUser");
                });

            // Extends MtoOptionDouble, so a row with Type 11 uses the ValueDouble column plus its
            // own ValueDoubleMin and ValueDoubleMax. The model does not enforce that min is less
            // than or equal to max.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionDoubleExt", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionDouble");

                    b.Property<double>("ValueDoubleMax")
                        .HasColumnType("REAL")
                        .HasColumnName("ValueDoubleMax");

                    b.Property<double>("ValueDoubleMin")
                        .HasColumnType("REAL")
                        .HasColumnName("ValueDoubleMin");

                    b.HasDiscriminator().HasValue(11);
                });

            // Extends MtoOptionInteger, so a row with Type 10 uses ValueInt together with
            // ValueIntMin and ValueIntMax.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionIntegerExt", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionInteger");

                    b.Property<int>("ValueMaxInteger")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueIntMax");

                    b.Property<int>("ValueMinInteger")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ValueIntMin");

                    b.HasDiscriminator().HasValue(10);
                });

            // Extends MtoOptionString. A row with Type 13 keeps its text in ValueString and adds
            // the Signature BLOB.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionSigned", b =>
                {
                    b.HasBaseType("OfflineAccessDataLayer.Database.MtoEntity.MtoOptionString");

                    b.Property<byte[]>("Signature")
                        .HasColumnType("BLOB")
                        .HasColumnName("Signature");

                    b.HasDiscriminator().HasValue(13);
                });

            // From here on, each Entity call only adds the relationships of a type declared above.
            // The one-to-one with MtoContainer uses ContainerId as the foreign key, and it is
            // required with cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoCredentialCheck", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", "Container")
                        .WithOne("CredentialCheck")
                        .HasForeignKey("OfflineAccessDataLayer.Database.MtoEntity.MtoCredentialCheck", "ContainerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // An optional self-reference within the MtoData table, without cascade. Deleting the
            // organisation unit does not delete the rows that name it.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoData", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", "ChangedOrganisationUnit")
                        .WithMany()
                        .HasForeignKey("ChangedOrganisationUnitId");
                });

            // DataId takes part in eleven relationships: one to MtoData itself and one to each of
            // ten subtypes, each supplying the ParentDataBindings collection of its type.
            // ParentDataId is set up the same way for ChildDataBindings. All of them point into
            // the same MtoData table, and all of them cascade, so deleting a row removes every
            // binding in which it appears on either side.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataBinding", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoApplication", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainerItem", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The MtoData relationship gets an explicit constraint name, because the
                    // subtype relationships on the same column target the same table. This keeps
                    // its name distinct from theirs.
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .HasConstraintName("FK_MtoDataBinding_MtoData_DataId1")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoDataImage", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoRole", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoSeal", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoServerKey", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTag", null)
                        .WithMany("ParentDataBindings")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The ParentDataId side mirrors the DataId side. For example, deleting
                    // container C removes both the binding (C,P) and the binding (X,C).
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoApplication", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainerItem", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The explicit name separates this constraint from the subtype relationships
                    // on ParentDataId, as on the DataId side.
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "ParentData")
                        .WithMany()
                        .HasForeignKey("ParentDataId")
                        .HasConstraintName("FK_MtoDataBinding_MtoData_ParentDataId1")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoDataImage", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoRole", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoSeal", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoServerKey", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTag", null)
                        .WithMany("ChildDataBindings")
                        .HasForeignKey("ParentDataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The same pattern as the bindings: DataId is related to MtoData and to each of ten
            // subtypes, so every type exposes its DataRights collection, and all of them cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataRight", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoApplication", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainerItem", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The explicit name keeps this MtoData constraint apart from the subtype
                    // relationships on DataId.
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .HasConstraintName("FK_MtoDataRight_MtoData_DataId1")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoDataImage", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoRole", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoSeal", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoServerKey", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTag", null)
                        .WithMany("DataRights")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Legitimate points at any MtoData row and cascades. Deleting, for example, a
                    // user removes every right that user holds, on top of the rights on data that
                    // the user owns.
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional and without cascade. Deleting a seal does not delete the rights
                    // that name it.
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoSeal", "Seal")
                        .WithMany()
                        .HasForeignKey("SealId");
                });

            // All four links of a right template are required and cascade. Deleting the data, the
            // legitimate, the target or the template group removes the template row.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataRightTemplate", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Target")
                        .WithMany()
                        .HasForeignKey("TargetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTemplateGroup", "TemplateGroup")
                        .WithMany()
                        .HasForeignKey("TemplateGroupId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The tag row belongs to its data row through DataTags and to a tag through Tag, and
            // both links cascade. The organisation unit link is optional and does not cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataTag", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", null)
                        .WithMany("DataTags")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId");

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTag", "Tag")
                        .WithMany()
                        .HasForeignKey("TagId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Like the right templates, every link is required and cascades.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoDataTagTemplate", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Target")
                        .WithMany()
                        .HasForeignKey("TargetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTemplateGroup", "TemplateGroup")
                        .WithMany()
                        .HasForeignKey("TemplateGroupId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The data link feeds the LogbookEntries collection and cascades. The organisation
            // unit stays optional.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoLogbook", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", null)
                        .WithMany("LogbookEntries")
                        .HasForeignKey("DataId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId");
                });

            // Optional and without cascade, in line with the nullable DataId of MtoOption.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOption", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Data")
                        .WithMany()
                        .HasForeignKey("DataId");
                });

            // Both links are required and cascade. The Seal side exposes the seal's Keys
            // collection.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoSealKey", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoSeal", "Seal")
                        .WithMany("Keys")
                        .HasForeignKey("SealId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The cascade chains through the seal types. Deleting a seal removes its MtoSealKey
            // rows, and removing a key removes its MtoSealKeyRelease rows through KeyReleases.
            // Deleting the legitimate or the release row of MtoData also removes the release.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoSealKeyRelease", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Legitimate")
                        .WithMany()
                        .HasForeignKey("LegitimateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoData", "Release")
                        .WithMany()
                        .HasForeignKey("ReleaseId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoSealKey", "SealKey")
                        .WithMany("KeyReleases")
                        .HasForeignKey("SealKeyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting either the tag or the organisation unit removes the usage counter.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoTagFilterUsageCount", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTag", "Tag")
                        .WithMany()
                        .HasForeignKey("TagId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The owner unit is required and cascades. The parent group is optional and does not
            // cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoTemplateGroup", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", "OrganisationUnit")
                        .WithMany()
                        .HasForeignKey("OrganisationUnitId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoTemplateGroup", "ParentGroup")
                        .WithMany()
                        .HasForeignKey("ParentGroupId");
                });

            // Both links are optional, and neither cascades. Deleting the master key user or the
            // server key leaves the profile in place.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnitUser", "MasterKeyUser")
                        .WithMany()
                        .HasForeignKey("MasterKeyUserId");

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoServerKey", "ServerKey")
                        .WithMany()
                        .HasForeignKey("ServerKeyId");
                });

            // Both links are optional, and neither cascades. BaseContainer is a self-reference
            // within the MtoData table.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", "BaseContainer")
                        .WithMany()
                        .HasForeignKey("BaseContainerId");

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoDocumentData", "DocumentData")
                        .WithMany()
                        .HasForeignKey("DocumentDataId");
                });

            // Container is required and cascades through the container's Items, so deleting a
            // container deletes its items. BaseContainerItem and Policy are optional and do not
            // cascade.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoContainerItem", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainerItem", "BaseContainerItem")
                        .WithMany()
                        .HasForeignKey("BaseContainerItemId");

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoContainer", "Container")
                        .WithMany("Items")
                        .HasForeignKey("ContainerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoPolicy", "Policy")
                        .WithMany()
                        .HasForeignKey("PolicyId");
                });

            // Optional, and mapped to the prefixed MtoOrganisationUnit_ActiveDirectoryProfileId
            // column that was declared earlier.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoOrganisationUnit", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", "ActiveDirectoryProfile")
                        .WithMany()
                        .HasForeignKey("ActiveDirectoryProfileId");
                });

            // Optional, and mapped to the MtoRole_ActiveDirectoryProfileId column. A role and an
            // organisation unit can therefore point at different profiles.
            modelBuilder.Entity("OfflineAccessDataLayer.Database.MtoEntity.MtoRole", b =>
                {
                    b.HasOne("OfflineAccessDataLayer.Database.MtoEntity.MtoActiveDirectoryProfile", "ActiveDirectoryProfile")
                        .WithMany()
                        .HasForeignKey("ActiveDirectoryProfileId");
                });
        }
    }
}
