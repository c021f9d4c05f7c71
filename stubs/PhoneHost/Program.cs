// The phone host's start: `dotnet run --project stubs/PhoneHost -- <data folder> [--fingerprint=accept|refuse|absent]
// [--network=WiFi|Cellular|None]`. Prints the screen and reads touches from standard input (see Phone.Do).
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PhoneHost;

var folder = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "phone-data";
var options = PhoneOptions.Parse(args.Where(a => a.StartsWith("--")));
AppDomain.CurrentDomain.UnhandledException += MobileApp.App.OnUnhandledException;
TaskScheduler.UnobservedTaskException += MobileApp.App.UnobservedTaskException;

var phone = PhoneApp.Boot(folder, options, Console.Out);
var shown = phone.Show();
var printLock = new object();
Console.Write(shown);

// The screen changes by itself too (a reply from the server, a timer): print it again once it has settled.
var watcher = new Thread(() =>
{
    while (true)
    {
        Thread.Sleep(500);
        phone.Ui.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(5));
        var now = phone.Show();
        lock (printLock)
        {
            if (now != shown)
                Console.Write(shown = now);
        }
    }
}) { IsBackground = true };
watcher.Start();

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit" && line.Trim() != "exit")
{
    var answer = phone.Do(line);
    lock (printLock)
    {
        if (answer.Length > 0)
            Console.WriteLine(answer);
        var now = phone.Show();
        if (now != shown || line.Trim() == "show")
            Console.Write(shown = now);
    }
}
phone.Dispose();
