/*
 * Fetches Office 365 calendar items and the calendar time zone setting, renewing the access token
 * first when it is about to expire. Both public methods await RefreshTokenIfNeeded, then pass
 * credentials.AccessToken to dataAccessApi, so the token is read only after any renewal. When a
 * timeline is supplied and a renewal happened, the credentials are copied into that timeline,
 * saved through the messaging client, and the saved timestamp is copied back.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials credentials;
        private readonly TimelinesMessageClient timelinesMessageClient;
        private readonly DataAccessApi dataAccessApi;

        public Office365CalendarService(
            Office365Credentials globCredentials,
            Office365Authentication authentication,
            TimelinesMessageClient timelinesMessageClient,
            DataAccessApi dataAccessApi
            )
        {
            this.credentials = globCredentials;
            this.authentication = authentication;
            this.timelinesMessageClient = timelinesMessageClient;
            this.dataAccessApi = dataAccessApi;
        }

        public async Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            await this.RefreshTokenIfNeeded(timeline).ConfigureAwait(false);

            return await this.dataAccessApi.GetCalendarItems(this.credentials.AccessToken, from, to).ConfigureAwait(false);
        }

        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
        {
            await this.RefreshTokenIfNeeded(timeline).ConfigureAwait(false);

            return await this.dataAccessApi.GetCalendarTimeZoneSetting(this.credentials.AccessToken).ConfigureAwait(false);
        }

        private async Task RefreshTokenIfNeeded(ExchangeCalendarTimeline timeline, CancellationToken cancellationToken = default)
        {
            // Renews when the token expires within the next minute: ValidUntilUtc 10:00:30 at now
            // 09:59:45 renews, because 10:00:30 is before 10:00:45.
            if (this.credentials.ValidUntilUtc < DateTime.UtcNow.Add(TimeSpan.FromMinutes(1)))
            {
                // Without a token cache there is nothing to renew silently, so a full
                // authentication runs instead.
                if (this.credentials.SerializedTokenCache == null)
                {
                    await this.authentication.AuthenticateAsync(cancellationToken)
                                             .ConfigureAwait(false);
                }
                else
                {
                    await this.authentication.RefreshTokenSilentlyAsync(false, cancellationToken)
                                             .ConfigureAwait(false);
                }

                // Credentials reach the timeline only after a renewal, and only when the caller
                // passed a timeline.
                if (timeline != null)
                {
                    this.SaveCredentialsInTimeline(timeline);
                }
            }
        }

        private void SaveCredentialsInTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = this.credentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(this.credentials.ValidUntilUtc);
            // Each token cache byte becomes one int in the timeline; the null-forgiving operator
            // assumes the cache is set by this point.
            timeline.SerializedTokenCache = this.credentials.SerializedTokenCache!.Select(x => (int)x).ToArray();
            timeline.SerializedTokenCacheFormat = this.credentials.SerializedTokenCacheFormat;

            // Blocks on the save without cancellation, then keeps the timestamp the save returned.
            var savedTimeline = this.timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            timeline.Timestamp = savedTimeline.Timestamp;
        }
    }
}
