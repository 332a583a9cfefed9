/*
 * Pulls event groups from the Google calendar service for the given timeline key, calendar ids and
 * time range, and turns each group's events into activities. Each group gets one group object from
 * the supplied factory, and every activity made from that group's events points to it. Timed
 * events are clipped to the requested range, while all-day events span the whole range and are
 * marked active.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using ManicTime.GoogleCalendar;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService _googleCalendarService;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
    {
        _googleCalendarService = googleCalendarService;
    }

    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
    {
        // The asynchronous fetch is waited on with .Result, so the caller's thread is blocked
        // until every requested calendar has returned.
        var calendarEventGroups = _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result;

        return calendarEventGroups.SelectMany(calendarEventGroup =>
        {
            var group = createGroup();

            group.SourceId = calendarEventGroup.Id;
            group.DisplayName = calendarEventGroup.Title;
            group.DisplayKey = group.DisplayName;
            group.Color = calendarEventGroup.Color;

            // Timed events must overlap the range and are clipped to it below; events that only
            // touch a boundary are dropped, while all-day events are always kept.
            return calendarEventGroup.CalendarEvents
                .Where(calendarEvent => calendarEvent.IsAllDay || (calendarEvent.EndTime.DateTime > from && calendarEvent.StartTime.DateTime < to))
                .Select(calendarEvent =>
                {
                    var activity = createActivity();

                    // The SourceId is the group's GroupId, a dash, then the event id, so equal
                    // event ids in different groups give different ids as long as their GroupIds
                    // differ.
                    activity.SourceId = $"{group.GroupId}-{calendarEvent.Id}";
                    // For example, Summary "Standup" with Location "Room 4" gives "Standup <Room
                    // 4>"; a null or empty location adds nothing.
                    activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" <{calendarEvent.Location}>");
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);
                    activity.Group = group;

                    if (!calendarEvent.IsAllDay)
                    {
                        // Clipping trace: with a range of 9:00–9:45 and an event from 8:30 to
                        // 10:00, the activity runs from 9:00 to 9:45.
                        activity.StartTime = from > calendarEvent.StartTime.DateTime ? from : calendarEvent.StartTime.DateTime;
                        activity.EndTime = to < calendarEvent.EndTime.DateTime ? to : calendarEvent.EndTime.DateTime;
                    }
                    else
                    {
                        // The event's own dates are ignored, so an all-day event always covers
                        // exactly the requested range.
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = true;
                    }

                    return activity;
                });
        }).ToArray();
    }
}
