// Stand-in for the product's native error mapper (LibCtxErrormapperWinManagedInterop), which
// can't be had here. It maps StoreFront error codes through a small table shipped with it, and
// answers in the "Key: value" lines that the caller parses.
namespace LibCtxErrormapperWinManagedInterop
{
    public interface ICtxLocalizationParameterDelegateCli
    {
        string LocalizedParameterValueForKey(string key);
    }

    public interface ICtxErrorAnalyticsDelegateCli
    {
        void ReportErrorMappingFound(string errorCode, string domain);

        void ReportErrorMappingNotFound(string errorCode, string domain);
    }

    public static class CtxErrorMapperFactoryCliWrapper
    {
        public static CtxErrorMapperCliWrapper CreateCtxErrorMapper(ICtxLocalizationParameterDelegateCli localization, ICtxErrorAnalyticsDelegateCli analytics, object configuration)
        {
            return new CtxErrorMapperCliWrapper(analytics);
        }
    }

    public class CtxErrorMapperCliWrapper
    {
        private const string StoreFrontDomain = "storefront";

        /// <summary>
        /// Code to error message, recommendation, remediation info and remediation action.
        /// </summary>
        private static readonly Dictionary<string, string[]> storeFrontErrors = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "SF-1001", new[] { "The store could not be reached.", "Check your network connection and try again.", "Restarting the app renews its connection to the store.", "RestartCWA" } },
            { "SF-1002", new[] { "The machine that hosts this resource is not responding.", "Try again in a few minutes.", "Restarting the machine that hosts the resource may bring it back.", "RestartVDA" } },
            { "SF-1003", new[] { "Your sign-in has expired.", "Sign in again and retry the launch.", "", "ReLogin" } },
            { "SF-1004", new[] { "No machine is free to host this resource.", "Wait a moment and retry the launch.", "", "WaitAndRetry" } },
        };

        private readonly ICtxErrorAnalyticsDelegateCli analytics;

        internal CtxErrorMapperCliWrapper(ICtxErrorAnalyticsDelegateCli analytics)
        {
            this.analytics = analytics;
        }

        /// <summary>
        /// Returns an empty string for an unknown code.
        /// </summary>
        public string GetStoreFrontErrorDetails(string errorCode)
        {
            if (errorCode == null || !storeFrontErrors.TryGetValue(errorCode, out string[] entry))
            {
                analytics?.ReportErrorMappingNotFound(errorCode, StoreFrontDomain);
                return string.Empty;
            }

            analytics?.ReportErrorMappingFound(errorCode, StoreFrontDomain);
            return "Error Message: " + entry[0] + "\n" +
                   "Recommendation Message: " + entry[1] + "\n" +
                   "Remediation Info: " + entry[2] + "\n" +
                   "Remediation Action: " + entry[3];
        }
    }
}
