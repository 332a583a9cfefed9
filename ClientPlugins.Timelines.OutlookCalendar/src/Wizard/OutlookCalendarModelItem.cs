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
                // Skipping unchanged values avoids redundant notifications to bound checkboxes.
                if (isChecked == value)
                    return;

                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        private OutlookCalendarFolder googleCalendarFolder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => googleCalendarFolder;
            set
            {
                // Reference comparison; an equal but distinct folder object still raises a change
                // notification.
                if (googleCalendarFolder == value)
                    return;

                googleCalendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged((object)this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Initialised with an empty delegate so the raise call never meets a null event, even
        /// without subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
