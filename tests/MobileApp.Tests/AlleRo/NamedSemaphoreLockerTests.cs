using System.Threading.Tasks;
using AlleRo;
using Xunit;

namespace MobileApp.Tests.AlleRo
{
    public class NamedSemaphoreLockerTests
    {
        [Fact]
        public async Task SameNameSerialises_DifferentNamesDoNotBlock()
        {
            var locker = new NamedSemaphoreLocker();
            var release = new TaskCompletionSource<bool>();
            // The first holder of "a" keeps the lock until release completes.
            var first = locker.GetLock("a").LockAsync(() => release.Task);

            var sameNameRan = false;
            var sameName = locker.GetLock("a").LockAsync(() => { sameNameRan = true; return Task.CompletedTask; });
            var otherName = locker.GetLock("b").LockAsync(() => Task.CompletedTask);

            // "b" must finish within a second while "a" is still held.
            Assert.Same(otherName, await Task.WhenAny(otherName, Task.Delay(1000)));
            // The second task for "a" must wait for the first.
            Assert.False(sameNameRan);

            release.SetResult(true);
            await Task.WhenAll(first, sameName);
            Assert.True(sameNameRan);
        }
    }
}
