// Stand-in for the Google.Apis.Calendar.v3 package (not served): the Calendar API v3 service on
// Google.Apis' BaseClientService, with only the data classes and requests that
// GoogleApiService uses. The base URL is the initializer's BaseUri, else the setting
// GOOGLE_CALENDAR_URL (an environment variable), else Google's.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarListResource CalendarList { get; }
        public ColorsResource Colors { get; }
        public EventsResource Events { get; }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride
            ?? (Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_URL") is { } url ? url.TrimEnd('/') + "/" : "https://www.googleapis.com/calendar/v3/");
        /// <summary>
        /// Empty in this stub, because BaseUri already ends in calendar/v3/. The published
        /// CalendarService returns "calendar/v3/" here.
        /// </summary>
        public override string BasePath => "";
        public override IList<string> Features => Array.Empty<string>();
    }

    public class CalendarListResource(IClientService service)
    {
        public ClientServiceRequest<CalendarList> List() => new GetRequest<CalendarList>(service, "users/me/calendarList");
    }

    public class ColorsResource(IClientService service)
    {
        public ClientServiceRequest<Colors> Get() => new GetRequest<Colors>(service, "colors");
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        /// <summary>The events of one calendar in a time range.</summary>
        public class ListRequest : GetRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
            }

            protected override void InitParameters()
            {
                base.InitParameters();
                // Only these four parameters are registered. The published ListRequest also has
                // paging, ordering and filtering parameters such as pageToken, maxResults and
                // orderBy.
                RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                RequestParameters.Add("timeMin", new Parameter { Name = "timeMin", IsRequired = false, ParameterType = "query" });
                RequestParameters.Add("timeMax", new Parameter { Name = "timeMax", IsRequired = false, ParameterType = "query" });
                RequestParameters.Add("singleEvents", new Parameter { Name = "singleEvents", IsRequired = false, ParameterType = "query" });
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string TimeMax { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }
        }
    }

    public class GetRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string restPath;

        public GetRequest(IClientService service, string restPath) : base(service)
        {
            this.restPath = restPath;
            InitParameters();
        }

        public override string MethodName => restPath;
        public override string RestPath => restPath;
        public override string HttpMethod => "GET";
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string ColorId { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Background { get; set; }
        public string Foreground { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    /// <summary>A time (DateTime) or, for an all-day event, a date ("yyyy-mm-dd").</summary>
    public class EventDateTime
    {
        public string Date { get; set; }
        public DateTimeOffset? DateTime { get; set; }
    }
}
