// Stand-in for the host application: timelines, their types and the entities (activities, groups,
// folders) that the plug-ins fill.
namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> getName;

        public TimelineType(string spec, string name, Func<string> getName)
        {
            Spec = spec;
            Name = name;
            this.getName = getName;
        }

        public string Spec { get; }
        public string Name { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName() => getName();
    }

    public static class TimelineSchemaVersion
    {
        public const string GoogleCalendar = "GoogleCalendar/1.0";
    }

    /// <summary>
    /// A timeline and its stored properties; timelines sort by display name, then key.
    /// </summary>
    public class Timeline : IComparable<Timeline>, IComparable
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;
        private string displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public string DisplayName { get => displayName ?? getDefaultDisplayName(this); set => displayName = value; }
        public string TimelineKey { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }

        public T GetPropertyValueOrDefault<T>(string key) => Properties.TryGetValue(key, out var value) && value is T typed ? typed : default;

        public int CompareTo(Timeline other) => other == null ? 1
            : string.CompareOrdinal(DisplayName, other.DisplayName) is var byName && byName != 0 ? byName
            : string.CompareOrdinal(TimelineKey, other.TimelineKey);

        public int CompareTo(object obj) => CompareTo(obj as Timeline);
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string GroupId { get; set; }
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public Finkit.ManicTime.Plugins.Groups.Group Group { get; set; }
        public string DetailsDescription { get; set; }
        public string TooltipDescription { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
        public string DisplayName { get; set; }
    }
}
