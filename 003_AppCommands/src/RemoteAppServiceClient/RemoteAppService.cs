using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace RemoteAppServiceClient
{
    public class RemoteAppService
    {
        private readonly string _ipAddress;

        public RemoteAppService(string ipAddress)
        {
            _ipAddress = ipAddress;
        }

        public void WriteFile(string filename, byte[] content)
        {

            var command = new AppCommands.CreateFileCommand
            {
                FileName = filename,
                FileData = content
            };

            SendMessage(command);
        }

        private void SendMessage(object content)
        {
            var dataToSend = JsonConvert.SerializeObject(content);
            var tcpClient = new TcpClient();
            tcpClient.Connect(_ipAddress, 8002);
            var writer = new StreamWriter(tcpClient.GetStream());
            writer.Write(dataToSend);
            // Flush before Close, or JSON still buffered in the writer is lost. No length or
            // delimiter is sent, so the message ends when the connection closes.
            writer.Flush();
            tcpClient.Close();
        }
    }
}
