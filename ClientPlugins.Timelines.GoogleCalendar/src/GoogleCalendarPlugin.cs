/*
 * Registers one Google Calendar timeline type and a matching source type with the client
 * registries, all during construction. Every registration is keyed by the same type name, which
 * ties together the timeline factory, the entity factory, the activity fetcher, the wizard view
 * model factory and the day view loader. The plugin name comes from one translation key shared by
 * both types, so they show the same label.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// The source and timeline type names are the same string; changing one does not change the
    /// other.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
    private const string PluginNameResourceKey = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, GoogleCalendarDayViewLoader loader,
        Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        // Multiple instances are allowed, so more than one timeline of this type can be added,
        // each built by the factory below.
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameResourceKey)).WithAllowMultipleInstances(allowMultipleInstances: true);
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // The lambda captures the registered timelineType, so every created timeline refers to
        // that same instance.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => CreateTimeline(timelineType));
        // Each calendar is a group of its own, so entities are plain activities.
        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        // The source type takes its name from the same resource key as the timeline type, and both
        // name and description are fetched through lambdas each time rather than fixed at
        // registration.
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameResourceKey), 1).WithHelpTopic(WebTopics.HelpAddGoogleTimeline).WithGetDescription(
            () => translator.GetTranslation("ManicTime.Plugin.GoogleCalendar.AddTimelineWizard.IntroductionText")));
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
    }

    private GoogleCalendarTimeline CreateTimeline(TimelineType timelineType)
    {
        // The display name is computed from the timeline type each time it is read, not stored.
        return new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineSchemaVersion.GoogleCalendar, timeline => timeline.TimelineType.GetDefaultDisplayName());
    }
}
