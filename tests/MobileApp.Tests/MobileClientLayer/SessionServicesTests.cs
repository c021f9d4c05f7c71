/*
 * Tests the client session services one at a time: the Distributor's typed change sets and named
 * events, the tag and image caches of CachedData, the background job queue and its delayed sync
 * trigger, the certificate decision in OnlineOperations, and the progress callbacks of
 * TaskManager. Tests that need a store build a ClientSession in a using block, seed its offline
 * repository, and then work through the DataAccess object it exposes. The certificate and task
 * manager tests build their objects directly, with callbacks that count the questions asked or
 * record each event as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MobileClientLayer.Caches;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;
using MobileClientLayer.Events;
using MobileClientLayer.Operations.OnlineOperations;
using MobileClientLayer.TaskScheduling;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using Xunit;

namespace MobileApp.Tests.MobileClientLayer
{
    public class SessionServicesTests
    {
        /// <summary>
        /// Polls the condition every 50 ms, at most 100 times (about five seconds). On timeout it
        /// returns quietly, so the asserts that follow report the failure.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
        }

        [Fact]
        public void Distributor_DeliversChangeSetsAndNamedEvents_UntilUnsubscribed()
        {
            var distributor = new Distributor();
            ChangedItems<MtoTag> received = null;
            var named = 0;
            Action<ChangedItems<MtoTag>> onTags = changes => received = changes;
            Action onNamed = () => named++;
            distributor.SubscribeChanges(onTags);
            distributor.Subscribe("ContainerOrItemsChanged", onNamed);

            var tagChanges = new ChangedItems<MtoTag>();
            tagChanges.AddedItems.Add(new MtoTag { Name = "Work" });
            // An empty change set is sent first and received stays null, so the test expects empty
            // sets never to reach subscribers.
            distributor.TriggerChanges(new ChangedItems<MtoTag>());
            Assert.Null(received);
            distributor.TriggerChanges(tagChanges);
            distributor.Trigger("ContainerOrItemsChanged");
            // Assert.Same requires the very instance that was triggered, not an equal copy.
            Assert.Same(tagChanges, received);
            Assert.Equal(1, named);

            // Reset so that any delivery after unsubscribing would show up as a non-null value.
            received = null;
            distributor.UnsubscribeChanges(onTags);
            distributor.Unsubscribe("ContainerOrItemsChanged", onNamed);
            distributor.TriggerChanges(tagChanges);
            distributor.Trigger("ContainerOrItemsChanged");
            Assert.Null(received);
            // named stays at 1, so the named handler did not run again after Unsubscribe.
            Assert.Equal(1, named);
        }

        [Fact]
        public async Task CachedData_ReloadsTheTagCache_AfterATagChange()
        {
            using (var session = new ClientSession())
            {
                // The option is stored as true before any tag is added through the operations.
                using (var repo = session.Offline.NewRepository)
                    repo.Add<JalrotorOption>(new JalrotorOptionBoolean { Id = Guid.NewGuid(), Name = "UserRightOptionCanAddTag", ValueBoolean = true });
                var cachedData = new CachedData(session.DataAccess);
                // Reading the list here fills the cache before the tag exists.
                var before = (await cachedData.TagCache.GetList()).Count;

                var tag = await session.DataAccess.Operations.TagOperations.AddOrUpdateTag(new MtoTag { Name = "Travel" });
                // The add alone leaves the cached count unchanged. The cache only reloads once the
                // distributor announces the tag change, as below.
                Assert.Equal(before, (await cachedData.TagCache.GetList()).Count);

                var changes = new ChangedItems<MtoTag>();
                changes.AddedItems.Add(tag);
                session.DataAccess.Distributor.TriggerChanges(changes);
                Assert.Contains(await cachedData.TagCache.GetList(), t => t.Name == "Travel");
            }
        }

        [Fact]
        public async Task DataImageCache_AsksForTheFullHost_BeforeTakingTheParentDomainsImage()
        {
            using (var session = new ClientSession())
            {
                // Two images for the same domain tree: one for example.test and one for the
                // subdomain mail.example.test.
                var domain = new MtoDataImage { Id = Guid.NewGuid(), Name = "Example", SearchValue = "example.test", DataStates = DataStates.StateActive, EntityState = MtoEntityState.Added };
                var mail = new MtoDataImage { Id = Guid.NewGuid(), Name = "Example Mail", SearchValue = "mail.example.test", DataStates = DataStates.StateActive, EntityState = MtoEntityState.Added };
                using (var repo = session.Offline.NewRepository)
                    repo.Add(domain, mail);
                foreach (var image in new[] { domain, mail })
                    await session.Offline.ImageOperations.AddOrUpdateIcon(image.Id, new byte[] { 1 });
                var cache = new CachedData(session.DataAccess).DataImageCache;
                MtoContainer WithUrl(string url) => new MtoContainer { Name = "Login", Items = new List<MtoContainerItem> { new MtoContainerItem { ContainerItemType = MtoContainerItemType.Url, Value = url } } };

                // shop.example.test has no image of its own, so the parent domain's image
                // "Example" is expected.
                Assert.Equal("Example", (await cache.GetImage(WithUrl("https://shop.example.test/"))).Name);
                // mail.example.test matches a full host, and that image wins over the parent
                // domain's.
                Assert.Equal("Example Mail", (await cache.GetImage(WithUrl("https://mail.example.test/"))).Name);
            }
        }

        [Fact]
        public async Task BackgroundQueues_RunJobsInOrder_AndTriggerOneDelayedSync()
        {
            // The session starts without logging in. Only its background queues and callback are
            // used.
            using (var session = new ClientSession(login: false))
            {
                var queues = session.DataAccess.BackgroundQueues;
                var order = new List<int>();
                // Job 1 waits 100 ms, yet jobs 2 and 3 still finish after it. This shows the queue
                // runs one job at a time, in order.
                queues.QueueLoadImageTask(async () => { await Task.Delay(100); order.Add(1); });
                queues.QueueLoadImageTask(() => { order.Add(2); return Task.CompletedTask; });
                queues.QueueLoadImageTask(() => { order.Add(3); return Task.CompletedTask; });
                await WaitFor(() => order.Count == 3);
                Assert.Equal(new[] { 1, 2, 3 }, order);

                // Two triggers with the same delay: no sync question is asked at once, and after
                // the first one arrives and another 500 ms pass, the count is still exactly 1.
                queues.TriggerFullSyncInMs(300);
                queues.TriggerFullSyncInMs(300);
                Assert.Equal(0, session.Callback.SyncQuestions);
                await WaitFor(() => session.Callback.SyncQuestions > 0);
                await Task.Delay(500);
                Assert.Equal(1, session.Callback.SyncQuestions);
            }
        }

        [Fact]
        public void CertificateHandler_DeniesForTheSession_AllowsOnce_AndStoresAlwaysInTheProfile()
        {
            // One profile is shared by all four OnlineOperations below, so only what is stored in
            // it carries from one instance to the next.
            var profile = new UserProfile { ServerAddress = "127.0.0.1:9" };
            using (var rsa = RSA.Create(2048))
            using (var certificate = new CertificateRequest("CN=server.test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                       .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
            {
                var deny = new TestCallback { CertificateAnswer = InvalidCertificateAction.Deny };
                var online = new OnlineOperations(profile, deny);
                Assert.False(online.ShouldAllowInvalidCertifiacte(certificate));
                // The second call is also refused without a new question, so the Deny answer is
                // remembered within this instance.
                Assert.False(online.ShouldAllowInvalidCertifiacte(certificate));
                Assert.Equal(1, deny.CertificateQuestions);

                var once = new TestCallback { CertificateAnswer = InvalidCertificateAction.AllowThisSession };
                online = new OnlineOperations(profile, once);
                Assert.True(online.ShouldAllowInvalidCertifiacte(certificate));
                Assert.True(online.ShouldAllowInvalidCertifiacte(certificate));
                Assert.Equal(1, once.CertificateQuestions);
                // AllowThisSession is asked once, allows both calls, and leaves the profile's
                // ignored list empty.
                Assert.Empty(profile.IgnoredCertificates);

                var always = new TestCallback { CertificateAnswer = InvalidCertificateAction.AllowAlways };
                Assert.True(new OnlineOperations(profile, always).ShouldAllowInvalidCertifiacte(certificate));
                // AllowAlways stores the certificate's thumbprint in the profile and reports one
                // profile change through the callback.
                Assert.Equal(certificate.Thumbprint, Assert.Single(profile.IgnoredCertificates).Thumbprint);
                Assert.Equal(1, always.ProfileChanges);

                var nextSession = new TestCallback { CertificateAnswer = InvalidCertificateAction.Deny };
                // A new instance whose callback would deny still allows, and it never asks,
                // because the profile already lists the thumbprint.
                Assert.True(new OnlineOperations(profile, nextSession).ShouldAllowInvalidCertifiacte(certificate));
                Assert.Equal(0, nextSession.CertificateQuestions);
            }
        }

        /// <summary>
        /// Records each TaskManager callback as a string. RemoveSubprogress includes progress.Info
        /// so the test can tell which sub-progress went away.
        /// </summary>
        private class ProgressRecorder : ITaskManagerCallback
        {
            public readonly List<string> Events = new List<string>();
            public void TaskStarted(ProgressTask task) => Events.Add("started");
            public void TaskFinished(ProgressTask task) => Events.Add("finished");
            public void AddProgress(ProgressBinding progress) => Events.Add("add");
            public void AddSubProgress(ProgressBinding progress, ProgressBinding parentProgress) => Events.Add("add sub");
            public void RemoveProgress(ProgressBinding progress) => Events.Add("remove");
            public void RemoveSubprogress(ProgressBinding progress) => Events.Add("remove sub " + progress.Info);
            public string GetExceptionText(Exception ex) => ex.Message;
        }

        [Fact]
        public async Task TaskManager_ReportsProgressToItsCallback_AndRecordsErrors()
        {
            var recorder = new ProgressRecorder();
            ProgressTask finished = null;
            await new TaskManager(recorder).StartTask(new TaskStartInfo
            {
                Action = root => root.Run(sub => sub.Run(() => throw new InvalidOperationException("broken"),
                                                        new RunBehaviour { ActionName = "inner", HandleException = true }),
                                          new RunBehaviour { ActionName = "outer", ShowProgress = true }),
                FinishedAction = task => finished = task
            });

            // Expected order: the outer progress is added, then the inner sub-progress is added
            // and removed. "finished" comes before the outer progress is removed.
            Assert.Equal(new[] { "started", "add", "add sub", "remove sub inner", "finished", "remove" }, recorder.Events);
            // The handled exception ends up in the task's protocol under the inner run's action
            // name.
            var error = Assert.Single(finished.Protocol.Errors);
            Assert.Equal("inner", error.ActionName);
            Assert.Equal("broken", error.Exception.Message);
        }
    }
}
