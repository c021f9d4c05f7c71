using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using MobileClientLayer.Enums;
using MobileClientLayer.Events;
using MobileClientLayer.Session;
using MobileClientLayer.Synchronisation;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using VelrivikApi.Synchronization;
using Xunit;

namespace MobileApp.Tests.Server
{
    /// <summary>005's online jobs through DataAccess against the server stand-in (stubs/VelrivikServer) on 127.0.0.1.</summary>
    public class OnlineJobTests
    {
        [Fact]
        public async Task DatabaseInfo_ListsTheServersDatabases_AndFailsWhereNothingListens()
        {
            await using var server = await TestServer.StartAsync();

            var databases = await DataAccess.GetDatabaseInfoFromServer(server.Host.Address, server.TrustingHandler);

            // Assert.Equal compares sequences in order, so the server's databases must be listed
            // as Main then Second, not just contain both names.
            Assert.Equal(new[] { "Main", "Second" }, databases.Select(d => d.Item1));
            Assert.All(databases, d => Assert.Equal(server.Host.Address, d.Item2));
            // Binding to port 0 lets the OS pick a free port, and stopping the listener leaves
            // that port closed, so the request to it fails with HttpRequestException.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            await Assert.ThrowsAsync<HttpRequestException>(() => DataAccess.GetDatabaseInfoFromServer($"https://127.0.0.1:{port}", server.TrustingHandler));
        }

        [Fact]
        public async Task FirstLogin_PasswordAndTotp_CompletesProfile_DownloadsDatabase_ThenLogsInOffline()
        {
            await using var server = await TestServer.StartAsync();
            var profile = server.NewProfile("ben");

            // The using block disposes the first session before the asserts. The profile values it
            // wrote (DatabaseId, UserId, LastOfflineSyncUtc) are therefore checked on the profile
            // object alone.
            using (var first = server.Open(profile, new TestCallback("Ben-1234", TestServer.BenTotp)))
                await first.Login("Ben-1234");

            Assert.Equal(server.Main.Id, profile.DatabaseId);
            Assert.Equal(server.Main.User("ben").Id, profile.UserId);
            Assert.NotNull(profile.LastOfflineSyncUtc);
            // A new session on the existing offline database logs in offline and opens the downloaded secrets.
            using var offline = server.Open(profile, new TestCallback("Ben-1234"));
            // This callback is given no TOTP code, so the second login is expected to succeed
            // without the second factor used on first login.
            await offline.Login("Ben-1234");
            var wifi = await offline.Operations.ContainerOperations.GetContainer(server.Main.Containers.Values.Single(c => c.Name == "Wifi").Id);
            Assert.True(wifi.Items.Single(i => i.Name == "Password").IsSecret());
            Assert.Equal("wifi-secret", offline.Operations.ContainerOperations.DecryptContainerItem(wifi.Items.Single(i => i.Name == "Password")));
            // The test expects Mail to be absent from ben's downloaded database, so GetContainer
            // returns null for it.
            Assert.Null(await offline.Operations.ContainerOperations.GetContainer(server.Main.Containers.Values.Single(c => c.Name == "Mail").Id));
        }

        [Fact]
        public async Task FirstLogin_WithAWrongPassword_IsRefusedWithWrongPassword()
        {
            await using var server = await TestServer.StartAsync();
            using var dataAccess = server.Open(server.NewProfile("anna"), new TestCallback("not-annas"));

            var refused = await Assert.ThrowsAsync<VelrivikServiceException>(() => dataAccess.Login("not-annas"));

            Assert.Equal(VelrivikApiExceptionCode.WrongPassword, refused.ExceptionCode);
        }

