/*
 * Checks that loading the parts registers each calendar type in every registry the host keeps,
 * that both document retrievers can be resolved from the service container, and that
 * VisioRetriever answers only for its own process.
 */
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Visio;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

public class HostTests
{
    [Fact]
    public void EveryPartRegistersItsTypesAndRetrievers()
    {
        using var test = new TestHost();
        var host = test.Host;

        foreach (var name in new[] { "ManicTime/ExchangeCalendar", "ManicTime/GoogleCalendar", "ManicTime/OutlookCalendar" })
        {
            Assert.Contains(name, host.TimelineTypes.TimelineTypes.Keys);
            // Each factory is invoked, which proves it builds a non-null object rather than only
            // that its key exists.
            Assert.NotNull(host.TimelineTypes.TimelineFactories[name]());
            Assert.Contains(name, host.SourceTypes.SourceTypes.Keys);
            Assert.Contains(name, host.SourceTypes.ActivityFetchers.Keys);
            Assert.Contains(name, host.SourceTypes.DayViewLoaders.Keys);
            Assert.NotNull(host.SourceTypes.AddTimelineViewModelFactories[name]());
        }
        // Matching by type name checks the registered set regardless of the order the container
        // returns.
        var retrievers = host.Services.GetServices<IDocumentRetreiver>().Select(r => r.GetType().Name).ToArray();
        Assert.Contains("VisioRetriever", retrievers);
        Assert.Contains("CustomTitleRetreiver", retrievers);
    }

    [Fact]
    public void VisioRetrieverReadsTheRunningVisioOnlyForItsProcess()
    {
        IDocumentRetreiver retriever = new VisioRetriever();

        // A process name that doesn't match gives null instead of throwing.
        Assert.Null(retriever.GetDocument(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "a.txt - Notepad" }));
        // Without COM the running application can't be asked for: the host gets the COM error.
        Assert.Throws<COMException>(() => retriever.GetDocument(new ApplicationInfo { ProcessName = "visio", WindowTitle = "Drawing1 - Visio" }));
    }
}
