using System;
using System.Diagnostics;
using System.Threading;
using AlleRo;
using Xunit;

namespace MobileApp.Tests.AlleRo
{
    public class DelayedThreadTests
    {
        [Fact]
        public void SecondTriggerPostponesTheSingleRun()
        {
            var runs = 0;
            // The callback writes the time of the run, so the assertion can check the second
            // trigger postponed it rather than adding a run.
            var ranAt = TimeSpan.Zero;
            var watch = Stopwatch.StartNew();
            var delayed = new DelayedThread(() => { ranAt = watch.Elapsed; Interlocked.Increment(ref runs); });

            delayed.TriggerInMs(250);
            Thread.Sleep(50);
            var secondTrigger = watch.Elapsed;
            delayed.TriggerInMs(250);

            // Polls up to two seconds for the first run; the extra 100 ms after it lets a second,
            // unwanted run show up in the count.
            while (Volatile.Read(ref runs) == 0 && watch.ElapsedMilliseconds < 2000)
                Thread.Sleep(10);
            Thread.Sleep(100);

            Assert.Equal(1, runs);
            // 240 rather than 250 leaves 10 ms of slack for timer resolution.
            Assert.True(ranAt >= secondTrigger + TimeSpan.FromMilliseconds(240), $"ran at {ranAt}, second trigger at {secondTrigger}");
        }
    }
}
