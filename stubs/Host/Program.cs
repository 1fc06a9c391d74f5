// Stand-in for the Android device and MAUI's platform layer: the console program that starts the
// app on a phone or a tablet and reads a user's commands, one a line, from standard input.
//   dotnet run --project stubs/Host -- --tablet|--phone [--data DIR] [--updates URL]
// --updates URL is the updates server; the connectivity probe asks it in place of the internet.
// Commands: tap #name | tap text [@N], type #name text, enter #name, date #name dd.MM.yyyy,
// back, screen, wait N (seconds), quit. After each one the screen is printed when the app is idle.
using System.Text;
using RentaRia.Host;

bool tablet = false;
string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "RentaRia");
string? updatesUrl = null;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--phone": tablet = false; break;
        case "--tablet": tablet = true; break;
        case "--data" when i + 1 < args.Length: dataDir = args[++i]; break;
        case "--updates" when i + 1 < args.Length: updatesUrl = args[++i]; break;
        default:
            Console.Error.WriteLine("usage: Host --phone|--tablet [--data DIR] [--updates URL]");
            return 2;
    }
}

if (updatesUrl != null)
{
    RentaRia.Classes.UpdateInfo.Url = updatesUrl;
    Plugin.Connectivity.CrossConnectivity.Current.ProbeAddress = new Uri(updatesUrl);
}

Console.OutputEncoding = Encoding.UTF8;
var output = Console.Out;
using var driver = Driver.Start(tablet, dataDir);
// The app may end the program itself (Environment.Exit, as on Android): print what it printed until then.
AppDomain.CurrentDomain.ProcessExit += (s, e) => { output.Write(driver.Messages()); output.Flush(); };
output.Write(driver.Run("screen"));
output.Flush();
while (Console.ReadLine() is string line)
{
    line = line.Trim();
    if (line.Length == 0)
        continue;
    output.WriteLine("> " + line);
    if (line == "quit")
        break;
    output.Write(driver.Run(line));
    output.Flush();
}
return 0;
