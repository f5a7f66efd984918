/*
 * Backs an error panel: the control only loads its XAML, and the view model holds all bound text,
 * colour, image and visibility state, raising PropertyChanged from every setter. Three commands
 * drive it. Collect logs launches a diagnostic tool next to the assembly. Copy writes a block of
 * error details to the clipboard and shows a copied state for two seconds. Fix dims the button,
 * asks for the close button to be hidden and raises FixIssueRequested. Callers set RemedyType and
 * RemedyDetails first, then call SetExpanderStackPanelErrorState, which fills the error text and
 * decides whether the fix button shows.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LaunchProgressNotification
{
    public partial class ErrorDetails : UserControl
    {
        public ErrorDetails()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Every setter notifies, even when the new value equals the old one.
    /// </summary>
    public class ErrorDetailsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shown until SetExpanderStackPanelErrorState replaces it.
        /// </summary>
        private string fixDetails = LaunchProgressNotification.Resources.ProgressNotificationResource.ProvideTransactionID;
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value, as copyImageVisibility does
        /// below.
        /// </summary>
        private Visibility fixVisibility;
        /// <summary>
        /// The fix button starts hidden. Only SetExpanderStackPanelErrorState can show it.
        /// </summary>
        private Visibility fixButtonVisibility = Visibility.Collapsed;
        private double fixButtonOpacity = 1.0;
        private string platform;
        private string transactionID;
        private string resourceName;
        private string errorDetails;
        private string copyDetails;
        /// <summary>
        /// "#05758A" is the idle colour of the copy control and "#767676" the feedback colour. Both
        /// copy timers restore the idle one.
        /// </summary>
        private string copyTransitionColor = "#05758A";
        private string copyImagePath = @"Resources\Copy.png";
        private string recommendationDetails = LaunchProgressNotification.Resources.ProgressNotificationResource.RecommendationDetails;
        private string remedyDetails = string.Empty;
        private LaunchErrorRemedyHandler.RemedyType remedyType;
        private Visibility copyImageVisibility;

        /// <summary>
        /// Both values appear only in the clipboard text built by CopyTransactionID.
        /// </summary>
        public string ClSyncLastSuccess { get; set; } = "Not available";
        public string ClSyncLastSyncStatus { get; set; } = "Not available";
        public event Action<Visibility> CloseButtonVisibilityRequested;
        /// <summary>
        /// Raised by FixIssue with the transaction ID, resource name and current RemedyType.
        /// Nothing is raised when there are no subscribers.
        /// </summary>
        public event Action<string, string, LaunchErrorRemedyHandler.RemedyType> FixIssueRequested;

        /// <summary>
        /// The commands are built before the two properties are set. Those setters raise
        /// PropertyChanged while no binding is attached yet.
        /// </summary>
        public ErrorDetailsViewModel(string transactionId, string resourceName)
        {
            CollectLogsCommand = new RelayCommand(CollectLogs);
            CopyDetailsCommand = new RelayCommand(CopyTransactionID);
            FixIssueCommand = new RelayCommand(FixIssue);

            TransactionID = transactionId;
            ResourceName = resourceName;
        }

        /// <summary>
        /// Opacity 0.5 marks the click. Nothing in this class sets it back to 1.0.
        /// </summary>
        private void FixIssue(object obj)
        {
            FixButtonOpacity = 0.5;
            CloseButtonVisibilityRequested?.Invoke(Visibility.Collapsed);
            FixIssueRequested?.Invoke(transactionID, resourceName, RemedyType);
        }

        public System.Windows.Input.ICommand CollectLogsCommand { get; private set; }
        public System.Windows.Input.ICommand CopyDetailsCommand { get; private set; }
        public System.Windows.Input.ICommand FixIssueCommand { get; private set; }

        public Visibility FixButtonVisibility
        {
            get => fixButtonVisibility;
            set
            {
                fixButtonVisibility = value;
                NotifyPropertyChanged(nameof(FixButtonVisibility));
            }
        }

        public Visibility FixVisibility
        {
            get { return fixVisibility; }
            set { fixVisibility = value; NotifyPropertyChanged(nameof(FixVisibility)); }
        }
        public double FixButtonOpacity
        {
            get => fixButtonOpacity;
            set
            {
                fixButtonOpacity = value;
                NotifyPropertyChanged(nameof(FixButtonOpacity));
            }
        }

        public string Platform
        {
            get => platform;
            set
            {
                platform = value;
                NotifyPropertyChanged(nameof(Platform));
            }
        }

        public string FixDetails
        {
            get => fixDetails;
            set
            {
                fixDetails = value;
                NotifyPropertyChanged(nameof(FixDetails));
            }
        }

        public string TransactionID
        {
            get => transactionID;
            set
            {
                transactionID = value;
                NotifyPropertyChanged(nameof(TransactionID));
            }
        }

        public string ResourceName
        {
            get => resourceName;
            set
            {
                resourceName = value;
                NotifyPropertyChanged(nameof(ResourceName));
            }
        }

        public string ErrorDetails
        {
            get => errorDetails;
            set
            {
                errorDetails = value;
                NotifyPropertyChanged(nameof(ErrorDetails));
            }
        }

        public string CopyDetails
        {
            get => copyDetails;
            set
            {
                copyDetails = value;
                NotifyPropertyChanged(nameof(CopyDetails));
            }
        }

        public string CopyTransitionColor
        {
            get => copyTransitionColor;
            set
            {
                copyTransitionColor = value;
                NotifyPropertyChanged(nameof(CopyTransitionColor));
            }
        }

        public string CopyImagePath
        {
            get => copyImagePath;
            set
            {
                copyImagePath = value;
                NotifyPropertyChanged(nameof(CopyImagePath));
            }
        }

        public Visibility CopyImageVisibility
        {
            get => copyImageVisibility;
            set
            {
                copyImageVisibility = value;
                NotifyPropertyChanged(nameof(CopyImageVisibility));
            }
        }

        public string RecommendationDetails
        {
            get => recommendationDetails;
            set
            {
                recommendationDetails = value;
                NotifyPropertyChanged(nameof(RecommendationDetails));
            }
        }

        public string RemedyDetails
        {
            get => remedyDetails;
            set
            {
                remedyDetails = value;
                NotifyPropertyChanged(nameof(RemedyDetails));
            }
        }

        /// <summary>
        /// Read by SetExpanderStackPanelErrorState and FixIssue, so it must be set before either
        /// runs.
        /// </summary>
        public LaunchErrorRemedyHandler.RemedyType RemedyType
        {
            get => remedyType;
            set
            {
                remedyType = value;
                NotifyPropertyChanged(nameof(RemedyType));
            }
        }

        /// <summary>
        /// GetFullPath resolves the relative path against this assembly's folder, whatever the
        /// working directory. If the tool is missing there, nothing starts and only a trace is
        /// written.
        /// </summary>
        public void CollectLogs(object o)
        {
            try
            {
                string diagnosticToolRelativePath = @".\DiagnosticTools\DiagnosticTool.exe";

                // Get absolute path from relative path
                string absolutePath = System.IO.Path.GetFullPath(diagnosticToolRelativePath,
                    System.IO.Path.GetDirectoryName(typeof(ErrorDetails).Assembly.Location)!);

                // Check if the absolute path actually exists
                if (!System.IO.File.Exists(absolutePath))
                {
                    Tracer.WriteLine(CdfTrace.Category.Core, "Failed to get absolute path for DiagnosticTool.exe. Relative path = " + diagnosticToolRelativePath);
                    return;
                }
                // Passes null arguments, so the tool starts with no command line.
                RunWithShellExecute(absolutePath, null);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Core, "Failed to collect logs. Exception: " + ex.Message);
                // Failures are both traced and recorded as a crash-reporting breadcrumb. Nothing
                // is shown to the user.
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Failed to collect logs. Exception: " + ex.Message, Utility.Category, SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.info);
            }

        }
        /// <summary>
        /// Starts the file through the shell and disposes the returned handle without waiting.
        /// Start failures are traced and recorded as a breadcrumb.
        /// </summary>
        private void RunWithShellExecute(string executablePath, string commandLine)
        {
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = executablePath,
                    Arguments = commandLine,
                    UseShellExecute = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal
                };

                System.Diagnostics.Process.Start(startInfo)?.Dispose();
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Core, "ShellExecute failed for process path " + executablePath + ". Exception: " + ex.Message);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("ShellExecute failed for process path " + executablePath + ". Exception: " + ex.Message, Utility.Category, SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.info);
            }
        }

        /// <summary>
        /// FixButtonVisibility is set before FixDetails because FixDetails reads it. With
        /// fixbuttonVisibility true and an actionable remedy, the text is RemedyDetails or, if that
        /// is empty, the handler's remedy message. Otherwise the text is the recommendationDetails
        /// parameter or, if that is empty, the resource default. The parameter hides the field of
        /// the same name, so RecommendationDetails itself is left unchanged.
        /// </summary>
        public void SetExpanderStackPanelErrorState(string errorDetails, string recommendationDetails, bool fixbuttonVisibility)
        {
            ErrorDetails = errorDetails;
            // The fix area is made visible on every call. Only the button depends on the remedy.
            FixVisibility = Visibility.Visible;
            FixButtonVisibility = (fixbuttonVisibility && LaunchErrorRemedyHandler.Instance.IsRemedyActionable(RemedyType)) ? Visibility.Visible : Visibility.Collapsed;
            FixDetails = FixButtonVisibility == Visibility.Visible ? (!string.IsNullOrEmpty(RemedyDetails) ? RemedyDetails : LaunchErrorRemedyHandler.Instance.GetRemedyMessage(RemedyType)) :
                        (!string.IsNullOrEmpty(recommendationDetails) ? recommendationDetails : LaunchProgressNotification.Resources.ProgressNotificationResource.RecommendationDetails);
            CopyDetails = LaunchProgressNotification.Resources.ProgressNotificationResource.CopyDetails;
            // Produces "<OS type> | <app version>".
            Platform = Shared.LasTelemetryParamsBuilder.GetOsType() + " | " + Utility.GetAppVersionString();
        }

        /// <summary>
        /// The transaction ID written comes from the command parameter, not from the TransactionID
        /// property.
        /// </summary>
        private void CopyTransactionID(Object transactionID)
        {
            try
            {
                // Clipboard.SetText throws when the clipboard cannot be opened, which sends
                // control to the catch block below.
                System.Windows.Clipboard.SetText("{\n" +
                    "\tTransaction ID: " + transactionID + "\n" +
                    "\tResource: " + ResourceName + "\n" +
                    "\tPlatform: " + Shared.LasTelemetryParamsBuilder.GetOsType() + "\n" +
                    "\tApp Version: " + Utility.GetAppVersionString() + "\n" +
                    "\tError Message: " + ErrorDetails + "\n" +
                    "\tRecommendation: " + FixDetails + "\n" +
                    "\tLeaseSyncLastSuccess: " + ClSyncLastSuccess + "\n" +
                    "\tLeaseSyncLastSyncStatus: " + ClSyncLastSyncStatus + "\n" +
                    "}");

                CopyDetails = LaunchProgressNotification.Resources.ProgressNotificationResource.TransactionIDCopied;
                CopyTransitionColor = "#767676";
                CopyImagePath = @"Resources\Copied.png";

                // Each click creates its own timer. The tick runs on the UI dispatcher and stops
                // the timer, so each timer restores the idle state exactly once, two seconds after
                // its click.
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(2);
                timer.Tick += (s, e) =>
                {
                    CopyDetails = LaunchProgressNotification.Resources.ProgressNotificationResource.CopyDetails;
                    CopyTransitionColor = "#05758A";
                    CopyImagePath = @"Resources\Copy.png";
                    timer.Stop();
                };
                timer.Start();
            }
            catch (Exception)
            {
                // On failure the icon is hidden instead of swapped, and a timer restores it.
                CopyDetails = LaunchProgressNotification.Resources.ProgressNotificationResource.TransactionIDCopyFailed;
                CopyTransitionColor = "#767676";
                CopyImageVisibility = Visibility.Collapsed;

                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(2);
                timer.Tick += (s, e) =>
                {
                    // The label is restored with a fixed English string here, not the CopyDetails
                    // resource used on the success path.
                    CopyDetails = "Copy details";
                    CopyTransitionColor = "#05758A";
                    CopyImageVisibility = Visibility.Visible;
                    timer.Stop();
                };
                timer.Start();
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
