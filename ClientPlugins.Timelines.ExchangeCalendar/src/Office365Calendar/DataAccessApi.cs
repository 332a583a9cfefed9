/*
 * Reads the Graph calendar view in two steps. First it fetches the mailbox's time zone setting;
 * then it pages through calendarView, asking for each page with a Prefer header that names that
 * zone, so event times come back in it. Every request goes through GetJson, which adds the bearer
 * token and throws HttpRequestException carrying the status and body on any failure. Otherwise
 * GetJson returns a parsed JsonDocument that the caller must dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in user's calendar through Microsoft Graph's REST API with a bearer token.
    /// The base URL is the setting OFFICE365_GRAPH_URL (an environment variable), else Graph's.
    /// </summary>
    public class DataAccessApi
    {
        /// <summary>
        /// One HttpClient is shared by every instance and call, with its default timeout.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private static string BaseUrl => (Environment.GetEnvironmentVariable("OFFICE365_GRAPH_URL") ?? "https://graph.microsoft.com/v1.0").TrimEnd('/');

        /// <summary>The calendar view from to to, every page, with times in the mailbox's time zone.</summary>
        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            // The time zone must be known first, because every page request below carries it.
            var timeZone = await GetCalendarTimeZoneSetting(accessToken).ConfigureAwait(false);
            var items = new List<CalendarItem>();
            // Both bounds are sent as UTC in round-trip format ending in Z and are escaped because
            // they contain ':'. $top asks for up to 500 events per page.
            var url = BaseUrl + "/me/calendarView?startDateTime=" + Uri.EscapeDataString(from.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))
                + "&endDateTime=" + Uri.EscapeDataString(to.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)) + "&$top=500";
            while (url != null)
            {
                using var page = await GetJson(accessToken, url, timeZone.TimeZone).ConfigureAwait(false);
                items.AddRange(page.RootElement.GetProperty("value").Deserialize<CalendarItem[]>(JsonOptions));
                // nextLink is a complete URL with its own query and is requested as is. The loop
                // ends on the first page without one.
                url = page.RootElement.TryGetProperty("@odata.nextLink", out var next) ? next.GetString() : null;
            }
            return items.ToArray();
        }

        public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            using var setting = await GetJson(accessToken, BaseUrl + "/me/mailboxSettings/timeZone", null).ConfigureAwait(false);
            // The reply is an object whose "value" holds the zone name. GetProperty throws
            // KeyNotFoundException if "value" is absent.
            return new Office365TimeZone { TimeZone = setting.RootElement.GetProperty("value").GetString() };
        }

        private static async Task<JsonDocument> GetJson(string accessToken, string url, string timeZone)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (timeZone != null)
                request.Headers.Add("Prefer", $"outlook.timezone=\"{timeZone}\"");
            using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            // The body is read before the status check so that a refusal can quote it.
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Microsoft Graph refused the request: {(int)response.StatusCode} {response.StatusCode} {body}", null, response.StatusCode);
            return JsonDocument.Parse(body);
        }
    }
}
