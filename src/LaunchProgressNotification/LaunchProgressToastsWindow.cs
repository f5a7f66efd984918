/*
 * Defines the contract for a launch progress toast window and the status values of a launch. The
 * window exposes its Dispatcher so that code on other threads can marshal calls onto its UI
 * thread.
 */
using Analytics;
using LibGacsClientService.Net;
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Windows;
using static LibGacsClientService.Net.AnalyticsSettingsHelper;

namespace LaunchProgressNotification
{ 
    public interface IProgressToastsWindow
    {
        void Show();
        void Close();
        void UpdateProgressBar(int progressBarValue);
        void Restore();
        void Minimize();
        event EventHandler OnClosingEvent;

        /// <summary>
        /// WPF windows are bound to the thread that created them, so callers on other threads
        /// should invoke the members above through this Dispatcher.
        /// </summary>
        System.Windows.Threading.Dispatcher WindowDispatcher { get; }
    }

    /// <summary>
    /// Explicit values keep each status stable wherever the number itself is stored or compared.
    /// </summary>
    public enum LaunchStatusOptions
    {
        Success = 0,
        Failure = 1,
        InProgress = 2,
        IntermediateFailure = 3
    }
}
