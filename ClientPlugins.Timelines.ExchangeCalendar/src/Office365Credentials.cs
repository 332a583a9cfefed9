using System;
using System.Linq;

using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Class that stores all the values required for the API connection. This could be used in the future to allow more authorization methods.
    /// </summary>
    public class Office365Credentials
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="validUntilUtc">Information from which time will the access token be valid.</param>
        /// <param name="accessToken">Access token required to make Calendar API calls.</param>
        /// <param name="email">Email of the authentication account.</param>
        /// <param name="serializedTokenCache">Serialized token cache. </param>
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email,
            byte[] serializedTokenCache)
        {
            ValidUntilUtc = validUntilUtc;
            AccessToken = accessToken;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Office365Credentials()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the authentication credentials from the result returned by the OAuth2 library.
        /// </summary>
        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // ExpiresOn is converted to UTC so that ValidUntilUtc always holds a zero offset when
            // it comes from a sign-in result.
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            // Throws if the result carries no account.
            Email = authResult.Account.Username;
            SerializedTokenCache = serializedTokenCache;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        /// <summary>
        /// Sets the authentication credentials from the timeline options.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                // DateTimeOffset.Parse reads the stored text using the current culture, so text
                // written under another culture may fail to parse.
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException) {
                // Unreadable expiry text falls back to MinValue, so the token is treated as
                // already expired rather than the load failing.
                ValidUntilUtc = DateTimeOffset.MinValue;
            }
            // Email is not set from the timeline options, so it keeps whatever value this instance
            // already had.
            AccessToken = timeline.AccessToken;
            // Each element of the stored cache is cast to byte one by one, so every value must lie
            // in 0..255 for the bytes to round-trip; a timeline without a stored cache has none.
            SerializedTokenCache = timeline.SerializedTokenCache?.Select(a => (byte)a).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
        #endregion
        #region variables

        /// <summary>
        /// Information from which time will the access token be valid.
        /// </summary>
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        /// <summary>
        /// Access token required to make Calendar API calls.
        /// </summary>
        internal string AccessToken { get; private set; }

        /// <summary>
        /// Email of the authentication account.
        /// </summary>
        internal string Email { get; private set; }

        /// <summary>
        /// Serialized token cache. 
        /// </summary>
        internal byte[] SerializedTokenCache { get; private set; }

        /// <summary>
        /// Serialized token cache format.
        /// </summary>
        internal string SerializedTokenCacheFormat { get; private set; }
        #endregion
    }
}
