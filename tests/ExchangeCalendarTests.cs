/*
 * Runs the Exchange calendar timeline end to end against the local server. Each test builds a
 * fresh host, creates a timeline through the host's type registry, and loads it through either the
 * day view or the registered activity fetcher. Timelines with a Graph access token and timelines
 * with an EWS address and password are checked for clipping to the requested day, inactive all-day
 * items, ordering, and failures when authentication is missing or wrong.
 */
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Xunit;

namespace Tests;

/// <summary>Times in tests/data/calendars.json: Graph's in Europe/Berlin, EWS's in UTC; local time is UTC.</summary>
public class ExchangeCalendarTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so this runs each time, but StandIn.Start only
    /// starts the server on its first call and sets the endpoint variables before any part is used.
    /// </summary>
    public ExchangeCalendarTests() => StandIn.Start();

    /// <summary>
    /// ValidUntilUtc is set one hour ahead and written in the round-trip "o" format, so the token
    /// is not already expired when a test runs; the token value can be overridden per call.
    /// </summary>
    private static ExchangeCalendarTimeline Timeline(TestHost test, string accessToken = "graph-token")
    {
        var timeline = (ExchangeCalendarTimeline)test.Host.TimelineTypes.Create("ManicTime/ExchangeCalendar", null);
        timeline.AccessToken = accessToken;
        timeline.ValidUntilUtc = DateTimeOffset.UtcNow.AddHours(1).ToString("o");
        return timeline;
    }

    [Fact]
    public void TheDayViewShowsTheDaysGraphItemsClippedToTheDay()
    {
        using var test = new TestHost();

        // The window runs from day 14 midnight up to day 15 midnight, so "Late call", which runs
        // to 01:00 on day 15, is cut to end at 00:00 here.
        var activities = test.Host.LoadDayView(Timeline(test), StandIn.Day(14), StandIn.Day(15));

        Assert.Equal(["14 09:00-14 09:15 |Standup (Room 1) [Team, Daily]", "14 23:30-15 00:00 |Late call"], StandIn.Lines(activities));
        // Both items must share the same group instance, not just equal copies.
        Assert.Same(activities[0].Group, activities[1].Group);
    }

    [Fact]
    public void TheSearchGivesBothDaysInAscendingEndTime()
    {
        using var test = new TestHost();

        // The fetcher is looked up by source-type name and takes day numbers rather than dates.
        // Unlike the day view, it returns "Late call" unclipped, with its 01:00 end.
        var activities = test.Host.SourceTypes.ActivityFetchers["ManicTime/ExchangeCalendar"]
            .Enumerate(Timeline(test), StandIn.Day(14).AsDayNumber(), StandIn.Day(15).AsDayNumber(), null, DefaultNodeBehavior.Include);

        Assert.Equal(["14 09:00-14 09:15 |Standup (Room 1) [Team, Daily]", "14 23:30-15 01:00 |Late call", "15 13:00-15 14:00 |Review"], StandIn.Lines(activities));
    }

    [Fact]
    public void AnAllDayItemCoversOnlyItsOwnDayAndIsInactive()
    {
        using var test = new TestHost();

        var activities = test.Host.LoadDayView(Timeline(test), StandIn.Day(15), StandIn.Day(16));

        Assert.Equal(["15 00:00-15 01:00 |Late call", "15 13:00-15 14:00 |Review", "15 00:00-16 00:00 |Holiday inactive"], StandIn.Lines(activities));
    }

    [Fact]
    public void TheWizardShowsAnEditedTimelinesIntervalInMinutes()
    {
        using var test = new TestHost();
        var timeline = Timeline(test);
        timeline.UpdateInterval = TimeSpan.FromMinutes(15);
        var wizard = (AddExchangeCalendarSourceTimelineViewModel)test.Host.SourceTypes.AddTimelineViewModelFactories["ManicTime/ExchangeCalendar"]();
        wizard.State = new TimelineEditorWizardState { EditedTimeline = timeline };

        wizard.OnViewLoaded(false);

        Assert.Equal("15", wizard.UpdateInterval);
    }

    [Fact]
    public void WithoutTokenOrPasswordTheLoadFails()
    {
        using var test = new TestHost();
        var timeline = test.Host.TimelineTypes.Create("ManicTime/ExchangeCalendar", null);

        // A timeline with neither AccessToken nor Credentials.Password fails with a plain
        // Exception carrying exactly this message.
        var error = Assert.Throws<Exception>(() => test.Host.LoadDayView(timeline, StandIn.Day(14), StandIn.Day(15)));
        Assert.Equal("Source doesn't have authentication.", error.Message);
    }

    [Fact]
    public void ThroughEwsTheDayViewShowsTheDaysItems()
    {
        using var test = new TestHost();
        var timeline = test.Host.TimelineTypes.Create("ManicTime/ExchangeCalendar", null);
        timeline.Properties["EmailAddress"] = "me@example.com";
        timeline.Properties["Credentials.Password"] = "secret";

        var activities = test.Host.LoadDayView(timeline, StandIn.Day(14), StandIn.Day(15));

        Assert.Equal(["14 00:00-14 02:00 |Night shift", "14 09:00-14 10:00 |Planning (Room 2) [Team]", "14 00:00-15 00:00 |Conference inactive"], StandIn.Lines(activities));
    }

    [Fact]
    public void ThroughEwsAWrongPasswordIsRefused()
    {
        using var test = new TestHost();
        var timeline = test.Host.TimelineTypes.Create("ManicTime/ExchangeCalendar", null);
        timeline.Properties["EmailAddress"] = "me@example.com";
        timeline.Properties["Credentials.Password"] = "wrong";

        // EWS is reached over the https endpoint, and a refused password surfaces as the WCF
        // MessageSecurityException rather than the plain authentication error.
        Assert.Throws<System.ServiceModel.Security.MessageSecurityException>(() => test.Host.LoadDayView(timeline, StandIn.Day(14), StandIn.Day(15)));
    }
}
