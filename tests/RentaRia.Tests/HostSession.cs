using System.Diagnostics;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;

namespace RentaRia.Tests;

/// <summary>
/// The program as its start command runs it: the host (stubs/Host) as its own process, on a
/// fresh app data folder, with a command script on standard input.
/// </summary>
sealed class HostSession
{
    /// <summary>The install folder that stubs/db/setup uses by default, or RENTARIA_INSTALL.</summary>
    public static readonly string InstallFolder = Environment.GetEnvironmentVariable("RENTARIA_INSTALL") ?? "/var/lib/firebird/3.0/data/rentaria";

    public static readonly string[] Settings = ["type #entryIP 127.0.0.1", "type #entryPath " + InstallFolder, "tap Conectare"];

    public string DataDir { get; } = Directory.CreateTempSubdirectory("rentaria-").FullName;
    readonly bool tablet;

    public HostSession(bool tablet) => this.tablet = tablet;

    /// <summary>The settings, then a waiter's login.</summary>
    public static string[] Login(string password) => [.. Settings, "type #entryPassword " + password, "tap AUTENTIFICARE"];

    /// <summary>The updates server (--updates); by default a loopback port where none listens, so that no test reaches out.</summary>
    public string Updates { get; init; } = "http://127.0.0.1:9/";

    /// <summary>Starts the program, runs the commands, quits, and returns all that it printed.</summary>
    public string Run(params string[] commands)
    {
        using var process = Start();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.WriteLine("quit");
        process.StandardInput.Close();
        if (!process.WaitForExit(TimeSpan.FromMinutes(3)))
            process.Kill(true);
        return output.Result + error.Result;
    }

    /// <summary>
    /// Like Run, but does something (as another device would) once the first commands are done,
    /// then runs the rest.
    /// </summary>
    public string RunAround(string[] before, Action action, string[] after)
    {
        using var process = Start();
        var output = new StringBuilder();
        using var reached = new ManualResetEventSlim();
        process.OutputDataReceived += (s, e) =>
        {
            lock (output)
                output.Append(e.Data).Append('\n');
            // The host reads a command only when the one before it is done.
            if (e.Data == "> screen")
                reached.Set();
        };
        process.BeginOutputReadLine();
        var error = process.StandardError.ReadToEndAsync();
        foreach (var command in before.Append("screen"))
            process.StandardInput.WriteLine(command);
        Assert.True(reached.Wait(TimeSpan.FromMinutes(2)), "the host did not reach the first commands' end");
        action();
        foreach (var command in after.Append("quit"))
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(TimeSpan.FromMinutes(2)))
            process.Kill(true);
        process.WaitForExit();
        lock (output)
            return output + error.Result;
    }

    /// <summary>The host as the start command runs it, on this session's device, data folder and updates server.</summary>
    Process Start()
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in new[] { HostDll, tablet ? "--tablet" : "--phone", "--data", DataDir, "--updates", Updates })
            start.ArgumentList.Add(arg);
        return Process.Start(start)!;
    }

    static string HostDll => Path.Combine(AppContext.BaseDirectory, "Host.dll");

    public static FbConnection Database() =>
        new(Global.GetFirebirdConnectionString("127.0.0.1", Global.GetDatabasePath(InstallFolder)));

    /// <summary>
    /// Runs the test with Ciorba de legume (102) in a new group 1.1 under Ciorbe si supe, with no
    /// stock location of its own or of its group; the seed is put back after.
    /// </summary>
    public static void WithArticleInSubgroup(Action test)
    {
        Scalar("insert into articole_grupe (cod, denumire, cod_gestiune, denumire_gestiune, buttoncolor, bordercolor, forecolor) " +
            "select '1.1', 'Ciorbe de post', '', '', buttoncolor, bordercolor, forecolor from articole_grupe where cod = '1'");
        Scalar("update articole set cod_grupa = '1.1', cod_gestiune = '', denumire_gestiune = '' where cod = '102'");
        try { test(); }
        finally
        {
            Scalar("update articole set cod_grupa = '1', cod_gestiune = '1', denumire_gestiune = 'Bucatarie' where cod = '102'");
            Scalar("delete from articole_grupe where cod = '1.1'");
        }
    }

    public static object Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = Database();
        connection.Open();
        using var command = new FbCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }
}

static class Output
{
    /// <summary>What the program printed after the nth run of a command, up to the next command.</summary>
    public static string After(this string output, string command, int nth = 1)
    {
        int start = -1;
        for (int i = 0; i < nth; i++)
            start = output.IndexOf("> " + command + "\n", start + 1, StringComparison.Ordinal);
        Assert.True(start >= 0, "command not run: " + command + "\n" + output);
        int end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
        return end < 0 ? output[start..] : output[start..end];
    }
}
