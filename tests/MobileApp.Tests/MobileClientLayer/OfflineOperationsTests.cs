using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlleRo;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using Xunit;

namespace MobileApp.Tests.MobileClientLayer
{
    public class OfflineOperationsTests
    {
        /// <summary>
        /// A password container. The user name sits in Value and the password in PasswordValue,
        /// which the store is expected to encrypt into ValueMemo.
        /// </summary>
        private static MtoContainer NewContainer(string name) => new MtoContainer
        {
            Id = Guid.NewGuid(),
            Name = name,
            ContainerType = MtoContainerType.ContainerPassword,
            Items = new List<MtoContainerItem>
            {
                new MtoContainerItem { Id = Guid.NewGuid(), Name = "User", ContainerItemType = MtoContainerItemType.ContainerItemUserName, Value = "anna" },
                new MtoContainerItem { Id = Guid.NewGuid(), Name = "Password", ContainerItemType = MtoContainerItemType.ContainerItemPassword, PasswordValue = "s3cret!" }
            }
        };

        [Fact]
        public void OfflineLogin_AcceptsTheOfflinePasswordAndRefusesAWrongOne()
        {
            // Opened without login, so the test performs the login itself.
            using (var session = new ClientSession(login: false))
            {
                var auth = session.Offline.AuthOperations;
                // A wrong password throws and leaves no user context behind.
                Assert.Throws<WrongPasswordException>(() => auth.Login("wrong password"));
                Assert.Null(auth.GetUserContext());

                auth.Login(ClientSession.Password);

                Assert.Equal(session.User.Id, auth.GetUserContext().UserId);
                Assert.Equal("anna", session.DataAccess.Operations.OrganisationUnitOperations.GetCurrentUser().UserName);
            }
        }

        [Fact]
        public async Task Containers_AreAddedListedUpdatedDecryptedAndDeleted()
        {
            using (var session = new ClientSession())
            {
                var containers = session.DataAccess.Operations.ContainerOperations;
                // Added under the seeded group, where the user holds RightAll and RightAppend.
                var added = await containers.AddContainer(NewContainer("Mail"), session.Group.Id);

                Assert.Equal("Mail", (await containers.GetContainer(added.Id)).Name);
                Assert.Equal(added.Id, Assert.Single(await containers.GetContainerList(MtoContainerType.ContainerPassword, new ContainerListFilter())).Id);
                Assert.Equal(1, await containers.GetContainerCount(MtoContainerType.ContainerPassword, new ContainerListFilter()));

                var password = added.Items.Single(i => i.Name == "Password");
                // ValueMemo must not hold the plain password; only DecryptContainerItem returns
                // it.
                Assert.NotEqual("s3cret!", password.ValueMemo);
                Assert.Equal("s3cret!", containers.DecryptContainerItem(password, "show"));
                // Decrypting leaves a PasswordRead logbook entry for the container.
                using (var repo = session.Offline.NewRepository)
                    Assert.Contains(repo.Get<MtoLogbook>(), l => l.LogbookEvent == MtoLogbookEvent.PasswordRead && l.DataId == added.Id);

                added.Name = "Mail account";
                await containers.UpdateContainer(added);
                Assert.Equal("Mail account", (await containers.GetContainer(added.Id)).Name);

                await containers.DeleteContainer(await containers.GetContainer(added.Id));
                // Deletion only marks the container, and GetContainer still returns it.
                Assert.True((await containers.GetContainer(added.Id)).IsDeleted);
                // Only the relative order of the two scores is checked.
                Assert.True(containers.CheckPasswordStrength("kX9#vT2!qL7$") > containers.CheckPasswordStrength("abc"));
            }
        }

        [Fact]
        public async Task Containers_ListSyncErrors_AndForceResync()
        {
            using (var session = new ClientSession())
            {
                var containers = session.DataAccess.Operations.ContainerOperations;
                var added = await containers.AddContainer(NewContainer("Bank"), session.Group.Id);
                // Writes the error straight into the row. LastSyncToServerError holds JSON whose
                // Message field becomes the reported error.
                using (var repo = session.Offline.NewRepository)
                    repo.UpdateWhere<MtoContainer>(c => c.Id == added.Id, c => new MtoContainer { HadErrorWhileSyncToServer = true, LastSyncToServerError = "{\"Message\":\"refused by server\"}" });

                var errors = await containers.GetContainerSyncErrors(new ContainerListFilter { ContainerType = MtoContainerType.ContainerPassword });
                // Errors are keyed by container id.
                Assert.Equal("refused by server", Assert.Single(errors[added.Id].SyncErrors).ErrorMessage);

                // A resync flags the container and every one of its items.
                await containers.ForceContainerResync(added.Id);
                using (var repo = session.Offline.NewRepository)
                {
                    Assert.True(repo.GetSingleOrDefault<MtoContainer>(c => c.Id == added.Id).RequireResync);
                    Assert.All(repo.Get<MtoContainerItem>(i => i.ContainerId == added.Id), i => Assert.True(i.RequireResync));
                }
            }
        }

