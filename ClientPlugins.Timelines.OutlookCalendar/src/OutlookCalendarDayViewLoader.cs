/*
 * Loads calendar events for a day view on a worker thread and reports them through onLoadComplete
 * once per timeline, as each finishes, rather than in one batch. Each timeline's events come from
 * OutlookCalendarImporter over the requested local time range, with groups and activities created
 * by the entity factory, and its folder list is always empty. A failure on one timeline is logged
 * and reported as a null result together with the exception, and the loop then continues with the
 * next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarDayViewLoader(
		ITimelineEntityFactory timelineEntityFactory,
		GlobalAppSettings globalAppSettings)
		: IDayViewLoader
	{
		readonly ITimelineEntityFactory _timelineEntityFactory = timelineEntityFactory;
		readonly GlobalAppSettings _globalAppSettings = globalAppSettings;

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// BeginLoad returns immediately. All importing and every onLoadComplete call happen on
			// the queued work item's thread, so callbacks cannot assume they run on the caller's
			// thread.
			ThreadHelper.QueueUserWorkItem(() => {
				try {
					foreach (var timeline in timelinesWithTimestamps.Keys) {
						try {
							var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
							var getGroup = () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline);
							var getActivity = () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline);
							onLoadComplete(new[] { timeline }.ToDictionary(
								_ => _,
								_ => new DayViewLoadResult(
									OutlookCalendarImporter.GetEvents(
										outlookCalendarTimeline.OutlookCalendars,
										outlookCalendarTimeline.UseCategories,
										getGroup,
										getActivity,
										fromLocalTime,
										toLocalTime,
										_globalAppSettings.GetSnapshot().GetDayStartShift()),
									Array.Empty<Folder>(),
									null)), null);
						}
						catch (Exception exception) {
							ApplicationLog.WriteError(exception);
							onLoadComplete(new[] { timeline }.ToDictionary(
								_ => _,
								_ => (DayViewLoadResult)null!), exception);
						}
					}
				}
				catch (Exception exception) {
					// A failure outside the per-timeline handling reports every timeline in the
					// input with a null result and the exception.
					ApplicationLog.WriteError(exception);
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(
						_ => _,
						_ => (DayViewLoadResult)null!), exception);
				}
			});
		}
	}
}
