/*
 * Produces a timeline's calendar activities one day at a time, starting with the newest day. For
 * each day it asks OutlookCalendarImporter for the events between that day's shifted start and end
 * times, then yields them sorted by descending end time. Groups and activities are created through
 * the entity factory, so they are tied to the timeline.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarActivityFetcher(
		ITimelineEntityFactory timelineEntityFactory,
		GlobalAppSettings globalAppSettings)
		: IActivityFetcher
	{
		readonly ITimelineEntityFactory _timelineEntityFactory = timelineEntityFactory;
		readonly GlobalAppSettings _globalAppSettings = globalAppSettings;

		/// <summary>
		/// This is a lazy iterator: a day's events are fetched only when enumeration reaches that
		/// day, so a caller that stops early never queries the older days.
		/// </summary>
		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
		{
			// The shift is read once per enumeration, so every day in the range uses the same day
			// boundaries.
			var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
			var date = endDate;
			// The loop walks backwards: with startDate 5 and endDate 7, the days queried are 7, 6,
			// then 5. When startDate exceeds endDate, nothing is yielded and the timeline is never
			// cast.
			while (date >= startDate) {
				var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
				var events = OutlookCalendarImporter.GetEvents(
					outlookCalendarTimeline.OutlookCalendars,
					outlookCalendarTimeline.UseCategories,
					() => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
					() => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
					date.AsStartDateTime(dayStartShift),
					date.AsEndDateTime(dayStartShift),
					dayStartShift);
				foreach (var activity in events.OrderByDescending(a => a.EndTime))
					yield return activity;
				date--;
			}
		}
	}
}
