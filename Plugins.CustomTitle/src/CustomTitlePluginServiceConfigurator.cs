/*
 * This builds one jump list retriever and one title retriever that uses it, then registers both as
 * singletons. The plugin constructor and the document lookup therefore receive these same
 * instances.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle
{
    public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext pluginContext;

        public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

            var customTitleRetreiver = new CustomTitleRetreiver(pluginContext.AssemblyDir, pluginContext.ContentDir, jumpListRecentFileRetriever);

            services.AddSingleton<JumpListRecentFileRetriever>(jumpListRecentFileRetriever);
            services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
            // The title retriever instance registered under IDocumentRetreiver is registered again
            // under its own type, which the plugin constructor asks for, so both registrations
            // resolve to one object.
            services.AddSingleton(customTitleRetreiver);
        }
    }
}
