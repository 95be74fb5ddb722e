/*
 * Starts Start.dll as a separate dotnet process on each call, feeds it a script of
 * newline-separated commands on standard input, and returns its standard output followed by the
 * lines that one shared WebStandIn logged during that call. The assembly attribute turns off
 * parallel tests, so two runs never write to that shared log at once. Each run gets a fresh data
 * directory unless a test passes one in to carry saved state across runs.
 */
using System.Diagnostics;
using System.Text;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start as its own process on host commands, against one web stand-in on a free
/// loopback port, and returns what it printed together with the web stand-in's log.
/// </summary>
static class Host
{
    static readonly List<string> webLog = new();
    static readonly WebStandIn web = new(WebStandIn.FreePort()) { Log = line => { lock (webLog) webLog.Add(line); } };

    public static string WebBase => "http://127.0.0.1:" + web.Port;

    public static string NewDataDir() => Directory.CreateTempSubdirectory("app-data-").FullName;

    public static string Run(string commands, string dataDir = null, string args = "", params (string, string)[] env)
    {
        lock (webLog) webLog.Clear();
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll") + " " + args)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        info.Environment["WEB_STANDIN"] = WebBase;
        info.Environment["APP_DATA_DIR"] = dataDir ?? NewDataDir();
        foreach (var (key, value) in env) info.Environment[key] = value;
        using var process = Process.Start(info);
        var errors = new StringBuilder();
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
        process.BeginErrorReadLine();
        // Carriage returns are stripped so a script with Windows line endings splits into the same
        // commands; closing the input afterwards ends the script.
        process.StandardInput.Write(commands.Replace("\r", ""));
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.DoesNotContain("exception:", errors.ToString());
        lock (webLog) return output + string.Join("\n", webLog);
    }

    public static string[] Lines(string output, string prefix) => output.Split('\n').Where(l => l.StartsWith(prefix)).ToArray();
}
