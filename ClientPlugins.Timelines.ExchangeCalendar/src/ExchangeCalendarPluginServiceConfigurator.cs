/*
 * Adds the calendar services to the container as shared singletons, while the wizard view model is
 * transient, so each add-timeline wizard gets a fresh instance.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
  public void ConfigureServices(IServiceCollection services)
  {
    services.AddSingleton<Office365Authentication>();
    services.AddSingleton<Office365Credentials>();
    services.AddSingleton<DataAccessApi>();
    services.AddSingleton<Office365CalendarService>();
    services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
    services.AddSingleton<ExchangeCalendarActivityFetcher>();
    services.AddSingleton<ExchangeCalendarDayViewLoader>();
  }
}
