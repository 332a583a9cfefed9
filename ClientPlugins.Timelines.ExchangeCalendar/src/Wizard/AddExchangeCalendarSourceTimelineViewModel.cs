using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        /// <summary>
        /// Checks the connection as TestConnection does, waiting for it on a worker task, and on
        /// success adds the new timeline or updates the edited one with this page's values and the
        /// signed-in credentials.
        /// </summary>
        private bool TestConnectionInTask()
        {
            Error = null;
            try
            {
                Task.Run(async () =>
                {
                    await _authentication.RefreshTokenSilentlyAsync(!_usedOptionsForLogin, CancellationToken.None).ConfigureAwait(false);
                    await _office365CalendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null).ConfigureAwait(false);
                }).GetAwaiter().GetResult();
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                IsAuthSuccess = false;
                ApplicationLog.WriteError(ex);
                return false;
            }

            var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline
                ?? _timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.SourceTypeName));
            timeline.DisplayName = Title;
            // The interval is given in minutes, as OnViewLoaded shows it.
            timeline.UpdateInterval = TimeSpan.FromMinutes(int.Parse(UpdateInterval));
            timeline.Color = GetDefaultTimelineColor();
            timeline.AccessToken = _credentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
            timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
            return true;
        }
    }
}
