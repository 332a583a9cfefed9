/*
 * Defines a simple calendar entry and a timeline that keeps its list of calendars and a category
 * flag in the base timeline's Properties dictionary. Both getters write a default back through
 * their setters when nothing is stored, so the default is kept in Properties after the first read.
 */
using System;
using System.Collections.Generic;

using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public string OutlookCalendarId { get; set; }
    }
    public partial class OutlookCalendarTimeline : Timeline
    {
        private const string PropertyOutlookCalendars = nameof(OutlookCalendars);
        private const string PropertyUseCategories = nameof(UseCategories);

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        { }
        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                var value = GetPropertyValueOrDefault<List<OutlookCalendar>>(PropertyOutlookCalendars);
                // When nothing is stored, an empty list is assigned through the setter, placing it
                // in Properties, and that list is returned.
                return value ?? (OutlookCalendars = new List<OutlookCalendar>());
            }
            set => Properties[PropertyOutlookCalendars] = value;
        }

        public bool UseCategories
        {
            get
            {
                var value = GetPropertyValueOrDefault<bool?>(PropertyUseCategories);
                if (value != null)
                    return value.Value;

                // Unset means true; the assignment stores true in Properties and yields it as the
                // result.
                return UseCategories = true;
            }
            set => Properties[PropertyUseCategories] = value;
        }
    }
}
