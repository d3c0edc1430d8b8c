/*
 * Holds one process-wide ILogger; GetLogger returns null until an Initialize overload runs, and a
 * later call replaces the adapter.
 */
namespace EVVETIA.SYMELOR.Logging
{
    public static class LoggingFactory
  {
    private static ILogger _loggerAdapter;

    public static void Initialize()
    {
      log4net.Config.XmlConfigurator.Configure();
      Initialize(new Log4NetLogger());
    }


    public static void Initialize(ILogger adapter)
    {
      _loggerAdapter = adapter;
    }
                                

    public static ILogger GetLogger()
    {
      return _loggerAdapter;
    }
  }
}
