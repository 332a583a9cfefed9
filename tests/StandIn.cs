/*
 * StandIn starts StandInServer once per test run from the JSON data file and publishes its http
 * and https addresses through environment variables. Day and Lines give tests fixed local days and
 * one comparable string per activity.
 */
using Finkit.ManicTime.Plugins.Activities;
using Microsoft.AspNetCore.Builder;

namespace Tests;

/// <summary>
/// The stand-in server on loopback, started once with tests/data/calendars.json, and the settings
/// that point the parts at it.
/// </summary>
public static class StandIn
{
    private static readonly Lazy<WebApplication> Server = new(() =>
    {
        // Port 0 lets the OS pick free ports, so the real addresses are read back from app.Urls.
        // The certificate and key paths come from STANDIN_CERT and STANDIN_KEY.
        var app = StandInServer.StartAsync([
            "--data", Path.Combine(AppContext.BaseDirectory, "data", "calendars.json"), "--urls", "http://127.0.0.1:0;https://127.0.0.1:0",
            "--cert", Environment.GetEnvironmentVariable("STANDIN_CERT"), "--key", Environment.GetEnvironmentVariable("STANDIN_KEY")]).GetAwaiter().GetResult();
        var http = app.Urls.First(u => u.StartsWith("http:"));
        Environment.SetEnvironmentVariable("OFFICE365_GRAPH_URL", http + "/graph/v1.0");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_URL", http + "/calendar/v3");
        // EWS gets the https address, while Graph and Google get the http one.
        Environment.SetEnvironmentVariable("EXCHANGE_EWS_URL", app.Urls.First(u => u.StartsWith("https:")) + "/EWS/Exchange.asmx");
        return app;
    });

    public static void Start() => _ = Server.Value;

    public static DateTime Day(int day) => new DateTime(2026, 12, day, 0, 0, 0, DateTimeKind.Local);

    /// <summary>
    /// Each line reads "dd HH:mm-dd HH:mm Group|Name", and " inactive" is appended for inactive
    /// items. For example, an inactive all-day Holiday with no group name gives "15 00:00-16 00:00
    /// |Holiday inactive".
    /// </summary>
    public static string[] Lines(IEnumerable<Activity> activities) =>
        activities.Select(a => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Group?.DisplayName}|{a.DisplayName}{(a.IsActive ? "" : " inactive")}").ToArray();
}
