// Stand-in for the product's crash-reporting helper (SentryCrashReportingHelper), which can't be
// had here. It hands on to the Sentry package; until InitCrashReporting runs, Sentry drops
// everything it is given.
using Sentry;

namespace SentryCrashReportingHelper
{
    public class SentryCrashReporting
    {
        public enum BreadcrumbLevel
        {
            info,
            error
        }

        public void InitCrashReporting(string dsn, string category)
        {
            SentrySdk.Init(options => options.Dsn = dsn);
            SentrySdk.ConfigureScope(scope => scope.SetTag("category", category));
        }

        public static void AddBreadCrumb(string message, string category = null, BreadcrumbLevel level = BreadcrumbLevel.info)
        {
            SentrySdk.AddBreadcrumb(message, category, level: level == BreadcrumbLevel.error ? Sentry.BreadcrumbLevel.Error : Sentry.BreadcrumbLevel.Info);
        }

        public static void CaptureExceptionWithScope(Exception exception, string details)
        {
            SentrySdk.CaptureException(exception, scope => scope.SetExtra("details", details));
        }

        public static void CaptureExceptionWithScopeAndCustomTags(Exception exception, Dictionary<string, string> customTags, string captureErrorMessage)
        {
            SentrySdk.CaptureException(exception, scope =>
            {
                scope.SetTags(customTags);
                if (captureErrorMessage != null)
                {
                    scope.SetExtra("message", captureErrorMessage);
                }
            });
        }
    }
}
