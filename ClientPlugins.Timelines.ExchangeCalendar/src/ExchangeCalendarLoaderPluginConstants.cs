namespace ClientPlugins.Timelines.ExchangeCalendar
{
	/// <summary>
	/// Timeline and source type keys, under which the plugin registers each part.
	/// </summary>
	public class ExchangeCalendarLoaderPluginConstants
	{
		public const string TimelineTypeName="ManicTime/ExchangeCalendar";
		public const string SourceTypeName="ManicTime/ExchangeCalendar";
	}
}
