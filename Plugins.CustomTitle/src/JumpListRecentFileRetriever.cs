using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Finds the full path of a recent file by its name in the user's jump lists
    /// (ApplicationData/Microsoft/Windows/Recent/AutomaticDestinations). Each parsed jump list is
    /// kept with its file's write time and parsed again only when the file changes.
    /// </summary>
    public class JumpListRecentFileRetriever
    {
        private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _destinations = new();

        public bool IsEnabled { get; private set; }

        public void SetIsEnabled(bool isEnabled) => IsEnabled = isEnabled;

        /// <summary>
        /// The most recently used file named documentGroup, or null. The result may be cached
        /// while the process runs and the jump lists could be read.
        /// </summary>
        public (string recentFilePath, bool useCache) GetRecentFilePathDocument(string documentGroup, int processId)
        {
            string recentFilePath = null;
            var lastUsed = DateTimeOffset.MinValue;
            try
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");
                lock (_destinations)
                {
                    foreach (var file in Directory.EnumerateFiles(directory, "*.automaticDestinations-ms"))
                    {
                        foreach (var entry in GetDestination(file).DestListEntries)
                        {
                            if (string.Equals(Path.GetFileName(entry.Path), documentGroup, StringComparison.OrdinalIgnoreCase) && entry.LastUsed > lastUsed)
                            {
                                recentFilePath = entry.Path;
                                lastUsed = entry.LastUsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                ApplicationLog.WriteError(ex);
                return (null, false);
            }

            return (recentFilePath, IsRunning(processId));
        }

        private AutomaticDestination GetDestination(string file)
        {
            var timestamp = File.GetLastWriteTimeUtc(file);
            if (!_destinations.TryGetValue(file, out var destination) || destination.Timestamp != timestamp)
                _destinations[file] = destination = new AutomaticDestinationWithTimestamp(new AutomaticDestination(file), timestamp);
            return destination.AutomaticDestination;
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                return !process.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
