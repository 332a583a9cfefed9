/*
 * Reads a user's Google calendars, calendar list and event color definitions through the Calendar
 * API with read-only OAuth access. Tokens are saved in a file store under the given timeline key,
 * so each timeline keeps its own authorization. Each public call builds its own authorized
 * CalendarService and disposes it when the call ends. GetCalendarEvents loads the color
 * definitions once, keeps them in CalendarColors, and passes them with every later events query.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using System.Collections.Generic;
using Finkit.ManicTime.Common;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.GoogleCalendar;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ColorDefinition = Google.Apis.Calendar.v3.Data.ColorDefinition;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// With the second constructor argument true, keyPath is used as a full folder path rather
        /// than a name under the user's application data folder.
        /// </summary>
        private readonly FileDataStore keyStore;
        private readonly string clientSecret;
        private readonly string clientId;

        /// <summary>
        /// Null means the colors are not loaded yet; setting it back to null makes the next events
        /// call fetch them again.
        /// </summary>
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            clientSecret = @"YOUR_CLIENT_SECRET";
            clientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";

            keyStore = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// The broker returns a token already saved under timelineKey, or asks the user to consent
        /// and saves the new one to keyStore. Only ArgumentException is replaced with a message
        /// about client_secrets.json; any other exception reaches the caller unchanged.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets
                {
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                };

                string[] scopes =
                {
                    CalendarService.Scope.CalendarReadonly,
                };

                var authTask = GoogleWebAuthorizationBroker.AuthorizeAsync(
                    secrets,
                    scopes,
                    timelineKey,
                    cancellationToken,
                    keyStore);
                return await authTask.ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                throw new Exception("Failed to login to Google. Please add a valid client_secrets.json file to the add-in directory.");
            }
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // SetCalendarColors builds its own service, so on the first call the user is
            // authorized twice before any events are read.
            if (this.CalendarColors == null)
                await SetCalendarColors(timelineKey);

            // The service is disposed only after the awaited events query has finished.
            using var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);
            return 
                await GoogleApiService.GetCalendarEventsAsync(
                    calendarService,
                    from, 
                    to, 
                    calendarIds,
                    this.CalendarColors)
                .ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            using var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);
            var calendarList = await GoogleApiService.GetCalendarListAsync(calendarService);
            // Every entry starts unchecked, so nothing is selected until the user picks calendars.
            return calendarList.Items.Select(cal => CreateCalListItem(cal)).ToArray();
        }

        private async Task SetCalendarColors(string timelineKey)
        {
            using var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);
            CalendarColors = await GoogleApiService.GetColorsAsync(calendarService);
        }

        /// <summary>
        /// A new CalendarService is built on each call, and each one authorizes again, so a revoked
        /// token is picked up on the next call. The caller disposes it.
        /// </summary>
        private async Task<CalendarService> GetCalendarService(string timelineKey)
        {                
            // CancellationToken.None means a pending consent prompt cannot be cancelled from here.
            var userCredential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            return new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = userCredential,
                ApplicationName = "ManicTime Google Calendar plugin",
            });
        }

        private GoogleCalendarListItem CreateCalListItem(CalendarListEntry calEntry)
        {
            // The calendar's BackgroundColor string is turned into an ARGB integer by
            // ColorHelper.ToArgb, then into a WPF brush.
            return new GoogleCalendarListItem
            {
                IsChecked = false,
                Summary = calEntry.Summary,
                Id = calEntry.Id,
                Description = calEntry.Description,
                BackgroundColor = new SolidColorBrush(ConvertColor(ColorHelper.ToArgb(calEntry.BackgroundColor))),
            };
        }

        /// <summary>
        /// Splits the packed integer into channels and rebuilds a WPF color; for example 0xFF3366CC
        /// gives A=255, R=0x33, G=0x66, B=0xCC.
        /// </summary>
        private Color ConvertColor(int argb)
        {
            var drawingColor = System.Drawing.Color.FromArgb(argb);
            return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B); 
        }
    }
}
