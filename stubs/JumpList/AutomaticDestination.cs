// Stand-in for the JumpList library's AutomaticDestination (the package is not served). It does not
// read the binary jump-list format: a file stands for one application's jump list as text, one
// recent file a line, "<last used, ISO 8601>\t<full path>"; blank lines are passed over.
using System.Globalization;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            SourceFile = sourceFile;
            DestListEntries = File.ReadAllLines(sourceFile)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split('\t', 2))
                .Select(fields => new DestListEntry(fields[1].Trim(), DateTimeOffset.Parse(fields[0], CultureInfo.InvariantCulture)))
                .ToList();
        }

        public string SourceFile { get; }

        public List<DestListEntry> DestListEntries { get; }
    }

    public class DestListEntry(string path, DateTimeOffset lastUsed)
    {
        public string Path { get; } = path;

        public DateTimeOffset LastUsed { get; } = lastUsed;
    }
}
