/*
 * A single-page wizard step. OnViewLoaded loads the title and category flag from the edited
 * timeline, if there is one, and lists every calendar folder the importer finds, ticking those
 * already stored; a failure is logged and shown through Error instead of being thrown.
 * CanMoveToNextPage requires at least one tick. It then writes the title, the category flag and
 * the ticked folders onto the edited timeline, or onto a new one from the factory, and adds or
 * updates it in the wizard state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Lists the client's calendar folders to tick; finishing adds or updates the timeline with the
    /// ticked folders.
    /// </summary>
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private string title;
        private bool useCategories = true;
        /// <summary>
        /// Starting empty means CanMoveToNextPage still works after a failed load: with nothing
        /// ticked, it reports an error.
        /// </summary>
        private OutlookCalendarModelItem[] calendars = Array.Empty<OutlookCalendarModelItem>();
        private Exception error;

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
        {
            this.timelineFactory = timelineFactory;
            Name = Translation.Current["ManicTime.Plugin.OutlookCalendar.Name"];
            Title = Name;
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
        }

        public string Title { get => title; set { if (title == value) return; title = value; OnPropertyChanged(nameof(Title)); } }

        public bool UseCategories { get => useCategories; set { if (useCategories == value) return; useCategories = value; OnPropertyChanged(nameof(UseCategories)); } }

        /// <summary>
        /// Calendars and Error notify on every set, even when the value is unchanged, unlike Title
        /// and UseCategories.
        /// </summary>
        public OutlookCalendarModelItem[] Calendars { get => calendars; set { calendars = value; OnPropertyChanged(nameof(Calendars)); } }

        public Exception Error { get => error; set { error = value; OnPropertyChanged(nameof(Error)); } }

        public override bool IsLastPage => true;

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // EditedTimeline is null when a timeline is being added rather than edited.
            var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
            if (timeline != null)
            {
                Title = timeline.DisplayName;
                UseCategories = timeline.UseCategories;
            }
            try
            {
                Calendars = OutlookCalendarImporter.GetAllCalendarFolders()
                    .Select(folder => new OutlookCalendarModelItem
                    {
                        OutlookCalendarFolder = folder,
                        IsChecked = timeline != null && timeline.OutlookCalendars.Any(c => c.OutlookCalendarId == folder.Id)
                    })
                    .ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                Error = ex;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            var ticked = Calendars.Where(c => c.IsChecked).Select(c => c.OutlookCalendarFolder).ToArray();
            if (ticked.Length == 0)
            {
                // Setting Error and returning false keeps the wizard on this page.
                Error = new ArgumentException("You must select at least one calendar!");
                return Task.FromResult(false);
            }

            var timeline = (OutlookCalendarTimeline)(State.EditedTimeline ?? timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.SourceTypeName));
            // An empty title falls back to the plugin's translated name.
            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Name : Title;
            timeline.UseCategories = UseCategories;
            // The stored list is replaced wholesale, and each colour is produced again from the
            // folder name. A colour stored earlier is not reused.
            timeline.OutlookCalendars = ticked
                .Select(folder => new OutlookCalendar { Name = folder.Name, OutlookCalendarId = folder.Id, Color = RandomColorGenerator.GetRandomColor(folder.Name) })
                .ToList();

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
            return Task.FromResult(true);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }
    }
}
