// Stand-in for the app's server: `dotnet run --project stubs/VelrivikServer [-- --Port=5443 --Https=false --Seed=file]`
// serves the seeded demo server until Ctrl+C.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelrivikServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using (ServerHost host = await ServerHost.StartAsync(args))
            {
                Console.WriteLine($"Velrivik server stand-in: {host.Address}/api (databases: {string.Join(", ", host.State.Databases.Select(d => d.Name))})");
                if (host.Certificate != null)
                    Console.WriteLine($"Self-signed certificate {host.Certificate.Thumbprint}; the app asks whether to trust it.");
                await host.WaitForShutdownAsync();
            }
        }
    }
}
