/*
 * Supplies the activities of a calendar timeline for a range of day numbers. It casts the timeline
 * to ExchangeCalendarTimeline and copies that timeline's token into the credentials object when
 * one is present. It then converts the day bounds to date-times with the configured day start
 * shift and hands event retrieval to ExchangeCalendarImporter, along with factories that create
 * groups and activities bound to the timeline.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(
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
        /// Because the method body uses yield, the cast, the credential update and the import run
        /// only when the caller first enumerates the result, not when Enumerate is called.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The cast throws InvalidCastException for any other timeline type.
            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            // Without an access token the credentials object is left untouched here.
            if (exchangeTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            // One snapshot's shift is used for both bounds and passed to the importer, so all
            // three agree on where a day begins.
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            IEnumerable<Activity> activities = ExchangeCalendarImporter.GetEvents(exchangeTimeline, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                startDate.AsStartDateTime(dayStartShift), endDate.AsEndDateTime(dayStartShift), office365CalenderService, iIpe.Decrypt, dayStartShift);
            // OrderBy is stable, so activities with equal end times keep the importer's order.
            activities = activities.OrderBy(a => a.EndTime);

            foreach (var activity in activities)
                yield return activity;
        }
    }
}
