/*
 * Holds the app registration, redirect address and Graph scopes used when signing in.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class AuthenticationConstants
	{
		public const string ClientId = "00000000-0000-0000-0000-000000000000";

		public const string ReplyUri = "http://localhost";

		public static string[] GraphScopes = { "User.Read", "Calendars.Read", "offline_access" };
	}
}
