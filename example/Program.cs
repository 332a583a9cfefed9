// The start: does the host application's part for the plug-ins (see README), then what the
// command line asks.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

// --content DIR and --set KEY=VALUE consume the word after them, and every other argument goes
// into words in order. For example, "--set A=1 day T X Y" gives settings A=1 and words day, T, X,
// Y.
var settings = new Dictionary<string, string>();
var contentDir = Path.Combine(Environment.CurrentDirectory, "content");
var words = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--content" && i + 1 < args.Length)
        contentDir = Path.GetFullPath(args[++i]);
    else if (args[i] == "--set" && i + 1 < args.Length && args[++i].Split('=', 2) is [var key, var value])
        settings[key] = value;
    else
        words.Add(args[i]);
}

// Plug-in parts are loaded from the executable's directory, and the host is disposed when the
// program ends.
using var host = new PluginHost(new GlobalAppSettings(settings), contentDir, PluginHost.LoadParts(AppContext.BaseDirectory));
switch (words.FirstOrDefault())
{
    case "list":
        // A timeline is created for each type only to print its class name. The ?. operators print
        // an empty name for a source type that lacks a fetcher, loader or wizard.
        foreach (var (name, type) in host.TimelineTypes.TimelineTypes)
            Console.WriteLine($"timeline type {name}: {type.GetDefaultDisplayName()}, timeline {host.TimelineTypes.TimelineFactories[name]().GetType().Name}");
        foreach (var (name, source) in host.SourceTypes.SourceTypes)
            Console.WriteLine($"source type {name}: fetcher {host.SourceTypes.ActivityFetchers.GetValueOrDefault(name)?.GetType().Name}, "
                + $"day view loader {host.SourceTypes.DayViewLoaders.GetValueOrDefault(name)?.GetType().Name}, "
                + $"wizard {host.SourceTypes.AddTimelineViewModelFactories.GetValueOrDefault(name)?.Invoke().GetType().Name}");
        foreach (var retriever in host.DocumentRetrievers)
            Console.WriteLine($"document retriever {retriever.GetType().Name}");
        return 0;
    // The when clause applies to both words. With fewer than TYPE FROM TO, the default case prints
    // usage and returns 2.
    case "day" or "fetch" when words.Count >= 4:
        var timeline = host.TimelineTypes.Create(words[1], null);
        foreach (var assignment in words.Skip(4).Select(w => w.Split('=', 2)))
            SetProperty(timeline, assignment[0], assignment[1]);
        // The day-start shift is used only to turn the day numbers into start times for the day
        // view; fetch passes the day numbers themselves.
        var shift = host.Services.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDayStartShift();
        var fromDay = DateTime.Parse(words[2], CultureInfo.InvariantCulture).AsDayNumber();
        var toDay = DateTime.Parse(words[3], CultureInfo.InvariantCulture).AsDayNumber();
        try
        {
            // fetch looks up the fetcher by the timeline type's name, and the indexer throws
            // KeyNotFoundException if there is none. The catch below reports that like any other
            // error.
            var activities = words[0] == "fetch"
                ? host.SourceTypes.ActivityFetchers[timeline.TimelineType.Name].Enumerate(timeline, fromDay, toDay, null, DefaultNodeBehavior.Include).ToArray()
                : host.LoadDayView(timeline, fromDay.AsStartDateTime(shift), toDay.AsStartDateTime(shift));
            foreach (var activity in activities)
                Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm}  [{activity.Group?.DisplayName}]  {activity.DisplayName}{(activity.IsActive ? "" : "  (inactive)")}");
            Console.WriteLine($"{activities.Length} activities");
            return 0;
        }
        catch (Exception e)
        {
            // Strips wrappers down to the innermost cause.
            // AggregateException(TargetInvocationException(HttpRequestException)) prints
            // HttpRequestException.
            for (; e is AggregateException or TargetInvocationException && e.InnerException != null; e = e.InnerException) { }
            Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
            return 1;
        }
    case "document" when words.Count >= 3:
        var document = host.GetDocument(new ApplicationInfo { ProcessName = words[1], WindowTitle = words[2], ProcessId = words.Count > 3 ? int.Parse(words[3]) : null });
        Console.WriteLine(document == null ? "no document" : $"group: {document.DocumentGroupName}\nname: {document.DocumentName}\ntype: {document.DocumentType}");
        return 0;
    default:
        Console.WriteLine("usage: example [--content DIR] [--set KEY=VALUE]... list | day TYPE FROM TO [Property=Value]... | fetch TYPE FROM TO [Property=Value]... | document PROCESS TITLE [PID]");
        return 2;
}

// A typed property of the timeline takes the value converted (a list of names from "a,b"); any
// other name goes into the property bag as text.
static void SetProperty(Timeline timeline, string name, string value)
{
    // The lookup is case-sensitive. "Ids=a, b,,c" on a string[] property gives a, b and c; other
    // types convert invariantly, so "UpdateInterval=00:10:00" becomes a TimeSpan; an unknown name
    // is stored as text.
    var property = timeline.GetType().GetProperty(name);
    if (property == null || !property.CanWrite)
        timeline.Properties[name] = value;
    else if (property.PropertyType == typeof(string[]))
        property.SetValue(timeline, value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    else
        property.SetValue(timeline, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
}
