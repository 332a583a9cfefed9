/*
 * Pairs one calendar folder with a checked flag for the wizard's selection list, raising
 * PropertyChanged on each actual change so bound controls refresh.
 */
using System.ComponentModel;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // Returning early on an equal value avoids redundant change notifications.
                if (isChecked == value)
                    return;

                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        private OutlookCalendarFolder outlookCalendarFolder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => outlookCalendarFolder;
            set
            {
                if (outlookCalendarFolder == value)
                    return;

                outlookCalendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty delegate so OnPropertyChanged can invoke it without a null check
        /// when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
