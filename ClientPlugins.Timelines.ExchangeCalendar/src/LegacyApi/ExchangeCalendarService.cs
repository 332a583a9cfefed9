/*
 * Fetches the calendar items that fall within a date range from an Exchange Web Services endpoint.
 * GetCalendarItems sets up a SOAP client with Basic credentials over HTTPS and a calendar view of
 * up to 500 entries. GetCalendarItemsFromEws then sends a FindItem request and unwraps the first
 * response message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
	public class ExchangeCalendarService
	{
		public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
		{
			// The setting EXCHANGE_EWS_URL (an environment variable) points the service elsewhere.
			var endpoint = new Uri(Environment.GetEnvironmentVariable("EXCHANGE_EWS_URL") ?? "https://outlook.office365.com/EWS/Exchange.asmx");
			// Transport mode sends the credentials in an HTTP Basic header inside TLS, so the
			// endpoint must use https.
			var transport = new BasicHttpBinding
			{
				Security = { Mode = BasicHttpSecurityMode.Transport, Transport = { ClientCredentialType = HttpClientCredentialType.Basic }},
			};
			var client = new ExchangeServicePortTypeClient(transport, new EndpointAddress(endpoint));
			client.ClientCredentials.UserName.UserName = username;
			client.ClientCredentials.UserName.Password = password;
			// A calendar view returns the items between StartDate and EndDate, with recurring
			// series expanded into their occurrences. Entries beyond the 500 cap are not returned.
			var calendarView = new CalendarViewType()
			{
				StartDate = from,
				EndDate = to,
				MaxEntriesReturned = 500,
				MaxEntriesReturnedSpecified = true
			};
			return GetCalendarItemsFromEws(client, calendarView);
		}

		static IEnumerable<CalendarItemType> GetCalendarItemsFromEws(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
		{
			// Shallow traversal searches only the default calendar folder itself, not its
			// subfolders.
			var findItemType = new FindItemType
			{
				ParentFolderIds = new[] { new DistinguishedFolderIdType() { Id = DistinguishedFolderIdNameType.calendar } },
				Traversal = ItemQueryTraversalType.Shallow,
				ItemShape = new ItemResponseShapeType() { BaseShape = DefaultShapeNamesType.AllProperties },
				Item = calendarView
			};    

			var findItemRequest = new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemType);
			FindItemResponse findItemResponseContent = client.FindItem(findItemRequest);
			// Only one folder is queried, so only the first response message is checked. Warning
			// and error classes both throw.
			if (findItemResponseContent.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
				throw new Exception(string.Format("Request error: {0} - {1}", findItemResponseContent.FindItemResponse1.ResponseMessages.Items[0].ResponseCode, findItemResponseContent.FindItemResponse1.ResponseMessages.Items[0].MessageText));

			// A calendar view yields a flat list of real items, not grouped items, which is why
			// this cast holds.
			var findItemResponse = (ArrayOfRealItemsType) ((FindItemResponseMessageType) findItemResponseContent.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;
			// Items is null when the range contains no entries.
			if (findItemResponse.Items == null)
				return new CalendarItemType[0];
			// Cast is lazy, so each element is converted only when the caller enumerates the
			// result.
			return findItemResponse.Items.Cast<CalendarItemType>();
		}
	}
}