        [Fact]
        public async Task FullSync_SendsOfflineChanges_BringsServerChanges_RemovesDeleted_AndRecordsConflicts()
        {
            await using var server = await TestServer.StartAsync();
            var profile = server.NewProfile("anna");
            using var anna = server.Open(profile, new TestCallback("Anna-1234"));
            await anna.Login("Anna-1234");
            // Single throws if no container, or more than one, has the given name. That keeps each
            // id lookup unambiguous.
            Guid Id(string name) => server.Main.Containers.Values.Single(c => c.Name == name).Id;
            Guid mail = Id("Mail"), wifi = Id("Wifi"), printer = Id("Printer"), old = Id("Old");

            // Meanwhile on the server: ben renames Wifi and Printer and deletes Old; then anna renames Mail and Printer offline.
            var ben = await server.BenOnServerAsync();
            // Ben's server edits are sent before anna's offline edits. Printer ends up changed on
            // both sides, which sets up the conflict checked later.
            await ben.SynchronizationManager.SyncToServer(new VelrivikSyncToServerArgs
            {
                Containers = new List<VelrivikContainer>
                {
                    ServerChange(wifi, "Wifi 5G", VelrivikSyncOperation.UpdateThenCheckConflict),
                    ServerChange(printer, "Printer (ben)", VelrivikSyncOperation.UpdateThenCheckConflict),
                    ServerChange(old, null, VelrivikSyncOperation.Delete)
                }
            });
            await Rename(anna, mail, "Mail (anna)");
            await Rename(anna, printer, "Printer (anna)");
            var added = await anna.Operations.ContainerOperations.AddContainer(new MtoContainer { Name = "Added offline", Items = new List<MtoContainerItem>() }, null);
            var announced = new List<ChangedItems<MtoContainer>>();
            // Subscribing after the local edits means announced holds only what the full sync
            // reports.
            anna.Distributor.SubscribeChanges<MtoContainer>(announced.Add);

            await anna.BackgroundQueues.QueueFullSync(new FullSyncArgs { IsManualSync = true, ThrowExceptions = true });

            Assert.Equal("Mail (anna)", server.Main.Containers[mail].Name);
            Assert.Equal(VelrivikContainerType.Container, server.Main.Containers.Values.Single(c => c.Name == "Added offline").ContainerType);
            Assert.Equal("Wifi 5G", (await anna.Operations.ContainerOperations.GetContainer(wifi)).Name);
            Assert.Contains(announced, a => a.UpdatedItems.Any(c => c.Id == wifi));
            Assert.Null(await anna.Operations.ContainerOperations.GetContainer(old));
            Assert.Contains(announced, a => a.DeletedItems.Any(c => c.Id == old));
            // For the conflicting Printer, the server keeps ben's name. Anna's copy gets a sync
            // error keyed by Printer's id.
            Assert.Equal("Printer (ben)", server.Main.Containers[printer].Name);
            Assert.Contains(printer, (await anna.Operations.ContainerOperations.GetContainerSyncErrors(new ContainerListFilter())).Keys);

            // A record deleted offline that the server holds is sent once: the server's delete clears its change flag.
            var sent = server.Main.Containers.Values.Single(c => c.Name == "Added offline").Id;
            // Added offline already exists on the server after the full sync, so deleting it
            // locally sends a delete of a record the server holds.
            await anna.Operations.ContainerOperations.DeleteContainer(await anna.Operations.ContainerOperations.GetContainer(sent));
            // A single SyncToServer pass is run directly, not a full sync, so only the outgoing
            // step is exercised.
            await new SyncToServer(anna).DoSyncToServer();
            // The cast to OfflineOperations is what exposes NewRepository; it throws if Operations
            // is another type. The record is still found locally, and its HasLocalChanges flag
            // must be false.
            using (var repo = ((global::MobileClientLayer.Operations.OfflineOperations.OfflineOperations)anna.Operations).NewRepository)
                Assert.False(Assert.Single(repo.Get<MtoContainer>(c => c.Id == sent)).HasLocalChanges);
        }

        [Fact]
        public async Task InvalidCertificate_AskedOncePerSession_DenyStops_AllowAlwaysIsKeptInTheProfile()
        {
            await using var server = await TestServer.StartAsync();
            var deny = new TestCallback("Anna-1234", certificateAction: InvalidCertificateAction.Deny);
            using (var denied = server.Open(server.NewProfile("anna"), deny))
            {
                // Both logins fail, yet CertificateQuestions is 1. The Deny answer is reused for
                // the second call within the same session.
                await Assert.ThrowsAsync<HttpRequestException>(() => denied.Login("Anna-1234"));
                await Assert.ThrowsAsync<HttpRequestException>(() => denied.Login("Anna-1234"));
            }
            Assert.Equal(1, deny.CertificateQuestions);

            var profile = server.NewProfile("anna");
            var allowAlways = new TestCallback("Anna-1234", certificateAction: InvalidCertificateAction.AllowAlways);
            using (var allowed = server.Open(profile, allowAlways))
                await allowed.Login("Anna-1234");
            Assert.Equal(1, allowAlways.CertificateQuestions);
            // AllowAlways stores the server certificate's thumbprint in the profile's
            // IgnoredCertificates.
            Assert.Equal(server.Host.Certificate.Thumbprint, profile.IgnoredCertificates.Single().Thumbprint);
            // This callback would deny, but it must never be asked. Login and full sync succeed
            // because of the thumbprint stored in the profile, and the zero count checked below
            // confirms no question was raised.
            var nextSession = new TestCallback("Anna-1234", certificateAction: InvalidCertificateAction.Deny);
            using (var next = server.Open(profile, nextSession))
            {
                await next.Login("Anna-1234");
                await next.BackgroundQueues.QueueFullSync(new FullSyncArgs { IsManualSync = true, ThrowExceptions = true });
            }
            Assert.Equal(0, nextSession.CertificateQuestions);
        }

        [Fact]
        public async Task Logout_EndsTheServerSession()
        {
            await using var server = await TestServer.StartAsync();
            using var anna = server.Open(server.NewProfile("anna"), new TestCallback("Anna-1234"));
            await anna.Login("Anna-1234");
            Assert.Single(server.Host.State.Sessions);

            // QueueLogout is not awaited, so the session may still exist on the server right after
            // this call.
            anna.BackgroundQueues.QueueLogout();

            // Polls up to 100 times with 50 ms delays, about five seconds in total, until the
            // server reports no sessions.
            for (int i = 0; i < 100 && server.Host.State.Sessions.Count > 0; i++)
                await Task.Delay(50);
            Assert.Empty(server.Host.State.Sessions);
        }

        /// <summary>
        /// Each change gets a fresh TransactionId and the current UTC time. The name is null for a
        /// Delete, since only the id matters for it.
        /// </summary>
        private static VelrivikContainer ServerChange(Guid id, string name, VelrivikSyncOperation operation) => new VelrivikContainer
        {
            Id = id, Name = name, SyncOperation = operation, TransactionId = Guid.NewGuid(), TimeStampUtc = DateTime.UtcNow,
            ContainerType = VelrivikContainerType.Container
        };

        /// <summary>
        /// Reads the stored container first so the update carries all its other fields. If the id
        /// is not found locally, container is null and the assignment throws.
        /// </summary>
        private static async Task Rename(DataAccess dataAccess, Guid id, string name)
        {
            var container = await dataAccess.Operations.ContainerOperations.GetContainer(id);
            container.Name = name;
            await dataAccess.Operations.ContainerOperations.UpdateContainer(container);
        }
    }
}
