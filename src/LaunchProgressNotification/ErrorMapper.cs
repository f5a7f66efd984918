/*
 * Wraps the native error mapper. ErrorAnalyticsDelegate only traces whether a mapping was found.
 * ErrorMapper builds the mapper once in its constructor, using the localization and analytics
 * delegates. GetErrorInfo handles only items whose ErrorComponent is "storefront", compared
 * case-insensitively: it asks the mapper for the text of ComponentErrorCode and parses it with
 * ErrorInfoParser. Any other component, empty text or a failure yields null.
 */
using System;

namespace LaunchProgressNotification
{
    public class ErrorAnalyticsDelegate : LibCtxErrormapperWinManagedInterop.ICtxErrorAnalyticsDelegateCli
    {
        public void ReportErrorMappingFound(string errorCode, string domain)
        {
            Tracer.WriteLine(CdfTrace.Category.Core, "Error mapping found for code: " + errorCode + " in domain: " + domain);
        }

        public void ReportErrorMappingNotFound(string errorCode, string domain)
        {
            Tracer.WriteLine(CdfTrace.Category.Core, "Error mapping not found for code: " + errorCode + " in domain: " + domain);
        }
    }
    public class ErrorMapper : IErrorMapper
    {
        private LibCtxErrormapperWinManagedInterop.CtxErrorMapperCliWrapper errorMapper;

        /// <summary>
        /// There is no try here, so an exception from the factory reaches whoever constructs
        /// ErrorMapper.
        /// </summary>
        public ErrorMapper()
        {
            Tracer.WriteLine(CdfTrace.Category.Core, "Creating error mapper instance...");

            // Initialize required delegates
            var localizationDelegate = new LocalizationParameterDelegate();
            var errorAnalyticsDelegate = new ErrorAnalyticsDelegate();

            // Create error mapper instance
            errorMapper = LibCtxErrormapperWinManagedInterop.CtxErrorMapperFactoryCliWrapper.CreateCtxErrorMapper(
                localizationDelegate,
                errorAnalyticsDelegate,
                null);
        }

        /// <summary>
        /// Returns the mapper's text as is, including null, or an empty string if the call throws.
        /// Failures are traced and recorded as an error breadcrumb.
        /// </summary>
        private string GetStoreFrontErrorInformation(string errorCode)
        {
            try
            {
                Tracer.WriteLine(CdfTrace.Category.Core, $"Getting store front error details for code: {errorCode}");
                
                string errorDetails = errorMapper.GetStoreFrontErrorDetails(errorCode);
                
                if (string.IsNullOrEmpty(errorDetails))
                {
                    Tracer.WriteLine(CdfTrace.Category.Core, "No error details found for code: " + errorCode);
                }

                return errorDetails;
            }
            catch (System.Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "Error getting store front error details: " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error getting store front error details: " + ex.Message, Utility.Category, SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.error);
                return string.Empty;
            }
        }

        /// <summary>
        /// For example, an item with ErrorComponent "StoreFront" and a code the mapper knows gives
        /// a parsed ErrorInfo. An item with ErrorComponent "gateway", or a null item, gives null
        /// without calling the mapper.
        /// </summary>
        public ErrorInfo GetErrorInfo(ProgressInfo item)
        {
            ErrorInfo errorInfo = null;
            string errorInfoStr = string.Empty;

            try
            {
                if (item != null && item.ErrorComponent != null && item.ErrorComponent.Equals("storefront", StringComparison.OrdinalIgnoreCase))
                {
                    // Get error information based on component
                    errorInfoStr = GetStoreFrontErrorInformation(item.ComponentErrorCode);
                    
                    if (!string.IsNullOrEmpty(errorInfoStr))
                    {
                        Tracer.WriteLine(CdfTrace.Category.Core, "Parsing error details for code: " + item.ComponentErrorCode + "\n ErrorDetails : " + errorInfoStr);
                        // Parse can itself return null when a line fails, and that null is
                        // returned unchanged.
                        errorInfo = ErrorInfoParser.Parse(errorInfoStr);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "Error getting error info: " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error getting error info: " + ex.Message, Utility.Category, SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.error);
                // Any failure, including one thrown by the parser, gives null to the caller after
                // a trace and a breadcrumb.
                errorInfo = null;
            }

            return errorInfo;
        }
    }
}
