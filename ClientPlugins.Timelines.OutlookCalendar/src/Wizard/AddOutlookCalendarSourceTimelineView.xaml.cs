/*
 * Code-behind for the add-source wizard view; its only work is loading the XAML layout via
 * InitializeComponent.
 */
using Finkit.ManicTime.Client.Main.Views;
using System.Windows;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
