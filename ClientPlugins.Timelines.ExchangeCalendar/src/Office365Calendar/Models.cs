using System;
using System.Collections.Generic;

namespace ManicTime.Office365Calendar.Models
{
    /// <summary>An event of Microsoft Graph's calendar view.</summary>
    public class CalendarItem
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public bool IsAllDay { get; set; }
        public Office365DateTime Start { get; set; }
        public Office365DateTime End { get; set; }
        public Office365Location Location { get; set; }
        public List<object> Categories { get; set; }
    }

    /// <summary>A wall-clock time and the time zone it is read in.</summary>
    public class Office365DateTime
    {
        public DateTime DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class Office365Location
    {
        public string DisplayName { get; set; }
    }

    /// <summary>The mailbox's time zone.</summary>
    public class Office365TimeZone
    {
        public string TimeZone { get; set; }
    }

    public class Office365CalendarItemStartEnd
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
