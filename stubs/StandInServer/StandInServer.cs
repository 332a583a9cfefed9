// Stand-in for the web services the calendar parts read, which can't be had here: Microsoft Graph
// (calendar view, mailbox time zone; bearer token), Google Calendar API v3 (calendar list, colours,
// events; bearer token) and the EWS FindItem operation (SOAP, Basic credentials; HTTPS where the
// server is given a certificate). It answers from a JSON data file, filters by the requested range
// and calendars, and refuses wrong credentials. Sign-in itself is not rebuilt.
//   dotnet run --project stubs/StandInServer -- --data FILE --urls "http://127.0.0.1:5080;https://127.0.0.1:5443" [--cert CERT.pem --key KEY.pem]
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

public static class StandInServer
{
    public static async Task Main(string[] args) => await (await StartAsync(args)).WaitForShutdownAsync();

    public static async Task<WebApplication> StartAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? throw new ArgumentException("--data FILE is missing")));
        if (builder.Configuration["cert"] is { } cert)
            builder.WebHost.ConfigureKestrel(o => o.ConfigureHttpsDefaults(h => h.ServerCertificate = X509Certificate2.CreateFromPemFile(cert, builder.Configuration["key"])));
        var app = builder.Build();
        MapGraph(app, data["graph"]);
        MapGoogle(app, data["google"]);
        MapEws(app, data["ews"]);
        await app.StartAsync();
        return app;
    }

    private static bool HasBearer(HttpContext context, JsonNode service) =>
        context.Request.Headers.Authorization.ToString() == "Bearer " + (string)service?["accessToken"];

    private static DateTime Utc(string time) => DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;

    private static bool Overlaps(DateTime start, DateTime end, string from, string to) => start < Utc(to) && end > Utc(from);

    /// <summary>Events' times are wall times in the mailbox's zone; all-day events stay at midnight.</summary>
    private static void MapGraph(WebApplication app, JsonNode graph)
    {
        var refusal = Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is invalid." } }, statusCode: 401);
        app.MapGet("/graph/v1.0/me/mailboxSettings/timeZone", (HttpContext context) => HasBearer(context, graph) ? Results.Json(new { value = (string)graph["timeZone"] }) : refusal);
        // Real Microsoft Graph expands recurring series into occurrences and pages calendarView
        // results, giving the next page through @odata.nextLink. Here each stored event is one
        // item, and every match comes back in a single response.
        app.MapGet("/graph/v1.0/me/calendarView", (HttpContext context, string startDateTime, string endDateTime) =>
        {
            if (!HasBearer(context, graph))
                return refusal;
            var mailboxZone = TimeZoneInfo.FindSystemTimeZoneById((string)graph["timeZone"]);
            var zoneName = Regex.Match(context.Request.Headers["Prefer"].ToString(), "outlook.timezone=\"([^\"]+)\"") is { Success: true } m ? m.Groups[1].Value : "UTC";
            var zone = TimeZoneInfo.FindSystemTimeZoneById(zoneName);
            string Time(JsonNode e, string name, bool allDay) => (allDay ? DateTime.Parse((string)e[name], CultureInfo.InvariantCulture)
                : TimeZoneInfo.ConvertTime(DateTime.Parse((string)e[name], CultureInfo.InvariantCulture), mailboxZone, zone)).ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            DateTime UtcTime(JsonNode e, string name) => TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)e[name], CultureInfo.InvariantCulture), mailboxZone);
            var value = graph["events"].AsArray()
                .Where(e => Overlaps(UtcTime(e, "start"), UtcTime(e, "end"), startDateTime, endDateTime))
                .Select(e =>
                {
                    var allDay = (bool)e["isAllDay"];
                    return new
                    {
                        id = (string)e["id"],
                        subject = (string)e["subject"],
                        isAllDay = allDay,
                        start = new { dateTime = Time(e, "start", allDay), timeZone = zoneName },
                        end = new { dateTime = Time(e, "end", allDay), timeZone = zoneName },
                        location = new { displayName = (string)e["location"] ?? "" },
                        categories = e["categories"]?.DeepClone() ?? new JsonArray(),
                    };
                });
            return Results.Json(new { value });
        });
    }

    /// <summary>Timed events have ISO times; all-day events "allDay": true and dates, the end exclusive.</summary>
    private static void MapGoogle(WebApplication app, JsonNode google)
    {
        var refusal = Results.Json(new { error = new { code = 401, message = "Request had invalid authentication credentials.", status = "UNAUTHENTICATED" } }, statusCode: 401);
        var calendars = google?["calendars"]?.AsArray() ?? new JsonArray();
        app.MapGet("/calendar/v3/users/me/calendarList", (HttpContext context) => !HasBearer(context, google) ? refusal : Results.Json(new
        {
            items = calendars.Select(c => new { id = (string)c["id"], summary = (string)c["summary"], description = (string)c["description"], colorId = (string)c["colorId"], backgroundColor = (string)c["backgroundColor"] }),
        }));
        // The real Google colors resource also has an "event" palette. Here only the calendar
        // palette is returned.
        app.MapGet("/calendar/v3/colors", (HttpContext context) => !HasBearer(context, google) ? refusal : Results.Json(new
        {
            calendar = google["colors"].AsObject().ToDictionary(c => c.Key, c => new { background = (string)c.Value, foreground = "#1d1d1d" }),
        }));
        // Real Google Calendar pages events through nextPageToken and expands recurring events
        // only when singleEvents is set. Here every stored event that overlaps comes back in one
        // response, and any query parameter other than the range is ignored.
        app.MapGet("/calendar/v3/calendars/{calendarId}/events", (HttpContext context, string calendarId, string timeMin, string timeMax) =>
        {
            if (!HasBearer(context, google))
                return refusal;
            var calendar = calendars.FirstOrDefault(c => (string)c["id"] == calendarId);
            if (calendar == null)
                return Results.Json(new { error = new { code = 404, message = "Not Found" } }, statusCode: 404);
            object Time(JsonNode e, string name) => (bool?)e["allDay"] == true ? new { date = (string)e[name] } : new { dateTime = (string)e[name] };
            return Results.Json(new
            {
                items = calendar["events"].AsArray()
                    .Where(e => Overlaps(Utc((string)e["start"]), Utc((string)e["end"]), timeMin, timeMax))
                    .Select(e => new { id = (string)e["id"], summary = (string)e["summary"], location = (string)e["location"], description = (string)e["description"], start = Time(e, "start"), end = Time(e, "end") }),
            });
        });
    }

    /// <summary>Items' times are UTC ("...Z").</summary>
    private static void MapEws(WebApplication app, JsonNode ews)
    {
        XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/", m = "http://schemas.microsoft.com/exchange/services/2006/messages", t = "http://schemas.microsoft.com/exchange/services/2006/types";
        app.MapPost("/EWS/Exchange.asmx", async context =>
        {
            var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((string)ews?["user"] + ":" + (string)ews?["password"]));
            if (context.Request.Headers.Authorization.ToString() != basic)
            {
                context.Response.StatusCode = 401;
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
                return;
            }
            // Real EWS answers a FindItem without a CalendarView with a plain item search. Here
            // Single throws on such a request, so it ends as a server error instead of a SOAP
            // response. FolderId and ItemShape are never read.
            var view = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Descendants(m + "CalendarView").Single();
            var items = ews["items"].AsArray()
                .Where(i => Overlaps(Utc((string)i["start"]), Utc((string)i["end"]), (string)view.Attribute("StartDate"), (string)view.Attribute("EndDate")))
                .Take((int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue)
                .Select(i => new XElement(t + "CalendarItem",
                    new XElement(t + "ItemId", new XAttribute("Id", (string)i["id"])),
                    new XElement(t + "Subject", (string)i["subject"]),
                    new XElement(t + "Categories", (i["categories"]?.AsArray() ?? new JsonArray()).Select(c => new XElement(t + "String", (string)c))),
                    new XElement(t + "Start", (string)i["start"]),
                    new XElement(t + "End", (string)i["end"]),
                    new XElement(t + "IsAllDayEvent", (bool?)i["isAllDay"] == true ? "true" : "false"),
                    new XElement(t + "Location", (string)i["location"] ?? "")))
                .ToArray();
            var response = new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", s), new XElement(s + "Body",
                new XElement(m + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", m), new XAttribute(XNamespace.Xmlns + "t", t),
                    new XElement(m + "ResponseMessages", new XElement(m + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                        new XElement(m + "ResponseCode", "NoError"),
                        new XElement(m + "RootFolder", new XAttribute("TotalItemsInView", items.Length), new XAttribute("IncludesLastItemInRange", "true"),
                            new XElement(t + "Items", items)))))));
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(response.ToString(SaveOptions.DisableFormatting));
        });
    }
}
