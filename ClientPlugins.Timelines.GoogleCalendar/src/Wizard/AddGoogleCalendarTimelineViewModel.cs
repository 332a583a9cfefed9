/*
 * Runs a single wizard page that signs in to Google Calendar, lets the user tick calendars, and
 * adds or updates a calendar timeline in the shared wizard state. For a new timeline the user
 * starts sign-in, which gets a credential under a key made once per view model, and the calendar
 * list is then fetched with that same key. For an existing timeline the list is loaded when the
 * view opens, using the timeline's own key, and its saved calendars are ticked again. Moving on
 * runs the commit step on the UI dispatcher, and that step needs at least one ticked calendar.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		public DelegateCommand AuthorizeCommand { get; private set; }
		public string Title { get { return title; } set { if (title == value) return; title = value; OnPropertyChanged("Title"); } }

		/// <summary>
		/// Both IsConnected and ConnectionStatus are computed from this flag, so changing it raises
		/// change notices for those two.
		/// </summary>
		public bool ConnectionStatusVisible
		{
			get { return connectionStatusVisible; }
			set
			{
				if (connectionStatusVisible == value)
					return;
				connectionStatusVisible = value;
				OnPropertyChanged("IsConnected");
				OnPropertyChanged("ConnectionStatus");
			}
		}

		public Exception Error
		{
			get { return error; }
			// Setting a new non-null exception also shows it in an error dialog. Setting an equal
			// value does nothing, so no second dialog appears.
			set
			{
				if (Equals(error, value))
					return;
				error = value;
				OnPropertyChanged("ConnectionStatus");
				if (error != null)
				{
					ViewHelper.ShowError(WindowHost, error);
				}
			}
		}

		public bool IsConnected { get { return ConnectionStatusVisible && ConnectionSuccessful; } }
		/// <summary>
		/// Empty while hidden; otherwise an error message takes priority. For example, a view with
		/// a credential but a failed list load shows the exception message, not "Connected.".
		/// </summary>
		public string ConnectionStatus { get { return !ConnectionStatusVisible ? "" : Error != null ? Error.Message : ConnectionSuccessful ? "Connected." : "Not connected."; } }

		public GoogleCalendarListItem[] CalendarList { get { return calendarList; } set { if (calendarList == value) return; calendarList = value; OnPropertyChanged("CalendarList"); } }
		public bool CalendarListVisible { get { return calendarListVisible; } set { if (calendarListVisible == value) return; calendarListVisible = value; OnPropertyChanged("CalendarListVisible"); } }
		public string ConnectionErrorHelpTopic { get { return connectionErrorHelpTopic; } set { if (connectionErrorHelpTopic == value) return; connectionErrorHelpTopic = value; OnPropertyChanged("ConnectionErrorHelpTopic"); } }
		/// <summary>
		/// An edited timeline counts as connected without a credential in this view model. Any
		/// error makes this false.
		/// </summary>
		public bool ConnectionSuccessful { get { return (State.EditedTimeline != null || credential != null) && Error == null; } }

		private readonly ITimelineFactory timelineFactory;
		/// <summary>
		/// The sign-in, the calendar list of a new timeline and the created timeline's TimelineKey
		/// all use this key, which ties them together.
		/// </summary>
		private readonly string timelineKey = Guid.NewGuid().ToString();
		private readonly GoogleCalendarService googleCalendarService;
		private string title;
		private bool connectionStatusVisible;
		private Exception error;
		private GoogleCalendarListItem[] calendarList;
		private bool calendarListVisible;
		private string connectionErrorHelpTopic;
		private UserCredential credential;
		private CancellationTokenSource connectionCancellationTokenSource;

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;

			Name = Translation.Current["Add Timeline/Google-Calendar/Title"];
			Title = Translation.Current["Add Timeline/Google-Calendar/Title"];
			HelpTopic = WebTopics.HelpAddGoogleTimeline;
			AuthorizeCommand = new DelegateCommand(OnAuthorize);
			ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
		}

		/// <summary>
		/// Load failures are caught and go to Error, because exceptions from an async void method
		/// would not reach a caller. Sign-in is only allowed for new timelines.
		/// </summary>
		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			var isNewTimeline = State.EditedTimeline == null;
			if (!isNewTimeline)
			{
				Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["Add Timeline/Google-Calendar"] : State.EditedTimeline.DisplayName;
				try
				{
					await LoadCalendarList();
				}
				catch (Exception exception)
				{
					Error = exception;
				}
			}
			AuthorizeCommand.CanExecute = isNewTimeline;
		}

		/// <summary>
		/// The token source is stored before awaiting so that OnCancel can cancel it. A cancelled
		/// sign-in is ignored without a message, while any other failure clears the credential and
		/// is reported.
		/// </summary>
		private async void OnAuthorize()
		{
			ShowCancelButton = true;
			IsRefreshing = true;
			connectionCancellationTokenSource = new CancellationTokenSource();
			try
			{
				await RefreshConnection(connectionCancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception)
			{
				credential = null;
				Error = exception;
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				// Cleared so that a Cancel after sign-in has ended does nothing.
				connectionCancellationTokenSource = null;
			}
			// The calendar list is fetched only when sign-in gave a credential. A failure here is
			// reported separately.
			try
			{
				if (credential != null)
					await LoadCalendarList();
			}
			catch (Exception exception)
			{
				Error = exception;
			}
			// Raised directly because ConnectionStatusVisible may already be true from an earlier
			// attempt. In that case its setter returns early and raises no notice.
			OnPropertyChanged("ConnectionStatus");
			ConnectionStatusVisible = true;
		}

		private async Task LoadCalendarList()
		{
			// A null edited timeline means a new one, and the list is then fetched under this view
			// model's key.
			var timeline = (GoogleCalendarTimeline)State.EditedTimeline;
			if (timeline == null)
			{
				CalendarList = await googleCalendarService.GetCalendarList(timelineKey);
			}
			else
			{
				CalendarList = await googleCalendarService.GetCalendarList(timeline.TimelineKey);

				if (timeline.CalendarsToShow != null)
				{
					// Ticks only the items whose Id is in the saved selection. Other items keep
					// their default state.
					CalendarList.Each(x =>
					{
						if (timeline.CalendarsToShow.Contains(x.Id))
							x.IsChecked = true;
					});
				}
			}

			CalendarListVisible = true;
		}

		public override async Task<bool> CanMoveToNextPage()
		{
			// The check runs in a task that calls back into the UI dispatcher, because it reads
			// bound properties and changes the wizard state.
			return await Task.Factory.StartNew<bool>(RefreshConnectionStatus);
		}

		private async Task<bool> RefreshConnection(CancellationToken cancellationToken)
		{
			credential = await googleCalendarService.GetCredentialsAsync(timelineKey, cancellationToken);
			return credential != null;
		}

		private bool RefreshConnectionStatus()
		{
			return Application.Current.Dispatcher.Invoke(RefreshConnectionStatusInternal);
		}

		private bool RefreshConnectionStatusInternal()
		{
			// Hidden first, so that showing it again after a failed check raises the notices.
			ConnectionStatusVisible = false;
			var isNewInstance = State.EditedTimeline == null;
			GoogleCalendarTimeline timeline;
			if (isNewInstance)
			{
				// A new timeline is only built after a successful sign-in.
				if (credential == null)
					return false;
				timeline = (GoogleCalendarTimeline)timelineFactory.Create("GoogleCalendar", "OAuth");
				timeline.SourceTypeName = "GoogleCalendar";
				timeline.TimelineKey = timelineKey;
				timeline.SourceAddress = "";
			}
			else
			{
				timeline = (GoogleCalendarTimeline)State.EditedTimeline;
			}

			timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Add Timeline/Google-Calendar"];
			timeline.UpdateInterval = TimeSpan.FromMinutes(1);

			// Without a calendar list, as when loading it failed, no calendar is ticked.
			var calendarsToShow = (CalendarList ?? new GoogleCalendarListItem[0]).Where(x => x.IsChecked).ToArray();
			// Setting Error here also shows the dialog, and returning false keeps the wizard on
			// this page.
			if (!calendarsToShow.Any())
			{
				Error = new ArgumentException("You must select at least one calendar!");
				ConnectionStatusVisible = true;
				return false;
			}
			timeline.CalendarsToShow = calendarsToShow.Select(x => x.Id).ToArray();

			if (State.EditedTimeline == null)
			{
				State.AddTimeline(timeline);
			}
			else
			{
				State.UpdateTimeline(timeline);
			}
			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage => true;

		/// <summary>
		/// Acts only while sign-in is running: it cancels and disposes the source, then closes with
		/// Cancel. At any other time nothing happens.
		/// </summary>
		protected override void OnCancel()
		{
			if (connectionCancellationTokenSource != null)
			{
				connectionCancellationTokenSource.Cancel();
				connectionCancellationTokenSource.Dispose();
				OnCloseRequested(MessageButtons.Cancel);
			}
		}
	}
}
