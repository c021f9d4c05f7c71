/*
 * Checks that TaskWithMaxWaitingTime hands back a task's own exception when the task faults long
 * before the 5000 limit, rather than hiding it.
 */
using System;
using System.Threading.Tasks;
using AlleRo;
using Xunit;

namespace MobileApp.Tests.AlleRo
{
    public class AsyncHelperTests
    {
        [Fact]
        public async Task TaskWithMaxWaitingTime_PassesOnAFaultBeforeTheLimit()
        {
            var failing = Task.Run(() => throw new InvalidOperationException("failed"));

            await Assert.ThrowsAsync<InvalidOperationException>(() => AsyncHelper.TaskWithMaxWaitingTime(failing, 5000));
        }
    }
}
