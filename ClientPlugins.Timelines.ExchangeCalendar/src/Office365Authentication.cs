/*
 * Gets Microsoft Graph tokens through MSAL and passes each result, with the serialized token
 * cache, to the shared credentials object. RefreshTokenSilentlyAsync is the entry point: it copies
 * the stored cache bytes into _msalCacheByte, then signs in silently or interactively. The
 * before-access hook loads that field into MSAL's cache and the after-access hook writes changes
 * back, so the field carries state between steps.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Threading;
	using Finkit.ManicTime.Shared.Logging;
	using Microsoft.Identity.Client;
	using System;

	public class Office365Authentication
	{
		private readonly Office365Credentials _credentials;
		
		#pragma warning disable CA1859
		/// <summary>
		/// Cache bytes shared by both hooks; null means there is nothing to load.
		/// </summary>
		private byte[] _msalCacheByte;
		#pragma warning restore CA1859
		private const string CacheName = "MsalV3";
		
		public Office365Authentication(Office365Credentials globalCredentials)
		{
			_credentials = globalCredentials;
		}

		[SuppressMessage("ReSharper", "MethodTooLong")]
		public async Task AuthenticateAsync(CancellationToken cancellationToken)
		{
			var application = PublicClientApplicationBuilder
				.Create(AuthenticationConstants.ClientId)
				.WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
				.WithRedirectUri(AuthenticationConstants.ReplyUri)
				.Build();

			// No before-access hook here, so interactive sign-in starts from an empty cache.
			application.UserTokenCache.SetAfterAccess(SaveTokenCache);

			var result = await application
				.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
				.ExecuteAsync(cancellationToken);

			_credentials.SetGlobalCredentials(result, _msalCacheByte, CacheName);
		}

		public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken) {
			try {
				_msalCacheByte = _credentials.SerializedTokenCache;

				if (shouldAuthenticate) {
					await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
					return;
				}

				var application = PublicClientApplicationBuilder
					.Create(AuthenticationConstants.ClientId)
					.WithRedirectUri(AuthenticationConstants.ReplyUri)
					.Build();

				application.UserTokenCache.SetBeforeAccess(LoadTokenCache);

				// Reading accounts fires LoadTokenCache, so the accounts come from the stored
				// bytes.
				var accounts = await application.GetAccountsAsync()
					.ConfigureAwait(false);

				// Registered after the account read, so only token acquisition updates
				// _msalCacheByte.
				application.UserTokenCache.SetAfterAccess(SaveTokenCache);

				// With no cached account, FirstOrDefault gives null and MSAL demands UI, handled
				// below.
				var result = await application
					.AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
					.ExecuteAsync();

				_credentials.SetGlobalCredentials(result, _msalCacheByte, CacheName);
			} catch (Exception e) {

				// Needed UI falls back to interactive sign-in; other errors are logged and
				// swallowed, leaving credentials unchanged.
				if(e is MsalUiRequiredException) {
					await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
					return;
				}
				ApplicationLog.WriteError(e);
			}
		}

		private void LoadTokenCache(TokenCacheNotificationArgs args)
		{
			if (_msalCacheByte == null) {
                return;
            }

			try {
				// Tries the MsalV3 layout first, then AdalV3; if both fail the cache stays empty.
				args.TokenCache.DeserializeMsalV3(_msalCacheByte);
			} catch(Exception e) {
				ApplicationLog.WriteError(e);
				try {
					args.TokenCache.DeserializeAdalV3(_msalCacheByte);
				} catch (Exception e2) {
					ApplicationLog.WriteError(e2);
				}
			}
		}

		private void SaveTokenCache(TokenCacheNotificationArgs args) {
			if (!args.HasStateChanged) {
                return;
            }

			// Written back as MsalV3 whatever format was loaded, matching CacheName.
			_msalCacheByte = args.TokenCache.SerializeMsalV3();
		}
	}
}
