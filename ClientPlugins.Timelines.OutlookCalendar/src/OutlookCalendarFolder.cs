/*
 * Holds a calendar folder's name and id as settable properties.
 */
using System.Diagnostics.CodeAnalysis;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarFolder
	{
		public string Name { get; set; }
		public string Id { get; [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Used for serialization.")]
		set; }
	}
}
