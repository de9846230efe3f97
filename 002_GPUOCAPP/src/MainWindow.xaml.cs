/*
 * A WPF window that shows GPU clock data from the native NVGPU_DLL.dll and lets the user apply a
 * graphics overclock offset only while on AC power, with a small Warnings dialog used for
 * confirmation and power prompts. The constructor captures the XAML size and shrinks it to the
 * screen, initialises the native API, fills the labels and sets the slider range and toggle state
 * from the stored offset and the power line. A 100 ms DispatcherTimer polls the GPU about once a
 * second and, in between, sweeps an arc gauge toward the new clock and recolours it. Saving writes
 * the offset to the registry and then passes it to gpuoccontrol.exe through SetWMI, while
 * power-mode events resync both windows.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System;
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace GPUOC_APP
{
    public partial class Warnings : Window
    {
        public Warnings()
        {
            this.InitializeComponent();
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            // The static event would keep a closed dialog alive and still call into it.
            this.Closed += (sender, e) => SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }
        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// SystemEvents raises this off the UI thread, so the check is marshalled onto the dialog's
        /// Dispatcher before touching controls.
        /// </summary>
        void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (e.Mode == PowerModes.StatusChange)
                {
                    if (System.Windows.SystemParameters.PowerLineStatus == System.Windows.PowerLineStatus.Online)    //AC 狀態改變
                    {
                        // A hidden OK button marks the "plug in the power" variant built by
                        // show_ACWarning, so only that prompt closes itself once AC returns; the
                        // confirm dialog stays open.
                        if (BTN_OK.Visibility == System.Windows.Visibility.Hidden)
                        {
                            this.Close();
                        }
                    }

                }
            }));
        }
    }
    public partial class MainWindow : Window
    {
        [DllImport("NVGPU_DLL.dll")]
        public static extern int InitGPU_API();
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Pstate")]
        public static extern int Get_GPU_Pstate();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_LF")]
        public static extern int Get_GPU_LF();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_setF")]
        public static extern int Get_GPU_setF();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Volt")]
        public static extern int Get_GPU_Volt();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Temp")]
        public static extern int Get_GPU_Temp();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Graphics_Clock")]
        public static extern int Get_GPU_Graphics_Clock();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Memory_Clock")]
        public static extern int Get_GPU_Memory_Clock();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Processor_Clock")]
        public static extern int Get_GPU_Processor_Clock();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Set_GPU_OVERCLOCK")]
        public static extern int Set_GPU_OVERCLOCK(bool E_Over, int OC_GPU, int OC_M, int OC_V);
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Max_Clock")]
        public static extern void Get_GPU_Max_Clock();
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Boost_Clock")]
        public static extern int Get_GPU_Boost_Clock();
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Base_Clock")]
        public static extern int Get_GPU_Base_Clock();
        /// <summary>
        /// Read_timer_Tick calls this first and reads the graphics clock only when it returns true,
        /// so a failed refresh leaves the gauge untouched.
        /// </summary>
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_ALLInfo")]
        public static extern bool Get_GPU_ALLInfo();                            //一次讀取所有資訊

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Pstate_Freq")]
        public static extern int Get_GPU_Pstate_Freq(int LevelIndex, int modeIndex);

        /// <summary>
        /// Used as the offset currently in effect: zero puts the window in the OFF state, any other
        /// value sets the slider and selects ON.
        /// </summary>
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Overclock_range();

        /// <summary>
        /// Used as the slider maximum and added to the boost clock to get the gauge's full-scale
        /// frequency.
        /// </summary>
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_GPU_Overclock_Max")]
        public static extern int Get_GPU_Overclock_Max();

        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_Memory_range")]
        public static extern int Get_Memory_range();                            //Memory overclock 
        [DllImport("NVGPU_DLL.dll", EntryPoint = "Get_Volt_range")]
        public static extern int Get_Volt_range();                              //volt overclcok
        /// <summary>
        /// The returned pointer is read as a UTF-16 string by Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("NVGPU_DLL.dll")]
        public static extern IntPtr Get_GPU_name();

        [DllImport("NVGPU_DLL.dll")]
        public static extern void CloseGPU_API();
        /// <summary>
        /// Design-time size from XAML, kept so FitWindowSize scales from the unscaled size rather
        /// than an already shrunk one.
        /// </summary>
        private double _dbRawWidth;
        private double _dbRawHeight;
        /// <summary>
        /// Set by FitWindowSize and reused to scale each Warnings dialog the same way as the main
        /// window.
        /// </summary>
        private float rateW;
        private float rateH;

        System.Windows.Threading.DispatcherTimer Read_timer = new System.Windows.Threading.DispatcherTimer();
        int freq_new;
        int freq_old;
        /// <summary>
        /// Frequency shown by a full 254-degree sweep of Arc_freq, from -127 to 127.
        /// </summary>
        int GPUfreqfull;
        WMIEvent SetWMI;
        /// <summary>
        /// Counts timer ticks: 0 or 11 triggers a poll, which resets it to 1, and counts 2 to 10
        /// are animation steps, so polling happens every tenth tick, about once a second.
        /// </summary>
        int timer_count;
        bool updateFreqUI;
        /// <summary>
        /// Arc angle when the last poll found a new clock and the target angle for that clock; each
        /// animation step moves a tenth of their difference.
        /// </summary>
        double angle_old;
        double angle_new;
        byte r_old = 36;        //初始顏色
        byte g_old = 255;
        byte b_old = 0;
        public MainWindow()
        {
            InitializeComponent();
            // The raw size must be read before FitWindowSize runs, and rateW and rateH must exist
            // before any dialog can be scaled.
            _dbRawWidth = this.Width;
            _dbRawHeight = this.Height;
            FitWindowSize(); // 初始化完成後立刻強制縮小一次 
            // Zero means the native API started; on any other result SetWMI stays unset, the timer
            // never starts and saving stays hidden.
            if (InitGPU_API() == 0)
            {
                SetWMI = new WMIEvent();
                // Appends the GPU name to the label's existing XAML text.
                GPU_Name.Content += Marshal.PtrToStringUni(Get_GPU_name());
                GPU_base_v.Content = Get_GPU_Base_Clock().ToString();
                int boost_clock = Get_GPU_Boost_Clock();
                GPU_boost_v.Content = boost_clock.ToString();
                int oc_range = Get_GPU_Overclock_Max();
                SL_Increment.Maximum = oc_range;
                // For example a boost clock of 1500 and an overclock maximum of 200 give a
                // full-scale frequency of 1700.
                GPUfreqfull = boost_clock + oc_range;
                SL_Increment.Minimum = 0;
                freq_new = Get_GPU_Graphics_Clock();
                int oc_setValue = Get_GPU_Overclock_range();
                if (System.Windows.SystemParameters.PowerLineStatus == System.Windows.PowerLineStatus.Online)
                {
                    if (oc_setValue == 0)
                    {
                        BTN_OFF.IsChecked = true;
                        SL_Increment.Minimum = 0;
                        SL_Increment.Value = 0;
                    }
                    else
                    {
                        BTN_ON.IsChecked = true;
                        // A minimum of 1 keeps an ON setting from being saved as zero, which the
                        // code treats as OFF.
                        SL_Increment.Minimum = 1;
                        SL_Increment.Value = oc_setValue;
                    }
                    BTN_save.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // On battery the offset is shown as off and saving is hidden, whatever value
                    // is stored.
                    BTN_OFF.IsChecked = true;
                    SL_Increment.Minimum = 0;
                    SL_Increment.Value = 0;
                    BTN_save.Visibility = System.Windows.Visibility.Hidden;
                }

                // Subscribed only after the controls are set, so a power change cannot race the
                // initial state.
                SystemEvents.PowerModeChanged += OnPowerModeChanged;

                Read_timer.Interval = TimeSpan.FromMilliseconds(100);
                Read_timer.Tick += Read_timer_Tick;
                Read_timer.Start();
                
            }
            else
            {
                // Without the native API the window stays passive: no polling and nothing to save.
                BTN_save.Visibility = System.Windows.Visibility.Hidden;
                BTN_OFF.IsChecked = true;
            }
        }
        void FitWindowSize()
        {

            float screenWidth = (float)SystemParameters.PrimaryScreenWidth;
            float screenHeight = (float)SystemParameters.PrimaryScreenHeight;

            // For example a 1920-wide screen gives rateW 1 and halves the XAML width, while a
            // 3840-wide screen gives 0.5 and keeps it unchanged; the width works out to raw width
            // times screen width over 3840.
            rateW = 1920 / screenWidth;
            rateH = 1080 / screenHeight;

            this.Width = _dbRawWidth / rateW / 2;
            this.Height = _dbRawHeight / rateH / 2;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.InvalidateVisual();
        }
        private void Read_timer_Tick(object sender, EventArgs e)
        {
            // Zero covers the very first tick, so the first poll happens immediately rather than
            // after ten ticks.
            if (timer_count == 11 || timer_count == 0)
            {
                timer_count = 1;
                if (Get_GPU_ALLInfo())
                {
                    freq_new = Get_GPU_Graphics_Clock();
                    // The label holds the last shown clock, so an unchanged clock starts no
                    // animation and updateFreqUI keeps its earlier value.
                    if (Convert.ToInt16(GPU_freq_v.Content) != freq_new)
                    {
                        updateFreqUI = true;
                        Update_freq_ui(freq_new);
                        GPU_freq_v.Content = freq_new;
                    }
                }

            }else if (updateFreqUI)
            {
                if(angle_old > angle_new)        //若是原本值比新頻率值更大 要減速度
                {
                    // The step is a tenth of the total distance; from 22 to -58 each tick moves 8
                    // degrees, and the clamps keep the arc inside -127 to 127 when the target lies
                    // outside it.
                    double deg = ((angle_old - angle_new) / 10);
                    Arc_freq.EndAngle -= deg;
                    if (Arc_freq.EndAngle < -127)
                    {
                        Arc_freq.EndAngle = -127;
                    }
                }
                else
                {
                    double deg = ((angle_new - angle_old) / 10);
                    Arc_freq.EndAngle += deg;
                    if (Arc_freq.EndAngle > 127)
                    {
                        Arc_freq.EndAngle = 127;
                    }
                }
                // The ninth step would fall short of the target, so tick 10 snaps to the exact
                // angle, kept inside the same -127 to 127 span, and stops the animation before
                // the next poll.
                if(timer_count == 10)
                {
                    Arc_freq.EndAngle = Math.Max(-127, Math.Min(127, angle_new));
                    updateFreqUI = false;
                }
                Update_freq_ui_color((int)Arc_freq.EndAngle);
            }
            timer_count++;
        }
        private void Update_freq_ui(int freq)
        {
            // Starts from the arc's current angle, so a new poll mid-sweep continues from where
            // the arc is.
            angle_old = Arc_freq.EndAngle;
            Double freqPerDeg = GPUfreqfull / 254.0;
            freqPerDeg = Math.Round(freqPerDeg, 1);
            // With full scale 1700, degrees per step are 1700 / 254 = 6.69, rounded to 6.7; a
            // clock of 1000 gives 1000 / 6.7 = 149.25, rounded to 149, minus 127 = 22 degrees.
            // Clocks above full scale give angles beyond 127, which the tick handler clamps.
            angle_new =  Math.Round(freq / freqPerDeg,0) - 127; //max 負
        }
        private void Update_freq_ui_color(int EndAngle)      //顏色漸變效果 大於0等於洪色 小於0小於黃色
        {
            // Shifts the clamped -127 to 127 angle into 0 to 254, which keeps every channel below
            // within byte range.
            EndAngle = EndAngle + 127;

            byte r;
            byte g;
            byte b;
            // The lower half keeps green full and fades red out while blue rises: shifted angle 0
            // gives (42, 255, 0) and 127 gives (0, 255, 228).
            if (EndAngle < 128)
            {
                r = (byte)((127 - EndAngle) / 3);
                g = 255;
                b = (byte)Math.Max(EndAngle * 2 - 26, 0);
            }
            else
            {
                // The upper half raises red and drops green: shifted angle 254 gives (127, 2,
                // 237).
                r = (byte)(EndAngle - 127);
                g = (byte)((255 - EndAngle) * 2);
                b = (byte)(228 + EndAngle / 27);
            }
            System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(0xE0, r, g, b);
            System.Windows.Media.Brush brush = new SolidColorBrush(color);

            Arc_freq.Fill = brush;
            r_old = r;
            g_old = g;
            b_old = b;
        }
        private void BTN_Back_Click(object sender, RoutedEventArgs e)
        {
            Read_timer.Stop();
            this.Close();
        }
        /// <summary>
        /// OFF is applied at once; ON first shows a confirmation dialog whose OK button also runs
        /// this window's BTN_OK_Click, which applies the slider value.
        /// </summary>
        private void BTN_save_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.SystemParameters.PowerLineStatus == System.Windows.PowerLineStatus.Online)
            {
                if (BTN_OFF.IsChecked == true)
                {
                    GPUOC_Freq = 0;
                    SetGPUOC();
                    SetWMI.UpdateGPUOCIcon(0);
                }
                else
                {
                    var warning = new Warnings();
                    warning.Width = warning.Width / rateW / 2;
                    warning.Height = warning.Height / rateH / 2;
                    // The dialog's own handlers close it; these add the main window's reactions to
                    // the same clicks, and Cancel's is empty.
                    warning.BTN_Cancel.Click += BTN_Cancel_Click;
                    warning.BTN_OK.Click += BTN_OK_Click;
                    warning.ShowDialog();
                }
            }
            else
            {
                show_ACWarning();
            }

        }
        void show_ACWarning()
        {
            var warning = new Warnings();
            warning.Width = warning.Width / rateW / 2;
            warning.Height = warning.Height / rateH / 2;
            warning.BTN_Cancel.Click += BTN_Cancel_Click;
            // Reuses the Warnings dialog as a power prompt; hiding OK leaves Cancel only and lets
            // the dialog close itself when AC returns.
            warning.Text_tag.Text = "Please plug in the power.";
            warning.BTN_OK.Visibility = System.Windows.Visibility.Hidden;
            warning.ShowDialog();
        }
        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            // Checked again because the power can be unplugged while the confirmation dialog is
            // open.
            if (System.Windows.SystemParameters.PowerLineStatus == System.Windows.PowerLineStatus.Online)
            {
                if (BTN_OFF.IsChecked == true)
                {
                    GPUOC_Freq = 0;
                    SetGPUOC();
                    SetWMI.UpdateGPUOCIcon(0);
                }
                else
                {
                    // The value must reach the registry before SetGPUOC, which reads it back from
                    // there.
                    GPUOC_Freq = (int)SL_Increment.Value;
                    SetGPUOC();
                    SetWMI.UpdateGPUOCIcon(1);
                }
            }
            else
            {
                show_ACWarning();
            }
        }
        /// <summary>
        /// Passes the stored offset, read back through GPUOC_Freq, as the argument to
        /// gpuoccontrol.exe via SetWMI.FileExec.
        /// </summary>
        private void SetGPUOC()
        {
            SetWMI.FileExec("gpuoccontrol.exe", GPUOC_Freq.ToString());
        }
        public int GPUOC_Freq
        {
            get
            {
                // Stored as a string, with "0" returned when the value is absent.
                String keys = Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC_Freq", "0").ToString();
                // Convert.ToInt16 throws for text that is not a number or lies outside the Int16
                // range.
                return Convert.ToInt16(keys);
            }
            set { Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC_Freq", value.ToString()); }
        }

        /// <summary>
        /// Empty on purpose in effect: cancelling only closes the dialog, which its own handler
        /// does.
        /// </summary>
        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Marshalled to the UI thread because SystemEvents raises power events on another thread.
        /// </summary>
        void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>  
            {
                if (e.Mode == PowerModes.StatusChange)
                {
                    if (System.Windows.SystemParameters.PowerLineStatus == System.Windows.PowerLineStatus.Online)    //AC 狀態改變
                    {
                        BTN_save.Visibility = System.Windows.Visibility.Visible;
                        // Value is set before Minimum, so a stored nonzero offset is not first
                        // raised to the old minimum; zero then falls back to the OFF state.
                        SL_Increment.Value = Get_GPU_Overclock_range();
                        if (SL_Increment.Value == 0)
                        {
                            BTN_OFF.IsChecked = true;
                            SL_Increment.Value = 0;
                            SL_Increment.Minimum = 0;
                        }
                        else
                        {
                            BTN_ON.IsChecked = true;
                            SL_Increment.Minimum = 1;
                        }
                    }
                    else
                    {
                        BTN_save.Visibility = System.Windows.Visibility.Hidden;
                        BTN_OFF.IsChecked = true;
                        SL_Increment.Minimum = 0;
                        SL_Increment.Value = 0;
                    }
                }
            }));

        }
        /// <summary>
        /// Runs after a toggle click: on battery, choosing ON is reverted to OFF and the power
        /// prompt is shown.
        /// </summary>
        private void Update_ACstatus()
        {
            if (System.Windows.SystemParameters.PowerLineStatus != System.Windows.PowerLineStatus.Online)
            {
                if (BTN_ON.IsChecked == true)
                {
                    BTN_OFF.IsChecked = true;
                    show_ACWarning();
                }
            }
        }
        private void BTN_OFF_Click(object sender, RoutedEventArgs e)
        {
            if (BTN_OFF.IsChecked == true)
            {
                // Allowing zero lets the slider return to the OFF value.
                SL_Increment.Minimum = 0;
                Update_ACstatus();
            }
        }
        private void BTN_ON_Click(object sender, RoutedEventArgs e)
        {
            if (BTN_ON.IsChecked == true)
            {
                // WPF coerces the slider value up to the new minimum, so switching ON from 0 moves
                // the slider to 1.
                SL_Increment.Minimum = 1;
                Update_ACstatus();
            }
        }

        private void TaskBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless window by its task bar area; DragMove needs the
            // left button held, which this event ensures.
            this.DragMove();

        }
    }
}
