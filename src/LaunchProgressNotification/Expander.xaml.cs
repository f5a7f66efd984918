/*
 * Code-behind for a user control whose button toggles the expanded error details of a failed
 * launch, by reading and changing the ProgressInfo bound as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaunchProgressNotification
{
    /// <summary>
    /// Interaction logic for Expander.xaml
    /// </summary>
    public partial class Expander : UserControl
    {
        public Expander()
        {
            InitializeComponent();
        }
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggle startup error toast
            if ((DataContext as ProgressInfo).LaunchStatus == LaunchStatusOptions.Failure)
            {
                // Only a failed launch reacts. The current visibility picks the direction, so
                // Collapsed or Hidden both lead to expanding.
                if ((DataContext as ProgressInfo).ExpanderStackVisibility.Equals(Visibility.Visible))
                {
                    (DataContext as ProgressInfo).CollapseErrorToast();
                }
                else
                {
                    (DataContext as ProgressInfo).ExpandErrorToast();
                }
            }
        }
    }
}
