/*
 * Fetches the calendar list once, then sends one events request per listed calendar whose id is in
 * calendarIds. Recurring events are expanded, and the results are mapped into one
 * CalendarEventGroup per calendar. Colours come from the colour table passed in, such as
 * GetColorsAsync's result, and event times become local DateTimeOffsets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
    public static class GoogleApiService
    {
        /// <summary>
        /// A group per calendar asked for, coloured from the colour table (else from the calendar's
        /// own colour), holding its single events in the range.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to, string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            var calendarList = await GetCalendarListAsync(service).ConfigureAwait(false);
            var groups = new List<CalendarEventGroup>();
            // A null calendarIds yields no groups. Ids that are absent from the calendar list are
            // skipped, and groups follow the calendar list's order, not the order of calendarIds.
            foreach (var calendar in calendarList.Items.Where(c => calendarIds != null && calendarIds.Contains(c.Id)))
            {
                var request = service.Events.List(calendar.Id);
                request.TimeMin = from.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                request.TimeMax = to.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                // With singleEvents set, Google returns each occurrence of a recurring event as
                // its own event rather than the series.
                request.SingleEvents = true;
                var events = await request.ExecuteAsync().ConfigureAwait(false);
                // The colour is the table's Background when ColorId is found there, else the
                // calendar's BackgroundColor, else black. The 0xFFFFFF mask keeps only the low 24
                // bits, so 0xFF336699 becomes 0x336699.
                var color = calendar.ColorId != null && colors != null && colors.TryGetValue(calendar.ColorId, out var definition) ? definition.Background : calendar.BackgroundColor;
                groups.Add(new CalendarEventGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToArgb(color ?? "#000000") & 0xFFFFFF,
                    CalendarEvents = (events.Items ?? new List<Event>()).Select(e => new CalendarEvent
                    {
                        Id = e.Id,
                        Summary = e.Summary,
                        Location = e.Location,
                        Description = e.Description,
                        IsAllDay = e.Start.Date != null,
                        StartTime = ToLocalTime(e.Start),
                        EndTime = ToLocalTime(e.End),
                    }).ToArray(),
                });
            }
            return groups.ToArray();
        }

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service) => service.CalendarList.List().ExecuteAsync();

        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
            (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;

        /// <summary>
        /// A timed value is converted to the machine's offset. A date becomes midnight at the
        /// machine's offset; for all-day events Google's end date is the day after the last day. If
        /// both are null, ParseExact throws ArgumentNullException.
        /// </summary>
        private static DateTimeOffset ToLocalTime(EventDateTime time) =>
            time.DateTime?.ToLocalTime() ?? new DateTimeOffset(DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
    }
}
