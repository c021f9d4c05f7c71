using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RemoteAppServiceClient;
using Xunit;

namespace MobileApp.Tests.AppCommands
{
    /// <summary>
    /// Tests in this collection run one after another, so only one of them binds port 8002 at a
    /// time.
    /// </summary>
    [Collection("Port8002")]
    public class RemoteAppServiceTests
    {
        [Fact]
        public async Task WriteFile_DeliversCreateFileCommandAsJson()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8002);
            listener.Start();
            try
            {
                var accept = Task.Run(async () =>
                {
                    // ReadToEndAsync completes only once the sender closes the connection, so the
                    // whole payload is read.
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var reader = new StreamReader(client.GetStream()))
                        return await reader.ReadToEndAsync();
                });

                new RemoteAppService("127.0.0.1").WriteFile("offline.db", new byte[] { 1, 2, 3, 250 });

                var json = JObject.Parse(await accept);
                Assert.Equal("offline.db", (string)json["FileName"]);
                // The Base64 form of the four bytes written, where 250 gives "+g==".
                Assert.Equal("AQID+g==", (string)json["FileData"]);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
