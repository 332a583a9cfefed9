/*
 * Checks that the Google calendar timeline loads only the calendars named in CalendarsToShow, with
 * one group per calendar, and that its search lists later days first. Before each load, a token
 * file is written into the host's content folder for the timeline, and that token is the one used.
 */
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using Xunit;

namespace Tests;

public class GoogleCalendarTests
{
    public GoogleCalendarTests() => StandIn.Start();

    /// <summary>A timeline whose sign-in is stored, unexpired, where the part's token store keeps it.</summary>
    private static GoogleCalendarTimeline Timeline(TestHost test)
    {
        var timeline = (GoogleCalendarTimeline)test.Host.TimelineTypes.Create("GoogleCalendar", "OAuth");
        timeline.CalendarsToShow = ["work", "home"];
        // The token file sits in a folder named after the part under ContentDir and is keyed by
        // the timeline's TimelineKey. IssuedUtc is now and expires_in is 3600 seconds, so it stays
        // valid for an hour.
        var tokens = Directory.CreateDirectory(Path.Combine(test.ContentDir, "ClientPlugins.Timelines.GoogleCalendar")).FullName;
        File.WriteAllText(Path.Combine(tokens, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + timeline.TimelineKey),
            $$"""{"access_token":"google-token","token_type":"Bearer","expires_in":3600,"IssuedUtc":"{{DateTime.UtcNow:o}}"}""");
        return timeline;
    }

    [Fact]
    public void TheDayViewShowsAGroupPerCalendarAskedFor()
    {
        using var test = new TestHost();

        var activities = test.Host.LoadDayView(Timeline(test), StandIn.Day(14), StandIn.Day(15));

        // "Late" runs past the day's end and is clipped to it; "Other" was not asked for.
        Assert.Equal(["14 10:00-14 11:00 Work|Review <Room 3>", "14 00:00-14 01:00 Work|Midnight", "14 23:00-15 00:00 Work|Late", "14 00:00-15 00:00 Home|Birthday"], StandIn.Lines(activities));
        // Group colours are compared as 0xRRGGBB integers.
        Assert.Equal(0xa4bdfc, activities[0].Group.Color);
    }

    [Fact]
    public void TheSearchGivesTheLaterDayFirst()
    {
        using var test = new TestHost();

        // Unlike the day view, the fetcher returns "Late" as two pieces split at midnight and
        // lists day 15's items before day 14's.
        var activities = test.Host.SourceTypes.ActivityFetchers["ManicTime/GoogleCalendar"]
            .Enumerate(Timeline(test), StandIn.Day(14).AsDayNumber(), StandIn.Day(15).AsDayNumber(), null, DefaultNodeBehavior.Include);

        Assert.Equal(["15 15:00-15 16:00 Work|Release", "15 00:00-15 01:00 Work|Late", "14 23:00-15 00:00 Work|Late", "14 00:00-15 00:00 Home|Birthday",
            "14 10:00-14 11:00 Work|Review <Room 3>", "14 00:00-14 01:00 Work|Midnight"], StandIn.Lines(activities));
    }
}
