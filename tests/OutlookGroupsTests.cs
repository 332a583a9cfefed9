/*
 * Pins the bounds of the OutlookGroups colour table and how GetGroup picks a group from a
 * semicolon-separated category list.
 */
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Xunit;

namespace Tests;

public class OutlookGroupsTests
{
    [Fact]
    public void OnlyColourIndexesZeroToTwentyFiveMap()
    {
        // Indexes 0 and 25 are the two ends of the table; anything outside them throws
        // ArgumentOutOfRangeException rather than wrapping.
        Assert.Equal(0xD53241, OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(0xCCCB8A, OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
    }

    [Fact]
    public void TheFirstCategoryPicksTheGroupElseTheDefault()
    {
        var groups = new OutlookGroups { new Group { DisplayName = "Travel" }, new Group { DisplayName = "Sales" } };
        // Until SetDefaultGroup is called, GetGroup throws even for a category that matches a
        // group.
        Assert.Throws<Exception>(() => groups.GetGroup("Travel"));
        var calendar = new Group { DisplayName = "Calendar" };
        groups.SetDefaultGroup(calendar);

        // Only the first category counts, trimmed of spaces. Matching is case-sensitive, so
        // "travel" falls back to the default, as do an empty string and null.
        Assert.Equal("Travel", groups.GetGroup(" Travel ; Sales").DisplayName);
        Assert.Equal("Sales", groups.GetGroup("Sales;Travel").DisplayName);
        Assert.Same(calendar, groups.GetGroup("travel"));
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(calendar, groups.GetGroup(null));
    }
}
