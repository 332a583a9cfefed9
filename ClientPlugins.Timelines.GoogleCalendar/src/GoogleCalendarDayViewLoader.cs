/*
 * Loads Google Calendar events for the day view on a background work item and reports each
 * timeline separately through the onLoadComplete callback. For every timeline key it asks
 * GoogleCalendarImporter for events between the two local times and wraps them in a
 * DayViewLoadResult with no folders. Results arrive one timeline at a time, so the callback runs
 * once per timeline on the worker thread rather than once for the whole batch.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        public GoogleCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once; all importing and every callback call happen on the
            // queued work item.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure for one timeline is reported for that timeline alone and the
                        // loop goes on, so the other timelines can still load.
                        try
                        {
                            // Each call carries a one-entry dictionary keyed by the current
                            // timeline, with a null exception to mark success. The cast requires
                            // every key to be a GoogleCalendarTimeline.
                            onLoadComplete.Invoke(
                                new[] { timeline }
                                    .ToDictionary(
                                        t => t,
                                        t => new DayViewLoadResult(
                                            googleCalendarImporter.GetEvents(t.TimelineKey,
                                                () => timelineEntityFactory.Create<Group>(timeline),
                                                () => timelineEntityFactory.Create<Activity>(timeline),
                                                ((GoogleCalendarTimeline)t).CalendarsToShow,
                                                fromLocalTime,
                                                toLocalTime),
                                            new Folder[0],
                                            null)),
                                        null);
                        }
                        catch (Exception ex)
                        {
                            onLoadComplete.Invoke(
                                new[] { timeline }
                                    .ToDictionary(
                                        t => t,
                                        t => default(DayViewLoadResult)),
                                ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when something outside the per-timeline handler throws. Every
                    // timeline is then reported with a default result and the same exception,
                    // which may come after callbacks already made for some timelines.
                    onLoadComplete.Invoke(
                        timelinesWithTimestamps
                            .Keys
                            .ToDictionary(
                                t => t,
                                t => default(DayViewLoadResult)),
                        ex);
                }
            });
        }

        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
    }
}
