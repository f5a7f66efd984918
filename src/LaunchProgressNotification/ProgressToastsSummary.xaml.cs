/*
 * Code-behind for the summary bar; it only loads its XAML layout, which binds to ProgressSummary.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaunchProgressNotification
{
    /// <summary>
    /// Interaction logic for ProgressToastsSummary.xaml
    /// </summary>
    public partial class ProgressToastsSummary : UserControl
    {
        public ProgressToastsSummary()
        {
            InitializeComponent();
        }
    }
}
