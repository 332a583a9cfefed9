using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// The source and timeline type names are the same string; changing one does not change the
    /// other.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
    private const string PluginNameResourceKey = "ManicTime.Plugin.GoogleCalendar.Name";

    private GoogleCalendarTimeline CreateTimeline(TimelineType timelineType)
    {
        // The display name is computed from the timeline type each time it is read, not stored.
        return new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineSchemaVersion.GoogleCalendar, timeline => timeline.TimelineType.GetDefaultDisplayName());
    }
}
