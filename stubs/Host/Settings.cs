// Stand-in for the host application: its settings (a plain key/value store that notifies
// subscribers of changes) and the day arithmetic built on the day start shift.
using System.IO;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
        string DataDir();
        DayStartShift GetDayStartShift();
    }

    /// <summary>
    /// Settings by key, as text. "DataDir" names the data folder and "DayStartShift" the time of
    /// day (hh:mm) at which a day starts.
    /// </summary>
    public class GlobalAppSettings
    {
        private readonly Dictionary<string, string> values;
        private readonly List<Action<IGlobalAppSettingsSnapshot>> subscribers = new List<Action<IGlobalAppSettingsSnapshot>>();

        public GlobalAppSettings(IDictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
        }

        public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase));

        public IGlobalAppSettingsSnapshot GetSnapshot(object scope, bool useCache) => GetSnapshot();

        public void Set(string key, string value)
        {
            Action<IGlobalAppSettingsSnapshot>[] toNotify;
            lock (subscribers)
            {
                values[key] = value;
                toNotify = subscribers.ToArray();
            }
            foreach (var subscriber in toNotify)
                subscriber(GetSnapshot());
        }

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            lock (subscribers)
                subscribers.Add(onChanged);
            return new Subscription(() => { lock (subscribers) subscribers.Remove(onChanged); });
        }

        private class Subscription(Action unsubscribe) : IDisposable
        {
            public void Dispose() => unsubscribe();
        }

        private class Snapshot(Dictionary<string, string> values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key)
            {
                if (!values.TryGetValue(key, out var text) || string.IsNullOrEmpty(text))
                    return default;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            }

            public string DataDir() => values.TryGetValue("DataDir", out var dir) && !string.IsNullOrEmpty(dir) ? dir : Path.Combine(Path.GetTempPath(), "host-data");

            public DayStartShift GetDayStartShift() => new DayStartShift(values.TryGetValue("DayStartShift", out var shift) && !string.IsNullOrEmpty(shift) ? TimeSpan.Parse(shift) : TimeSpan.Zero);
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public readonly struct DayStartShift(TimeSpan shift)
    {
        public TimeSpan Shift { get; } = shift;

        public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.Shift;
    }

    public static class DayStartShiftingExtensions
    {
        /// <summary>The start of the (shifted) day that holds the time.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date + dayStartShift;

        /// <summary>The time as read on the unshifted clock, where every day starts at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }

    public static class DateTimeHelper
    {
        /// <summary>The host keeps a time read at midnight-based days as it is.</summary>
        public static DateTime FromUnshiftedDateTime(DateTime time) => time;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    /// <summary>
    /// Days are numbered from 1 January of year 1, day 0.
    /// </summary>
    public static class DayNumberExtensions
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) => DateTime.SpecifyKind(DateTime.MinValue.AddDays(day), DateTimeKind.Local) + dayStartShift;

        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift) => (day + 1).AsStartDateTime(dayStartShift);

        public static int AsDayNumber(this DateTime date) => (int)(date.Date.Ticks / TimeSpan.TicksPerDay);
    }
}
