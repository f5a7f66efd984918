/*
 * Code-behind for a single progress toast; it only loads its XAML layout and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace LaunchProgressNotification
{
    public partial class ProgressToast : UserControl
    {
        public ProgressToast()
        {
            InitializeComponent();
        }
    }
}
