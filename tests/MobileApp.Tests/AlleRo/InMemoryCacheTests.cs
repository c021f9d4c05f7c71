using System;
using System.Threading;
using AlleRo;
using Xunit;

namespace MobileApp.Tests.AlleRo
{
    public class InMemoryCacheTests
    {
        [Fact]
        public void GetOrAdd_KeepsFirstValue()
        {
            // The cache is a shared instance, so a fresh key keeps the tests apart.
            var key = Guid.NewGuid().ToString();
            var cache = InMemoryCache<string>.Instance;

            Assert.False(cache.Contains(key));
            Assert.Equal("first", cache.GetOrAdd(key, null, "first"));
            // The key already holds a value, so the factory's value is not taken.
            Assert.Equal("first", cache.GetOrAdd(key, null, k => "second"));
            Assert.True(cache.Contains(key));
        }

        [Fact]
        public void ExpiredEntry_IsGoneAndReplaced()
        {
            var key = Guid.NewGuid().ToString();
            var cache = InMemoryCache<string>.Instance;
            cache.GetOrAdd(key, TimeSpan.FromMilliseconds(30), "old");

            // Twice the 30 ms lifetime, so the entry has surely expired.
            Thread.Sleep(60);

            Assert.False(cache.Contains(key));
            Assert.Equal("new", cache.GetOrAdd(key, TimeSpan.FromMilliseconds(30), "new"));
        }
    }
}
