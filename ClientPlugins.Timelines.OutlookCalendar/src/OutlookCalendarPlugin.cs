/*
 * Registers everything the Outlook calendar plugin provides, and does all of it in the
 * constructor. The timeline type, its timeline and entity factories, and the source type are all
 * keyed by the same type string. The source type is also linked to its activity fetcher, wizard
 * view-model factory and day-view loader. Both display names are looked up through the translator
 * only when they are requested.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        /// <summary>
        /// One translation key supplies the display name for both the timeline type and the source
        /// type. Each lambda calls the translator again on every lookup.
        /// </summary>
        private const string NameKey = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// Source and timeline type share one string, so both registrations resolve to the same
        /// identifier; changing one alone splits them.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader,
            Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            // Multiple instances are allowed, so more than one timeline of this type can be added.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameKey)).WithAllowMultipleInstances(allowMultipleInstances: true);
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Every timeline this factory creates shares the single timelineType built above. Its
            // display name falls back to that type's default display name.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, "OutlookCalendar", "OutlookCalendar",
                t => t.TimelineType.GetDefaultDisplayName()));
            // Appointments fall into several groups (categories or subjects), so entities are plain
            // activities.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameKey), 3).WithHelpTopic(WebTopics.HelpAddOutlookTimeline));
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        }
    }
}
