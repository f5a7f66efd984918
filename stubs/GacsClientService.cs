// Stand-in for the product's configuration service client (LibGacsClientService.Net), which
// can't be had here: with no service, every analytics setting answers disabled.
namespace LibGacsClientService.Net
{
    public class GacsClientService
    {
        private static GacsClientService sharedService;

        private GacsClientService()
        {
        }

        public static void Init(object configuration, string storeUrl, bool isProd)
        {
            sharedService ??= new GacsClientService();
        }

        public static GacsClientService SharedService() => sharedService;
    }

    public class AnalyticsSettingsHelper
    {
        public enum AnalyticsType
        {
            CRASHREPORTING
        }

        /// <summary>
        /// No configuration service answers here, so no analytics type is enabled.
        /// </summary>
        public static bool IsAnalyticsEnabled(AnalyticsType type, GacsClientService service) => false;
    }
}
