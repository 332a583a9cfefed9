/*
 * Lists Google Calendar events for a range of day numbers, newest first, by asking
 * GoogleCalendarImporter for one day's events at a time. Enumerate is a lazy iterator: a day is
 * fetched only when the caller reads past the previous day's events, so stopping early avoids
 * further imports. Day numbers are turned into local time bounds using the day-start shift from
 * the global app settings.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter, 
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(
            Finkit.ManicTime.Plugins.Timelines.Timeline timeline,
            int startDate,
            int endDate,
            string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // Read once when enumeration starts, so every day in this run uses the same shift even
            // if the settings change midway.
            DayStartShift dayStartShift = this.globalAppSettings.GetSnapshot().GetDayStartShift();

            // Walks from endDate down to startDate inclusive. For example, endDate 5 and startDate
            // 3 fetch days 5, 4 and 3; if startDate is greater than endDate, nothing is yielded.
            int date = endDate;
            while (date >= startDate)
            {
                GoogleCalendarTimeline t = (GoogleCalendarTimeline)timeline;
                Activity[] events =
                    googleCalendarImporter.GetEvents(
                        t.TimelineKey,
                        () => timelineEntityFactory.Create<Group>(timeline),
                        () => timelineEntityFactory.Create<Activity>(timeline),
                        t.CalendarsToShow,
                        date.AsStartDateTime(dayStartShift),
                        date.AsEndDateTime(dayStartShift));

                foreach (Activity a in events.OrderByDescending(e => e.EndTime))
                {
                    yield return a;
                }

                date -= 1;
            }
        }

        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;
    }
}
