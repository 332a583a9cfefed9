// Stand-in for the host application: its helpers, logging, clock, translations and the services
// the plug-ins take (password protection, timeline saving).
using System.IO;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    /// <summary>Colours are packed as 0xRRGGBB; ToArgb keeps the alpha of "#aarrggbb", else 0xFF.</summary>
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;

        public static int ToArgb(string color)
        {
            var hex = color.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            return (int)(hex.Length <= 6 ? 0xFF000000 | value : value);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    /// <summary>The same text always gives the same colour.</summary>
    public static class RandomColorGenerator
    {
        public static int GetRandomColor(string text)
        {
            var hash = 2166136261u;
            foreach (var c in text)
                hash = (hash ^ c) * 16777619u;
            return (int)(hash & 0xFFFFFF);
        }
    }

    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            GetPluginDetailsDescription(displayName, description);
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception.GetType().Name + ": " + exception.Message);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine("info: " + string.Format(format, args));
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>No translations are loaded: every key stands for itself.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }

    public static class Strings
    {
        public const string ClientPlugins_Timelines_ExchangeCalendar_Name = "ManicTime.Plugin.ExchangeCalendar.Name";
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string AuthenticationIssues = "help/authentication-issues";
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new Translation();

        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's protection of stored passwords; this stand-in keeps them as they are.</summary>
    public class IPE
    {
        public string Decrypt(string text) => text;
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Stands in for the host's timeline store: each save stamps the timeline anew.</summary>
    public class TimelinesMessageClient
    {
        private long lastTimestamp;

        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = Interlocked.Increment(ref lastTimestamp);
            return Task.FromResult(timeline);
        }
    }
}
