/*
 * Tests the offline data managers against a fresh OfflineDb: container lists with content, tag and
 * parent filters; tags; organisation units and paths; options and policies; template groups; the
 * logbook; data images and their files; bindings and rights; resync flags; and raw queries. The
 * tests rely on the units the database object exposes, which the expected paths show as the user
 * alice under Sales under Company. NewContainer and Item are imported statically from
 * ContainerTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Manager;
using Xunit;
using static MobileApp.Tests.OfflineAccessDataLayer.ContainerTests;

namespace MobileApp.Tests.OfflineAccessDataLayer
{
    public class ManagerJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own database, which
        /// Dispose releases afterwards.
        /// </summary>
        private readonly OfflineDb _db = new OfflineDb();

        public void Dispose() => _db.Dispose();

        private MtoContainer AddContainer(string name, Guid parentId)
        {
            // Each container gets one text item "User" with the value name + "-user" and is placed
            // under the given unit.
            return _db.Containers.AddMtoContainer(NewContainer(name, Item("User", MtoContainerItemType.ContainerItemText, name + "-user")), parentId);
        }

        private static ContainerListFilter Filter(params ListFilterGroup[] groups)
        {
            return new ContainerListFilter { FilterGroups = groups.ToList() };
        }

        private List<string> List(ContainerListFilter filter)
        {
            // Names are sorted so the asserts do not depend on storage order.
            return _db.Containers.GetContainerList(MtoContainerType.ContainerPassword, filter).Select(c => c.Name).OrderBy(n => n).ToList();
        }

        [Fact]
        public void ContainerList_FiltersByContentTagAndOrganisationUnit()
        {
            var mail = AddContainer("Mail", _db.Sales.Id);
            AddContainer("Bank", _db.Company.Id);
            var tag = _db.Tags.AddOrUpdateTag("work", "", false, null);
            _db.Tags.AddDataTag(tag.Id, mail.Id, null);

            Assert.Equal(new[] { "Bank", "Mail" }, List(Filter()));
            Assert.Equal(2, _db.Containers.GetContainerCount(MtoContainerType.ContainerPassword, Filter()));
            // The search text "MAIL" finds "Mail", so content search here ignores letter case.
            Assert.Equal(new[] { "Mail" }, List(Filter(new ListFilterGroupContent { SearchList = { new ListFilterObjectContent { Search = "MAIL", FilterActive = true } } })));
            Assert.Equal(new[] { "Mail" }, List(Filter(new ListFilterGroupTag { TagList = { new ListFilterObjectTag { Tag = tag, FilterActive = true } } })));
            var byUnit = Filter();
            // With Company as parent and these flags, only Bank remains. Mail sits under Sales,
            // below Company, but is not included.
            byUnit.AddParent(_db.Company.Id, false, true);
            Assert.Equal(new[] { "Bank" }, List(byUnit));
        }

        [Fact]
        public void Tags_AddListAttachAndRemove()
        {
            var mail = AddContainer("Mail", _db.Sales.Id);
            var tag = _db.Tags.AddOrUpdateTag("work", "job things", false, 3);
            // Changing an existing tag takes the option to manage tags; adding one is not enough.
            Assert.Throws<MtoExceptionPlausibility>(() => _db.Tags.AddOrUpdateTag("work", "renamed", false, null));
            _db.Repository.Add(new JalrotorOptionBoolean { Id = Guid.NewGuid(), Name = "UserRightOptionManageTags", ValueBoolean = true, TimeStampUtc = DateTime.UtcNow });
            // Once the manage option exists, the same name updates the tag and keeps its Id.
            Assert.Equal(tag.Id, _db.Tags.AddOrUpdateTag("work", "renamed", false, null).Id);

            _db.Tags.AddDataTag(tag.Id, mail.Id, null);
            Assert.Equal(tag.Id, Assert.Single(_db.Containers.GetContainer(mail.Id).DataTags).TagId);
            var listed = Assert.Single(_db.Tags.GetTagList(new ListFilter()));
            // The colour stays 3 even though the update passed null, while the description
            // changes.
            Assert.Equal(("work", "renamed", 3), (listed.Name, listed.Description, listed.Color));

            _db.Tags.RemoveDataTag(tag.Id, mail.Id, null);
            // Removing the link marks the row IsDeleted. The row can still be read.
            Assert.True(Assert.Single(_db.Repository.Get<JalrotorDataTag>(d => d.DataId == mail.Id)).IsDeleted);

            // Deleting a record removes its tags too.
            var bank = AddContainer("Bank", _db.Sales.Id);
            _db.Tags.AddDataTag(tag.Id, bank.Id, null);
            _db.Containers.DeleteContainer(_db.Containers.GetContainer(bank.Id));
            Assert.True(Assert.Single(_db.Repository.Get<JalrotorDataTag>(d => d.DataId == bank.Id)).IsDeleted);
        }

        [Fact]
        public void OrganisationUnits_ListRootsAndPath()
        {
            // A unit that alice holds no read right on is not listed.
            _db.Bind(_db.Add(new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Board" }), _db.Company);
            // The Board unit bound under Company is missing from the result. Only three units are
            // listed.
            var units = _db.Organisation.GetOrganisationUnitList<JalrotorOrganisationUnit>(new ListFilter());
            Assert.Equal(new[] { "Company", "Sales", "Smith, Alice (alice)" }, units.Select(u => u.DataName()).OrderBy(n => n));

            // Only Company is a root group.
            Assert.Equal("Company", Assert.Single(_db.Organisation.GetOrganisationUnitRootList<JalrotorOrganisationUnitGroup>(new ListFilter())).DataName());
            var team = _db.Add(new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Team" });
            _db.Bind(team, _db.Sales);
            // The path lists the ancestors from the root down, joined by " › ", and leaves the
            // unit itself out.
            Assert.Equal("Company › Sales", _db.Organisation.GetOrganisationUnitPath(team.Id));
            // GetOrganisationPath starts at the user and walks up to the root.
            Assert.Equal(new[] { "Smith, Alice (alice)", "Sales", "Company" }, _db.Organisation.GetOrganisationPath(_db.User.Id).Select(u => u.DataName()));
        }

        [Fact]
        public void OptionsAndPolicies_AreReadByNameAndId()
        {
            var options = new OptionManager(_db.Repository, _db.UserContext);
            Assert.True(options.GetUserOptionBool("UserRightOptionCanAddTag"));
            // An unknown option name returns the default that was passed in.
            Assert.True(options.GetUserOptionBool("NoSuchOption", true));
            Assert.IsType<JalrotorOptionBoolean>(options.GetOption("UserRightOptionCanAddTag"));

            var policy = new MtoPolicy { Id = Guid.NewGuid(), Name = "Strong", PasswordLenght = 16, TimeStampUtc = DateTime.UtcNow };
            _db.Repository.Add(policy);
            var policies = new PolicyManager(_db.Repository, _db.UserContext);
            Assert.Equal(16, policies.GetPolicy(policy.Id).PasswordLenght);
            Assert.Equal("Strong", Assert.Single(policies.GetAllPolicies()).Name);
        }

        [Fact]
        public void TemplateGroups_AreTakenFromTheNearestUnitOnThePath()
        {
            _db.Repository.Add(new MtoTemplateGroup { Id = Guid.NewGuid(), Name = "Company templates", OrganisationUnitId = _db.Company.Id, TimeStampUtc = DateTime.UtcNow });
            var templates = new TemplateManager(_db.Repository, _db.UserContext);

            // Sales has no group of its own, so the group on Company, next up the path, is
            // returned.
            Assert.Equal("Company templates", Assert.Single(templates.GetTemplateGroupList(_db.Sales.Id)).Name);
            // With the second argument true, the inherited group is not returned.
            Assert.Empty(templates.GetTemplateGroupList(_db.Sales.Id, true));
        }

        [Fact]
        public void Logbook_WritesOneEntryPerEventWithinFiveSeconds()
        {
            var mail = AddContainer("Mail", _db.Sales.Id);
            var logbook = new LogbookManager(_db.Repository, _db.UserContext);

            logbook.AddLogbookEntry(MtoLogbookEvent.PasswordRead, mail, "shown");
            // A second identical event right after the first adds no entry. A different info text
            // ("copied") gets its own entry, so two entries are expected.
            logbook.AddLogbookEntry(MtoLogbookEvent.PasswordRead, mail, "shown");
            logbook.AddLogbookEntry(MtoLogbookEvent.PasswordRead, mail, "copied");

            var entries = _db.Repository.Get<MtoLogbook>(l => l.DataId == mail.Id);
            Assert.Equal(new[] { "copied", "shown" }, entries.Select(e => e.Info).OrderBy(i => i));
            // Each entry is recorded against the user's unit Id, not the container's.
            Assert.All(entries, e => Assert.Equal(_db.User.Id, e.OrganisationUnitId));
        }

        [Fact]
        public void DataImages_AreListedBySearchValue_AndKeepIconAndLogoFiles()
        {
            var image = _db.Add(new MtoDataImage { Id = Guid.NewGuid(), Name = "Bank", SearchValue = "bank, money" });
            _db.Add(new MtoDataImage { Id = Guid.NewGuid(), Name = "Mail", SearchValue = "mail" });
            var images = new DataImageManager(_db.Repository, _db.UserContext, Path.Combine(_db.Folder, "images"));

            // "Money" finds the search value "bank, money" in any letter case, even though
            // FilterActive is not set.
            var found = images.GetDataImageList(new ListFilter { FilterGroups = { new ListFilterGroupContent { SearchList = { new ListFilterObjectContent { Search = "Money" } } } } });
            Assert.Equal("Bank", Assert.Single(found).Name);

            // The file methods are asynchronous and are waited on here.
            images.AddOrUpdateIcon(image.Id, new byte[] { 1, 2 }).Wait();
            images.AddOrUpdateLogo(image.Id, new byte[] { 3 }).Wait();
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(images.GetIconPath(image.Id)));
            // Deleting the logo leaves the icon file in place.
            images.DeleteLogo(image.Id).Wait();
            Assert.True(images.DoesIconForImageExist(image.Id));
            Assert.False(images.DoesLogoForImageExist(image.Id));
        }

        [Fact]
        public void Bindings_AddQueryAndRemove()
        {
            var mail = AddContainer("Mail", _db.Sales.Id);

            _db.Bindings.AddDataBinding(mail.Id, mail.DataType(), _db.Company.Id, _db.Company.DataType());

            // Mail was already bound to Sales when it was created, so after the new binding to
            // Company it has two parents.
            Assert.Equal(new[] { _db.Company.Id, _db.Sales.Id }.OrderBy(i => i), _db.Bindings.GetDataBindingByData(mail.Id).Select(b => b.ParentDataId).OrderBy(i => i));
            Assert.Contains(_db.Bindings.GetDataBindingByParent(_db.Company.Id, mail.DataType()), b => b.DataId == mail.Id);
            // Removal is by parent data type. Since Sales and Company share that type, every
            // binding of mail is expected to be marked deleted.
            _db.Bindings.RemoveDataBinding(mail.Id, _db.Company.DataType());
            Assert.All(_db.Bindings.GetDataBindingByData(mail.Id), b => Assert.True(b.IsDeleted));
        }

        [Fact]
        public void AddingABindingToAUnitWithoutAppendRight_IsRefused()
        {
            var mail = AddContainer("Mail", _db.Sales.Id);
            // Board is created but never bound into the user's tree, and adding a binding to it
            // must throw InsufficientRightsException.
            var board = _db.Add(new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Board" });

            Assert.Throws<global::AppUtils.Exceptions.InsufficientRightsException>(() => _db.Bindings.AddDataBinding(mail.Id, mail.DataType(), board.Id, board.DataType()));
        }

        [Fact]
        public void ForceContainerResync_FlagsContainerItemsAndTags()
        {
            var mail = AddContainer("Mail", _db.Sales.Id);
            var tag = _db.Tags.AddOrUpdateTag("work", "", false, null);
            _db.Tags.AddDataTag(tag.Id, mail.Id, null);

            _db.Containers.ForceContainerResync(mail.Id);

            var container = _db.Containers.GetContainer(mail.Id);
            Assert.True(container.RequireResync);
            Assert.All(container.Items, i => Assert.True(i.RequireResync));
            // The tag linked to the container is flagged for resync along with the container and
            // its items.
            Assert.True(_db.Tags.GetTag(tag.Id).RequireResync);
            // The system tag is not linked to the container and stays unflagged.
            Assert.False(_db.Tags.GetTag(_db.Repository.GetSingleOrDefault<MtoTag>(t => t.SystemTag).Id).RequireResync);
        }

        [Fact]
        public void ExecuteQueryToString_RunsARawQuery()
        {
            // A raw SQL query over the MtoData table, selecting user rows by their Discriminator
            // column.
            var result = new global::OfflineAccessDataLayer.Database.DataAccess.DataRepository(_db.Repository).ExecuteQueryToString("SELECT MtoOrganisationUnitUser_UserName AS UserName FROM MtoData WHERE Discriminator = 'MtoOrganisationUnitUser'");

            Assert.Equal(1, result.ResultSetCount);
            // One result set comes back, and the user name alice appears in its string form.
            Assert.Contains("alice", result.ResultString);
        }
    }
}
