/*
 * Turns calendar entries for a from..to range into activities, fetching them by one of two routes
 * chosen from the timeline's stored properties: an e-mail address with an encrypted password, or
 * an access token. Both routes give every activity one shared, unnamed group. Each route keeps an
 * all-day entry only when it starts at the shifted start of the range, and stretches it over the
 * whole range as an inactive activity. Timed entries are clipped to the range or dropped.
 */
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
  public static Activity[] GetEvents(
    ExchangeCalendarTimeline timeline,
    Func<Group> getNewGroup,
    Func<Activity> getNewActivity,
    DateTime from,
    DateTime to,
    Office365CalendarService office365CalenderService,
    Func<string, string> decryptPassword,
    TimeSpan dayStartShift)
  {
    // The password is checked first, so a timeline with both a password and an address uses the
    // web service even if it also holds a token. A password without an address falls through to
    // the token check.
    if (timeline.Properties.TryGetValue("Credentials.Password", out var password)) {
      if (timeline.Properties.TryGetValue("EmailAddress", out var emailAddress))
        return GetActivitiesUsingOldWebService(getNewActivity, getNewGroup, ExchangeCalendarService.GetCalendarItems((string) emailAddress, decryptPassword((string) password), from.AddDays(-1.0), to.AddDays(1.0)).ToArray(), from, to, dayStartShift);
    }
    if (timeline.AccessToken != null) {
      // .Result blocks until the call finishes; a failed task surfaces here as an
      // AggregateException.
      CalendarItem[] calendarItems = office365CalenderService.GetCalendarItems(from.AddDays(-1.0), to.AddDays(1.0), timeline).Result;
      // The mailbox time zone is needed to turn the returned times into local activity times.
      Office365TimeZone timezoneSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;
      return GetActivitiesUsingGraphApi(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, timezoneSetting);
    }
    // Reached when there is neither a password with an address nor an access token.
    throw new Exception("Source doesn't have authentication.");
  }

  private static Activity[] GetActivitiesUsingGraphApi(
    Func<Activity> getNewActivity,
    Func<Group> getNewGroup,
    CalendarItem[] result,
    DateTime from,
    DateTime to,
    TimeSpan dayStartShift,
    Office365TimeZone timeZone)
  {
    Group group = getNewGroup();
    List<Activity> activityList = new List<Activity>();
    // The id must name a time zone known to the system, otherwise FindSystemTimeZoneById throws
    // and no activities are produced.
    TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone.TimeZone);
    group.DisplayKey = group.DisplayName = "";
    group.SourceId = "";
    group.Color = ColorHelper.RgbValuesToColor(239, 118, 96);
    for (int index = 0; index < result.Length; ++index)
    {
      CalendarItem calendarItem = result[index];
      // Comparing with the shifted start of from drops the all-day entries of the neighbouring
      // days pulled in by the widened fetch window.
      if (calendarItem.IsAllDay && from.GetShiftedTime(dayStartShift) != calendarItem.Start.DateTime)
        continue;
      // Bounds are passed as shifted times. A null result for a timed entry means it is skipped;
      // all-day entries never read this value.
      Office365CalendarItemStartEnd times = CalendarItemService.GetTimes(calendarItem, timeZoneInfo, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));
      if (!calendarItem.IsAllDay && times == null)
        continue;
      Activity activity = getNewActivity();
      activity.SourceId = calendarItem.Id;
      string locationName = calendarItem.Location?.DisplayName;
      string location = string.IsNullOrEmpty(locationName) ? "" : " (" + calendarItem.Location.DisplayName + ")";
      List<object> categories = calendarItem.Categories;
      // Example: subject "Standup", location "Room 1" and categories A and B give "Standup (Room
      // 1) [A, B]"; empty parts add nothing.
      string categoryNames = categories != null && categories.Count > 0 ? " [" + string.Join(", ", calendarItem.Categories) + "]" : "";
      activity.DisplayName = calendarItem.Subject + location + categoryNames;
      activity.Group = group;
      activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarItem.Subject);
      activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarItem.Subject);
      if (calendarItem.IsAllDay)
      {
        // All-day entries take the unshifted from..to and are marked inactive.
        activity.StartTime = from;
        activity.EndTime = to;
        activity.IsActive = false;
      }
      else
      {
        activity.StartTime = times.StartTime;
        activity.EndTime = times.EndTime;
      }
      activityList.Add(activity);
    }
    return activityList.ToArray();
  }

  private static Activity[] GetActivitiesUsingOldWebService(
    Func<Activity> getNewActivity,
    Func<Group> getNewGroup,
    CalendarItemType[] result,
    DateTime from,
    DateTime to,
    TimeSpan dayStartShift)
  {
    Group group = getNewGroup();
    List<Activity> activityList = new List<Activity>();
    group.SourceId = "";
    group.DisplayKey = group.DisplayName = "";
    group.Color = ColorHelper.RgbValuesToColor(239, 118, 96);
    for (int index = 0; index < result.Length; ++index)
    {
      CalendarItemType calendarItemType = result[index];
      // This route compares the item's start converted to local time, where the token route uses
      // the time zone setting.
      if (calendarItemType.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != calendarItemType.Start.ToLocalTime())
        continue;
      // A timed item that lies wholly outside the range is passed over, as on the token path.
      if (!calendarItemType.IsAllDayEvent && (calendarItemType.End.ToLocalTime() <= from || calendarItemType.Start.ToLocalTime() >= to))
        continue;
      Activity activity = getNewActivity();
      activity.SourceId = calendarItemType.ItemId.Id;
      string location = string.IsNullOrEmpty(calendarItemType.Location) ? "" : " (" + calendarItemType.Location + ")";
      string categoryNames = calendarItemType.Categories == null || calendarItemType.Categories.Length == 0 ? "" : " [" + string.Join(", ", calendarItemType.Categories) + "]";
      activity.DisplayName = calendarItemType.Subject + location + categoryNames;
      activity.Group = group;
      activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarItemType.Subject);
      activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarItemType.Subject);
      if (calendarItemType.IsAllDayEvent)
      {
        activity.StartTime = from;
        activity.EndTime = to;
        activity.IsActive = false;
      }
      else
      {
        // Timed items are clipped to the range: with from 9:00 and to 17:00, an item from 8:00 to
        // 10:00 becomes 9:00 to 10:00.
        if (from > calendarItemType.Start.ToLocalTime())
        {
          activity.StartTime = from;
        }
        else
        {
          activity.StartTime = calendarItemType.Start.ToLocalTime();
        }
        if (to < calendarItemType.End.ToLocalTime())
        {
          activity.EndTime = to;
        }
        else
        {
          activity.EndTime = calendarItemType.End.ToLocalTime();
        }
      }
      activityList.Add(activity);
    }
    return activityList.ToArray();
  }
}
