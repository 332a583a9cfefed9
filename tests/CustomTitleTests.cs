/*
 * Tests of the custom title document retriever, run through a TestHost that gives each test its
 * own content directory, settings and GetDocument entry point. Each test writes
 * semicolon-separated rules for the retriever: a process name, a title pattern, and optionally
 * more patterns and replacements. It then asks for the document of a made-up window and checks the
 * group name, the document name and the type. The later tests check three further behaviours: a
 * rules file edited while running is read again, a rules file in the old location is moved, and an
 * enabled setting swaps the name for a jump-list path.
 */
using System.Diagnostics;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests;

public class CustomTitleTests
{
    /// <summary>
    /// The rules file lives under ContentDir in Plugins.CustomTitle, and the tests read and
    /// overwrite it directly.
    /// </summary>
    private static string RulesFile(TestHost test) => Path.Combine(test.ContentDir, "Plugins.CustomTitle", "CustomRules.txt");

    private static DocumentInfo Document(TestHost test, string process, string title) =>
        test.Host.GetDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = Environment.ProcessId });

    [Fact]
    public void RulesNameDocumentsByPatternOrByReplacement()
    {
        using var test = new TestHost();
        // A fresh host must have written out the default rules, so the two rules below come after
        // them.
        Assert.Equal(Plugins.CustomTitle.Resource.DefaultRules, File.ReadAllText(RulesFile(test)));
        File.AppendAllLines(RulesFile(test), [
            "notepad;^(.*) - Notepad$",
            "code;^(.*) - (.*) - Editor$;^(.*) - (.*) - Editor$;$1 in $2;project $2",
        ]);

        // The rule is keyed "notepad" but the process is "NOTEPAD", so the test expects the
        // process to match whatever its case. With a single pattern, its first group names both
        // the group and the document, and the type is "Window title".
        var byPattern = Document(test, "NOTEPAD", "report.txt - Notepad");
        Assert.Equal(("report.txt", "report.txt", "Window title"), (byPattern.DocumentGroupName, byPattern.DocumentName, byPattern.DocumentType));
        // For "main.cs - tool - Editor" the groups are $1 = main.cs and $2 = tool, so "$1 in $2"
        // gives "main.cs in tool" and "project $2" gives "project tool".
        var byReplacement = Document(test, "code", "main.cs - tool - Editor");
        Assert.Equal(("project tool", "main.cs in tool"), (byReplacement.DocumentGroupName, byReplacement.DocumentName));
        // Both cases give null: a process with a rule but a title its pattern misses, and a
        // process with no rule at all.
        Assert.Null(Document(test, "code", "main.cs - Notepad"));
        Assert.Null(Document(test, "word", "report.txt - Notepad"));
    }

    [Fact]
    public void AnEditedRulesFileIsReadAgainWithoutARestart()
    {
        using var test = new TestHost();
        File.WriteAllText(RulesFile(test), "notepad;^(.*) - Notepad$");
        Assert.Equal("a.txt", Document(test, "notepad", "a.txt - Notepad").DocumentGroupName);

        File.WriteAllText(RulesFile(test), "notepad;^(.*) - Editor$");
        var watch = Stopwatch.StartNew();
        DocumentInfo edited;
        // The test polls every 50 ms because it cannot know when the host notices the rewrite.
        // After ten seconds edited is still null and the assertion fails.
        while ((edited = Document(test, "notepad", "b.txt - Editor")) == null && watch.Elapsed < TimeSpan.FromSeconds(10))
            Thread.Sleep(50);
        Assert.Equal("b.txt", edited?.DocumentGroupName);
    }

    [Fact]
    public void TheOldRulesFileMovesToTheLocalRulesPath()
    {
        // The old file sits in DataDir under RemoteTimelines. Starting a host with that DataDir
        // must remove it there and leave the same text at the new path.
        var dir = Directory.CreateTempSubdirectory("plugins-old-rules-").FullName;
        var oldRules = Path.Combine(dir, "RemoteTimelines", "CustomRules.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(oldRules));
        File.WriteAllText(oldRules, "notepad;^(.*) - Notepad$");

        using var test = new TestHost(new Dictionary<string, string> { ["DataDir"] = dir });

        Assert.False(File.Exists(oldRules));
        Assert.Equal("notepad;^(.*) - Notepad$", File.ReadAllText(RulesFile(test)));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void WithTheSettingOnTheNameIsTheJumpListsFullPath()
    {
        using var test = new TestHost();
        // Jump lists are read from this tree under the config root. Each line is a timestamp and a
        // path, separated by a tab.
        var jumpLists = Path.Combine(test.Dir, "config", "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        Directory.CreateDirectory(jumpLists);
        File.WriteAllLines(Path.Combine(jumpLists, "notepad.automaticDestinations-ms"), [
            "2026-12-01T09:00:00Z\t/old/report.txt",
            "2026-12-14T09:00:00Z\t/docs/report.txt",
        ]);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(test.Dir, "config"));
        // The pattern has no closing $, so "report.txt - Notepad - unsaved" still matches and
        // captures report.txt.
        File.WriteAllText(RulesFile(test), @"notepad;^(\S+) - Notepad");

        Assert.Equal("report.txt", Document(test, "notepad", "report.txt - Notepad").DocumentName);
        test.Settings.Set("pluginscripteasy.enableDebug", "true");
        // With the setting on, the name must be the path of the later-stamped jump-list entry for
        // that file name, so /docs wins over /old.
        Assert.Equal("/docs/report.txt", Document(test, "notepad", "report.txt - Notepad - unsaved").DocumentName);
    }
}
