using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Logging;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Tags;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        private const string NameKey = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// Source and timeline type share one string, so both registrations resolve to the same
        /// identifier; changing one alone splits them.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";
    }
}
