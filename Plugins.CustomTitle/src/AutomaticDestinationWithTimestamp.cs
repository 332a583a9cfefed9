/*
 * Pairs an AutomaticDestination with a DateTime in a read-only holder; both values are set once in
 * the constructor and returned unchanged by the getters.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
	public class AutomaticDestinationWithTimestamp
	{
		private readonly AutomaticDestination automaticDestination;

		private readonly DateTime timestamp;

		public AutomaticDestination AutomaticDestination => this.automaticDestination;

		public DateTime Timestamp => this.timestamp;

		public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
		{
			this.automaticDestination = automaticDestination;
			this.timestamp = timestamp;
		}
	}
}
