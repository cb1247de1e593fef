using System;
using System.Diagnostics;
using System.IO;

/// <summary>Runs the host as a player would: a fresh process, a command script on standard input.</summary>
public sealed class HostRun
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));

    public string Assets;   // another StreamingAssets folder (--assets) when set
    public string Focus;    // the camera's focus modes (--focus, e.g. "TRIGGERAUTO,NORMAL") when set
    public bool CameraDenied;   // the device's camera permission turned off (--camera-permission denied)

    public string Run(params string[] commands)
    {
        var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" --data \"{Data}\"" + (Assets != null ? $" --assets \"{Assets}\"" : "") + (Focus != null ? " --focus " + Focus : "") + (CameraDenied ? " --camera-permission denied" : ""))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEndAsync();
        p.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
        p.StandardInput.Close();
        if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException("host did not stop"); }
        return output.Result + err.Result;
    }

    /// <summary>The part of the output printed by the n-th `screen` command (0-based).</summary>
    public static string Screen(string output, int n)
    {
        string[] parts = output.Split("=== screen", StringSplitOptions.None);
        return n + 1 < parts.Length ? parts[n + 1] : "";
    }
}
