/*
 * Runs the topmost window that stacks the progress toasts, keeps it near the bottom-right corner
 * of the work area, and mirrors overall progress on its taskbar button. Until a WM_MOVING message
 * arrives, SetWindowPosition places the window against the work-area corner with a DPI-scaled
 * margin. After that it keeps the bottom-right corner last recorded by Window_LocationChanged, so
 * the stack grows up and left from where it was dropped. Size, work-area and DPI changes all lead
 * to SetWindowPosition, each behind its own Interlocked flag that drops a call arriving while one
 * of the same kind is still running, and their exceptions are traced, not thrown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;

namespace LaunchProgressNotification
{
    public partial class ProgressToastsStack : Window, IProgressToastsWindow
    {
        /// <summary>
        /// Work-area corner used while the window has not been moved; recomputed on work-area and
        /// DPI changes.
        /// </summary>
        double workArea_right;
        double workArea_bottom;
        /// <summary>
        /// starting_DPI is read once in the constructor; current_DPI follows DpiChanged and scales
        /// both the corner and the margins.
        /// </summary>
        double starting_DPI;
        double current_DPI;
        /// <summary>
        /// Bottom-right corner of the window as of the last location change, used only once moved
        /// is true.
        /// </summary>
        double bottom;
        double right;
        /// <summary>
        /// Set by WndProc on the first WM_MOVING and never cleared, so drag-anchored placement
        /// stays in effect for the rest of the window's life.
        /// </summary>
        bool moved;
        /// <summary>
        /// Re-entrancy flags for the four handlers: 0 means idle and 1 means running, and they are
        /// changed only through Interlocked.
        /// </summary>
        private int _isDpiChanging = 0;
        private int _isScreenSizeChanging = 0;
        private int _isSizeChanging = 0;
        private int _isLocationChanging = 0;

        Dispatcher IProgressToastsWindow.WindowDispatcher => Dispatcher;
        public event EventHandler OnClosingEvent;
        /// <summary>
        /// Single taskbar progress object, attached in Loaded and then updated in place by
        /// UpdateProgressBar.
        /// </summary>
        private TaskbarItemInfo taskbarItemInfo = new TaskbarItemInfo()
        {
            ProgressState = TaskbarItemProgressState.Normal
        };

        const int WM_DPICHANGED = 0x02E0;
        const int WM_MOVING = 0x0216;

        public ProgressToastsStack(IProgressNotifier progressNotifier)
        {
            // Set before InitializeComponent so the XAML bindings find the notifier as soon as
            // they are created.
            DataContext = progressNotifier;
            InitializeComponent();
            Topmost = true;

            //adding wndproc
            Loaded += (s, e) =>
            {
                try
                {
                    // The window handle exists only once the window is loaded, so the message hook
                    // is added here rather than in the constructor.
                    var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                    source.AddHook(WndProc);
                    //Adding progress bar feature to progress notifications task bar item
                    var window = Window.GetWindow(this) as ProgressToastsStack;
                    // Taskbar progress is attached only when the taskbar COM object can be
                    // created; otherwise the window runs without it.
                    if (window != null && IsTaskBarAvailable())
                    {
                        window.TaskbarItemInfo = taskbarItemInfo;
                    }
                }
                catch (Exception ex) 
                {
                    Tracer.WriteLine(CdfTrace.Category.Info, "Exception Occured in TaskBarinfo : " +ex.Message);
                }
            };

            DpiChanged += OnDpiChanged;
            ContentRendered += new EventHandler(ProgressToastsStack_ContentRendered);

            // WorkArea changes when the taskbar moves or the resolution changes, and the window is
            // re-pinned to the new corner. The handler is removed when the window closes, so the
            // static event does not keep a closed window alive.
            PropertyChangedEventHandler workAreaChanged = (sender, args) =>
            {
                if (args.PropertyName == "WorkArea")
                {
                    OnScreenSizeChanged();
                }
            };
            SystemParameters.StaticPropertyChanged += workAreaChanged;
            Closed += (s, e) => SystemParameters.StaticPropertyChanged -= workAreaChanged;

            // GDI+ on the desktop (a zero handle) reports the system DPI, truncated to a whole
            // number, for example 144 at 150% scaling.
            Graphics graphics = Graphics.FromHwnd(System.IntPtr.Zero);
            try
            {
                starting_DPI = (int)graphics.DpiX;
            }
            finally
            {
                graphics.Dispose();
            }
            current_DPI = starting_DPI;
            // The initial corner is taken unscaled, because current_DPI still equals starting_DPI.
            workArea_right = SystemParameters.WorkArea.Right;
            workArea_bottom = SystemParameters.WorkArea.Bottom;
        }

        /// <summary>
        /// Runs through the window's dispatcher, so it can be called from any thread; Minimize
        /// below does not, so it must run on the UI thread.
        /// </summary>
        public void Restore()
        {
            Dispatcher.Invoke(() =>
            {
                Topmost = true;
                WindowState = WindowState.Normal;
            });
        }

        public void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Takes the 0 to 100 average from ProgressSummary. A value of 0 clears the taskbar
        /// indicator, and any other value becomes a 0 to 1 fraction, so 45 becomes 0.45. The
        /// taskbar probe runs on every call, and failures are only traced.
        /// </summary>
        public void UpdateProgressBar(int progressBarValue)
        {
            try
            {
                if (IsTaskBarAvailable())
                {
                    taskbarItemInfo.ProgressState = 
                        (progressBarValue == 0) ? TaskbarItemProgressState.None : TaskbarItemProgressState.Normal;
                    taskbarItemInfo.ProgressValue = progressBarValue / 100d;
                }    
            }
            catch (Exception e)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, "Exception occured inside UpdateProgressBar" +e.Message);
            }
        }

        /// <summary>
        /// Only records that a drag has started; it never marks the message handled and returns
        /// zero, so normal processing continues.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_MOVING)
            {
                moved = true;
            }
            return nint.Zero;
        }

        private void ProgressToastsStack_ContentRendered(object sender, EventArgs e)
        {
            // Forces a new measure pass once content has rendered, which can raise SizeChanged and
            // re-pin the window.
            InvalidateMeasure();
        }

        /// <summary>
        /// Re-pins the window on every size change, so the anchored corner stays put as toasts are
        /// added or removed.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Prevent re-entrant calls using Interlocked
            if (Interlocked.CompareExchange(ref _isSizeChanging, 1, 0) != 0)
            {
                return;
            }

            try
            {
                SetWindowPosition();
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 0x00000718)
            {
                // Quota exceeded - throttle updates
                Tracer.WriteLine(CdfTrace.Category.Info, "Quota exceeded during window size change: " + ex.Message);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, "Exception in window size change handling: " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _isSizeChanging, 0);
            }
        }

        private void SetWindowPosition()
        {
            try
            {
                // Defaults to the drag-anchored placement by subtracting the current size from the
                // remembered bottom-right corner.
                double newLeft = right - (this.ActualWidth);
                double newTop = bottom - (this.ActualHeight);

                if (!moved)
                {
                    // An unmoved window sits against the work-area corner with margins of 7 and 5
                    // scaled from 96 DPI; at 144 DPI the right margin is 7 * 144 / 96 = 10.5.
                    newLeft = workArea_right - (this.ActualWidth) - (7 * current_DPI / 96);
                    newTop = workArea_bottom - (this.ActualHeight) - (5 * current_DPI / 96);
                }

                // Only update if position actually changed to reduce OS API calls
                if (this.Left != newLeft)
                    this.Left = newLeft;

                if (this.Top != newTop)
                    this.Top = newTop;
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 0x00000718)
            {
                // Quota exceeded - throttle updates
                Tracer.WriteLine(CdfTrace.Category.Info, "Quota exceeded during window positioning: " + ex.Message);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, "Exception in window positioning: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles WorkArea changes by rescaling the corner by starting_DPI / current_DPI. For
        /// example, a right edge of 1920 with a starting DPI of 96 and a current DPI of 144 becomes
        /// 1920 * 96 / 144 = 1280.
        /// </summary>
        private void OnScreenSizeChanged()
        {
            // Prevent re-entrant calls using Interlocked
            if (Interlocked.CompareExchange(ref _isScreenSizeChanging, 1, 0) != 0)
            {
                return;
            }

            try
            {
                workArea_right = SystemParameters.WorkArea.Right * starting_DPI / current_DPI;
                workArea_bottom = SystemParameters.WorkArea.Bottom * starting_DPI / current_DPI;
                SetWindowPosition();
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 0x00000718)
            {
                // Quota exceeded - throttle updates
                Tracer.WriteLine(CdfTrace.Category.Info, "Quota exceeded during screen size change: " + ex.Message);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, "Exception in screen size change handling: " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _isScreenSizeChanging, 0);
            }
        }

        /// <summary>
        /// Stores the new horizontal DPI before rescaling, so both the work-area corner and the
        /// margins in SetWindowPosition use it.
        /// </summary>
        private void OnDpiChanged(object sender, DpiChangedEventArgs e)
        {
            // Prevent re-entrant calls using Interlocked
            if (Interlocked.CompareExchange(ref _isDpiChanging, 1, 0) != 0)
            {
                return;
            }

            try
            {
                current_DPI = e.NewDpi.PixelsPerInchX;
                workArea_right = SystemParameters.WorkArea.Right * starting_DPI / current_DPI;
                workArea_bottom = SystemParameters.WorkArea.Bottom * starting_DPI / current_DPI;
                SetWindowPosition();
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 0x00000718)
            {
                // Quota exceeded - throttle updates
                Tracer.WriteLine(CdfTrace.Category.Info, "Quota exceeded during DPI change: " + ex.Message);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, "Exception in DPI change handling: " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _isDpiChanging, 0);
            }
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            Minimize();
        }

        /// <summary>
        /// Does not cancel the close; it only notifies subscribers, passing null for both sender
        /// and args.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            Tracer.WriteLine(CdfTrace.Category.Method, "Closing progress toast stack");
            OnClosingEvent?.Invoke(null, null);
            return;
        }

        /// <summary>
        /// Records the bottom-right corner after every move, including moves made by
        /// SetWindowPosition itself, so the anchor follows the window.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Prevent re-entrant calls using Interlocked
            if (Interlocked.CompareExchange(ref _isLocationChanging, 1, 0) != 0)
            {
                return;
            }

            try
            {
                bottom = this.Top + (this.ActualHeight);
                right = this.Left + (this.ActualWidth);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(CdfTrace.Category.Info, "Exception in window location change handling: " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _isLocationChanging, 0);
            }
        }

        // COM interface exposing the ITaskbarList methods
        [ComImport, Guid(TaskbarListInterfaceGuid),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        System.Security.SecurityCritical,
        System.Security.SuppressUnmanagedCodeSecurity]
        private interface ITaskbarList
        {
            /// <summary>
            /// Methods are declared in vtable order, as an IUnknown-based ComImport interface
            /// requires; only HrInit is called.
            /// </summary>
            void HrInit();

            void AddTab(IntPtr hwnd);

            void DeleteTab(IntPtr hwnd);

            void ActivateTab(IntPtr hwnd);

            void SetActiveAlt(IntPtr hwnd);
        }

        /// <summary>
        /// Probes the taskbar by creating the COM object for TaskbarListObjectGuid and calling
        /// HrInit, and releases any instance it creates. It returns false when creation fails or
        /// HrInit throws NotImplementedException. Any other exception from HrInit passes the inner
        /// finally, reaches the outer catch, and also gives false.
        /// </summary>
        private static bool IsTaskBarAvailable()
        {
            // Try to create an instance of the ITaskbarList
            try
            {
                var taskbarInstance = (ITaskbarList)Activator.CreateInstance(Type.GetTypeFromCLSID(
                    new Guid(TaskbarListObjectGuid)));

                // If the instance supports initialization, it means the interface is implemented
                try
                {
                    taskbarInstance.HrInit();
                }
                catch (NotImplementedException e)
                {
                    Tracer.WriteLine(CdfTrace.Category.Info, "NotImplemented exception while initialising taskbarList " +e.Message);
                    return false;
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(taskbarInstance);
                }
            }
            catch(Exception e)
            {
               Tracer.WriteLine(CdfTrace.Category.Info, "Exception occured inside IsTaskBarAvailable " + e.Message);
                return false;
            }

            return true;
        }

        // Interface and CLSID references for TaskbarList
        private const string TaskbarListInterfaceGuid = "56FDF342-FD6D-11d0-958A-006097C9A090";
        private const string TaskbarListObjectGuid = "56FDF344-FD6D-11d0-958A-006097C9A090";
    }
}
