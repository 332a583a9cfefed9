/*
 * Registers the calendar plugin with the host when it is constructed. It registers one timeline
 * type and one source type that share the same key. To each it attaches factories, the activity
 * fetcher, the add-timeline wizard view model and the day view loader. Display names are resolved
 * through the translator each time they are asked for.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarPlugin
{
	private const string Name="ManicTime.Plugin.ExchangeCalendar.Name";

	public ExchangeCalendarPlugin(ITranslator translator,ITimelineTypeRegistry timelineTypeRegistry,ISourceTypeRegistry sourceTypeRegistry,PluginContext pluginContext,ExchangeCalendarDayViewLoader loader,Func<AddExchangeCalendarSourceTimelineViewModel>
		createAddExchangeCalendarSourceTimelineViewModel,ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
	{
		// Multiple instances are allowed, so several calendar timelines can exist side by side.
		TimelineType timelineType=new TimelineType(pluginContext.Spec,ExchangeCalendarLoaderPluginConstants.TimelineTypeName,()=>translator.GetTranslation(Name)).WithAllowMultipleInstances(
			allowMultipleInstances: true);
		timelineTypeRegistry.RegisterTimeline(timelineType);
		timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,()=>new ExchangeCalendarTimeline(timelineType,"ExchangeCalendar","ExchangeCalendar",
			t=>t.TimelineType.GetDefaultDisplayName()));
		// Entities created for this timeline type are SingleGroupActivity instances, matching the
		// importer, which puts every activity in one group.
		timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,()=>new SingleGroupActivity());
		sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName,exchangeCalendarActivityFetcher);
		sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName,createAddExchangeCalendarSourceTimelineViewModel);
		// Help topic, icon and description are chained onto the source type shown in the
		// add-timeline list.
		sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName,()=>translator.GetTranslation(Name),2).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path(
			"ClientPlugins.Timelines.ExchangeCalendar/Resources/add-timeline-google-calendar.svg").WithGetDescription(()=>translator.GetTranslation(
			"ManicTime.Plugin.ExchangeCalendar.AddTimelineWizard.IntroductionText")));
		sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName,loader);
	}
}
