/*
 * Runs the single page of a wizard that adds or edits an Exchange calendar timeline, pairing a
 * view control with a view model whose bound properties hold the title, the update interval and
 * the connection state. The constructor sets defaults. When an existing timeline is being edited,
 * OnViewLoaded copies that timeline's values into the page and starts a connection test at once.
 * TestConnection refreshes the sign-in token and then fetches today's calendar items as a probe,
 * recording either success or the exception. CanMoveToNextPage moves to the UI thread to repair
 * the interval and test again. OnCancel stops a running test through the shared cancellation
 * source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }

    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPE _pe;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Set once an edited timeline's options are loaded. TestConnection passes its negation to
        /// RefreshTokenSilentlyAsync, so a new timeline passes true and an edited one passes false.
        /// </summary>
        private bool _usedOptionsForLogin;
        public DelegateCommand TestConnectionCommand { get; set; }
        /// <summary>
        /// Holds whole minutes as text. CanMoveToNextPageInternal resets it to "15" when it does
        /// not parse as an int.
        /// </summary>
        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                if (_updateInterval == value)
                    return;

                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                    return;

                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public bool IsAuthSuccess
        {
            get => _isAuthSuccess;
            set
            {
                if (_isAuthSuccess == value)
                    return;

                _isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        public Exception Error
        {
            get => _error;
            set
            {
                // The check compares references, so assigning a different exception object always
                // raises change notification, even when its message is the same.
                if (ReferenceEquals(_error, value))
                    return;

                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public string ConnectionErrorHelpTopic
        {
            get => _connectionErrorHelpTopic;
            set
            {
                if (_connectionErrorHelpTopic == value)
                    return;

                _connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }
        private bool _connectionStatusVisible;
        private bool _isAuthSuccess;
        private Exception _error;
        private string _connectionErrorHelpTopic;
        private string _updateInterval;
        private string _title;
        /// <summary>
        /// Holds a source only while TestConnection runs. OnCancel reads it to tell whether a test
        /// is in flight.
        /// </summary>
        private CancellationTokenSource _cts;

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365Authentication authentication, Office365CalendarService office365CalenderService,
            IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _authentication = authentication;
            _office365CalendarService = office365CalenderService;
            _pe = iIpe;
            _globalAppSettings = globalAppSettings;
            Name = Translation.Current[Strings.ClientPlugins_Timelines_ExchangeCalendar_Name];
            // Starts as the plugin name and is replaced in OnViewLoaded when an edited timeline
            // has its own display name.
            Title = Translation.Current[Strings.ClientPlugins_Timelines_ExchangeCalendar_Name];
            // Default of 15 minutes. The same value replaces unparsable input during validation.
            UpdateInterval = "15";
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;
            TestConnectionCommand = new DelegateCommand(TestConnection);
            TestConnectionCommand.CanExecute = true;
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Only an edited timeline has stored values to load. For a new one the constructor
            // defaults stay.
            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current[Strings.ClientPlugins_Timelines_ExchangeCalendar_Name]
                    : State.EditedTimeline.DisplayName;
                // The interval is shown in minutes, as the default is. For example, a 15-minute
                // interval appears as "15".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalMinutes.ToString();

                // The cast throws InvalidCastException if the edited timeline is any other
                // timeline type.
                var timeline = (ExchangeCalendarTimeline) State.EditedTimeline;
                if (timeline.AccessToken != null)
                {
                    // Seeds the shared credentials from the timeline only when it carries an
                    // access token.
                    _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
                }
                _usedOptionsForLogin = true;

                // Tests the stored sign-in right away, so the status is known as soon as the page
                // opens.
                TestConnection();
            }
        }

        /// <summary>
        /// Runs as async void from the command. Every failure is caught below and shown through
        /// Error and ConnectionStatusVisible instead of reaching the caller.
        /// </summary>
        private async void TestConnection()
        {
            // Clears the previous result so an old error is not shown while the new attempt runs.
            Error = null;
            ConnectionStatusVisible = false;
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;
                _cts = new CancellationTokenSource();
                // Because of ConfigureAwait(false), the lines after this await, including the
                // finally block, may run on a pool thread.
                await _authentication.RefreshTokenSilentlyAsync(!_usedOptionsForLogin, _cts.Token).ConfigureAwait(false);
                // Serves only as a probe: the items for today's date are discarded, and only
                // whether the call throws matters.
                await _office365CalendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;
                ApplicationLog.WriteError(ex);
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Marks that no test is in flight for OnCancel. The source is not disposed here.
                _cts = null;
            }
            
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Returns a task right away. The worker then blocks in Dispatcher.Invoke until the UI
            // thread finishes the check.
            return Task.Run(() => CanMoveToNextPageInternal());
        }

        private int GetDefaultTimelineColor()
        {
            // An edited timeline keeps its own color, and a new one gets a fixed RGB default.
            return State.EditedTimeline != null
                ? ((ExchangeCalendarTimeline) State.EditedTimeline).Color
                : ColorHelper.RgbValuesToColor(83, 5, 129);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // Together with IsLastPage being true, returning no next page makes this page the end
            // of the wizard.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Read once: TestConnection's finally block may clear _cts on a worker thread meanwhile.
            var cts = _cts;
            // The source is cancelled, disposed and the page closed only when a test is running.
            // Otherwise this override does nothing.
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool CanMoveToNextPageInternal()
        {
            // Runs on the UI thread because it reads and sets properties bound to the view.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                // For example, "" or "abc" becomes "15", while "30" and even "-5" parse as ints
                // and are kept.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                {
                    UpdateInterval = "15";
                }

                // Only a true result lets the wizard proceed. Otherwise the connection status is
                // shown and false is returned.
                if (TestConnectionInTask())
                {
                    return true;
                }

                ConnectionStatusVisible = true;
                return false;
            });
        }
    }
}
