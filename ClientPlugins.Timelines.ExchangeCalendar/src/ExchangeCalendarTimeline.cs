/*
 * Defines a calendar timeline whose settings and sign-in data live as named entries in the
 * inherited Properties collection, not in fields of its own.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar {
	using System.Diagnostics.CodeAnalysis;
	using Finkit.ManicTime.Plugins.Timelines;
	using System;

	public class ExchangeCalendarTimeline : Timeline {
		/// <summary>
		/// Each property writes Properties under its own name and reads back through
		/// GetPropertyValueOrDefault with the same key; Color spells its key as a literal.
		/// </summary>
		public int Color {
			get => GetPropertyValueOrDefault<int>("Color");
			set => this.Properties["Color"] = value;
		}

		public string AccessToken {
			get => GetPropertyValueOrDefault<string>(nameof(AccessToken));
			set => Properties[nameof(AccessToken)] = value;
		}

		/// <summary>
		/// The token cache is kept as an int array and the expiry as a string, not as bytes or a
		/// date.
		/// </summary>
		public int[] SerializedTokenCache {
			get => GetPropertyValueOrDefault<int[]>(nameof(SerializedTokenCache));
			set => Properties[nameof(SerializedTokenCache)] = value;
		}

		public string ValidUntilUtc {
			get => GetPropertyValueOrDefault<string>(nameof(ValidUntilUtc));
			set => Properties[nameof(ValidUntilUtc)] = value;
		}

		public string SerializedTokenCacheFormat {
			get => GetPropertyValueOrDefault<string>(nameof(SerializedTokenCacheFormat));
			set => Properties[nameof(SerializedTokenCacheFormat)] = value;
		}

		public string ExchangeCalendarId {
			get => GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId));
			set => Properties[nameof(ExchangeCalendarId)] = value;
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
		public ExchangeCalendarTimeline(
			TimelineType timelineType,
			string typeName,
			string genericTypeName,
			Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) {
		}
	}
}
