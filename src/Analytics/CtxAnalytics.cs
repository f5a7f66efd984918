// Stand-in for the analytics service, which can't be had here: CtxAnalytics implements
// ICtxAnalytics by writing each event, with its properties, to the trace.
using System;
using System.Linq;
using LaunchProgressNotification;

namespace Analytics
{
    public static class CtxAnalyticsConst
    {
        public const string CATEGORY_INSPECT_CONNECTION = "InspectConnection";
        public const string ACTION_INSPECT_CONNECTION_FIX_CLICK = "FixClick";
        public const string ACTION_INSPECT_CONNECTION_FIX_DISPLAY = "FixDisplay";
    }

    public class CtxAnalytics : ICtxAnalytics
    {
        private static readonly CtxAnalytics instance = new CtxAnalytics();

        private CtxAnalytics()
        {
        }

        public static void InitAnalytics(string path, string instanceId)
        {
            instance.Init(path);
        }

        public static ICtxAnalytics GetAnalytics() => instance;

        public bool Init(string path)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, "Analytics initialized");
            return true;
        }

        public void SetProperty(AnalyticsProperty[] analyticsProp, Int32 arrayLength)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, "Analytics properties: " + Describe(analyticsProp, arrayLength));
        }

        public void SetCustomDimension(string CustomDimensionName, string CustomDimensionValue)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, $"Analytics dimension: {CustomDimensionName}={CustomDimensionValue}");
        }

        public Int32 LogEvent(string category, string action, string label, Int32 value)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, $"Analytics event: {category}/{action}/{label}={value}");
            return 0;
        }

        public Int32 LogEventSynchronous(string category, string action, string label, Int32 value)
        {
            return LogEvent(category, action, label, value);
        }

        public int LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] propertyArray, Int32 arrayLength, bool is_event_async)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, $"Analytics event: {category}/{action}/{label}={value} " + Describe(propertyArray, arrayLength));
            return 0;
        }

        public Int32 LogEventWithPropertiesV2(string eventName, AnalyticsEventType eventType, AnalyticsProperty[] propertyArray, Int32 arrayLength, bool is_event_async, int sampling_rate)
        {
            Tracer.WriteLine(CdfTrace.Category.Info, $"Analytics event: {eventName} ({eventType}) " + Describe(propertyArray, arrayLength));
            return 0;
        }

        private static string Describe(AnalyticsProperty[] properties, int length)
        {
            return string.Join(", ", (properties ?? Array.Empty<AnalyticsProperty>()).Take(length).Select(p => p.propertyName + "=" + p.propertyValue));
        }
    }
}
