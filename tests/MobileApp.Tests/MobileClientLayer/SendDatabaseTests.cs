using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MobileApp.Tests.MobileClientLayer
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so they do not compete for port 8002.
    /// </summary>
    [Collection("Port8002")]
    public class SendDatabaseTests
    {
        [Fact]
        public async Task SendDatabase_WritesTheDatabaseFilesToTheRemoteAppService()
        {
            using (var session = new ClientSession())
            {
                var path = session.Profile.DatabasePath;
                // The database file always counts; its -shm and -wal side files count only when
                // present. With both present, three connections are expected.
                var expectedFiles = 1 + (File.Exists(path + "-shm") ? 1 : 0) + (File.Exists(path + "-wal") ? 1 : 0);
                var listener = new TcpListener(IPAddress.Loopback, 8002);
                listener.Start();
                try
                {
                    // Started before SendDatabase so the connections are not refused. Each file
                    // arrives on its own connection and is read to the end as one JSON document.
                    var receive = Task.Run(async () =>
                    {
                        var files = new List<JObject>();
                        for (var i = 0; i < expectedFiles; i++)
                            using (var client = await listener.AcceptTcpClientAsync())
                            using (var reader = new StreamReader(client.GetStream()))
                                files.Add(JObject.Parse(await reader.ReadToEndAsync()));
                        return files;
                    });

                    session.DataAccess.Operations.DatabaseOperations.SendDatabase("127.0.0.1");

                    var received = await receive;
                    var database = received.Single(f => (string)f["FileName"] == "offline.db.db");
                    Assert.Equal(File.ReadAllBytes(path), Convert.FromBase64String((string)database["FileData"]));
                    // Side files are named after the database file, so every name shares its
                    // prefix.
                    Assert.All(received, f => Assert.StartsWith("offline.db.db", (string)f["FileName"]));
                }
                finally
                {
                    listener.Stop();
                }
            }
        }
    }
}
