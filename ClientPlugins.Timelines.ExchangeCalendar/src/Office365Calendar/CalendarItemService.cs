using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    public static class CalendarItemService
    {
        /// <summary>
        /// The item's times, read in the mailbox's time zone, as local times clipped to the range;
        /// null when the item lies outside it.
        /// </summary>
        public static Office365CalendarItemStartEnd GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            var start = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(item.Start.DateTime, DateTimeKind.Unspecified), timeZone, TimeZoneInfo.Local);
            var end = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(item.End.DateTime, DateTimeKind.Unspecified), timeZone, TimeZoneInfo.Local);
            if (end <= from || start >= to)
                return null;
            return new Office365CalendarItemStartEnd { StartTime = start < from ? from : start, EndTime = end > to ? to : end };
        }
    }
}
