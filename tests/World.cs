using System;
using System.IO;
using Xunit;

// The game state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The example host with its output captured; an optional config file is written before the plugin loads.</summary>
internal sealed class World : IDisposable
{
    private const string ConfigPath = "BepInEx/config/com.valbetro.valheimchestchain.cfg";
    private readonly StringWriter _output = new StringWriter();
    public readonly Host Host;

    public World(string config = null, Action beforeLoad = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        if (config != null) File.WriteAllText(ConfigPath, config);
        else File.Delete(ConfigPath);
        Host = new Host(_output);
        beforeLoad?.Invoke();
        Host.Start();
    }

    public string Output => _output.ToString();

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Run(params string[] lines)
    {
        int start = _output.GetStringBuilder().Length;
        foreach (string line in lines) Host.Run(line);
        return _output.ToString().Substring(start).Replace("\r\n", "\n");
    }

    public void Dispose()
    {
        Host.Dispose();
        File.Delete(ConfigPath);
    }
}
