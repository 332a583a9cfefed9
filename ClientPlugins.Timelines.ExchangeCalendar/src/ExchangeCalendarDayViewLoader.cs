/*
 * Loads calendar activities for the day view on a queued work item. Each requested timeline is
 * handled in its sorted order: its token is applied to the credentials object when present, and
 * events are fetched through ExchangeCalendarImporter for the given local window. The events are
 * then sorted by end time and stored as a DayViewLoadResult with no folders. Completion is
 * reported through one callback, which receives either the full result dictionary or the
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;


        public ExchangeCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
            this.iIpe = iIpe;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
        }

        /// <summary>
        /// Only the dictionary's keys are read; the timestamp values are not used.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once, and onLoadComplete is invoked from inside the queued work
            // item rather than on the calling thread.
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    Dictionary<Timeline, DayViewLoadResult> results = new Dictionary<Timeline, DayViewLoadResult>();

                    // Sorting the timelines themselves relies on Timeline being comparable; if it
                    // is not, the exception this raises is caught below and reported.
                    foreach (var timeline in timelinesWithTimestamps.Keys.OrderBy(a => a))
                    {
                        // The factories capture the foreach variable, which is fresh per
                        // iteration, so each closure creates entities for its own timeline.
                        Func<Group> groupFactory = () => timelineEntityFactory.Create<Group>(timeline);
                        Func<Activity> activityFactory = () => timelineEntityFactory.Create<Activity>(timeline);
                        var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
                        if (exchangeTimeline.AccessToken != null)
                            credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
                        // Unlike the fetcher, the window is passed as given local times; the day
                        // start shift still goes to the importer.
                        var data = ExchangeCalendarImporter.GetEvents(exchangeTimeline, groupFactory, activityFactory, fromLocalTime, toLocalTime, office365CalenderService, iIpe.Decrypt,
                            globalAppSettings.GetSnapshot().GetDayStartShift());
                        var activities = data.OrderBy(a => a.EndTime);
                        // ToArray forces the import here, inside the try, so import failures are
                        // caught.
                        results[timeline] = new DayViewLoadResult(activities.ToArray(), new Folder[0], null);
                    }
                    // A failure on any timeline abandons the whole load, so no partial results are
                    // delivered.
                    onLoadComplete(results, null);
                }
                catch (Exception e)
                {
                    // This also runs if the success callback itself throws, so onLoadComplete can
                    // be called twice.
                    onLoadComplete(null, e);
                }
            });
        }
    }
}
