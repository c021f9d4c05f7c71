using System;
using AlleRo;
using Xunit;

namespace MobileApp.Tests.AlleRo
{
    public class FunctionEqualityComparerFactoryTests
    {
        private class WithId : IObjectWithId
        {
            public Guid Id { get; set; }
            public string Name;
        }

        private class Keyed
        {
            [PartOfKey]
            public Guid DataId { get; set; }
            [PartOfKey]
            public string Name;
            public string Value { get; set; }
        }

        [Fact]
        public void Create_ComparesById()
        {
            // With no functions given, an IObjectWithId type is compared by Id only; Name differs
            // here and must not matter.
            var comparer = FunctionEqualityComparerFactory.Create<WithId>();
            var id = Guid.NewGuid();
            var a = new WithId { Id = id, Name = "a" };
            var b = new WithId { Id = id, Name = "b" };

            Assert.True(comparer.Equals(a, b));
            // Equal items must also hash alike, or dictionaries and sets would keep both.
            Assert.Equal(comparer.GetHashCode(a), comparer.GetHashCode(b));
            Assert.False(comparer.Equals(a, new WithId { Id = Guid.NewGuid(), Name = "a" }));
        }

        [Fact]
        public void CreateByReference_IgnoresEqualContent()
        {
            var comparer = FunctionEqualityComparerFactory.CreateByReference<string>();
            // new string builds a separate instance, so the second one has equal content but a
            // different reference; a literal could be interned and share it.
            var a = new string('x', 3);

            Assert.True(comparer.Equals(a, a));
            Assert.False(comparer.Equals(a, new string('x', 3)));
        }

        [Fact]
        public void CreateByAttributes_ComparesOnlyPartOfKeyMembers()
        {
            var comparer = FunctionEqualityComparerFactory.CreateByAttributes<Keyed>();
            var id = Guid.NewGuid();
            // Value has no PartOfKey, so a differing Value must not matter; below, each key member
            // is changed on its own and must make the items unequal.
            var a = new Keyed { DataId = id, Name = "user", Value = "1" };
            var b = new Keyed { DataId = id, Name = "user", Value = "2" };

            Assert.True(comparer.Equals(a, b));
            Assert.Equal(comparer.GetHashCode(a), comparer.GetHashCode(b));
            Assert.False(comparer.Equals(a, new Keyed { DataId = id, Name = "other", Value = "1" }));
            Assert.False(comparer.Equals(a, new Keyed { DataId = Guid.NewGuid(), Name = "user", Value = "1" }));
        }

        [Fact]
        public void CreateByMostSuitable_WithoutKeyThrows()
        {
            // Uri has no PartOfKey members: CreateByAttributes gives null, and
            // CreateByMostSuitable throws instead of returning no comparer.
            Assert.Null(FunctionEqualityComparerFactory.CreateByAttributes<Uri>());
            Assert.Throws<InvalidEqualityComparerException>(() => FunctionEqualityComparerFactory.CreateByMostSuitable<Uri>());
        }
    }
}
