/*
 * TestHost gives each test its own temporary folder, settings whose DataDir points inside that
 * folder, and a PluginHost loaded from the parts beside the test assembly. Disposing it disposes
 * the host first and then deletes the folder with everything in it.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Shared.AppSettings;

namespace Tests;

/// <summary>Joins every part as the example does, in a folder of its own.</summary>
public sealed class TestHost : IDisposable
{
    public TestHost(Dictionary<string, string> settings = null)
    {
        Dir = Directory.CreateTempSubdirectory("plugins-test-").FullName;
        // Settings passed in replace the default entirely, so a caller who still needs DataDir
        // must include it.
        Settings = new GlobalAppSettings(settings ?? new Dictionary<string, string> { ["DataDir"] = Path.Combine(Dir, "data") });
        Host = new PluginHost(Settings, ContentDir, PluginHost.LoadParts(AppContext.BaseDirectory));
    }

    public string Dir { get; }
    public string ContentDir => Path.Combine(Dir, "content");
    public GlobalAppSettings Settings { get; }
    public PluginHost Host { get; }

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(Dir, true);
    }
}
