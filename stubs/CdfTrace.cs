// Stand-in for the product's CDF tracing library (CDFControlCS), which can't be had here.
// Each provider hands its lines on to System.Diagnostics.Trace, tagged with its name, the
// category and the level.

namespace CDFControlCS
{
    public class CdfTrace
    {
        public enum Category
        {
            Info,
            Method,
            Error,
            Warning,
            LaunchProgressNotification,
            SysFault,
            Security,
            Fatal,
            All,
            Core,
            ErrorReportable
        }

        public enum SeverityLevel
        {
            Debug,
            Error
        }

        private readonly Guid providerGuid;
        private readonly string providerName;

        public CdfTrace(Guid providerGuid, string providerName)
        {
            this.providerGuid = providerGuid;
            this.providerName = providerName;
        }

        /// <summary>
        /// True while any listener is attached to System.Diagnostics.Trace.
        /// </summary>
        public bool Enabled => System.Diagnostics.Trace.Listeners.Count > 0;

        public void Trace(Category category, SeverityLevel level, string message)
        {
            if (Enabled)
            {
                System.Diagnostics.Trace.WriteLine($"[{providerName} {providerGuid}] {category} {level}: {message}");
            }
        }
    }
}
