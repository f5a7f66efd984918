/*
 * Declares the data shapes and the contract for logging usage analytics through native code. The
 * structs use sequential layout, and their string fields are marshalled as ANSI char pointers, so
 * the field order and types must match the native side exactly. Property lists cross the boundary
 * as arrays or raw pointers that travel with a separate element count. The interface covers
 * initialisation, session-wide properties and dimensions, and several ways to log an event, with
 * or without properties, synchronously or not.
 */
using System;
using System.Runtime.InteropServices;

namespace Analytics
{

    /// <summary>
    /// The explicit values 0 and 1 are the numbers that cross to native code, so existing members
    /// must not be renumbered.
    /// </summary>
    public enum AnalyticsEventType
    {
        UsageAnalyticsAction = 0,
        UsageAnalyticsMetadata = 1,
    }

    /// <summary>
    /// Sequential layout makes field order part of the native contract, so reordering, inserting or
    /// removing a field shifts every later offset the native side reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigParams
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string applicationID;
        [MarshalAs(UnmanagedType.LPStr)]
        public string platform;
        [MarshalAs(UnmanagedType.LPStr)]
        public string instanceID;
        [MarshalAs(UnmanagedType.LPStr)]
        public string secretKey;
        [MarshalAs(UnmanagedType.LPStr)]
        public string discoveryResponseFilePath;
        [MarshalAs(UnmanagedType.LPStr)]
        public string discoveryEndPoint;
        [MarshalAs(UnmanagedType.LPStr)]
        public string productName;
        [MarshalAs(UnmanagedType.LPStr)]
        public string clientVersion;
        [MarshalAs(UnmanagedType.LPStr)]
        public string url;
        /// <summary>
        /// A plain four-byte integer placed between two string pointers; changing its type would
        /// move every field after it.
        /// </summary>
        public Int32 platforms;
        [MarshalAs(UnmanagedType.LPStr)]
        public string logDumpLocation;
        /// <summary>
        /// Raw pointer to unmanaged property data whose element count is carried in
        /// properties_length; whoever allocates that memory must keep it alive for as long as the
        /// native side may read it.
        /// </summary>
        public IntPtr user_property;
        public Int32 properties_length;
        public IntPtr appConfigManager;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AnalyticsEvent
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public String eventName;
        public Int32 type;
        /// <summary>
        /// Raw pointer rather than a managed array, so a caller must marshal the AnalyticsProperty
        /// items into unmanaged memory and set propertiesLength to match.
        /// </summary>
        public IntPtr analyticsProperty;
        public Int32 propertiesLength;
    };


    /// <summary>
    /// One name/value pair; both strings cross as ANSI, so characters outside the current code page
    /// may not survive the conversion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AnalyticsProperty
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string propertyName;
        [MarshalAs(UnmanagedType.LPStr)]
        public string propertyValue;
    };

    public interface ICtxAnalytics
    {
        bool Init(string path);
        /// <summary>
        /// The count is passed separately from the array, so a caller must keep it equal to the
        /// number of entries the native side is to read.
        /// </summary>
        void SetProperty(AnalyticsProperty[] analyticsProp, Int32 arrayLength);
        void SetCustomDimension(string CustomDimensionName, string CustomDimensionValue);
        Int32 LogEvent(string category, string action, string label, Int32 value);
        Int32 LogEventSynchronous(string category, string action, string label, Int32 value);
        /// <summary>
        /// Takes the same category/action/label/value quadruple as LogEvent, plus a property array,
        /// its count, and a flag that chooses asynchronous sending.
        /// </summary>
        int LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] propertyArray, Int32 arrayLength, bool is_event_async);
        /// <summary>
        /// Identifies the event by name and AnalyticsEventType instead of by category/action/label,
        /// and adds a sampling rate.
        /// </summary>
        Int32 LogEventWithPropertiesV2(string eventName,
                                       AnalyticsEventType eventType,
                                       AnalyticsProperty[] propertyArray,
                                       Int32 arrayLength,
                                       bool is_event_async,
                                       int sampling_rate);

    };

}
