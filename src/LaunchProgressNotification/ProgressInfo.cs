/*
 * View model for one launch notification, exposed to COM and bound by WPF through
 * INotifyPropertyChanged. The constructor puts it in the launching state. SetErrorState,
 * SetActiveState and SetLaunchingState later move it between failure, success and in-progress,
 * each setting status text and cancel and close button visibility together. Only the status
 * message and details, LaunchStatus and the three visibility properties raise change
 * notifications; the other properties are plain. An ErrorDetailsViewModel holds the expanded error
 * panel, and its close-button and fix requests are relayed back through this object.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using LaunchProgressNotification.Resources;

namespace LaunchProgressNotification
{

    [Guid("49615175-4759-485E-974B-E010288CB0AB")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ProgressInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created in the constructor with the same transaction ID and resource name; SetErrorState
        /// fills it with the error text.
        /// </summary>
        public ErrorDetailsViewModel eDetails { get; set; }

        private string launchStatusMessage;
        private string launchStatusDetails;
        private Visibility cancelButtonVisibility;
        private Visibility closeButtonVisibility;
        private Visibility expanderStackVisibility;

        private const string DEFAULT_ICON_PATH = "pack://application:,,,/LaunchProgressNotification;component/Resources/workspace.ico";

        public ProgressInfo(string transactionID, string resourceName, string iconPath, string title)
        {
            this.TransactionID = transactionID;
            this.ResourceName = resourceName;
            this.ExpanderStackVisibility = Visibility.Collapsed;
            // A missing file falls back to the packaged workspace icon; File.Exists returns false
            // for null or empty paths, so those fall back too.
            this.IconPath = File.Exists(iconPath) ? iconPath : DEFAULT_ICON_PATH;
            // Runs before eDetails exists, which works because the launching state touches only
            // this object's own properties.
            SetLaunchingState(resourceName, title);
            // Construction time stored as text in the current culture's date format.
            this.UserCancelTime = DateTime.Now.ToString();
            this.eDetails = new ErrorDetailsViewModel(this.TransactionID, this.ResourceName);

            // Lets the details view model set this object's close button visibility, which then
            // raises a notification here.
            eDetails.CloseButtonVisibilityRequested += (visibility) => CloseButtonVisibility = visibility;
            // Relays fix requests from the details view model to this object's own
            // FixIssueRequested subscribers; nothing happens when none are attached.
            eDetails.FixIssueRequested += (transactionId, resourceName, remedyType) =>
                    {
                        this.FixIssueRequested?.Invoke(transactionId, resourceName, remedyType);
                    };
        }

        // Other properties
        public string TransactionID { get; set; }
        public bool IsLaunchInProgress { get; set; }
        public string ResourceName { get; set; }
        public string IconPath { get; set; }
        public string LaunchType { get; set; }
        public int ProgressBarValue { get; set; }
        public string ErrorCode { get; set; }
        public string StoreUrl { get; set; }
        public string GatewayUrl { get; set; }
        /// <summary>
        /// Starts empty; SetErrorCode keeps the earlier value when handed an empty code.
        /// </summary>
        public string IntermediateErrorCode { get; set; } = string.Empty;
        public string newSSPErrorMsg { get; set; }
        public int IsIgnoreEngineError { get; set; }
        public string UserCancelTime { get; set; }
        public bool IsFixButtonClicked { get; set; }
        /// <summary>
        /// Defaults to true and is read only when SetErrorState passes it to the details view
        /// model.
        /// </summary>
        public bool IsFixButtonEnabled { get; set; } = true;
        public bool IsErrorToastExpanded { get; set; }

        #region Remedy
        public string ErrorComponent { get; set; }
        public string ComponentErrorCode { get; set; }
        public LaunchErrorRemedyHandler.RemedyType Remedy { get; set; }
        public event Action<string, string, LaunchErrorRemedyHandler.RemedyType> FixIssueRequested;

        #endregion Remedy

        private LaunchStatusOptions launchStatus = LaunchStatusOptions.InProgress;

        // Properties with getters and setters
        public string LaunchStatusMessage
        {
            get { return launchStatusMessage; }
            set { launchStatusMessage = value; NotifyPropertyChanged("LaunchStatusMessage"); }
        }
        public string LaunchStatusDetails
        {
            get { return launchStatusDetails; }
            set { launchStatusDetails = value; NotifyPropertyChanged("LaunchStatusDetails"); }
        }
        public Visibility CancelButtonVisibility
        {
            get { return cancelButtonVisibility; }
            set { cancelButtonVisibility = value; NotifyPropertyChanged("CancelButtonVisibility"); }
        }
        public Visibility CloseButtonVisibility
        {
            get { return closeButtonVisibility; }
            set { closeButtonVisibility = value; NotifyPropertyChanged("CloseButtonVisibility"); }
        }

        public LaunchStatusOptions LaunchStatus
        {
            get { return launchStatus; }
            set { launchStatus = value; NotifyPropertyChanged("LaunchStatus"); }
        }

        public Visibility ExpanderStackVisibility
        {
            get { return expanderStackVisibility; }
            set { expanderStackVisibility = value; NotifyPropertyChanged("ExpanderStackVisibility"); }
        }

        public void SetLaunchingState(string resourceName, string title, bool retryToast = false)
        {
            this.IsLaunchInProgress = true;
            this.CancelButtonVisibility = Visibility.Visible;
            this.CloseButtonVisibility = Visibility.Hidden;
            this.LaunchStatus = LaunchStatusOptions.InProgress;
            // An ordinal, case-sensitive match between resource name and title is treated as a
            // browser-based launch with the opening message. For example, resource "Mail" with
            // title "Mail" gives browser; title "Mail Desktop" gives native with the connecting
            // message.
            if (resourceName.Equals(title))
            {
                this.LaunchStatusMessage = ProgressNotificationResource.OpeningTheResource;
                //Message is the same
                this.LaunchStatusDetails = ProgressNotificationResource.OpeningTheResource;
                LaunchType = "Browser Based Launch";
            }
            else
            {
                this.LaunchStatusMessage = ProgressNotificationResource.ConnectingToResource;
                this.LaunchStatusDetails = ProgressNotificationResource.ConnectingToResource;
                LaunchType = "Native Launch";
            }
            this.CloseButtonVisibility = Visibility.Hidden;
        }

        public void SetErrorState(string errorMessage, string errorTitle, string errorCode, string storeUrl, string recommendationDetails)
        {
            // Empty inputs are replaced: no title gives the generic failure message, and no code
            // gives "Not Found". errorMessage is used as given.
            this.LaunchStatusMessage = string.IsNullOrEmpty(errorTitle) ? ProgressNotificationResource.ResourceLaunchFailure : errorTitle;
            this.ErrorCode = string.IsNullOrEmpty(errorCode) ? "Not Found" : errorCode;
            // An empty storeUrl keeps the StoreUrl already set, for example by SetErrorCode, and
            // only when that is also empty becomes "Not Found".
            this.StoreUrl = string.IsNullOrEmpty(storeUrl) ? (string.IsNullOrEmpty(this.StoreUrl) ? "Not Found" : this.StoreUrl) : storeUrl;
            this.LaunchStatusDetails = errorMessage;
            this.CancelButtonVisibility = Visibility.Hidden;
            this.CloseButtonVisibility = Visibility.Visible;
            this.LaunchStatus = LaunchStatusOptions.Failure;
            // The panel receives the current IsFixButtonEnabled, so that flag has to be set before
            // this call to take effect.
            this.eDetails.SetExpanderStackPanelErrorState(errorMessage, recommendationDetails, IsFixButtonEnabled);

        }
        
        /// <summary>
        /// IsErrorToastExpanded raises no notification; Expander reads only ExpanderStackVisibility
        /// to decide whether to expand or collapse.
        /// </summary>
        public void ExpandErrorToast()
        {
            this.ExpanderStackVisibility = Visibility.Visible;
            this.IsErrorToastExpanded = true;
        }

        public void CollapseErrorToast()
        {
            this.IsErrorToastExpanded = false;
            this.ExpanderStackVisibility = Visibility.Collapsed;
        }

        public void SetErrorCode(string errorCode, string storeUrl, string gatewayUrl)
        {
            // A null or empty code leaves the earlier code in place, while storeUrl and gatewayUrl
            // are overwritten even when empty.
            this.IntermediateErrorCode = string.IsNullOrEmpty(errorCode) ? this.IntermediateErrorCode : errorCode;
            this.StoreUrl = storeUrl;
            this.GatewayUrl = gatewayUrl;
        }

        public void SetSSPErrorMsg(string errorText, int isIgnoreEngineError)
        {
            this.IsIgnoreEngineError = isIgnoreEngineError;
            this.newSSPErrorMsg = errorText;
        }

        /// <summary>
        /// Marks success; from here the cancel button stays hidden, because
        /// SetCancelButtonVisibilityState ignores calls once it is hidden.
        /// </summary>
        public void SetActiveState()
        {
            LaunchStatusMessage = ProgressNotificationResource.ActiveResource;
            CancelButtonVisibility = Visibility.Hidden;
            CloseButtonVisibility = Visibility.Visible;
            LaunchStatus = LaunchStatusOptions.Success;
        }

        public void SetCancelButtonVisibilityState(bool isEnabled)
        {
            //Disable Dcancel button if app already is success/failure state
            if (this.CancelButtonVisibility == Visibility.Hidden)
            {
                return;
            }
            this.CancelButtonVisibility = isEnabled ? Visibility.Visible : Visibility.Hidden;
        }

        // Notify when property is set
        private void NotifyPropertyChanged(string propertyName)
        {
            // Raised on the thread that set the property; with no subscribers nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
