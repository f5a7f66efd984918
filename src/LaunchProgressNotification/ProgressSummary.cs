/*
 * Holds the view state of the summary bar shown above the stacked launch-progress toasts, and
 * turns launch counts into what that bar shows. Every property setter raises PropertyChanged with
 * its own name, so the bound view refreshes on each assignment, even when the value is unchanged.
 * UpdateProgressSummaryForLaunchStart sets the bar for starting launches, UpdateProgressSummary
 * sets it after finishes or failures, and UpdateProgressBar averages per-toast progress for the
 * window in ProgressToastsWindow. The commands do no work themselves: minimise goes to that
 * window, and abort-all and close-all are passed on as internal events.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LaunchProgressNotification
{
    public class ProgressSummary : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with null EventArgs when the abort-all command runs, so handlers must not read
        /// the args; the close-all event below behaves the same way.
        /// </summary>
        internal event EventHandler AbortingAllLaunches;
        internal event EventHandler ClosingAllNotifications;
        /// <summary>
        /// Receives the averaged progress and the minimise request; while it is null, both are
        /// skipped by the null-conditional calls.
        /// </summary>
        internal IProgressToastsWindow ProgressToastsWindow { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Running sum of the per-toast values, kept by UpdateProgressBar swapping each
        /// notification's old value for its new one, so the average never needs to walk all toasts.
        /// </summary>
        private int progressBarValue = 0;

        /// <summary>
        /// Bound by the summary view; each command wraps a private handler below and, having no
        /// predicate, can always execute.
        /// </summary>
        public ICommand MinimiseNotificationsCommand { get; private set; }

        public ICommand AbortAllLaunchesCommand { get; private set; }

        public ICommand CloseAllNotificationsCommand { get; private set; }
        /* Control for progress notification summary */
        public Visibility ProgressToastSummaryVisibility
        {
            get
            {
                return progressToastSummaryVisibility;
            }
            set
            {
                progressToastSummaryVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressToastSummaryVisibility"));
            }

        }

        /// <summary>
        /// Every visibility starts Collapsed, so nothing on the bar shows until one of the update
        /// methods runs.
        /// </summary>
        private Visibility minimiseButtonVisibility = Visibility.Collapsed;

        private Visibility progressToastSummaryVisibility = Visibility.Collapsed;

        private Visibility abortAllButtonVisibility = Visibility.Collapsed;

        private Visibility closeAllButtonVisibility = Visibility.Collapsed;

        private Visibility hideAllButtonVisibility = Visibility.Collapsed;

        private Visibility toastSummaryTextVisibility = Visibility.Collapsed;

        private Visibility allResourcesLaunchedVisibility = Visibility.Collapsed;

        private string toastSummaryText = Resources.ProgressNotificationResource.StartingAllResources;

        private SolidColorBrush toastSummaryColor = new SolidColorBrush(Colors.Black);

        public Visibility AbortAllButtonVisibility
        {
            get
            {
                return abortAllButtonVisibility;
            }
            set
            {
                abortAllButtonVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AbortAllButtonVisibility"));
            }
        }

        public Visibility CloseAllButtonVisibility
        {
            get
            {
                return closeAllButtonVisibility;
            }
            set
            {
                closeAllButtonVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CloseAllButtonVisibility"));
            }
        }

        public Visibility HideAllButtonVisibility
        {
            get
            {
                return hideAllButtonVisibility;
            }
            set
            {
                hideAllButtonVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HideAllButtonVisibility"));
            }
        }

        public Visibility AllResourcesLaunchedVisibility
        {
            get
            {
                return allResourcesLaunchedVisibility;
            }
            set
            {
                allResourcesLaunchedVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AllResourcesLaunchedVisibility"));
            }
        }

        public Visibility ToastSummaryTextVisibility
        {
            get
            {
                return toastSummaryTextVisibility;
            }
            set
            {
                toastSummaryTextVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToastSummaryTextVisibility"));
            }
        }

        public string ToastSummaryText
        {
            get
            {
                return toastSummaryText;
            }
            set
            {
                toastSummaryText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToastSummaryText"));
            }
        }


        public SolidColorBrush ToastSummaryColor
        {
            get
            {
                return toastSummaryColor;
            }
            set
            {
                toastSummaryColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToastSummaryColor"));
            }
        }

        public Visibility MinimiseButtonVisibility
        {
            get
            {
                return minimiseButtonVisibility;
            }
            set
            {
                minimiseButtonVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MinimiseButtonVisibility"));
            }
        }

        /// <summary>
        /// Hides the summary; the other visibilities are already Collapsed from their field
        /// initialisers.
        /// </summary>
        internal ProgressSummary()
        {
            MinimiseNotificationsCommand = new RelayCommand(MinimiseNotifications);
            AbortAllLaunchesCommand = new RelayCommand(AbortAllLaunches);
            CloseAllNotificationsCommand = new RelayCommand(CloseAllNotifications);
            ProgressToastSummaryVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resets the bar to its starting look: black starting text and no completion or close-all
        /// item. Hide-all, abort-all, the text and the summary itself show only with more than one
        /// toast. With toastsCount 1 the whole summary is hidden, and the minimise button appears
        /// only if that single toast is also the only launch in progress.
        /// </summary>
        internal void UpdateProgressSummaryForLaunchStart(int launchesInProgress, int toastsCount)
        {
            ToastSummaryText = Resources.ProgressNotificationResource.StartingAllResources;
            ToastSummaryColor = new SolidColorBrush(Colors.Black);
            HideAllButtonVisibility = (toastsCount > 1) ? Visibility.Visible : Visibility.Collapsed;
            ToastSummaryTextVisibility = (toastsCount > 1) ? Visibility.Visible : Visibility.Collapsed;
            AllResourcesLaunchedVisibility = Visibility.Collapsed;
            AbortAllButtonVisibility = (toastsCount > 1) ? Visibility.Visible : Visibility.Collapsed;
            CloseAllButtonVisibility = Visibility.Collapsed;
            MinimiseButtonVisibility = (launchesInProgress == 1 && toastsCount == 1) ? Visibility.Visible : Visibility.Collapsed;
            ProgressToastSummaryVisibility = (toastsCount > 1) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Recomputes the bar after a launch changes state. Close-all appears once
        /// launchesInProgress reaches 0, and when allResourcesLaunched is true the completion item
        /// replaces the text and hide-all. Abort-all is left unchanged here, because only
        /// UpdateAbortAllButtonVisibility sets it.
        /// </summary>
        internal void UpdateProgressSummary(bool allResourceLaunchesFailed, bool allResourcesLaunched, bool anyResourceLaunchFailed, int launchesInProgress, int toastsCount)
        {
            // The failure text is set when every launch failed, or when none are still running and
            // at least one failed. For example, 3 launches with 1 failure and 0 in progress shows
            // it. Otherwise the text and colour keep whatever they last held.
            if (allResourceLaunchesFailed || ((launchesInProgress == 0) && anyResourceLaunchFailed))
            {
                ToastSummaryText = Resources.ProgressNotificationResource.AllResourcesFailed;
                ToastSummaryColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AB0000"));
            }

            // allResourcesLaunched takes priority and hides the text even when there are several
            // toasts.
            ToastSummaryTextVisibility = (allResourcesLaunched) ? Visibility.Collapsed :
                                         (toastsCount > 1) ? Visibility.Visible : Visibility.Collapsed;
            AllResourcesLaunchedVisibility = (allResourcesLaunched) ? Visibility.Visible : Visibility.Collapsed;
            HideAllButtonVisibility = (allResourcesLaunched) ? Visibility.Collapsed : Visibility.Visible;
            CloseAllButtonVisibility = (launchesInProgress == 0) ? Visibility.Visible : Visibility.Collapsed;
            MinimiseButtonVisibility = (launchesInProgress == 1 && toastsCount == 1) ? Visibility.Visible : Visibility.Collapsed;
            ProgressToastSummaryVisibility = (toastsCount > 1) ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void UpdateAbortAllButtonVisibility(bool isVisible)
        {
            AbortAllButtonVisibility = (isVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces one toast's share of the running sum and sends the integer average over
        /// launchesInProgress to the window. Example: toasts at 40 and 60 give a sum of 100, which
        /// is 50 with 2 in progress; moving the first toast to 80 gives 100 - 40 + 80 = 140, which
        /// is 70. Values outside 0 to 100 are dropped before anything changes, and 0 launches in
        /// progress sends 0 instead of dividing by zero.
        /// </summary>
        internal void UpdateProgressBar(ProgressInfo notification, int progressBarValue, int launchesInProgress)
        {
            if (progressBarValue < 0 || progressBarValue > 100)
                return;

            this.progressBarValue -= notification.ProgressBarValue;
            notification.ProgressBarValue = progressBarValue;
            this.progressBarValue += notification.ProgressBarValue;
            ProgressToastsWindow?.UpdateProgressBar((launchesInProgress == 0) ? 0 : this.progressBarValue / launchesInProgress);
        }

        private void MinimiseNotifications(object windowState)
        {
            ProgressToastsWindow?.Minimize();
        }

        /// <summary>
        /// Only announces the request; the aborting itself is left to whatever handler is
        /// subscribed.
        /// </summary>
        private void AbortAllLaunches(object commandParam)
        {
            AbortingAllLaunches?.Invoke(this, null);
        }

        private void CloseAllNotifications(object commandParam)
        {
            ClosingAllNotifications?.Invoke(this, null);
        }
    }
}
