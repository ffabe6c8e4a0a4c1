using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MauiMusikk.Tests;

// Each test has its own folder for the app's data and its files; the app runs in the console host.
public abstract class AppTest
{
    protected readonly string Mappe = Directory.CreateTempSubdirectory("mauimusikk-").FullName;

    /// <summary>
    /// Environment variables and the console belong to the whole process, so the tests run one at a
    /// time.
    /// </summary>
    protected AppTest() => Environment.SetEnvironmentVariable("MAUI_APP_DATA", Path.Combine(Mappe, "data"));

    // The pages that the host printed: [0] after the start, [i] after the i-th line that is a command,
    // each followed by what the next command printed before its page (alerts, the file picker).
    protected static string[] Kjor(params string[] linjer)
    {
        var ut = new StringWriter();
        Console.SetOut(ut);
        Console.SetIn(new StringReader(string.Join("\n", linjer) + "\nquit\n"));
        Exception? feil = null;
        // The host runs on a thread of its own, so its synchronization context is never left on
        // the test thread.
        var ui = new Thread(() =>
        {
            try { Assembly.Load("MauiMusikk.Host").EntryPoint!.Invoke(null, [Array.Empty<string>()]); }
            catch (Exception e) { feil = e; }
        });
        ui.Start();
        ui.Join();
        // Text before the first page is dropped. Output "== A", "! b", "== B" gives two entries:
        // "A" followed by "! b", and "B".
        return feil == null ? ut.ToString().Split("== ")[1..] : throw feil;
    }

    /// <summary>
    /// The regex is greedy up to the last " (", so a row printed "0: Bach Suite (Slett)" gives
    /// "Bach Suite". Rows without a button don't match.
    /// </summary>
    protected static string Rader(string side) =>
        string.Join(", ", Regex.Matches(side, @"^\d+: (.*) \(", RegexOptions.Multiline).Select(m => m.Groups[1].Value));

    protected string LagFil(string navn, string innhold)
    {
        var sti = Path.Combine(Mappe, navn);
        Directory.CreateDirectory(Path.GetDirectoryName(sti)!);
        File.WriteAllText(sti, innhold);
        return sti;
    }

    protected static int LedigPort()
    {
        var lytter = new TcpListener(IPAddress.Loopback, 0);
        lytter.Start();
        var port = ((IPEndPoint)lytter.LocalEndpoint).Port;
        lytter.Stop();
        return port;
    }
}
