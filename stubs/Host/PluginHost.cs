// Stand-in for the host application: how it starts plug-ins. It builds its own services, runs every
// part's service configurator, creates every [Plugin] class (which registers its types) and asks
// the document retrievers in their call order.
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Client.Plugins
{
    public sealed class PluginHost : IDisposable
    {
        private readonly List<object> plugins = new List<object>();

        /// <summary>
        /// Each part gets a content folder of its own under contentDir, named after its assembly.
        /// </summary>
        public PluginHost(GlobalAppSettings settings, string contentDir, IEnumerable<Assembly> parts)
        {
            var services = new ServiceCollection();
            services.AddSingleton(settings);
            services.AddSingleton(TimelineTypes);
            services.AddSingleton<ITimelineTypeRegistry>(TimelineTypes);
            services.AddSingleton<ITimelineFactory>(TimelineTypes);
            services.AddSingleton<ITimelineEntityFactory>(TimelineTypes);
            services.AddSingleton(SourceTypes);
            services.AddSingleton<ISourceTypeRegistry>(SourceTypes);
            services.AddSingleton<ITranslator, Translator>();
            services.AddSingleton<IPE>();
            services.AddSingleton<TimelinesMessageClient>();

            var contexts = parts.ToDictionary(part => part, part => new PluginContext(
                part.GetName().Name, Path.Combine(contentDir, part.GetName().Name), Path.GetDirectoryName(part.Location)));
            foreach (var (part, context) in contexts)
                foreach (var type in LoadableTypes(part).Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
                    ((IServiceConfigurator)Create(type, context, null)).ConfigureServices(services);

            Services = services.BuildServiceProvider();
            foreach (var (part, context) in contexts)
                foreach (var type in LoadableTypes(part).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                    plugins.Add(Create(type, context, Services));
        }

        /// <summary>The parts found in a folder: every *Plugins.*.dll.</summary>
        public static IEnumerable<Assembly> LoadParts(string directory) =>
            Directory.GetFiles(directory, "*Plugins.*.dll").OrderBy(f => f).Select(Assembly.LoadFrom).ToArray();

        public TimelineTypeRegistry TimelineTypes { get; } = new TimelineTypeRegistry();

        public SourceTypeRegistry SourceTypes { get; } = new SourceTypeRegistry();

        public ServiceProvider Services { get; }

        /// <summary>The document retrievers, in ascending call order.</summary>
        public IEnumerable<IDocumentRetreiver> DocumentRetrievers =>
            Services.GetServices<IDocumentRetreiver>().OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

        /// <summary>
        /// The first document that a retriever gives, asking them in ascending call order; a
        /// retriever that fails is logged and passed over.
        /// </summary>
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            foreach (var retriever in DocumentRetrievers)
            {
                try
                {
                    var document = retriever.GetDocument(application);
                    if (document != null)
                        return document;
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
            }
            return null;
        }

        /// <summary>
        /// The day view of one timeline: what its source type's loader reports once it has loaded,
        /// or the error it reports.
        /// </summary>
        public Activity[] LoadDayView(Timeline timeline, DateTime from, DateTime to)
        {
            var loaded = new TaskCompletionSource<Activity[]>();
            SourceTypes.DayViewLoaders[timeline.TimelineType.Name].BeginLoad(new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp }, from, to, (results, error) =>
            {
                if (error != null)
                    loaded.TrySetException(error);
                else
                    loaded.TrySetResult(results[timeline].Activities);
            });
            return loaded.Task.GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            foreach (var plugin in plugins.OfType<IDisposable>())
                plugin.Dispose();
            Services.Dispose();
        }

        /// <summary>The types that load here: WPF views do not, where WPF is not.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly part)
        {
            try
            {
                return part.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Constructor arguments: the part's context, a Func&lt;T&gt; that resolves T when called,
        /// or a service.
        /// </summary>
        private static object Create(Type type, PluginContext context, IServiceProvider provider)
        {
            var constructor = type.GetConstructors().Single();
            var arguments = constructor.GetParameters().Select(p => p.ParameterType == typeof(PluginContext) ? context
                : p.ParameterType.IsGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(Func<>)
                    ? Expression.Lambda(p.ParameterType, Expression.Convert(
                        Expression.Call(Expression.Constant(provider), typeof(IServiceProvider).GetMethod(nameof(IServiceProvider.GetService)), Expression.Constant(p.ParameterType.GetGenericArguments()[0])),
                        p.ParameterType.GetGenericArguments()[0])).Compile()
                    : provider.GetRequiredService(p.ParameterType));
            return constructor.Invoke(arguments.ToArray());
        }
    }
}
