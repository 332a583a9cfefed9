/*
 * Extends the timeline with two extra settings, a group colour and a list of calendars to show.
 * Each is kept in the base timeline's property collection under its own property name, so reads
 * and writes of the same setting always use the same key.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>(nameof(GroupColor));
            set => Properties[nameof(GroupColor)] = value;
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
            set => Properties[nameof(CalendarsToShow)] = value;
        }
    }
}
