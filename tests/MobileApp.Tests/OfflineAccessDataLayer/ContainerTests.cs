using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Manager;
using VelrivikApi;
using Xunit;

namespace MobileApp.Tests.OfflineAccessDataLayer
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own OfflineDb, disposed
    /// afterwards.
    /// </summary>
    public class ContainerTests : IDisposable
    {
        private readonly OfflineDb _db = new OfflineDb();

        public void Dispose() => _db.Dispose();

        internal static MtoContainer NewContainer(string name, params MtoContainerItem[] items)
        {
            return new MtoContainer { Id = Guid.NewGuid(), ContainerType = MtoContainerType.ContainerPassword, Name = name, Items = items.ToList() };
        }

        internal static MtoContainerItem Item(string name, MtoContainerItemType type, string value)
        {
            var item = new MtoContainerItem { Id = Guid.NewGuid(), Name = name, ContainerItemType = type, EntityState = MtoEntityState.Added };
            // Password items carry their value in PasswordValue, all other types in Value.
            if (type == MtoContainerItemType.ContainerItemPassword)
                item.PasswordValue = value;
            else
                item.Value = value;
            return item;
        }

        /// <summary>
        /// Collects the item's legitimate data rights and lets the logged-in user decrypt the data
        /// key from them. Then it decrypts the base64 ValueMemo and reads it as UTF-8.
        /// </summary>
        private string Decrypt(MtoContainerItem item)
        {
            var rights = _db.RightManager.GetLegitimateDataRights(item.Id).ToList();
            var dataKey = _db.Login().DecryptDataRight(rights);
            return Encoding.UTF8.GetString(new EncryptionManager(_db.Repository, _db.UserContext).Decrypt(dataKey, Convert.FromBase64String(item.ValueMemo)));
        }

        [Fact]
        public void AddReadDecryptUpdateDelete()
        {
            var added = _db.Containers.AddMtoContainer(NewContainer("Mail",
                Item("User", MtoContainerItemType.ContainerItemText, "alice@example.test"),
                Item("Password", MtoContainerItemType.ContainerItemPassword, "s3cret")), _db.Sales.Id);

            var read = _db.Containers.GetContainer(added.Id);
            Assert.Equal("Mail", read.Name);
            // Items keep the order in which they were added.
            Assert.Equal(new[] { "User", "Password" }, read.Items.Select(i => i.Name));
            var password = read.Items[1];
            Assert.NotEqual("s3cret", password.ValueMemo);
            // The data key is stored only in alice's right, encrypted with her public key.
            Assert.NotNull(_db.RightManager.GetLegitimateDataRight(password.Id, _db.User.Id, Rights.RightRead).RightKey);
            // The read container holds the password only as ciphertext in ValueMemo.
            password.PasswordValue = Decrypt(password);
            Assert.Equal("s3cret", password.PasswordValue);
            // AddMtoContainer binds the container under the unit it was given.
            Assert.Contains(_db.Bindings.GetDataBindingByData(added.Id), b => b.ParentDataId == _db.Sales.Id);

            read.Name = "Mail account";
            password.PasswordValue = "n3w-secret";
            var updated = _db.Containers.UpdateContainer(read, _db.Login());
            Assert.Equal("Mail account", updated.Name);
            Assert.Equal("n3w-secret", Decrypt(updated.Items.Single(i => i.Name == "Password")));

            _db.Containers.DeleteContainer(updated);
            // Deletion only marks the container; marked containers are not counted.
            Assert.True(_db.Containers.GetContainer(added.Id).IsDeleted);
            Assert.Equal(0, _db.Containers.GetContainerCount(MtoContainerType.ContainerPassword, new ContainerListFilter()));
        }

        [Fact]
        public void EmptyMandatoryItem_IsAPlausibilityError()
        {
            var item = Item("User", MtoContainerItemType.ContainerItemText, "");
            item.Mandatory = true;

            // The empty mandatory value yields exactly one IsNull field.
            var error = Assert.Throws<MtoExceptionPlausibility>(() => _db.Containers.AddMtoContainer(NewContainer("Mail", item), _db.Sales.Id));

            Assert.Equal(MtoExceptionPlausibilityType.IsNull, Assert.Single(error.PlausibilityFields).PlausibilityType);
            // A refused container is not stored.
            Assert.Null(_db.Containers.GetContainer(item.ContainerId));
        }

        [Fact]
        public void DuplicateItemNames_AreAPlausibilityError()
        {
            var container = NewContainer("Mail", Item("User", MtoContainerItemType.ContainerItemText, "a"), Item("User", MtoContainerItemType.ContainerItemText, "b"));

            var error = Assert.Throws<MtoExceptionPlausibility>(() => _db.Containers.AddMtoContainer(container, _db.Sales.Id));

            // Duplicate item names are refused even when the values differ.
            Assert.Equal(VelrivikApiExceptionCode.PLAUSI_CONTAINER_DUBLICATED_ITEM_NAMES, error.ExceptionCode);
        }

        [Fact]
        public void AddingToAUnitWithoutAppendRight_IsRefused()
        {
            var board = _db.Add(new JalrotorOrganisationUnitGroup { Id = Guid.NewGuid(), GroupName = "Board" });
            // Only a read right is granted, so the append right that adding needs is missing.
            _db.AddRight(board.Id, _db.User.Id, Rights.RightRead);

            Assert.Throws<InsufficientRightsException>(() => _db.Containers.AddMtoContainer(NewContainer("Mail", Item("User", MtoContainerItemType.ContainerItemText, "a")), board.Id));
            Assert.False(_db.RightManager.HasObjectRight(board.Id, Rights.RightAppend));
        }
    }
}