        [Fact]
        public async Task TagsAndOptions_AreReadAndWritten()
        {
            using (var session = new ClientSession())
            {
                // Options are seeded directly. Using JalrotorOption as the type argument lets both
                // subtypes go in one Add.
                using (var repo = session.Offline.NewRepository)
                    repo.Add<JalrotorOption>(new JalrotorOptionBoolean { Id = Guid.NewGuid(), Name = "UserRightOptionCanAddTag", ValueBoolean = true },
                                             new JalrotorOptionInteger { Id = Guid.NewGuid(), Name = "MobileDatabaseExpirationDays", ValueInteger = 30 });
                var operations = session.DataAccess.Operations;

                // Passed without an Id; the returned tag's Id is used to read it back.
                var tag = await operations.TagOperations.AddOrUpdateTag(new MtoTag { Name = "Work", Description = "job", Color = 3 });
                Assert.Equal("job", (await operations.TagOperations.GetTag(tag.Id)).Description);
                Assert.Contains(await operations.TagOperations.GetTags(new ListFilter()), t => t.Name == "Work");

                Assert.True(await operations.OptionOperations.GetUserOptionBool("UserRightOptionCanAddTag"));
                // An unknown option gives back the default passed, here true.
                Assert.True(await operations.OptionOperations.GetUserOptionBool("NoSuchOption", true));
                Assert.Equal(30, ((JalrotorOptionInteger)await operations.OptionOperations.GetOption("MobileDatabaseExpirationDays")).ValueInteger);
            }
        }

        [Fact]
        public async Task OrganisationUnitsBindingsAndRights_FollowTheStoredUnits()
        {
            using (var session = new ClientSession())
            {
                var operations = session.DataAccess.Operations;
                var units = operations.OrganisationUnitOperations;
                Assert.Equal("Team", units.GetOrganisationUnitGroup(session.Group.Id).GroupName);
                Assert.Contains(await units.GetOrganisationUnitList<JalrotorOrganisationUnitGroup>(new ListFilter()), g => g.Id == session.Group.Id);
                // Team has no parent binding, so it also counts as a root.
                Assert.Contains(await units.GetOrganisationUnitRootList<JalrotorOrganisationUnit>(new ListFilter()), g => g.Id == session.Group.Id);
                var sales = new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Sales", DataStates = DataStates.StateActive, EntityState = MtoEntityState.Added };
                using (var repo = session.Offline.NewRepository)
                {
                    repo.Add(sales);
                    // This binding makes Sales a child of Team. The path lists only its parents,
                    // so it reads "Team".
                    repo.Add(new MtoDataBinding { DataId = sales.Id, DataType = sales.DataType(), ParentDataId = session.Group.Id, ParentDataType = session.Group.DataType(), EntityState = MtoEntityState.Added });
                }
                Assert.Equal("Team", await units.GetOrganisationUnitPath(sales.Id));

                // The seeded group right grants RightAppend, while an unknown id holds no right at
                // all.
                Assert.True(operations.RightOperations.HasObjectRight(session.Group.Id, Rights.RightAppend));
                Assert.False(operations.RightOperations.HasObjectRight(Guid.NewGuid(), Rights.RightRead));
                Assert.Equal(session.User.Id, Assert.Single(operations.RightOperations.GetLegitimateDataRights(session.Group.Id)).LegitimateId);

                var container = await operations.ContainerOperations.AddContainer(NewContainer("Wiki"), session.Group.Id);
                Assert.Contains(await operations.BindingOperations.GetDataBindingsByParent(session.Group.Id), b => b.DataId == container.Id);
                // Bindings are read with deleted ones filtered out, so only the current parent
                // counts.
                Assert.True(await operations.BindingOperations.MoveDataBinding(container.Id, container.DataType(), session.User.Id, session.User.DataType()));
                Assert.Equal(session.User.Id, Assert.Single((await operations.BindingOperations.GetDataBindingsByData(container.Id)).Where(b => !b.IsDeleted)).ParentDataId);
            }
        }

        [Fact]
        public async Task TemplatesAndPolicies_AreRead()
        {
            using (var session = new ClientSession())
            {
                var policy = new MtoPolicy { Id = Guid.NewGuid(), Name = "Strong", PasswordLenght = 16, EntityState = MtoEntityState.Added };
                var template = new MtoTemplateGroup { Id = Guid.NewGuid(), Name = "Logins", OrganisationUnitId = session.Group.Id, EntityState = MtoEntityState.Added };
                using (var repo = session.Offline.NewRepository)
                {
                    repo.Add(policy);
                    repo.Add(template);
                }
                var operations = session.DataAccess.Operations;

                Assert.Equal(16, (await operations.PolicyOperations.GetPolicy(policy.Id)).PasswordLenght);
                // Each session has a fresh database, so this policy is the only one.
                Assert.Single(await operations.PolicyOperations.GetAllPolicies());
                Assert.Equal("Logins", Assert.Single(await operations.TemplateOperations.GetTemplateGroupList(session.Group.Id)).Name);
            }
        }

        [Fact]
        public void DatabaseOperations_BackupRestoreClearQueryAndDelete()
        {
            using (var session = new ClientSession())
            {
                var database = session.DataAccess.Operations.DatabaseOperations;
                // A fresh database has no backup yet.
                Assert.False(database.DoesBackupExist());
                database.CreateBackup();
                Assert.True(database.DoesBackupExist());

                database.ClearDatabase();
                Assert.DoesNotContain("Team", database.ExecuteQueryToString("SELECT GroupName FROM MtoData").ResultString);

                // The backup taken before ClearDatabase brings the group row back.
                database.RestoreBackup();
                Assert.Contains("Team", database.ExecuteQueryToString("SELECT GroupName FROM MtoData").ResultString);

                // Deleting also leaves no write-ahead log file beside the database.
                database.DeleteDatabase();
                Assert.False(database.DatabaseExists());
                Assert.False(File.Exists(session.Profile.DatabasePath + "-wal"));
            }
        }
    }
}
