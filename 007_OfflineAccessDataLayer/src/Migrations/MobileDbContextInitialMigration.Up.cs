/*
 * Builds the whole schema of the local database when EF Core applies this migration. Every
 * CreateTable, CreateIndex and helper call appends operations to the one migrationBuilder, and
 * those operations run in the order they were added. Tables are therefore created after the tables
 * their foreign keys name: MtoDocumentData and MtoPolicy come before MtoData, and MtoData comes
 * before everything that points into it. Most tables carry the same sync columns (TimeStampUtc,
 * ExistsOnServer, HasLocalChanges, IsDeleted, and in most also RequireResync and the sync-error
 * pair). A final loop adds one index per listed column once every table exists.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Creates the tables of the target model (MobileDbContextInitialMigration.Designer.cs), each after the tables its
        /// foreign keys point at; some come from the other parts of this class.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This table has no foreign keys, so its place in the order is free. It also lacks the
            // RequireResync, HadErrorWhileSyncToServer and LastSyncToServerError columns that most
            // tables here carry, so it holds no resync or sync-error state.
            migrationBuilder.CreateTable("MtoDiscoveredRemapping",
                columns: table => new
                {
                    DiscoveredItemName = table.Column<string>(maxLength: 448, nullable: false),
                    DiscoveredType = table.Column<int>(nullable: false),
                    ContainerItemType = table.Column<int>(nullable: false),
                    IsUserField = table.Column<bool>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false)
                },
                constraints: table =>
            {
                // Composite key: the same item name may appear once per type, and a repeated
                // name-and-type pair is rejected by the database; both columns being non-nullable
                // keeps every key part present.
                table.PrimaryKey("PK_MtoDiscoveredRemapping", x => new {x.DiscoveredItemName, x.DiscoveredType});
            });

            // Created before MtoData because MtoData.DocumentDataId references this table, and a
            // foreign key can only name a table that already exists. The payload is a nullable
            // byte array, so a row can exist with no stored bytes.
            migrationBuilder.CreateTable(
                name: "MtoDocumentData",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DocumentData = table.Column<byte[]>(nullable: true),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key and the database gives it no default value, so the
                    // inserting side must supply the Guid.
                    table.PrimaryKey("PK_MtoDocumentData", x => x.Id);
                });

            // Like MtoDocumentData, this table references nothing and is referenced by
            // MtoData.PolicyId, so it must exist first. Its integer and boolean settings are
            // non-nullable and its list-like settings are free-form nullable strings.
            migrationBuilder.CreateTable(
                name: "MtoPolicy",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(maxLength: 100, nullable: true),
                    Description = table.Column<string>(nullable: true),
                    PasswordLenght = table.Column<int>(nullable: false),
                    UpperCase = table.Column<bool>(nullable: false),
                    LowerCase = table.Column<bool>(nullable: false),
                    Numbers = table.Column<bool>(nullable: false),
                    SpecialChars = table.Column<bool>(nullable: false),
                    RequiredCategories = table.Column<int>(nullable: false),
                    Space = table.Column<bool>(nullable: false),
                    SimilarChars = table.Column<bool>(nullable: false),
                    NotAllowedChars = table.Column<string>(nullable: true),
                    SpecialCharList = table.Column<string>(nullable: true),
                    NotAllowedPasswords = table.Column<string>(nullable: true),
                    NotAllowedPasswordCount = table.Column<int>(nullable: false),
                    NotAllowedPasswordUsername = table.Column<bool>(nullable: false),
                    MinimumPasswordQuality = table.Column<int>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // MtoData.PolicyId uses Restrict, so a policy row cannot be deleted while any
                    // MtoData row still points to it.
                    table.PrimaryKey("PK_MtoPolicy", x => x.Id);
                });

            // One table holds every entity type derived from MtoData. Discriminator, which is
            // non-nullable, tells EF Core which type each row is. Every subtype-specific column is
            // nullable because rows of other types leave it empty. Where several types share a
            // property name, the column carries a type-name prefix, so their values are stored
            // apart. For example, ActiveDirectoryProfileId,
            // JalrotorOrganisationUnit_ActiveDirectoryProfileId and
            // MtoRole_ActiveDirectoryProfileId are three separate columns. Many foreign keys below
            // point back into this same table.
            migrationBuilder.CreateTable(
                name: "MtoData",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ValidTimeStampUtc = table.Column<DateTime>(nullable: true),
                    ChangedOrganisationUnitId = table.Column<Guid>(nullable: true),
                    PublicKey = table.Column<byte[]>(nullable: true),
                    DataStates = table.Column<int>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true),
                    Discriminator = table.Column<string>(nullable: false),
                    Image = table.Column<byte[]>(nullable: true),
                    Color = table.Column<int>(nullable: true),
                    ActiveDirectoryObjektId = table.Column<Guid>(nullable: true),
                    JalrotorOrganisationUnit_ActiveDirectoryProfileId = table.Column<Guid>(nullable: true),
                    ActiveDirectorySync = table.Column<bool>(nullable: true),
                    GroupName = table.Column<string>(maxLength: 255, nullable: true),
                    JalrotorOrganisationUnitGroup_Description = table.Column<string>(nullable: true),
                    ActiveDirectoryDomain = table.Column<string>(maxLength: 100, nullable: true),
                    FirstName = table.Column<string>(maxLength: 50, nullable: true),
                    LastName = table.Column<string>(maxLength: 50, nullable: true),
                    MtoOrganisationUnitUser_UserName = table.Column<string>(maxLength: 50, nullable: true),
                    Initials = table.Column<string>(maxLength: 5, nullable: true),
                    MtoOrganisationUnitUser_Description = table.Column<string>(nullable: true),
                    Language = table.Column<string>(maxLength: 10, nullable: true),
                    Office = table.Column<string>(maxLength: 50, nullable: true),
                    Phone = table.Column<string>(maxLength: 50, nullable: true),
                    Mobilephone = table.Column<string>(maxLength: 50, nullable: true),
                    Mail = table.Column<string>(maxLength: 255, nullable: true),
                    ZipCode = table.Column<string>(maxLength: 50, nullable: true),
                    Street = table.Column<string>(maxLength: 200, nullable: true),
                    Place = table.Column<string>(maxLength: 50, nullable: true),
                    Province = table.Column<string>(maxLength: 50, nullable: true),
                    Country = table.Column<string>(maxLength: 50, nullable: true),
                    UserSalt = table.Column<byte[]>(nullable: true),
                    CheckHash = table.Column<byte[]>(nullable: true),
                    MtoOrganisationUnitUser_ActiveDirectoryDomain = table.Column<string>(maxLength: 100, nullable: true),
                    HasToChangePasswordOnNextLogin = table.Column<bool>(nullable: true),
                    RestrictiveUser = table.Column<bool>(nullable: true),
                    LastLoginUtc = table.Column<DateTime>(nullable: true),
                    LastPasswordChangeUtc = table.Column<DateTime>(nullable: true),
                    UserType = table.Column<int>(nullable: true),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    Description = table.Column<string>(nullable: true),
                    ActiveDirectoryProfileId = table.Column<Guid>(nullable: true),
                    UserDomain = table.Column<string>(maxLength: 50, nullable: true),
                    AdditionalUserDomains = table.Column<string>(nullable: true),
                    UserName = table.Column<string>(maxLength: 50, nullable: true),
                    UserPassword = table.Column<byte[]>(nullable: true),
                    UseSsl = table.Column<bool>(nullable: true),
                    DirectSearch = table.Column<bool>(nullable: true),
                    CnFilter = table.Column<string>(nullable: true),
                    LastConfig = table.Column<string>(nullable: true),
                    LastRunUtc = table.Column<DateTime>(nullable: true),
                    MasterKeyModus = table.Column<bool>(nullable: true),
                    ValueMasterKeyAdditionalLegitimates = table.Column<string>(nullable: true),
                    MasterKeyUserId = table.Column<Guid>(nullable: true),
                    ServerKeyId = table.Column<Guid>(nullable: true),
                    MtoApplication_Name = table.Column<string>(maxLength: 255, nullable: true),
                    MtoApplication_Description = table.Column<string>(nullable: true),
                    ApplicationType = table.Column<int>(nullable: true),
                    ApplicationSettings = table.Column<string>(nullable: true),
                    MtoContainer_Name = table.Column<string>(maxLength: 255, nullable: true),
                    MtoContainer_Description = table.Column<string>(nullable: true),
                    BaseContainerId = table.Column<Guid>(nullable: true),
                    DocumentDataId = table.Column<Guid>(nullable: true),
                    DocumentPath = table.Column<string>(maxLength: 450, nullable: true),
                    DocumentType = table.Column<string>(maxLength: 10, nullable: true),
                    DocumentSize = table.Column<long>(nullable: true),
                    DocumentMeta = table.Column<string>(nullable: true),
                    DocumentParams = table.Column<string>(maxLength: 200, nullable: true),
                    DocumentCacheDeleteTime = table.Column<int>(nullable: true),
                    ContainerType = table.Column<int>(nullable: true),
                    ContainerInfoConfig = table.Column<string>(nullable: true),
                    MtoContainerItem_Name = table.Column<string>(maxLength: 255, nullable: true),
                    MtoContainerItem_Description = table.Column<string>(nullable: true),
                    ContainerItemDescHighlightType = table.Column<int>(nullable: true),
                    Value = table.Column<string>(maxLength: 450, nullable: true),
                    ValueMemo = table.Column<string>(type: "ntext", nullable: true),
                    ValueDateUtc = table.Column<DateTime>(nullable: true),
                    ValueBool = table.Column<bool>(nullable: true),
                    ValueInt = table.Column<int>(nullable: true),
                    ValueDecimal = table.Column<decimal>(nullable: true),
                    ValueHash = table.Column<string>(nullable: true),
                    AdditionalData = table.Column<string>(nullable: true),
                    Mandatory = table.Column<bool>(nullable: true),
                    Position = table.Column<int>(nullable: true),
                    MinLength = table.Column<int>(nullable: true),
                    MaxLength = table.Column<int>(nullable: true),
                    AllowedChars = table.Column<string>(nullable: true),
                    Regex = table.Column<string>(nullable: true),
                    Quality = table.Column<int>(nullable: true),
                    AllowOnlyGeneratedPasswords = table.Column<bool>(nullable: true),
                    SecretValueRequiredReason = table.Column<bool>(nullable: true),
                    PolicyId = table.Column<Guid>(nullable: true),
                    ContainerId = table.Column<Guid>(nullable: true),
                    BaseContainerItemId = table.Column<Guid>(nullable: true),
                    ContainerItemType = table.Column<int>(nullable: true),
                    CheckPolicy = table.Column<bool>(nullable: true),
                    MtoDataImage_Name = table.Column<string>(maxLength: 255, nullable: true),
                    SearchValue = table.Column<string>(maxLength: 450, nullable: true),
                    Icon = table.Column<byte[]>(nullable: true),
                    IconSize = table.Column<long>(nullable: true),
                    Logo = table.Column<byte[]>(nullable: true),
                    LogoSize = table.Column<long>(nullable: true),
                    RoleName = table.Column<string>(maxLength: 50, nullable: true),
                    RoleDescription = table.Column<string>(nullable: true),
                    MtoRole_ActiveDirectoryDomain = table.Column<string>(maxLength: 100, nullable: true),
                    MtoRole_ActiveDirectoryObjektId = table.Column<Guid>(nullable: true),
                    MtoRole_ActiveDirectoryProfileId = table.Column<Guid>(nullable: true),
                    MtoRole_ActiveDirectorySync = table.Column<bool>(nullable: true),
                    MtoSeal_Name = table.Column<string>(maxLength: 255, nullable: true),
                    MtoSeal_Description = table.Column<string>(nullable: true),
                    RequiredReleases = table.Column<int>(nullable: true),
                    ReleaseRunTime = table.Column<int>(nullable: true),
                    BreakRunTime = table.Column<int>(nullable: true),
                    ReleaseRequiredAll = table.Column<bool>(nullable: true),
                    AllowMultiBreak = table.Column<bool>(nullable: true),
                    MtoServerKey_Name = table.Column<string>(maxLength: 250, nullable: true),
                    KeyType = table.Column<int>(nullable: true),
                    MtoTag_Name = table.Column<string>(maxLength: 255, nullable: true),
                    MtoTag_Description = table.Column<string>(nullable: true),
                    MtoTag_Color = table.Column<int>(nullable: true),
                    SystemTag = table.Column<bool>(nullable: true)
                },
                constraints: table =>
                {
                    // The self-referencing foreign keys below can name MtoData as their principal
                    // table because they are created with this table and its Id key in one step.
                    table.PrimaryKey("PK_MtoData", x => x.Id);
                    // Restrict: a row named here as an organisational unit's profile cannot be
                    // deleted until that reference is cleared. The delete fails instead of nulling
                    // or removing the referencing row.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_JalrotorOrganisationUnit_ActiveDirectoryProfileId",
                        column: x => x.JalrotorOrganisationUnit_ActiveDirectoryProfileId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Same Restrict rule for MasterKeyUserId: the referenced row must stay while
                    // any row still names it.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_MasterKeyUserId",
                        column: x => x.MasterKeyUserId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // ServerKeyId points at another row of this table. Restrict blocks deleting
                    // that row while rows still use it.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_ServerKeyId",
                        column: x => x.ServerKeyId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // BaseContainerId links one row to another row of this table. With Restrict, a
                    // base row that still has dependants must first lose them, or have them
                    // repointed, before it can be deleted.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_BaseContainerId",
                        column: x => x.BaseContainerId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This is the only link from MtoData to MtoDocumentData. With Restrict, a
                    // document data row cannot be removed while a MtoData row still refers to it,
                    // so the reference must be cleared or its row deleted first.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoDocumentData_DocumentDataId",
                        column: x => x.DocumentDataId,
                        principalTable: "MtoDocumentData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // BaseContainerItemId works like BaseContainerId, with the same Restrict rule,
                    // through a column of its own.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_BaseContainerItemId",
                        column: x => x.BaseContainerItemId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This is the one Cascade among the self-references. Deleting a row also
                    // deletes every row whose ContainerId names it, and the delete continues
                    // through each removed row's own cascading dependants. Example: removing row A
                    // deletes row B with ContainerId = A, and any rows with ContainerId = B go
                    // too. However, a Restrict reference to any of them makes the whole delete
                    // fail.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_ContainerId",
                        column: x => x.ContainerId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // PolicyId may be null, so a row needs no policy. A value that is set must
                    // match an existing MtoPolicy.Id, and Restrict keeps that policy in place.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoPolicy_PolicyId",
                        column: x => x.PolicyId,
                        principalTable: "MtoPolicy",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // ChangedOrganisationUnitId refers to a row of this same table. Restrict keeps
                    // that row from being deleted while it is still referenced here.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_ChangedOrganisationUnitId",
                        column: x => x.ChangedOrganisationUnitId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This is the role subtype's own profile reference, kept apart from the
                    // organisational unit one by its prefix, with the same Restrict rule.
                    table.ForeignKey(
                        name: "FK_MtoData_MtoData_MtoRole_ActiveDirectoryProfileId",
                        column: x => x.MtoRole_ActiveDirectoryProfileId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Joins a data row to a tag row, and optionally to an organisational unit row, all
            // three in MtoData, so this table must follow MtoData. Its TimeStampUtc is a DateTime
            // column, while the other tables created here store TimeStampUtc as a string.
            migrationBuilder.CreateTable(
                name: "JalrotorDataTag",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DataId = table.Column<Guid>(nullable: false),
                    TagId = table.Column<Guid>(nullable: false),
                    OrganisationUnitId = table.Column<Guid>(nullable: true),
                    TimeStampUtc = table.Column<DateTime>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by its own Id, so the schema places no uniqueness rule on a DataId and
                    // TagId pair.
                    table.PrimaryKey("PK_JalrotorDataTag", x => x.Id);
                    // Cascade: deleting the data row deletes all of its tag links.
                    table.ForeignKey(
                        name: "FK_JalrotorDataTag_MtoData_DataId",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // OrganisationUnitId is optional. When it is set, Restrict stops that unit row
                    // from being deleted while links still name it.
                    table.ForeignKey(
                        name: "FK_JalrotorDataTag_MtoData_OrganisationUnitId",
                        column: x => x.OrganisationUnitId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade from the tag side as well, so deleting a tag row removes its links
                    // from every data row.
                    table.ForeignKey(
                        name: "FK_JalrotorDataTag_MtoData_TagId",
                        column: x => x.TagId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds at most one credential check per MtoData row. The key column is also the
            // foreign key, so a second row for the same ContainerId is rejected.
            migrationBuilder.CreateTable(
                name: "MtoCredentialCheck",
                columns: table => new
                {
                    ContainerId = table.Column<Guid>(nullable: false),
                    LastCheckUtc = table.Column<DateTime>(nullable: true),
                    Result = table.Column<int>(nullable: false),
                    LastError = table.Column<string>(nullable: true),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // There is no separate Id. ContainerId as the key is what gives the one-to-one
                    // shape.
                    table.PrimaryKey("PK_MtoCredentialCheck", x => x.ContainerId);
                    // Cascade removes the check when its MtoData row is deleted, so no check row
                    // outlives the row it belongs to.
                    table.ForeignKey(
                        name: "FK_MtoCredentialCheck_MtoData_ContainerId",
                        column: x => x.ContainerId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Runs only after MtoData and the tables it references exist, so whatever it adds can
            // refer to them. The index loop at the end also needs a MtoDataBinding table with
            // DataId and ParentDataId columns to exist by then.
            UpMtoDataBinding(migrationBuilder);

            // Placed after MtoData and before MtoLogbook. The final index loop expects a
            // MtoDataRight table with columns such as HashCode, SealId, ValidFromUtc and
            // ValidToUtc, so that table must exist before the loop runs.
            UpMtoDataRight(migrationBuilder);

            // Each logbook entry is tied to one data row and optionally to an organisational unit
            // row in MtoData. The client detail columns are length-limited strings, and
            // LogbookEvent and HashCode are required integers.
            migrationBuilder.CreateTable(
                name: "MtoLogbook",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DataId = table.Column<Guid>(nullable: false),
                    DataType = table.Column<int>(nullable: true),
                    DataName = table.Column<string>(nullable: true),
                    DataActiveDirectoryProfileId = table.Column<Guid>(nullable: true),
                    LogbookEvent = table.Column<int>(nullable: false),
                    Info = table.Column<string>(nullable: true),
                    HashCode = table.Column<int>(nullable: false),
                    OrganisationUnitId = table.Column<Guid>(nullable: true),
                    ClientComputerName = table.Column<string>(maxLength: 50, nullable: true),
                    ClientIpAdress = table.Column<string>(maxLength: 46, nullable: true),
                    ClientMacAdress = table.Column<string>(maxLength: 20, nullable: true),
                    ClientType = table.Column<string>(maxLength: 50, nullable: true),
                    ClientUser = table.Column<string>(maxLength: 50, nullable: true),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by Id alone, so several entries may share the same DataId,
                    // LogbookEvent and HashCode.
                    table.PrimaryKey("PK_MtoLogbook", x => x.Id);
                    // Cascade: deleting the data row also deletes all of its logbook entries.
                    table.ForeignKey(
                        name: "FK_MtoLogbook_MtoData_DataId",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: an organisational unit row named by any entry cannot be deleted
                    // while those entries remain.
                    table.ForeignKey(
                        name: "FK_MtoLogbook_MtoData_OrganisationUnitId",
                        column: x => x.OrganisationUnitId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // An option may belong to a data row or stand alone with a null DataId. Type and Group
            // are required integers. The value sits in the nullable Value columns, with min and
            // max columns beside the double and int values.
            migrationBuilder.CreateTable(
                name: "MtoOption",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DataId = table.Column<Guid>(nullable: true),
                    Name = table.Column<string>(maxLength: 450, nullable: true),
                    Category = table.Column<string>(maxLength: 500, nullable: true),
                    Group = table.Column<int>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true),
                    Type = table.Column<int>(nullable: false),
                    ValueBoolean = table.Column<bool>(nullable: true),
                    ValueDateTimeUtc = table.Column<DateTime>(nullable: true),
                    ValueDouble = table.Column<double>(nullable: true),
                    ValueDoubleMin = table.Column<double>(nullable: true),
                    ValueDoubleMax = table.Column<double>(nullable: true),
                    ValueString = table.Column<string>(nullable: true),
                    ValueEncrypted = table.Column<byte[]>(nullable: true),
                    ValueInt = table.Column<int>(nullable: true),
                    ValueIntMin = table.Column<int>(nullable: true),
                    ValueIntMax = table.Column<int>(nullable: true),
                    ValueItems = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by Id alone, so the database does not require Name to be unique, even
                    // under the same DataId.
                    table.PrimaryKey("PK_MtoOption", x => x.Id);
                    // Unlike most child tables here, this link uses Restrict. A data row that
                    // still has options cannot be deleted until those options are removed or their
                    // DataId is cleared, because no cascade clears them.
                    table.ForeignKey(
                        name: "FK_MtoOption_MtoData_DataId",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each seal key joins a seal row and a legitimate row, both in MtoData. Like
            // MtoDiscoveredRemapping, this table has no RequireResync or sync-error columns.
            migrationBuilder.CreateTable(
                name: "MtoSealKey",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    SealId = table.Column<Guid>(nullable: false),
                    LegitimateId = table.Column<Guid>(nullable: false),
                    SealKey = table.Column<byte[]>(nullable: true),
                    Required = table.Column<int>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by Id, not by the SealId and LegitimateId pair, so the schema allows
                    // several keys for the same pair.
                    table.PrimaryKey("PK_MtoSealKey", x => x.Id);
                    // Deleting the legitimate row cascades to its seal keys, and through
                    // MtoSealKeyRelease below, on to their releases.
                    table.ForeignKey(
                        name: "FK_MtoSealKey_MtoData_LegitimateId",
                        column: x => x.LegitimateId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting the seal row cascades the same way, so a key is removed when either
                    // of its two ends is deleted.
                    table.ForeignKey(
                        name: "FK_MtoSealKey_MtoData_SealId",
                        column: x => x.SealId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sits between MtoSealKey and MtoTemplateGroup in the order. The final index loop
            // expects a MtoTagFilterUsageCount table with an OrganisationUnitId column to exist by
            // then.
            UpMtoTagFilterUsageCount(migrationBuilder);

            // Template groups form a tree inside one organisational unit. OrganisationUnitId is
            // required, and ParentGroupId is null for a group with no parent.
            migrationBuilder.CreateTable(
                name: "MtoTemplateGroup",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(maxLength: 255, nullable: true),
                    OrganisationUnitId = table.Column<Guid>(nullable: false),
                    ParentGroupId = table.Column<Guid>(nullable: true),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by Id alone, so two groups under the same parent may share a Name.
                    table.PrimaryKey("PK_MtoTemplateGroup", x => x.Id);
                    // Deleting the organisational unit row cascades to all groups that name it.
                    table.ForeignKey(
                        name: "FK_MtoTemplateGroup_MtoData_OrganisationUnitId",
                        column: x => x.OrganisationUnitId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // The parent link points into this same table with Restrict. A group that
                    // still has child groups cannot be deleted on its own; its children must be
                    // removed or moved to another parent first.
                    table.ForeignKey(
                        name: "FK_MtoTemplateGroup_MtoTemplateGroup_ParentGroupId",
                        column: x => x.ParentGroupId,
                        principalTable: "MtoTemplateGroup",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created after MtoSealKey because SealKeyId references it. Each row belongs to one
            // seal key and names a release row and a legitimate row in MtoData. Only the request
            // time is required; reaction and break times stay null until they are set.
            migrationBuilder.CreateTable(
                name: "MtoSealKeyRelease",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    SealKeyId = table.Column<Guid>(nullable: false),
                    ReleaseId = table.Column<Guid>(nullable: false),
                    LegitimateId = table.Column<Guid>(nullable: false),
                    LegitimateSealKey = table.Column<byte[]>(nullable: true),
                    RequestTimeStampUtc = table.Column<DateTime>(nullable: false),
                    RequestDescription = table.Column<string>(nullable: true),
                    ReactionTimeStampUtc = table.Column<DateTime>(nullable: true),
                    ReactionDescription = table.Column<string>(nullable: true),
                    BreakTimeStampUtc = table.Column<DateTime>(nullable: true),
                    BreakDescription = table.Column<string>(nullable: true),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by Id, so several requests may exist for the same seal key and
                    // legitimate row.
                    table.PrimaryKey("PK_MtoSealKeyRelease", x => x.Id);
                    // Cascade: deleting the legitimate row removes its release rows.
                    table.ForeignKey(
                        name: "FK_MtoSealKeyRelease_MtoData_LegitimateId",
                        column: x => x.LegitimateId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade: deleting the release row in MtoData removes the rows that name it.
                    table.ForeignKey(
                        name: "FK_MtoSealKeyRelease_MtoData_ReleaseId",
                        column: x => x.ReleaseId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from the seal key completes the chain. Example: deleting seal S
                    // deletes key K with SealId = S, which then deletes every row here with
                    // SealKeyId = K.
                    table.ForeignKey(
                        name: "FK_MtoSealKeyRelease_MtoSealKey_SealKeyId",
                        column: x => x.SealKeyId,
                        principalTable: "MtoSealKey",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Comes after MtoTemplateGroup. The final index loop expects a JalrotorDataTagTemplate
            // table with TargetId and TemplateGroupId columns to exist by then.
            UpJalrotorDataTagTemplate(migrationBuilder);

            // Every column except LastSyncToServerError is required. Its key and other constraints
            // are not written inline; MtoDataRightTemplateConstraints builds them, receiving the
            // same table builder that the inline lambdas use.
            migrationBuilder.CreateTable(
                name: "MtoDataRightTemplate",
                columns: table => new
                {
                    DataId = table.Column<Guid>(nullable: false),
                    LegitimateId = table.Column<Guid>(nullable: false),
                    TargetId = table.Column<Guid>(nullable: false),
                    TemplateGroupId = table.Column<Guid>(nullable: false),
                    DataType = table.Column<int>(nullable: false),
                    Rights = table.Column<int>(nullable: false),
                    OwnerRight = table.Column<bool>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table => MtoDataRightTemplateConstraints(table));

            // Indexes are added only after every table exists, because CreateIndex needs its
            // table. Each pair gives a table name and the columns to index, mostly the foreign-key
            // columns above. Indexing those lets the database find referencing rows quickly when
            // it applies Cascade and Restrict on delete. MtoData also gets indexes on lookup
            // columns such as Value, SearchValue, Position and TimeStampUtc.
            foreach (var (table, columns) in new[]
            {
                ("JalrotorDataTagTemplate", new[] { "TargetId", "TemplateGroupId" }),
                ("JalrotorDataTag", new[] { "DataId", "OrganisationUnitId", "TagId" }),
                ("MtoDataBinding", new[] { "DataId", "ParentDataId" }),
                ("MtoDataRightTemplate", new[] { "LegitimateId", "TargetId", "TemplateGroupId" }),
                ("MtoDataRight", new[] { "DataId", "HashCode", "LegitimateId", "Rights", "SealId", "ValidFromUtc", "ValidToUtc" }),
                ("MtoData", new[] { "BaseContainerId", "BaseContainerItemId", "ChangedOrganisationUnitId", "ContainerId", "ContainerItemType", "ContainerType", "DataStates", "DocumentDataId", "DocumentPath", "JalrotorOrganisationUnit_ActiveDirectoryProfileId", "MasterKeyUserId", "MtoApplication_Name", "MtoContainerItem_Name", "MtoContainer_Name", "MtoDataImage_Name", "MtoRole_ActiveDirectoryProfileId", "MtoServerKey_Name", "MtoTag_Name", "PolicyId", "Position", "SearchValue", "ServerKeyId", "TimeStampUtc", "Value" }),
                ("MtoLogbook", new[] { "DataId", "OrganisationUnitId" }),
                ("MtoOption", new[] { "DataId" }),
                ("MtoSealKeyRelease", new[] { "LegitimateId", "ReleaseId", "SealKeyId" }),
                ("MtoSealKey", new[] { "LegitimateId", "SealId" }),
                ("MtoTagFilterUsageCount", new[] { "OrganisationUnitId" }),
                ("MtoTemplateGroup", new[] { "OrganisationUnitId", "ParentGroupId" })
            })
            {
                // A table with several columns gets several separate single-column indexes, never
                // one composite index. For example, MtoSealKey gets one index on LegitimateId and
                // one on SealId.
                foreach (var column in columns)
                {
                    // The name follows EF Core's IX_table_column pattern. The table part keeps
                    // names distinct where a column repeats across tables, such as
                    // IX_MtoLogbook_DataId and IX_MtoOption_DataId. No unique flag is passed, so
                    // duplicate values stay allowed.
                    migrationBuilder.CreateIndex(name: $"IX_{table}_{column}", table: table, column: column);
                }
            }
        }
    }
}
