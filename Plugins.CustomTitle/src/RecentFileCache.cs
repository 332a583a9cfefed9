using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Keeps the document found for the last application window (process and title), and counts the
    /// jump list lookups for it that found no recent file.
    /// </summary>
    public class RecentFileCache
    {
        private const int JumpListFileRetryLimit = 3;

        private (int? ProcessId, string ProcessName, string WindowTitle) _application;
        private DocumentInfo _document;
        private int _jumpListFileRetries;

        /// <summary>
        /// The cached document of this window; for another window the cache and the retry count are
        /// cleared, and null is returned.
        /// </summary>
        public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
        {
            var key = (application.ProcessId, application.ProcessName, application.WindowTitle);
            if (_application == key)
                return _document;

            _application = key;
            _document = null;
            _jumpListFileRetries = 0;
            return null;
        }

        public void Cache(ApplicationInfo application, DocumentInfo document)
        {
            _application = (application.ProcessId, application.ProcessName, application.WindowTitle);
            _document = document;
        }

        public bool CheckJumpListFileRetryExceeded(bool increment)
        {
            if (increment)
                _jumpListFileRetries++;
            return _jumpListFileRetries >= JumpListFileRetryLimit;
        }
    }
}
