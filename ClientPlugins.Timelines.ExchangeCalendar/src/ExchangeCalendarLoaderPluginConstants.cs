namespace ClientPlugins.Timelines.ExchangeCalendar
{
	/// <summary>
	/// Timeline and source type keys; the same literal string is also written inline at each
	/// registration in the plugin.
	/// </summary>
	public class ExchangeCalendarLoaderPluginConstants
	{
		public const string TimelineTypeName="ManicTime/ExchangeCalendar";
		public const string SourceTypeName="ManicTime/ExchangeCalendar";
	}
}
