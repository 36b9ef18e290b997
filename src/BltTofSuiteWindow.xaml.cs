/*
 * Runs the main window that gathers connection settings for a ToF device API wrapper, keeps them
 * in user settings between runs and opens tool windows that all share one BltTofApiExt instance.
 * Text boxes and combo boxes feed a Config value through their change handlers. A connection
 * monitor thread watches the connect_ flag set by the Connect button, calls open() with that
 * Config and later close(), and sends control updates back through the dispatcher. A second thread
 * pings the entered control and device addresses about once a second and colours those boxes, and
 * API info events are queued from any thread and drained into the log pane by a 250 ms dispatcher
 * timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Threading;
using Blt_Tof_Api_Ext;
using Blt_Tof_Suite.Properties;
using System.Windows.Threading;
using System.Reflection;
using System.Timers;
using System.Net;
using System.Net.NetworkInformation;
using System.IO.Ports;
using Blt_Tof_Suite;



namespace Blt_Tof_Suite
{
    /// <summary>
    /// Interaction logic for BltTofSuiteWindow.xaml
    /// </summary>
	
    public partial class BltTofSuiteWindow : Window
    {
		
        /// <summary>
        /// Device types offered in the device combo. Loaded keeps a supported DeviceType only when
        /// its integer value is defined here. The version dialogs and setProgramMode convert
        /// between this enum and DeviceType through int casts, so each value listed here must mean
        /// the same device in DeviceType.
        /// </summary>
        enum PublicDeviceType {
            BtaEthLibDevice    = 2228224,
            BtaP100LibDevice   = 2228225,
            BtaUvcLibDevice    = 2228226,
            Argos3dP100        = 41924,
            Argos3dP310        = 39846,
            Argos3dP320        = 45856,
            Argos3dP510        = 20530,
            SentisTofM100      = 43457,
            TimUp19kS3Spartan6 = 5035,
            TimUp19kS3Eth      = 31068,
            TimUpOPT8140       = 23083
        }
            
        /// <summary>
        /// Each name is also the library file name that Loaded probes with LoadLibrary, and each
        /// value indexes libLoadable_. The values run 0 to 7 without gaps, which is what lets the
        /// array be sized by the name count and indexed by a plain cast.
        /// </summary>
        enum Libs {
            BltTofVisualizer = 0,
            BltTofModel3d,
            BltTofObserver,
            BltTofDownloader,
            BltTofLogger,
            BltTofTester,
            SecurityZoneDemo,
            PresentationSwitch
        }

	    /// <summary>
	    /// The single API object shared by this window, the connection monitor thread and every
	    /// tool window; tools receive it through WindowConfig or through their constructors.
	    /// </summary>
	    BltTofApiExt bltTofApiExt_;
        /// <summary>
        /// Open WinForms tools. formClosed removes each one as it closes, and when this list and
        /// windows_ are both empty the main window closes itself.
        /// </summary>
        List<System.Windows.Forms.Form> forms_;
        /// <summary>
        /// Open WPF tool windows, tracked the same way as forms_ but through windowClosed.
        /// </summary>
        List<Window> windows_;
        DispatcherTimer timerLog_;
        /// <summary>
        /// Background loop that turns changes of connect_ into open() and close() calls; started at
        /// the end of Loaded and aborted in the Closing handler.
        /// </summary>
        Thread connectionMonitorThread_;
        /// <summary>
        /// Background loop that pings the two target addresses below; started in Loaded and aborted
        /// on closing.
        /// </summary>
        Thread pingerThread_;
        private IPAddress udpControlOutAddrToPing_;
        private IPAddress tcpDeviceAddrToPing_;
        /// <summary>
        /// Requested connection state. The Connect button toggles it, the command line or saved
        /// settings can set it, and the monitor clears it on a failed open outside demo mode. The
        /// closing handler also clears it. The monitor thread polls it every 50 ms and acts on each
        /// change.
        /// </summary>
        bool connect_;
        /// <summary>
        /// Current mode. setProgramMode writes it and the closing handler saves it. The monitor
        /// thread reads it to decide whether a failed open shows a dialog and whether the open is
        /// retried.
        /// </summary>
        ProgramMode programMode_;
        /// <summary>
        /// Connection parameters assembled field by field by the change handlers and handed whole
        /// to open(). A handler that fails to parse its text leaves its field at the last good
        /// value.
        /// </summary>
        BltTofApiExt.Config config_;

        
        /// <summary>
        /// Win32 import used only by checkLibrary to test whether a library loads; a zero handle
        /// means the load failed.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);


        /// <summary>
        /// One flag per Libs entry. All are false until Loaded probes each library, and
        /// setProgramMode reads them to decide which tool menu items to show.
        /// </summary>
        bool[] libLoadable_ = new bool[Enum.GetNames(typeof(Libs)).Length];

        /// <summary>
        /// Log entries produced on API threads or the monitor thread. Access is guarded by locking
        /// the queue itself, and timerLog_Tick empties it on the UI thread.
        /// </summary>
        Queue<string> bltTofApiInfoEvents_ = new Queue<string>();
        /// <summary>
        /// Ping instance used only from the pinger thread, which sends one request at a time.
        /// </summary>
        Ping pinger_ = new Ping();

        /// <summary>
        /// Builds the window. Every setting field and menu item starts collapsed until Loaded
        /// decides what the mode and the probed libraries allow. It creates the tool lists and the
        /// API object, subscribes to the API's info and connection mode events, and appends the API
        /// library's version to the title.
        /// </summary>
        public BltTofSuiteWindow()

        {
            try
            {
                // A failure here is only reported in a message box; construction carries on with
                // the lines below.
                InitializeComponent();
            }
            catch
            {
                MessageBox.Show("InitializeComponent() failed. please clear application settings in user folder");
            }

            lbUdpDataIpAddr.Visibility = Visibility.Collapsed;
            tbUdpDataIpAddr.Visibility = Visibility.Collapsed;
            lbUdpDataPort.Visibility = Visibility.Collapsed;
            tbUdpDataPort.Visibility = Visibility.Collapsed;
            lbUdpControlOutIpAddr.Visibility = Visibility.Collapsed;
            tbUdpControlOutIpAddr.Visibility = Visibility.Collapsed;
            lbUdpControlOutPort.Visibility = Visibility.Collapsed;
            tbUdpControlOutPort.Visibility = Visibility.Collapsed;
            lbUdpControlInIpAddr.Visibility = Visibility.Collapsed;
            tbUdpControlInIpAddr.Visibility = Visibility.Collapsed;
            lbUdpControlInPort.Visibility = Visibility.Collapsed;
            tbUdpControlInPort.Visibility = Visibility.Collapsed;
            lbDeviceIpAddr.Visibility = Visibility.Collapsed;
            tbTcpDeviceIpAddr.Visibility = Visibility.Collapsed;
            lbTcpDataPort.Visibility = Visibility.Collapsed;
            tbTcpDataPort.Visibility = Visibility.Collapsed;
            lbControlPort.Visibility = Visibility.Collapsed;
            tbTcpControlPort.Visibility = Visibility.Collapsed;
            lbControlNofTriesPerTask.Visibility = Visibility.Collapsed;
            tbConnectionAttemptsPerTask.Visibility = Visibility.Collapsed;
            lbUartPortName.Visibility = Visibility.Collapsed;
            comboUartPortName.Visibility = Visibility.Collapsed;
            lbUartBaudRate.Visibility = Visibility.Collapsed;
            tbUartBaudRate.Visibility = Visibility.Collapsed;
            lbUartDataBits.Visibility = Visibility.Collapsed;
            tbUartDataBits.Visibility = Visibility.Collapsed;
            lbUartStopBits.Visibility = Visibility.Collapsed;
            comboUartStopBits.Visibility = Visibility.Collapsed;
            lbUartParity.Visibility = Visibility.Collapsed;
            comboUartParity.Visibility = Visibility.Collapsed;
            lbUartTransmitterAddress.Visibility = Visibility.Collapsed;
            tbUartTransmitterAddress.Visibility = Visibility.Collapsed;
            lbUartReceiverAddress.Visibility = Visibility.Collapsed;
            tbUartReceiverAddress.Visibility = Visibility.Collapsed;
            lbFrameQueueLength.Visibility = Visibility.Collapsed;
            tbFrameQueueLength.Visibility = Visibility.Collapsed;
            lbFrameQueueMode.Visibility = Visibility.Collapsed;
            comboFrameQueueMode.Visibility = Visibility.Collapsed;
            lbSerialNumber.Visibility = Visibility.Collapsed;
            tbSerialNumber.Visibility = Visibility.Collapsed;
            lbCalibFileName.Visibility = Visibility.Collapsed;
            tbCalibFileName.Visibility = Visibility.Collapsed;
            lbFrameMode.Visibility = Visibility.Collapsed;
            comboFrameMode.Visibility = Visibility.Collapsed;
            lbVerbosity.Visibility = Visibility.Collapsed;
            tbVerbosity.Visibility = Visibility.Collapsed;
            itemShowVisualizer.Visibility = Visibility.Collapsed;
            itemShowModel3d.Visibility = Visibility.Collapsed;
            itemShowObserver.Visibility = Visibility.Collapsed;
            itemShowDownloader.Visibility = Visibility.Collapsed;
            itemShowLogger.Visibility = Visibility.Collapsed;
            itemShowTester.Visibility = Visibility.Collapsed;
            itemUtilities.Visibility = Visibility.Collapsed;
            itemShowSecurityZone.Visibility = Visibility.Collapsed;
            itemShowPresentationSwitch.Visibility = Visibility.Collapsed;
            itemDemos.Visibility = Visibility.Collapsed;
            

        
            // The log group stays hidden until Loaded has run through its setup without an
            // exception.
            groupLog.Visibility = Visibility.Collapsed;

            forms_  = new List<System.Windows.Forms.Form>();
            windows_= new List<Window>();
            bltTofApiExt_ = new BltTofApiExt();
            // Subscribed before any thread starts, so early API messages already reach the log
            // queue. The closing handler removes both handlers again.
            bltTofApiExt_.infoEvent += infoEventReceiver; 
            bltTofApiExt_.connectionModeChangedEvent += connectionModeChangedEvent;


            try
			{
                Assembly assembly = Assembly.LoadFrom("BltTofApi.dll");
	       
                this.Title += " V" + assembly.GetName().Version.ToString(3);
            }
            catch
            {
                this.Title += " VX.X.X";
            }

		
            

           
            
        }

        /// <summary>
        /// Runs once the window is loaded. It restores settings into the controls, applies
        /// command-line overrides and pushes every value into config_ and the API object. It then
        /// probes optional tool libraries and starts both worker threads and the log timer. An
        /// exception ends the whole sequence and is shown in a dialog, so no step after the failing
        /// one runs, including the threads and the timer.
        /// </summary>
        private void bltTofSuite_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                // Settings are kept per application version. When the executable's version differs
                // from the one recorded, Upgrade copies the previous version's values across.
                // Recording the new version afterwards makes the upgrade happen once per version.
                if (Settings.Default.ApplicationVersion != assembly.GetName().Version.ToString())
                {
                    Settings.Default.Upgrade();

                    Settings.Default.ApplicationVersion = assembly.GetName().Version.ToString();
                }

                // Load the application settings
                Width = Settings.Default.mainSize.Width;
                Height = Settings.Default.mainSize.Height;
                Left = Settings.Default.mainPos.X;
                Top = Settings.Default.mainPos.Y;

                // Configure the connection mode items
                comboConnectionMode.Items.Clear();

                // The items are the enum names, so comboConnectionMode_SelectionChanged can turn
                // SelectedItem.ToString() back into the value with Enum.Parse.
                foreach (string connectionMode in Enum.GetNames(typeof(BltTofApiExt.ConnectionMode)))
                {
                    comboConnectionMode.Items.Add(connectionMode);
                }

                // Selecting by name works only if the saved string equals one of the items; an
                // unknown name leaves nothing selected.
                comboConnectionMode.SelectedItem = Settings.Default.connectionMode;

                // Configure the device items
                comboDevice.Items.Clear();

                foreach (DeviceType deviceType in bltTofApiExt_.getSupportedDeviceTypes())
                {
                    // The int cast lets the DeviceType value be tested against PublicDeviceType.
                    // Supported types that are not listed there never appear in the combo.
                    if (Enum.IsDefined(typeof(PublicDeviceType), (int) deviceType))
                    {
                        comboDevice.Items.Add(deviceType.ToString());
                    }
                }

                // An empty combo means no supported device type passed the filter above. The
                // warning treats that as plugins that could not be loaded.
                if (comboDevice.Items.IsEmpty)
                {
                    System.Windows.MessageBox.Show("No BtaXXXLib plugin could be loaded." + Environment.NewLine +
                                                   "You might need to install C++ redistributable.", "Error loading libraries",
                                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                comboDevice.SelectedItem = Settings.Default.deviceType;

                
                // Set UDP mode
                tbUdpDataIpAddr.Text = Settings.Default.udpDataIpAddr;
                tbUdpDataPort.Text = Settings.Default.udpDataPort;
                tbUdpControlOutIpAddr.Text = Settings.Default.udpControlOutIpAddr;
                tbUdpControlOutPort.Text = Settings.Default.udpControlOutPort;
                tbUdpControlInIpAddr.Text = Settings.Default.udpControlInIpAddr;
                tbUdpControlInPort.Text = Settings.Default.udpControlInPort;

                // Set TCP mode
                tbTcpDataPort.Text = Settings.Default.tcpDataPort;
                tbTcpDeviceIpAddr.Text = Settings.Default.deviceIpAddr;
                tbTcpControlPort.Text = Settings.Default.tcpControlPort;
                tbConnectionAttemptsPerTask.Text = Settings.Default.controlNofTriesPerTask;

                // Set UART mode
                comboUartPortName_DropDownOpened(null, null);
                // The port list was rebuilt just above from the ports present right now, so the
                // saved index refers to that list. If ports have been added or removed since the
                // index was saved, a different port or none ends up selected.
                comboUartPortName.SelectedIndex = Settings.Default.uartPortName;
                tbUartBaudRate.Text = Settings.Default.uartBaudRate;
                tbUartDataBits.Text = Settings.Default.uartDataBits;
                // Items are added in the order One, Two, OnePointFive, and
                // comboUartStopBits_SelectionChanged relies on that order when it adds 1 to the
                // index.
                comboUartStopBits.Items.Add(StopBits.One.ToString());
                comboUartStopBits.Items.Add(StopBits.Two.ToString());
                comboUartStopBits.Items.Add(StopBits.OnePointFive.ToString());
                comboUartStopBits.SelectedIndex = Settings.Default.uartStopBits;
                // The item order None, Odd, Even, Mark, Space equals the Parity enum values 0 to
                // 4, so comboUartParity_SelectionChanged casts the index directly.
                comboUartParity.Items.Add(Parity.None.ToString());
                comboUartParity.Items.Add(Parity.Odd.ToString());
                comboUartParity.Items.Add(Parity.Even.ToString());
                comboUartParity.Items.Add(Parity.Mark.ToString());
                comboUartParity.Items.Add(Parity.Space.ToString());
                comboUartParity.SelectedIndex = Settings.Default.uartParity;
                tbUartTransmitterAddress.Text = Settings.Default.uartTransmitterAddress;
                tbUartReceiverAddress.Text = Settings.Default.uartReceiverAddress;

                // Set queue modes
                comboFrameQueueMode.Items.Clear();

                // Enum.GetNames lists names in order of their values. SelectedIndex therefore
                // equals the QueueMode value only while those values run 0, 1, 2 and so on without
                // gaps. Both the change handler and the frameQueueMode= argument rely on this.
                foreach (string queueMode in Enum.GetNames(typeof(QueueMode)))
                {
                    comboFrameQueueMode.Items.Add(queueMode);
                }

                comboFrameQueueMode.SelectedIndex = Settings.Default.frameQueueMode;
                tbFrameQueueLength.Text = Settings.Default.frameQueueLength;

                // Set image acquisition
                tbSerialNumber.Text = Settings.Default.serialNumber;
                tbCalibFileName.Text = Settings.Default.calibFileName;

                // Set the frame modes
                comboFrameMode.Items.Clear();

                foreach (string frameMode in Enum.GetNames(typeof(FrameMode)))
                {
                   comboFrameMode.Items.Add(frameMode);
                }

                comboFrameMode.SelectedIndex = Settings.Default.frameMode;

                // Set the plugin verbosity
                tbVerbosity.Text = Settings.Default.verbosity;


                // Set by -novisualizer, which skips opening the default visualizer further down.
                bool novis = false;
                programMode_ = (ProgramMode) Settings.Default.programMode;

                // checking program arguments
                string[] args = Environment.GetCommandLineArgs();
                // The first element is the executable path, which matches no pattern. Each
                // argument is tested against every pattern in turn, and matched prefixes are
                // stripped from a before later tests run. Later arguments win, so "-demo -expert"
                // ends in expert mode. Enum.Parse throws on an unknown name, which jumps to the
                // catch at the end and skips the rest of loading.
                foreach (string arg in args)
                {
                    string a = arg;

                    if (a == "-expert")
                    {
                        programMode_ = ProgramMode.ExpertMode;
                    } 
                    else if (a == "-demo")
                    {
                        programMode_ = ProgramMode.DemoMode;
                    }

                    // Presentation and model3d windows open right here, using the mode known at
                    // this point. A -expert or -demo placed after them on the command line does
                    // not reach them. Any text after the switch, such as
                    // "(windowPosX=40,windowPosY=0)", goes to parseWindowParameters.
                    if (a.StartsWith("-presentation1"))
                    {
                        a = a.Substring("-presentation1".Length);
                        WindowConfig windowConfig = new WindowConfig();
                        windowConfig.bltTofApiExt = bltTofApiExt_;
                        windowConfig.programMode = programMode_;
                        parseWindowParameters(a, ref windowConfig);
                        showPresentation1(windowConfig);
                    }

                    if (a.StartsWith("-presentation2"))
                    {
                        a = a.Substring("-presentation2".Length);
                        WindowConfig windowConfig = new WindowConfig();
                        windowConfig.bltTofApiExt = bltTofApiExt_;
                        windowConfig.programMode = programMode_;
                        parseWindowParameters(a, ref windowConfig);
                        showPresentation2(windowConfig);
                    }

                    if (a.StartsWith("-model3d"))
                    {
                        a = a.Substring("-model3d".Length);
                        WindowConfig windowConfig = new WindowConfig();
                        windowConfig.bltTofApiExt = bltTofApiExt_;
                        windowConfig.programMode = programMode_;
                        parseWindowParameters(a, ref windowConfig);
                        showModel3d(windowConfig);
                    }

                    if (a == "-novisualizer")
                    {
                        novis = true;
                    }

                    if (a == "-connect")
                    {
                        connect_ = true;
                    }

                    if (a == "-minimized")
                    {
                        WindowState = WindowState.Minimized;
                    }

                    // Each key=value argument replaces the restored text or selection. The change
                    // handlers run further down and carry the new values into config_.
                    if (a.StartsWith("connectionMode="))
                    {
                        a = a.Substring("connectionMode=".Length);
                        comboConnectionMode.SelectedItem = Enum.Parse(typeof(BltTofApiExt.ConnectionMode), a).ToString();
                    }
                    if (a.StartsWith("device="))
                    {
                        a = a.Substring("device=".Length);
                        comboDevice.SelectedItem = Enum.Parse(typeof(DeviceType), a).ToString();
                    }
                    if (a.StartsWith("udpDataIp="))
                    {
                        a = a.Substring("udpDataIp=".Length);
                        tbUdpDataIpAddr.Text = a;
                    }
                    if (a.StartsWith("udpDataPort="))
                    {
                        a = a.Substring("udpDataPort=".Length);
                        tbUdpDataPort.Text = a;
                    }
                    if (a.StartsWith("udpControlOutIp="))
                    {
                        a = a.Substring("udpControlOutIp=".Length);
                        tbUdpControlOutIpAddr.Text = a;
                    }
                    if (a.StartsWith("udpControlOutPort="))
                    {
                        a = a.Substring("udpControlOutPort=".Length);
                        tbUdpControlOutPort.Text = a;
                    }
                    if (a.StartsWith("udpControlInIp="))
                    {
                        a = a.Substring("udpControlInIp=".Length);
                        tbUdpControlInIpAddr.Text = a;
                    }
                    if (a.StartsWith("udpControlInPort="))
                    {
                        a = a.Substring("udpControlInPort=".Length);
                        tbUdpControlInPort.Text = a;
                    }
                    if (a.StartsWith("tcpDeviceIp="))
                    {
                        a = a.Substring("tcpDeviceIp=".Length);
                        tbTcpDeviceIpAddr.Text = a;
                    }
                    if (a.StartsWith("tcpDataPort="))
                    {
                        a = a.Substring("tcpDataPort=".Length);
                        tbTcpDataPort.Text = a;
                    }
                    if (a.StartsWith("tcpControlPort="))
                    {
                        a = a.Substring("tcpControlPort=".Length);
                        tbTcpControlPort.Text = a;
                    }
                    if (a.StartsWith("frameQueueLength="))
                    {
                        a = a.Substring("frameQueueLength=".Length);
                        tbFrameQueueLength.Text = a;
                    }
                    if (a.StartsWith("frameQueueMode="))
                    {
                        a = a.Substring("frameQueueMode=".Length);
                        // The parsed enum value is used as an item index, which is correct only
                        // under the ordering rule noted where the queue mode items are added.
                        comboFrameQueueMode.SelectedIndex = (int)Enum.Parse(typeof(QueueMode), a);
                    }
                    if (a.StartsWith("serialNumber="))
                    {
                        a = a.Substring("serialNumber=".Length);
                        tbSerialNumber.Text = a;
                    }
                    if (a.StartsWith("calibFileName="))
                    {
                        a = a.Substring("calibFileName=".Length);
                        tbCalibFileName.Text = a;
                    }
                    if (a.StartsWith("frameMode="))
                    {
                        a = a.Substring("frameMode=".Length);
                        comboFrameMode.SelectedIndex = (int)Enum.Parse(typeof(FrameMode), a);
                    }
                    if (a.StartsWith("verbosity="))
                    {
                        a = a.Substring("verbosity=".Length);
                        tbVerbosity.Text = a;
                    }
                    if (a.StartsWith("connectionAttempts="))
                    {
                        a = a.Substring("connectionAttempts=".Length);
                        tbConnectionAttemptsPerTask.Text = a;
                    }




                    
                }

                // Applies visibility for the chosen mode. libLoadable_ is still all false at this
                // point, so the tool menu items are set again further down, after probing.
                setProgramMode(programMode_);

                // Each handler reads its own control and ignores sender and e. Calling them
                // directly copies every restored value into config_ or the API object even where
                // setting the text raised no change event. comboDevice_SelectionChanged also
                // reruns setProgramMode. The two address handlers set the ping targets, which has
                // to happen before the pinger thread starts.
                comboConnectionMode_SelectionChanged(null, null);
                comboDevice_SelectionChanged(null, null);
                tbUdpDataIpAddr_TextChanged(null, null);
                tbUdpDataPort_TextChanged(null, null);
                tbUdpControlOutIpAddr_TextChanged(null, null);
                tbUdpControlOutPort_TextChanged(null, null);
                tbUdpControlInIpAddr_TextChanged(null, null);
                tbUdpControlInPort_TextChanged(null, null);
                tbTcpDataPort_TextChanged(null, null);
                tbDeviceIpAddr_TextChanged(null, null);
                tbControlPort_TextChanged(null, null);
                tbControlNofTriesPerTask_TextChanged(null, null);
                comboFrameQueueMode_SelectionChanged(null, null);
                tbFrameQueueLength_TextChanged(null, null);
                tbSerialNumber_TextChanged(null, null);
                tbCalibFileName_TextChanged(null, null);
                comboFrameMode_SelectionChanged(null, null);
                tbVerbosity_TextChanged(null, null);

                // A session that was connected at the last closing is reconnected once. The
                // monitor thread acts on connect_ as soon as it starts, and the closing handler
                // writes the flag again from connect_.
                if (Settings.Default.connected )
                {
                    connect_ = true;
                    Settings.Default.connected = false;     // prevent connecting at every startup
                    Settings.Default.Save();
                }

                // Opens one visualizer unless -novisualizer was given. Like any tool, closing it
                // can close the main window once no tool is left open.
                if (!novis)
                {
                    WindowConfig windowConfig = new WindowConfig();
                    windowConfig.bltTofApiExt = bltTofApiExt_;
                    windowConfig.programMode = programMode_;
                    showVisualizer(windowConfig);
                }

                // Probes each optional tool library by its enum name. LoadLibrary appends ".dll"
                // to a name without an extension, so the BltTofLogger entry looks for
                // BltTofLogger.dll.
                foreach (int i in Enum.GetValues(typeof(Libs)))
                {
                    libLoadable_[i] = checkLibrary(((Libs)i).ToString());
                }

                
                // The Utilities and Demos submenus are shown only when at least one of their
                // entries is. Visualizer, Model3d and Observer are made visible only here;
                // setProgramMode never changes them.
                bool showUtils      = false;
                bool showDemos      = false;


                if (libLoadable_[(int)Libs.BltTofVisualizer])
                {
                    itemShowVisualizer.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofModel3d])
                {
                    itemShowModel3d.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofObserver])
                {
                    itemShowObserver.Visibility = Visibility.Visible;
                }
                if (libLoadable_[(int)Libs.BltTofLogger])
                {
                    showUtils = true;
                    itemShowLogger.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofDownloader])
                {
                    showUtils = true;
                    itemShowDownloader.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofTester])
                {
                    showUtils = true;
                    itemShowTester.Visibility = Visibility.Visible;
                }

                if (showUtils)
                {
                    itemUtilities.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.SecurityZoneDemo])
                {
                    showDemos = true;
                    itemShowSecurityZone.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.PresentationSwitch])
                {
                    showDemos = true;
                    itemShowPresentationSwitch.Visibility = Visibility.Visible;
                }

                if (showDemos)
                {
                    itemDemos.Visibility = Visibility.Visible;
                }
				
                groupLog.Visibility = Visibility.Visible;

                // Both threads are foreground threads by default, so the process keeps running
                // until the closing handler aborts them.
                connectionMonitorThread_ = new Thread(connectionMonitorRunFunction);
				connectionMonitorThread_.Start();

                pingerThread_ = new Thread(pingerRunFunction);
				pingerThread_.Start();

                // Drains the info event queue into the log four times a second on the UI thread.
                timerLog_ = new DispatcherTimer();
                timerLog_.Tick    += new EventHandler(timerLog_Tick);
                timerLog_.Interval = new TimeSpan(0, 0, 0, 0, 250);
                timerLog_.Start();

                // firstStart stays true until a closing writes false, so the About box appears on
                // every start until then.
                if (Settings.Default.firstStart)
                {
                   itemShowAbout_Click(null, null);
                }
				
               
            }
            catch (Exception ex)
            {
                // Only the exception message and one level of inner message are shown; deeper
                // causes are left out.
                string msg = ex.Message;

                if (ex.InnerException != null)
                {
                    msg += Environment.NewLine + ex.InnerException.Message;
                }

                MessageBox.Show(msg, "BltTofSuite error while loading", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Fills windowConfig from text such as "(windowPosX=40,openGlPosX=0.5)". One leading "("
        /// and one trailing ")" are removed, the rest is split on commas, and each part is matched
        /// by key prefix. Unknown keys and an empty string match nothing and change nothing.
        /// TryParse writes 0 on failure, so a malformed value resets its field to zero. Float
        /// values use the current culture's number format, and no value can contain a comma.
        /// </summary>
        void parseWindowParameters(string args, ref WindowConfig windowConfig)
        {
            if (args.StartsWith("("))
            {
                args = args.Substring(1);
            }

            if (args.EndsWith(")"))
            {
                args = args.Substring(0, args.Length - 1);
            }

            string[] parameters = args.Split(',');

            foreach (string param in parameters)
            {
                string p = param;

                if (p.StartsWith("windowState="))
                {
                    p = p.Substring("windowState=".Length);
                    Int32.TryParse(p, out windowConfig.windowState);
                }
                else if (p.StartsWith("windowPosX="))
                {
                    p = p.Substring("windowPosX=".Length);
                    Int32.TryParse(p, out windowConfig.windowPosX);
                }
                else if (p.StartsWith("windowPosY="))
                {
                    p = p.Substring("windowPosY=".Length);
                    Int32.TryParse(p, out windowConfig.windowPosY);
                }
                else if (p.StartsWith("openGlPosX="))
                {
                    p = p.Substring("openGlPosX=".Length);
                    Single.TryParse(p, out windowConfig.openGlPosX);
                }
                else if (p.StartsWith("openGlPosY="))
                {
                    p = p.Substring("openGlPosY=".Length);
                    Single.TryParse(p, out windowConfig.openGlPosY);
                }
                else if (p.StartsWith("openGlPosZ="))
                {
                    p = p.Substring("openGlPosZ=".Length);
                    Single.TryParse(p, out windowConfig.openGlPosZ);
                }
                else if (p.StartsWith("openGlAngleX="))
                {
                    p = p.Substring("openGlAngleX=".Length);
                    Single.TryParse(p, out windowConfig.openGlAngleX);
                }
                else if (p.StartsWith("openGlAngleY="))
                {
                    p = p.Substring("openGlAngleY=".Length);
                    Single.TryParse(p, out windowConfig.openGlAngleY);
                }
            }
        }

        /// <summary>
        /// Recomputes which menu items and setting fields are visible for the given mode, records
        /// the mode in programMode_ and forwards it to every open WinForms tool. It runs at
        /// startup, on each mode menu click and on each device selection, because one branch reads
        /// the selected device type.
        /// </summary>
        void setProgramMode(ProgramMode programMode)
        {
            // All three mode items are shown first; each branch then hides the item for the mode
            // being applied, so only the other two can be chosen.
            itemSimpleMode.Visibility = Visibility.Visible;
            itemDemoMode.Visibility = Visibility.Visible;
            itemExpertMode.Visibility = Visibility.Visible;

            // Demo mode hides the log row and every utility and demo entry, whatever libLoadable_
            // says.
            if (programMode == ProgramMode.DemoMode)
            {
                rowDefinitionLogGrid.Height = new GridLength(0);
                itemShowModel3d.Header = "Model3d (point cloud)";
                itemShowLogger.Visibility = Visibility.Collapsed;
                itemShowDownloader.Visibility = Visibility.Collapsed;
                itemShowTester.Visibility = Visibility.Collapsed;
                itemUtilities.Visibility = Visibility.Collapsed;
                itemShowSecurityZone.Visibility = Visibility.Collapsed;
                itemShowPresentationSwitch.Visibility = Visibility.Collapsed;
                itemDemos.Visibility = Visibility.Collapsed;
                lbControlNofTriesPerTask.Visibility = Visibility.Collapsed;
                tbConnectionAttemptsPerTask.Visibility = Visibility.Collapsed;
                lbFrameQueueLength.Visibility = Visibility.Collapsed;
                tbFrameQueueLength.Visibility = Visibility.Collapsed;
                lbFrameQueueMode.Visibility = Visibility.Collapsed;
                comboFrameQueueMode.Visibility = Visibility.Collapsed;
                itemDemoMode.Visibility = Visibility.Collapsed;
            }
            else if (programMode == ProgramMode.SimpleMode)
            {
                // Simple mode also hides the log row, but like expert mode it shows the utility
                // and demo entries whose libraries loaded. Entries whose library did not load are
                // left as they were, not collapsed.
                bool showUtils = false;
                bool showDemos = false;

                rowDefinitionLogGrid.Height = new GridLength(0);
                itemShowModel3d.Header = "Model3d (point cloud)";

                if (libLoadable_[(int)Libs.BltTofLogger])
                {
                    showUtils = true;
                    itemShowLogger.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofDownloader])
                {
                    showUtils = true;
                    itemShowDownloader.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofTester])
                {
                    showUtils = true;
                    itemShowTester.Visibility = Visibility.Visible;

                }

                if (showUtils)
                {
                    itemUtilities.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.SecurityZoneDemo])
                {
                    showDemos = true;
                    itemShowSecurityZone.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.PresentationSwitch])
                {
                    showDemos = true;
                    itemShowPresentationSwitch.Visibility = Visibility.Visible;
                }

                if (showDemos)
                {
                    itemDemos.Visibility = Visibility.Visible;
                }

                lbControlNofTriesPerTask.Visibility = Visibility.Collapsed;
                tbConnectionAttemptsPerTask.Visibility = Visibility.Collapsed;
                lbFrameQueueLength.Visibility = Visibility.Collapsed;
                tbFrameQueueLength.Visibility = Visibility.Collapsed;
                lbFrameQueueMode.Visibility = Visibility.Collapsed;
                comboFrameQueueMode.Visibility = Visibility.Collapsed;
                itemSimpleMode.Visibility = Visibility.Collapsed;
            }
            else if (programMode == ProgramMode.ExpertMode)
            {
                bool showUtils = false;
                bool showDemos = false;
                // A star height gives the log row the remaining space; the height of 0 used in the
                // other modes hides it.
                rowDefinitionLogGrid.Height = new GridLength(1, GridUnitType.Star);
                itemShowModel3d.Header = "Model3d";

                if (libLoadable_[(int)Libs.BltTofLogger])
                {
                    showUtils = true;
                    itemShowLogger.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofDownloader])
                {
                    showUtils = true;
                    itemShowDownloader.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.BltTofTester])
                {
                    showUtils = true;
                    itemShowTester.Visibility = Visibility.Visible;
                }

                if (showUtils)
                {
                    itemUtilities.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.SecurityZoneDemo])
                {
                    showDemos = true;
                    itemShowSecurityZone.Visibility = Visibility.Visible;
                }

                if (libLoadable_[(int)Libs.PresentationSwitch])
                {
                    showDemos = true;
                    itemShowPresentationSwitch.Visibility = Visibility.Visible;
                }

                if (showDemos)
                {
                    itemDemos.Visibility = Visibility.Visible;
                }

                
                lbControlNofTriesPerTask.Visibility = Visibility.Visible;
                tbConnectionAttemptsPerTask.Visibility = Visibility.Visible;
                lbFrameQueueLength.Visibility = Visibility.Visible;
                tbFrameQueueLength.Visibility = Visibility.Visible;
                lbFrameQueueMode.Visibility = Visibility.Visible;
                comboFrameQueueMode.Visibility = Visibility.Visible;
                itemExpertMode.Visibility = Visibility.Collapsed;
            }

            // Every connection and acquisition field first takes one visibility: shown in expert
            // mode and collapsed otherwise. The block below then shows the UDP and TCP fields
            // again for simple mode.
            Visibility visibility = Visibility.Collapsed;

            if (programMode == ProgramMode.ExpertMode)
            {
                visibility = Visibility.Visible;
            }

            lbUdpDataIpAddr.Visibility              = visibility;
            tbUdpDataIpAddr.Visibility              = visibility;
            lbUdpDataPort.Visibility                = visibility;
            tbUdpDataPort.Visibility                = visibility;
            lbUdpControlOutIpAddr.Visibility        = visibility;
            tbUdpControlOutIpAddr.Visibility        = visibility;
            lbUdpControlOutPort.Visibility          = visibility;
            tbUdpControlOutPort.Visibility          = visibility;
            lbUdpControlInIpAddr.Visibility         = visibility;
            tbUdpControlInIpAddr.Visibility         = visibility;
            lbUdpControlInPort.Visibility           = visibility;
            tbUdpControlInPort.Visibility           = visibility;

            lbDeviceIpAddr.Visibility               = visibility;
            tbTcpDeviceIpAddr.Visibility            = visibility;
            lbTcpDataPort.Visibility                = visibility;
            tbTcpDataPort.Visibility                = visibility;
            lbControlPort.Visibility                = visibility;
            tbTcpControlPort.Visibility             = visibility;

            lbUartPortName.Visibility               = visibility;
            comboUartPortName.Visibility            = visibility;
            lbUartBaudRate.Visibility               = visibility;
            tbUartBaudRate.Visibility               = visibility;
            lbUartDataBits.Visibility               = visibility;
            tbUartDataBits.Visibility               = visibility;
            lbUartStopBits.Visibility               = visibility;
            comboUartStopBits.Visibility            = visibility;
            lbUartParity.Visibility                 = visibility;
            comboUartParity.Visibility              = visibility;
            lbUartTransmitterAddress.Visibility     = visibility;
            tbUartTransmitterAddress.Visibility     = visibility;
            lbUartReceiverAddress.Visibility        = visibility;
            tbUartReceiverAddress.Visibility        = visibility;

            lbFrameQueueLength.Visibility           = visibility;
            tbFrameQueueLength.Visibility           = visibility;
            lbFrameQueueMode.Visibility             = visibility;
            comboFrameQueueMode.Visibility          = visibility;

            lbSerialNumber.Visibility               = visibility;
            tbSerialNumber.Visibility               = visibility;
            lbCalibFileName.Visibility              = visibility;
            tbCalibFileName.Visibility              = visibility;
            lbFrameMode.Visibility                  = visibility;
            comboFrameMode.Visibility               = visibility;
            lbVerbosity.Visibility                  = visibility;
            tbVerbosity.Visibility                  = visibility;

            // In demo mode neither inner branch applies, so every connection field stays
            // collapsed.
            if (programMode != ProgramMode.ExpertMode)
            {
                if (programMode == ProgramMode.SimpleMode)
                {
                    lbUdpDataIpAddr.Visibility              = Visibility.Visible;
                    tbUdpDataIpAddr.Visibility              = Visibility.Visible;
                    lbUdpDataPort.Visibility                = Visibility.Visible;
                    tbUdpDataPort.Visibility                = Visibility.Visible;
                    lbUdpControlOutIpAddr.Visibility        = Visibility.Visible;
                    tbUdpControlOutIpAddr.Visibility        = Visibility.Visible;
                    lbUdpControlOutPort.Visibility          = Visibility.Visible;
                    tbUdpControlOutPort.Visibility          = Visibility.Visible;
                    lbUdpControlInIpAddr.Visibility         = Visibility.Visible;
                    tbUdpControlInIpAddr.Visibility         = Visibility.Visible;
                    lbUdpControlInPort.Visibility           = Visibility.Visible;
                    tbUdpControlInPort.Visibility           = Visibility.Visible;

                    lbDeviceIpAddr.Visibility               = Visibility.Visible;
                    tbTcpDeviceIpAddr.Visibility            = Visibility.Visible;
                    lbTcpDataPort.Visibility                = Visibility.Visible;
                    tbTcpDataPort.Visibility                = Visibility.Visible;
                    lbControlPort.Visibility                = Visibility.Visible;
                    tbTcpControlPort.Visibility             = Visibility.Visible;
                }

                // visibility is Collapsed in this branch, so these fields stay hidden in simple
                // mode.
                if (programMode == ProgramMode.SimpleMode)
                {
                    lbSerialNumber.Visibility               = visibility;
                    tbSerialNumber.Visibility               = visibility;
                    lbFrameMode.Visibility                  = visibility;
                    comboFrameMode.Visibility               = visibility;
                    lbVerbosity.Visibility                  = visibility;
                    tbVerbosity.Visibility                  = visibility;
                }

                if (programMode == ProgramMode.SimpleMode &&
                    (int) bltTofApiExt_.deviceType == (int) PublicDeviceType.Argos3dP100)
                {
                    lbCalibFileName.Visibility          = visibility;
                    tbCalibFileName.Visibility          = visibility;
                }
            }

            // The UART fields end up collapsed in every mode, including expert mode, where they
            // were just made visible.
            lbUartPortName.Visibility               = Visibility.Collapsed;
            comboUartPortName.Visibility            = Visibility.Collapsed;
            lbUartBaudRate.Visibility               = Visibility.Collapsed;
            tbUartBaudRate.Visibility               = Visibility.Collapsed;
            lbUartDataBits.Visibility               = Visibility.Collapsed;
            tbUartDataBits.Visibility               = Visibility.Collapsed;
            lbUartStopBits.Visibility               = Visibility.Collapsed;
            comboUartStopBits.Visibility            = Visibility.Collapsed;
            lbUartParity.Visibility                 = Visibility.Collapsed;
            comboUartParity.Visibility              = Visibility.Collapsed;
            lbUartTransmitterAddress.Visibility     = Visibility.Collapsed;
            tbUartTransmitterAddress.Visibility     = Visibility.Collapsed;
            lbUartReceiverAddress.Visibility        = Visibility.Collapsed;
            tbUartReceiverAddress.Visibility        = Visibility.Collapsed;

            // Stored only after the visibility work. The monitor thread reads it at the next
            // failed open.
            programMode_ = programMode;

            // Every WinForms tool must implement WindowInterface, or the cast throws. WPF windows
            // in windows_ are not told about the mode change.
            foreach (System.Windows.Forms.Form form in forms_)
            {
                WindowInterface windowInterface = (WindowInterface) form;
                windowInterface.setProgramMode(programMode);
            }
        }

        /// <summary>
        /// Saves window geometry, the mode and every setting, then detaches from the API, waits for
        /// the disconnect and stops both threads before closing every tool. connected is stored
        /// from connect_ before connect_ is cleared, so a session that was connected reconnects at
        /// the next start.
        /// </summary>
        private void bltTofSuiteWindow_Closing(object sender, CancelEventArgs e)
        {
            // Store the size of the window
            Settings.Default.mainPos               = new System.Drawing.Point((int) Left, (int) Top);
            Settings.Default.mainSize              = new System.Drawing.Size((int) Width, (int) Height);

            // Store the program mode
            Settings.Default.programMode            = (int) programMode_;

            // Store the connection mode
            Settings.Default.firstStart             = false;
            Settings.Default.connected              = connect_;
            Settings.Default.connectionMode         = bltTofApiExt_.connectionMode.ToString();

            // Store the device type
            Settings.Default.deviceType             = bltTofApiExt_.deviceType.ToString();

            // Store UDP settings
            Settings.Default.udpDataIpAddr          = tbUdpDataIpAddr.Text;
            Settings.Default.udpDataPort            = tbUdpDataPort.Text;
            Settings.Default.udpControlOutIpAddr    = tbUdpControlOutIpAddr.Text;
            Settings.Default.udpControlInIpAddr     = tbUdpControlInIpAddr.Text;
            Settings.Default.udpControlOutPort      = tbUdpControlOutPort.Text;
            Settings.Default.udpControlInPort       = tbUdpControlInPort.Text;

            // Store TCP settings
            Settings.Default.tcpDataPort            = tbTcpDataPort.Text;
            Settings.Default.deviceIpAddr           = tbTcpDeviceIpAddr.Text;
            Settings.Default.tcpControlPort         = tbTcpControlPort.Text;
            Settings.Default.controlNofTriesPerTask = tbConnectionAttemptsPerTask.Text;

            // Store UART settings
            Settings.Default.uartPortName           = comboUartPortName.SelectedIndex;

            // Store Queue settings
            Settings.Default.frameQueueMode         = comboFrameQueueMode.SelectedIndex;
            Settings.Default.uartBaudRate           = tbUartBaudRate.Text;
            Settings.Default.uartDataBits           = tbUartDataBits.Text;
            Settings.Default.uartStopBits           = comboUartStopBits.SelectedIndex;
            Settings.Default.uartParity             = comboUartParity.SelectedIndex;
            Settings.Default.uartTransmitterAddress = tbUartTransmitterAddress.Text;
            Settings.Default.uartReceiverAddress    = tbUartReceiverAddress.Text;

            // Store Queue settings
            Settings.Default.frameQueueLength       = tbFrameQueueLength.Text;

            // Store image acquisition settings
            Settings.Default.serialNumber           = tbSerialNumber.Text;
            Settings.Default.calibFileName          = tbCalibFileName.Text;
            Settings.Default.frameMode              = comboFrameMode.SelectedIndex;

            // Store the verbosity settings
            Settings.Default.verbosity              = tbVerbosity.Text;

            // Written to disk before any disconnect or thread stop begins.
            Settings.Default.Save();

            // Disconnect from all registered devices
            bltTofApiExt_.infoEvent                -= infoEventReceiver;
            // Both API handlers are removed before the wait below, so no API message or mode
            // change is delivered to this window while it shuts down.
            bltTofApiExt_.connectionModeChangedEvent -= connectionModeChangedEvent;

            connect_                                = false;

            // Closing only clears connect_. The monitor thread sees that, calls close() and lets
            // isConnected drop, so this wait needs that thread to still be running. Aborting it
            // first would leave this loop spinning forever. The wait serves the dispatcher, because
            // an open() that succeeds now has that thread update the button before close().
            while (bltTofApiExt_.isConnected)
            {
                // Hold the closing until we are disconnected
                this.Dispatcher.Invoke((Action)(() => { }), DispatcherPriority.Normal);
                Thread.Sleep(1);
            }

            if    (connectionMonitorThread_ != null)
            {
                // Abort raises ThreadAbortException inside the thread, and its run function
                // catches it so the thread simply ends. The spin then waits until it really has
                // ended.
                connectionMonitorThread_.Abort();
                while (connectionMonitorThread_.IsAlive)
                {
                    Thread.Sleep(1);
                }
            }

            if (pingerThread_ != null)
            {
                pingerThread_.Abort();
                while (pingerThread_.IsAlive)
                {
                    Thread.Sleep(1);
                }
            }

            // Closed handlers are removed before each Close. Otherwise formClosed and windowClosed
            // would remove items from the lists being enumerated, which throws, and would call
            // Close on this window again.
            foreach (System.Windows.Forms.Form form in forms_)
            {
                form.FormClosed -= formClosed;
                form.Close();
            }

            foreach (Window window in windows_)
            {
                window.Closed -= windowClosed;
                window.Close();
            }
        }

        /// <summary>
        /// Drops a closed tool from forms_; when the last tool of either kind closes, the main
        /// window closes too. Started with -novisualizer and no other tool, this does not happen
        /// until some tool has been opened and closed.
        /// </summary>
        void formClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            forms_.Remove((System.Windows.Forms.Form) sender);

            if (forms_.Count == 0 && windows_.Count == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// WPF counterpart of formClosed: removes the window from windows_ and closes the main
        /// window when no tool of either kind remains.
        /// </summary>
        void windowClosed(object sender, EventArgs e)
        {
            windows_.Remove((Window) sender);

            if (forms_.Count == 0 && windows_.Count == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// True when the library can be loaded by name through the normal search order; the
        /// returned handle is not kept.
        /// </summary>
        private static bool checkLibrary(string fileName)
        {
            return LoadLibrary(fileName) != IntPtr.Zero;
        }

        /// <summary>
        /// Called from API threads and from the monitor thread, so it only queues text under the
        /// queue lock. Each entry starts with a newline, then the local time as HH:mm:ss.fff, "::",
        /// the message and the event id in parentheses, such as "14:03:07.125:: Could not connect
        /// (...)".
        /// </summary>
        public void infoEventReceiver(EventId eventId, string msg)
        {
            lock (bltTofApiInfoEvents_)
            {
                bltTofApiInfoEvents_.Enqueue(Environment.NewLine + DateTime.Now.ToString("HH:mm:ss.fff") + ":: " + msg + " (" + eventId.ToString() + ")");
            }
        }

        /// <summary>
        /// Takes the txtLog lock before the queue lock. It appends every queued entry and scrolls
        /// to the end, then trims the log from the front while it holds more than 1,000,000
        /// characters. Entries begin with a newline, so the first cut can remove just that leading
        /// newline and each later cut removes one line. Trimming stops when no newline is left,
        /// even above the limit.
        /// </summary>
        void timerLog_Tick(object sender, EventArgs e)
        {
            lock (txtLog)
            {
                lock (bltTofApiInfoEvents_)
                {
                    while (bltTofApiInfoEvents_.Count > 0)
                    {
                        txtLog.Text += bltTofApiInfoEvents_.Dequeue();
                        scrollLog.ScrollToEnd();
                    }
                }

                while (txtLog.Text.Length > 1000000 && txtLog.Text.Contains (Environment.NewLine))
                {
                    txtLog.Text = txtLog.Text.Substring(txtLog.Text.IndexOf(Environment.NewLine) + Environment.NewLine.Length);
                }
            }
        }

        /// <summary>
        /// Checks both ping targets about once a second. Each ping waits up to 1000 ms, so a round
        /// with two silent hosts takes about three seconds. A target of IPAddress.None resets its
        /// box to black with no tooltip. Otherwise the box turns green with "Ping OK" or red with
        /// "Ping FAILED", and any exception from Send counts as failed. Dispatcher.Invoke blocks
        /// this thread until the UI has applied the change.
        /// </summary>
        void pingerRunFunction()

        {
            // The abort from the closing handler arrives as ThreadAbortException, which the catch
            // at the end takes to leave the endless loop.
            try
            {
                while (true)
                {
                    Thread.Sleep(1000);

                    bool pingable = false;
                    if (udpControlOutAddrToPing_ != IPAddress.None)
                    {
                        try
                        {
                            if (pinger_.Send(udpControlOutAddrToPing_, 1000).Status == IPStatus.Success)
                            {
                                pingable = true;
                            }
                        }
                        catch
                        {
                        }

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            if (pingable)
                            {
                                tbUdpControlOutIpAddr.ToolTip = new ToolTip { Content = "Ping OK" };
                                tbUdpControlOutIpAddr.Foreground = Brushes.Green;
                            }
                            else
                            {
                                tbUdpControlOutIpAddr.ToolTip = new ToolTip { Content = "Ping FAILED" };
                                tbUdpControlOutIpAddr.Foreground = Brushes.Red;
                            }
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            tbUdpControlOutIpAddr.ToolTip = null;
                            tbUdpControlOutIpAddr.Foreground = Brushes.Black;
                        }));
                    }

                    pingable = false;
                    if (tcpDeviceAddrToPing_ != IPAddress.None)
                    {
                        try
                        {
                            if (pinger_.Send(tcpDeviceAddrToPing_, 1000).Status == IPStatus.Success)
                            {
                                pingable = true;
                            }
                        }
                        catch
                        {
                        }

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            if (pingable)
                            {
                                tbTcpDeviceIpAddr.ToolTip = new ToolTip { Content = "Ping OK" };
                                tbTcpDeviceIpAddr.Foreground = Brushes.Green;
                            }
                            else
                            {
                                tbTcpDeviceIpAddr.ToolTip = new ToolTip { Content = "Ping FAILED" };
                                tbTcpDeviceIpAddr.Foreground = Brushes.Red;
                            }
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            tbTcpDeviceIpAddr.ToolTip = null;
                            tbTcpDeviceIpAddr.Foreground = Brushes.Black;
                        }));
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

		/// <summary>
		/// Drives the connection. While connect_ is set, it disables the settings, calls
		/// open(config_) and then follows the link; once connect_ is clear, it calls close(),
		/// enables the settings and waits for the next request. Controls are changed only through
		/// Dispatcher.Invoke, which blocks until the UI thread has applied each change.
		/// </summary>
		void connectionMonitorRunFunction()
        {
            try
            {
                while (true)
                {
                    if (connect_)
                    {
                        // A device type that is not a defined DeviceType value cancels the
                        // request. continue restarts the loop, which now finds connect_ clear and
                        // runs the close block below.
                        if (!Enum.IsDefined(typeof(DeviceType), bltTofApiExt_.deviceType))
                        {
                            System.Windows.MessageBox.Show("Please select a device for the list of devices.", "Device missing", MessageBoxButton.OK, MessageBoxImage.Error);
                            connect_ = false;
                            continue;
                        }

                        // The settings are disabled while a connection is attempted or held, so
                        // the user cannot edit the values open() was given.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            comboConnectionMode.IsEnabled = false;
                            comboDevice.IsEnabled = false;
                            tbUdpDataIpAddr.IsEnabled = false;
                            tbUdpDataPort.IsEnabled = false;
                            tbUdpControlOutIpAddr.IsEnabled = false;
                            tbUdpControlInIpAddr.IsEnabled = false;
                            tbUdpControlOutPort.IsEnabled = false;
                            tbUdpControlInPort.IsEnabled = false;
                            tbTcpDeviceIpAddr.IsEnabled = false;
                            tbTcpDataPort.IsEnabled = false;
                            tbTcpControlPort.IsEnabled = false;
                            comboUartPortName.IsEnabled = false;
                            tbUartBaudRate.IsEnabled = false;
                            tbUartDataBits.IsEnabled = false;
                            comboUartStopBits.IsEnabled = false;
                            comboUartParity.IsEnabled = false;
                            tbUartReceiverAddress.IsEnabled = false;
                            tbUartTransmitterAddress.IsEnabled = false;
                            tbFrameQueueLength.IsEnabled = false;
                            comboFrameQueueMode.IsEnabled = false;
                            tbSerialNumber.IsEnabled = false;
                            tbCalibFileName.IsEnabled = false;
                            comboFrameMode.IsEnabled = false;
                            tbVerbosity.IsEnabled = false;
                            bttnConnectText.Text = "[Connecting...]";
                            bttnConnect.InvalidateVisual();
                        }));

                        // Blocks this thread until open returns; the button already reads
                        // "[Connecting...]" meanwhile.
                        Status status = bltTofApiExt_.open(config_);

                        if (status != Status.Ok)
                        {
                            // Only simple mode shows a dialog for a failed open; every mode logs
                            // it through the line below.
                            if (programMode_ != ProgramMode.ExpertMode &&
                                programMode_ != ProgramMode.DemoMode)
                            {
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    string msg = "";
                                    msg += "No ToF device found with current connection settings" + Environment.NewLine;
                                    msg += "Please check if the device is properly plugged." + Environment.NewLine;
                                    msg += Environment.NewLine + "Further, please check the connection settings." + Environment.NewLine;

                                    MessageBox.Show(msg, "Could not connect", MessageBoxButton.OK, MessageBoxImage.Error);
                                }));
                            }

                            // Logged with event id -7 through the same queue as the API's own
                            // messages.
                            infoEventReceiver((EventId)(-7), "Could not connect");

                            // In demo mode connect_ stays set, so the outer loop calls open again
                            // right away. In the other modes, the close block below runs in this
                            // same pass.
                            if (programMode_ != ProgramMode.DemoMode)
                            {
                                connect_ = false;
                            }
                        }
                        else
                        {
                            // After the first open, a lost connection is left for the API to
                            // restore. This loop only updates the button and polls every 50 ms
                            // until connect_ is cleared.
                            do
                            {
                                // It might take some seconds until we are connected...let the user know about it!
                                BltTofApiExt.DeviceInfo deviceInfo = new BltTofApiExt.DeviceInfo();
                                // getDeviceInfo runs again after each reconnect, so the button
                                // text follows the device that answered. A non-Ok status shows
                                // "<N.a.>" instead.
                                status = bltTofApiExt_.getDeviceInfo(out deviceInfo);

                                if (status == Status.Ok)
                                {
                                    this.Dispatcher.Invoke((Action)(() =>
                                        {
                                            bttnConnectText.Text = "Disconnect" + Environment.NewLine + "[Connected to " +
                                                                    deviceInfo.deviceType.ToString() +
                                                                    " SerialNr: " +
                                                                    deviceInfo.serialNumber.ToString() +
                                                                    "]";

                                            bttnConnect.InvalidateVisual();
                                        })
                                       );
                                }
                                else
                                {
                                    this.Dispatcher.Invoke((Action)(() =>
                                        {
                                            bttnConnectText.Text = "Disconnect" + Environment.NewLine + "[Connected to <N.a.>]";
                                            bttnConnect.InvalidateVisual();
                                        })
                                       );
                                }

                                // Connection successfully established...
                                while (connect_ && bltTofApiExt_.isConnected)
                                {
                                    Thread.Sleep(50);
                                }

                                // Reached when the link dropped or connect_ was cleared; only a
                                // drop while connect_ is still set changes the button text.
                                if (connect_)
                                {
                                    this.Dispatcher.Invoke((Action)(() =>
                                        bttnConnectText.Text = "Disconnect" + Environment.NewLine + "[Connection lost! Connecting...]")
                                    );
                                }

                                // Waits until the API reports a connection again or the user
                                // disconnects. The do loop then either refreshes the device info
                                // or exits.
                                while (connect_ && !bltTofApiExt_.isConnected)
                                {
                                    Thread.Sleep(50);
                                }
                            }
                            while (connect_);
                        }
                    }

                    // Reached after a failed open outside demo mode, after a user disconnect, or
                    // after the device type check.
                    if (!connect_)
                    {
                        // Called even when open failed; a non-Ok status is only reported in a
                        // dialog.
                        Status status = bltTofApiExt_.close();

                        if (status != Status.Ok)
                        {
                            MessageBox.Show("Closing: could not close the driver properly: " + status, "Error closing BltTofApi", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            comboConnectionMode.IsEnabled = true;
                            comboDevice.IsEnabled = true;
                            tbUdpDataIpAddr.IsEnabled = true;
                            tbUdpDataPort.IsEnabled = true;
                            tbUdpControlOutIpAddr.IsEnabled = true;
                            tbUdpControlInIpAddr.IsEnabled = true;
                            tbUdpControlOutPort.IsEnabled = true;
                            tbUdpControlInPort.IsEnabled = true;
                            tbTcpDeviceIpAddr.IsEnabled = true;
                            tbTcpDataPort.IsEnabled = true;
                            tbTcpControlPort.IsEnabled = true;
                            comboUartPortName.IsEnabled = true;
                            tbUartBaudRate.IsEnabled = true;
                            tbUartDataBits.IsEnabled = true;
                            comboUartStopBits.IsEnabled = true;
                            comboUartParity.IsEnabled = true;
                            tbUartReceiverAddress.IsEnabled = true;
                            tbUartTransmitterAddress.IsEnabled = true;
                            tbFrameQueueLength.IsEnabled = true;
                            comboFrameQueueMode.IsEnabled = true;
                            tbSerialNumber.IsEnabled = true;
                            tbCalibFileName.IsEnabled = true;
                            comboFrameMode.IsEnabled = true;
                            tbVerbosity.IsEnabled = true;
                            bttnConnectText.Text = "Connect";
                            bttnConnect.InvalidateVisual();
                        }));

                        // Idles until the Connect button sets connect_ again; an abort from the
                        // closing handler also ends this wait.
                        while (!connect_)
                        {
                            Thread.Sleep(50);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Only flips the request flag. The monitor thread notices within about 50 ms and performs
        /// the open or close, so the click never blocks the UI.
        /// </summary>
        private void bttnConnect_Click(object sender, RoutedEventArgs e)
        {
            connect_ = !connect_;
        }

        /// <summary>
        /// Raised by the API when it changes mode or device itself. It marshals to the UI thread
        /// and shows the API's current values in both combos.
        /// </summary>
        private void connectionModeChangedEvent()
        {
            // Update the connection mode combo box according to bltTofApi
            this.Dispatcher.Invoke((Action)(() =>
                {
                    comboConnectionMode.Text = bltTofApiExt_.connectionMode.ToString();
                    comboDevice.Text = bltTofApiExt_.deviceType.ToString();
                })
                );
        }

        /// <summary>
        /// Parses the selected name into the API's connection mode. When the result is not
        /// Undefined, the combo is selected again from the API's value, so a mode the API adjusted
        /// is shown as it now stands. A null selection, such as before any item exists, changes
        /// nothing.
        /// </summary>
        private void comboConnectionMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboConnectionMode.SelectedItem != null)
            {
                bltTofApiExt_.connectionMode = (BltTofApiExt.ConnectionMode)
                                                Enum.Parse(typeof(BltTofApiExt.ConnectionMode), comboConnectionMode.SelectedItem.ToString());
                if (bltTofApiExt_.connectionMode != BltTofApiExt.ConnectionMode.Undefined)
                {
                    comboConnectionMode.SelectedItem = bltTofApiExt_.connectionMode.ToString();
                }
            }
        }

        /// <summary>
        /// Same round trip for the device type: the items come from DeviceType.ToString(), so they
        /// parse back with Enum.Parse. setProgramMode then reruns, because one of its branches
        /// reads the selected device type.
        /// </summary>
        private void comboDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboDevice.SelectedItem != null)
            {
                bltTofApiExt_.deviceType = (DeviceType)
                                            Enum.Parse(typeof(DeviceType), comboDevice.SelectedItem.ToString());

                if (bltTofApiExt_.deviceType != DeviceType.Unknown)
                {
                    comboDevice.SelectedItem = bltTofApiExt_.deviceType.ToString();
                }
            }

            setProgramMode(programMode_);
        }

        /// <summary>
        /// A blank box sets the address to null and counts as valid. Otherwise IPAddress.Parse
        /// decides; text it rejects turns the box orange, and config_ keeps the previous address.
        /// </summary>
        private void tbUdpDataIpAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUdpDataIpAddr.Text.Trim() == "")
            {
                config_.udpDataIpAddr = null;
                tbUdpDataIpAddr.Background = Brushes.White;
                return;
            }

            try
            {
                config_.udpDataIpAddr           = IPAddress.Parse(tbUdpDataIpAddr.Text);
                tbUdpDataIpAddr.Background      = Brushes.White;
            }
            catch
            {
                tbUdpDataIpAddr.Background      = Brushes.Orange;
            }
        }

        /// <summary>
        /// A blank box means port 0. Convert.ToUInt16 accepts 0 to 65535: "70000" or "-1" overflow
        /// and "80a" fails to parse. Each failure marks the box orange and keeps the old port.
        /// </summary>
        private void tbUdpDataPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUdpDataPort.Text.Trim() == "")
            {
                config_.udpDataPort = 0;
                tbUdpDataPort.Background = Brushes.White;
                return;
            }

            try
            {
                config_.udpDataPort         = Convert.ToUInt16(tbUdpDataPort.Text);
                tbUdpDataPort.Background    = Brushes.White;
            }
            catch
            {
                tbUdpDataPort.Background    = Brushes.Orange;
            }
        }

        /// <summary>
        /// Also sets the ping target. A valid address is pinged; a blank or invalid one becomes
        /// IPAddress.None, and the pinger then stops and resets the box colour.
        /// </summary>
        private void tbUdpControlOutIpAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUdpControlOutIpAddr.Text.Trim() == "")
            {
                config_.udpControlOutIpAddr = null;
                udpControlOutAddrToPing_ = IPAddress.None;
                tbUdpControlOutIpAddr.Background = Brushes.White;
                return;
            }

            try
            {
                config_.udpControlOutIpAddr     = IPAddress.Parse(tbUdpControlOutIpAddr.Text);
                udpControlOutAddrToPing_        = config_.udpControlOutIpAddr;
                tbUdpControlOutIpAddr.Background= Brushes.White;
            }
            catch
            {
                udpControlOutAddrToPing_        = IPAddress.None;
                tbUdpControlOutIpAddr.Background= Brushes.Orange;
            }
        }

        /// <summary>
        /// Same blank and parse rules as the UDP data address, with no ping target.
        /// </summary>
        private void tbUdpControlInIpAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUdpControlInIpAddr.Text.Trim() == "")
            {
                config_.udpControlInIpAddr = null;
                tbUdpControlInIpAddr.Background = Brushes.White;
                return;
            }

            try
            {
                config_.udpControlInIpAddr      = IPAddress.Parse(tbUdpControlInIpAddr.Text);
                tbUdpControlInIpAddr.Background = Brushes.White;
            }
            catch
            {
                tbUdpControlInIpAddr.Background = Brushes.Orange;
            }
        }

        /// <summary>
        /// Same 0 to 65535 range and blank-means-0 rule as the UDP data port.
        /// </summary>
        private void tbUdpControlOutPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUdpControlOutPort.Text.Trim() == "")
            {
                config_.udpControlOutPort = 0;
                tbUdpControlOutPort.Background = Brushes.White;
                return;
            }
            try
            {
                config_.udpControlOutPort       = Convert.ToUInt16(tbUdpControlOutPort.Text);
                tbUdpControlOutPort.Background  = Brushes.White;
            }
            catch
            {
                tbUdpControlOutPort.Background  = Brushes.Orange;
            }
        }

        /// <summary>
        /// Inbound control port, same range and blank rule as the other ports.
        /// </summary>
        private void tbUdpControlInPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUdpControlInPort.Text.Trim() == "")
            {
                config_.udpControlInPort = 0;
                tbUdpControlInPort.Background = Brushes.White;
                return;
            }

            try
            {
                config_.udpControlInPort        = Convert.ToUInt16(tbUdpControlInPort.Text);
                tbUdpControlInPort.Background   = Brushes.White;
            }
            catch
            {
                tbUdpControlInPort.Background   = Brushes.Orange;
            }
        }

        /// <summary>
        /// TCP data port, same range and blank rule as the UDP ports.
        /// </summary>
        private void tbTcpDataPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbTcpDataPort.Text.Trim() == "")
            {
                config_.tcpDataPort = 0;
                tbTcpDataPort.Background = Brushes.White;
                return;
            }

            try
            {
                config_.tcpDataPort         = Convert.ToUInt16(tbTcpDataPort.Text);
                tbTcpDataPort.Background    = Brushes.White;
            }
            catch
            {
                tbTcpDataPort.Background    = Brushes.Orange;
            }
        }

        /// <summary>
        /// Same as the UDP control out address: parses the device address and updates its ping
        /// target, or sets IPAddress.None when blank or invalid.
        /// </summary>
        private void tbDeviceIpAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbTcpDeviceIpAddr.Text.Trim() == "")
            {
                config_.tcpDeviceIpAddr = null;
                tcpDeviceAddrToPing_ = IPAddress.None;
                tbTcpDeviceIpAddr.Background = Brushes.White;
                return;
            }

            try
            {
                config_.tcpDeviceIpAddr     = IPAddress.Parse(tbTcpDeviceIpAddr.Text);
                tcpDeviceAddrToPing_        = config_.tcpDeviceIpAddr;
                tbTcpDeviceIpAddr.Background= Brushes.White;                
            }
            catch
            {
                tcpDeviceAddrToPing_        = IPAddress.None;
                tbTcpDeviceIpAddr.Background= Brushes.Orange;
            }
        }

        /// <summary>
        /// TCP control port, same range and blank rule as the other ports.
        /// </summary>
        private void tbControlPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbTcpControlPort.Text.Trim() == "")
            {
                config_.tcpControlPort = 0;
                tbTcpControlPort.Background = Brushes.White;
                return;
            }

            try
            {
                config_.tcpControlPort          = Convert.ToUInt16(tbTcpControlPort.Text);
                tbTcpControlPort.Background     = Brushes.White;
            }
            catch
            {
                tbTcpControlPort.Background     = Brushes.Orange;
            }
        }

        /// <summary>
        /// Written straight to the API object rather than config_. There is no blank branch: empty
        /// text fails Convert.ToInt32 and turns the box orange. Any int is accepted, including
        /// negative values.
        /// </summary>
        private void tbControlNofTriesPerTask_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                bltTofApiExt_.controlNofAttemptsPerTask    = Convert.ToInt32(tbConnectionAttemptsPerTask.Text);
                tbConnectionAttemptsPerTask.Background              = Brushes.White;
            }
            catch
            {
                tbConnectionAttemptsPerTask.Background              = Brushes.Orange;
            }
        }

        /// <summary>
        /// SelectedItem is a port name string or null. Clearing the list on each drop-down opening
        /// can raise this with nothing selected, and null is then stored.
        /// </summary>
        private void comboUartPortName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                config_.uartPortName = (string)comboUartPortName.SelectedItem;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The index is cast to QueueMode, which is correct under the ordering rule noted in
        /// Loaded. An index of -1 (nothing selected) is cast as well.
        /// </summary>
        private void comboFrameQueueMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                config_.frameQueueMode = (QueueMode)comboFrameQueueMode.SelectedIndex;
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Baud rate as UInt32. Unlike the port boxes there is no blank branch, so empty text is
        /// marked orange.
        /// </summary>
        private void tbUartBaudRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                config_.uartBaudRate            = Convert.ToUInt32(tbUartBaudRate.Text);
                tbUartBaudRate.Background       = Brushes.White;
            }
            catch
            {
                tbUartBaudRate.Background       = Brushes.Orange;
            }
        }

        /// <summary>
        /// Data bits as a byte, so any value from 0 to 255 is taken; "256" overflows and is marked
        /// orange.
        /// </summary>
        private void tbUartDataBits_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                config_.uartDataBits            = Convert.ToByte(tbUartDataBits.Text);
                tbUartDataBits.Background       = Brushes.White;
            }
            catch
            {
                tbUartDataBits.Background       = Brushes.Orange;
            }
        }

        /// <summary>
        /// Adding 1 maps the item order onto StopBits: index 0 gives One (1), 1 gives Two (2) and 2
        /// gives OnePointFive (3). Nothing selected (-1) gives StopBits.None (0).
        /// </summary>
        private void comboUartStopBits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            config_.uartStopBits                = (StopBits)comboUartStopBits.SelectedIndex + 1;
        }

        /// <summary>
        /// The index equals the Parity value for the item order set in Loaded; for example, index 2
        /// is Even.
        /// </summary>
        private void comboUartParity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            config_.uartParity                  = (Parity)comboUartParity.SelectedIndex;
        }

        /// <summary>
        /// Byte range 0 to 255; "256" or "-1" overflows and turns the box orange.
        /// </summary>
        private void tbUartTransmitterAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                config_.uartTransmitterAddress       = Convert.ToByte(tbUartTransmitterAddress.Text);
                tbUartTransmitterAddress.Background  = Brushes.White;
            }
            catch
            {
                tbUartTransmitterAddress.Background  = Brushes.Orange;
            }
        }

        /// <summary>
        /// Same byte rule as the transmitter address.
        /// </summary>
        private void tbUartReceiverAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                config_.uartReceiverAddress      = Convert.ToByte(tbUartReceiverAddress.Text);
                tbUartReceiverAddress.Background = Brushes.White;
            }
            catch
            {
                tbUartReceiverAddress.Background = Brushes.Orange;
            }
        }

        /// <summary>
        /// Queue length as UInt16, 0 to 65535. Unlike the port boxes, empty text fails and is
        /// marked orange.
        /// </summary>
        private void tbFrameQueueLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                config_.frameQueueLength           = Convert.ToUInt16(tbFrameQueueLength.Text);
                tbFrameQueueLength.Background      = Brushes.White;
            }
            catch
            {
                tbFrameQueueLength.Background      = Brushes.Orange;
            }
        }

        /// <summary>
        /// Rebuilds the list from the serial ports present right now each time it opens. Loaded
        /// also calls it once before restoring the saved index.
        /// </summary>
        private void comboUartPortName_DropDownOpened(object sender, EventArgs e)
        {
            comboUartPortName.Items.Clear();
			foreach (string port in SerialPort.GetPortNames())
			{
				comboUartPortName.Items.Add(port);
			}
        }

        /// <summary>
        /// A blank box means serial number 0. Otherwise the text must be a UInt32, so "-5" and
        /// "4294967296" are rejected and marked orange.
        /// </summary>
        private void tbSerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbSerialNumber.Text.Trim() == "")
            {
                config_.serialNumber = 0;
                tbSerialNumber.Background = Brushes.White;
                return;
            }
            
            try
            {
                config_.serialNumber            = Convert.ToUInt32(tbSerialNumber.Text);
                tbSerialNumber.Background       = Brushes.White;
            }
            catch
            {
                tbSerialNumber.Background       = Brushes.Orange;
            }
        }

        /// <summary>
        /// Copied exactly as typed, with no check; an empty box gives an empty name.
        /// </summary>
        private void tbCalibFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            config_.calibFileName               = tbCalibFileName.Text;
        }

        /// <summary>
        /// The index is cast to FrameMode, which matches the enum value only under the same
        /// ordering rule as the queue mode.
        /// </summary>
        private void comboFrameMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            config_.frameMode                   = (FrameMode)comboFrameMode.SelectedIndex;
        }

        /// <summary>
        /// Verbosity as a byte, 0 to 255; anything else marks the box orange.
        /// </summary>
        private void tbVerbosity_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                config_.verbosity               = Convert.ToByte(tbVerbosity.Text);
                tbVerbosity.Background          = Brushes.White;
            }
            catch
            {
                tbVerbosity.Background          = Brushes.Orange;
            }
        }

        /// <summary>
        /// Shows fixed help text about the connection settings in a message box.
        /// </summary>
        private void itemShowHelp_Click(object sender, RoutedEventArgs e)
        {
            string text = "";

            text += "Blt ToF Suite" + Environment.NewLine;
            text += "Connecting to ToF devices and opening tools" + Environment.NewLine;
            text += Environment.NewLine;
            text += "Via the menu you can open these tools:" + Environment.NewLine;
            text += Environment.NewLine;
            text += "Visualizer: A tool to show the data stream, some statistics on the data stream and basic register interactions" + Environment.NewLine;
            text += "Model3d: A tool to visualize the data stream three-dimensionally" + Environment.NewLine;
            text += Environment.NewLine;
            text += "Interface type specifies the target device and connection mode. Depending on the interface the following parameters must be configured:" + Environment.NewLine;
            text += "UDP stream IP address: Insert the same UDP stream target as specified on the ToF device." + Environment.NewLine;
            text += "UDP stream port: Insert the same UDP stream port as specified on the ToF device." + Environment.NewLine;
            text += "Device IP address: Please specify the IP address of the ToF device." + Environment.NewLine;
            text += "(The IP address is pinged in background. Ig the host is reachable, 'ping ok' ,otherwise 'ping failed' is printed)" + Environment.NewLine;
            text += "Data Interface TCP port: Please specify the port of the ToF device." + Environment.NewLine;
            text += "Max. connection attempts: The number of attempts before giving up on executing a Control Interface command." + Environment.NewLine;

            MessageBox.Show(text, "Connection Settings", MessageBoxButton.OK, MessageBoxImage.Question);
        }
        /// <summary>
        /// Process.Start with a web address opens it in the default browser; the homepage item
        /// below does the same.
        /// </summary>
        private void itemShowOnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://support.tof-vendor.example");
        }

        private void itemShowHomepage_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.tof-vendor.example");
        }

        /// <summary>
        /// Shows the three-part version and the full four-part build number with a fixed notice.
        /// Loaded also opens it on first start.
        /// </summary>
        private void itemShowAbout_Click(object sender, RoutedEventArgs e)
        {
            string text = "";
			text += "Velbeza ToF Suite V" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + Environment.NewLine;
            text += "Build: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + Environment.NewLine;
            text += Environment.NewLine;
            text += "© Copyright Velbeza 2014" + Environment.NewLine;
            text += Environment.NewLine;
            text += "No warranty" + Environment.NewLine;
            text += "This program is distributed as it is, without warranty of any kind, either expressed or implied, including, ";
            text += "but not limited to, the implied warranties of merchantability and fitness for a particular purpose." + Environment.NewLine;
            text += Environment.NewLine + "www.tof-vendor.example" + Environment.NewLine ;
            MessageBox.Show(text, "About this software", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }


        /// <summary>
        /// Asks the API for the version of the plugin that serves the device type passed in. Each
        /// supported type is listed in hex; a value of 255 prints as "  0xff". Any exception, such
        /// as a plugin that cannot be loaded, is reported in the same box instead.
        /// </summary>
        private void itemBtaEthLibVersion_Click( object sender, RoutedEventArgs e)
        {
            string text = "";

            text += "Dynamically loaded BltTofApi lib:" + Environment.NewLine;
           try
           {
                uint versionMajor;
                uint versionMinor;
                uint build;
                string release;
                List<ushort> supportedDeviceTypes;

                bltTofApiExt_.getVersion((DeviceType) PublicDeviceType.SentisTofM100,
                                         out versionMajor,
                                         out versionMinor,
                                         out build,
                                         out release,
                                         out supportedDeviceTypes);
                text += "Version " + versionMajor + "." + versionMinor + "." + build + Environment.NewLine;
                text += "Built on " + release + Environment.NewLine;
                text += "Supported device types:" + Environment.NewLine;
                foreach (ushort supportedDeviceType in supportedDeviceTypes)
                {
                    text += "  0x" + supportedDeviceType.ToString("x") + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                text += "The plugin seems not to be installed:" + Environment.NewLine;
                text += ex.Message + Environment.NewLine;
            }

            MessageBox.Show(text, "About the Velbeza Ethernet library", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }

        /// <summary>
        /// Same query as the Ethernet version item, for the plugin behind a different device type.
        /// </summary>
        private void itemBtaP100LibVersion_Click(object sender, RoutedEventArgs e)
        {
            string text = "";

            text += "Dynamically loaded BltTofApi lib:" + Environment.NewLine;


            try
            {
                uint versionMajor;
                uint versionMinor;
                uint build;
                string release;
                List<ushort> supportedDeviceTypes;

                bltTofApiExt_.getVersion((DeviceType) PublicDeviceType.Argos3dP100,
                                         out versionMajor,
                                         out versionMinor,
                                         out build,
                                         out release,
                                         out supportedDeviceTypes);
                text += "Version " + versionMajor + "." + versionMinor + "." + build + Environment.NewLine;
                text += "Built on " + release + Environment.NewLine;
                text += "Supported device types:" + Environment.NewLine;
                foreach (ushort supportedDeviceType in supportedDeviceTypes)
                {
                    text += "  0x" + supportedDeviceType.ToString("x") + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                text += "The plugin seems not to be installed:" + Environment.NewLine;
                text += ex.Message + Environment.NewLine;
            }

            MessageBox.Show(text, "About the Velbeza P100 library", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }
        /// <summary>
        /// Same query again for the plugin behind a third device type.
        /// </summary>
        private void itemBtaUvcLibVersion_Click(object sender, RoutedEventArgs e)
        {
            string text = "";
            text += "Dynamically loaded BltTofApi lib:" + Environment.NewLine;
            try
            {
                uint versionMajor;
                uint versionMinor;
                uint build;
                string release;
                List<ushort> supportedDeviceTypes;
                bltTofApiExt_.getVersion((DeviceType) PublicDeviceType.TimUpOPT8140, out versionMajor, out versionMinor, out build, out release, out supportedDeviceTypes);

                text += "Version " + versionMajor + "." + versionMinor + "." + build + Environment.NewLine;
                text += "Built on " + release + Environment.NewLine;
                text += "Supported device types:" + Environment.NewLine;
                foreach (ushort supportedDeviceType in supportedDeviceTypes)
                {
                    text += "  0x" + supportedDeviceType.ToString("x") + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                text += "The plugin seems not to be installed:" + Environment.NewLine;
                text += ex.Message + Environment.NewLine;
            }

            MessageBox.Show(text, "About the Velbeza UVC library", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }

        /// <summary>
        /// Counts open WinForms tools of exactly this type (subclasses do not match) and returns
        /// the one furthest to the right. The starting value lies below any real position, so the
        /// first match always qualifies, and ties keep the earlier form. With no match it returns
        /// null and count 0.
        /// </summary>
        System.Windows.Forms.Form findToolForm(Type type, out int count)
        {
            count = 0;
            System.Drawing.Point maxPos = new System.Drawing.Point(-Int32.MaxValue, -Int32.MaxValue);
            System.Windows.Forms.Form toolForm = null;

            foreach (System.Windows.Forms.Form form in forms_)
            {
                if (form.GetType() == type)
                {
                    ++count;

                    if (form.Location.X > maxPos.X)
                    {
                        maxPos = form.Location;
                        toolForm = form;
                    }
                }
            }

            return toolForm;
        }

        /// <summary>
        /// WPF counterpart of findToolForm, comparing Left and starting from double.MinValue.
        /// </summary>
        Window findToolWindow(Type type, out int count)
        {
            count = 0;
            double maxPosX = double.MinValue;
            Window toolWindow = null;

            foreach (Window window in windows_)
            {
                if (window.GetType() == type)
                {
                    ++count;

                    if (window.Left > maxPosX)
                    {
                        maxPosX = window.Left;
                        toolWindow = window;
                    }
                }
            }

            return toolWindow;
        }

        /// <summary>
        /// Demo mode allows one visualizer: an existing one is shown and brought forward instead.
        /// Otherwise a new one opens. When others exist, it is placed 25 pixels right of and below
        /// the rightmost, so one at (300, 120) puts the new one at (325, 145).
        /// </summary>
        private void itemShowVisualizer_Click(object sender, RoutedEventArgs e)
        {
            int count;
            System.Windows.Forms.Form visualizerForm = findToolForm(typeof(Blt_Tof_Visualizer.BltTofVisualizerForm), out count);

            if (programMode_ == ProgramMode.DemoMode &&
                count > 0)
            {
                // Don't open a second visualizer window in demo mode.
                visualizerForm.Show();
                visualizerForm.Activate();
                return;
            }

            WindowConfig windowConfig = new WindowConfig();
            windowConfig.bltTofApiExt = bltTofApiExt_;
            windowConfig.programMode = programMode_;
            if (count > 0)
            {
                windowConfig.windowState = 5;
                windowConfig.windowPosX = visualizerForm.Location.X + 25;
                windowConfig.windowPosY = visualizerForm.Location.Y + 25;
            }
            showVisualizer(windowConfig);
        }

        /// <summary>
        /// Registers the form in forms_ and hooks formClosed before showing it, so the main window
        /// learns when it closes.
        /// </summary>
        void showVisualizer(WindowConfig windowConfig)
        {
            System.Windows.Forms.Form visualizerForm = new Blt_Tof_Visualizer.BltTofVisualizerForm(windowConfig);

            forms_.Add(visualizerForm);
            visualizerForm.FormClosed += formClosed;
            visualizerForm.Show();
            visualizerForm.Activate();
        }

        /// <summary>
        /// Model3d is single-instance in every mode: an open one is shown again instead of creating
        /// a second.
        /// </summary>
        private void itemShowModel3d_Click(object sender, RoutedEventArgs e)
        {
            int count;
            System.Windows.Forms.Form model3dForm = findToolForm(typeof(Blt_Tof_Model3d.BltTofModel3dForm), out count);

            if (count > 0)
            {
                model3dForm.Show();
                model3dForm.Activate();
                return;
            }

            // create new Instance of model3d
            WindowConfig windowConfig = new WindowConfig();
            windowConfig.bltTofApiExt = bltTofApiExt_;
            windowConfig.programMode = programMode_;
            showModel3d(windowConfig);
        }

        /// <summary>
        /// Same registration as showVisualizer, so the form counts toward the close-when-empty
        /// rule.
        /// </summary>
        void showModel3d(WindowConfig windowConfig)
        {
            System.Windows.Forms.Form model3dForm = new Blt_Tof_Model3d.BltTofModel3dForm(windowConfig);

            forms_.Add(model3dForm);
            model3dForm.FormClosed += formClosed;
            model3dForm.Show();
            model3dForm.Activate();
        }

        /// <summary>
        /// Observer windows are never reused: a new one opens every time. It is moved 25 pixels
        /// right of and below the rightmost earlier observer after it is shown.
        /// </summary>
        private void itemShowObserver_Click(object sender, RoutedEventArgs e)
        {
            int count;
            Window observerWindow = findToolWindow(typeof(Blt_Tof_Observer.ObserverWindow), out count);

            // create new instance of observer
            Window observerWindowNew = new Blt_Tof_Observer.ObserverWindow(bltTofApiExt_);
            windows_.Add(observerWindowNew);
            observerWindowNew.Closed += windowClosed;
            observerWindowNew.Show();
            observerWindowNew.Activate();

            if (count > 0)
            {
                observerWindowNew.Top = observerWindow.Top + 25;
                observerWindowNew.Left = observerWindow.Left + 25;
            }
        }

        /// <summary>
        /// Presentation windows always open a new instance that carries the current mode.
        /// </summary>
        private void itemShowPresentation1_Click(object sender, RoutedEventArgs e)
        {
            WindowConfig windowConfig = new WindowConfig();
            windowConfig.bltTofApiExt = bltTofApiExt_;
            windowConfig.programMode = programMode_;
            showPresentation1(windowConfig);
        }

        /// <summary>
        /// Registers the window in windows_ with windowClosed before showing it, like every WPF
        /// tool.
        /// </summary>
        void showPresentation1(WindowConfig windowConfig)
        {
            Window presentationWindow = new Presentation_Switch.Presentation1Window(windowConfig);
            windows_.Add(presentationWindow);
            presentationWindow.Closed += windowClosed;
            presentationWindow.Show();
            presentationWindow.Activate();
        }

        private void itemShowPresentation2_Click(object sender, RoutedEventArgs e)
        {
            WindowConfig windowConfig = new WindowConfig();
            windowConfig.bltTofApiExt = bltTofApiExt_;
            windowConfig.programMode = programMode_;
            showPresentation2(windowConfig);
        }

        void showPresentation2(WindowConfig windowConfig)
        {
            Window presentationWindow = new Presentation_Switch.Presentation2Window(windowConfig);
            windows_.Add(presentationWindow);
            presentationWindow.Closed += windowClosed;
            presentationWindow.Show();
            presentationWindow.Activate();
        }

        /// <summary>
        /// Single instance: an open security zone window is shown again instead of creating a
        /// second.
        /// </summary>
        private void itemShowSecurityZone_Click(object sender, RoutedEventArgs e)
        {
            int count;
            Window securityZoneWindow = findToolWindow(typeof(Security_Zone.SecurityZoneWindow), out count);

            if (count > 0)
            {
                securityZoneWindow.Show();
                securityZoneWindow.Activate();
                return;
            }

            Window securityWindow = new Security_Zone.SecurityZoneWindow(bltTofApiExt_);
            windows_.Add(securityWindow);
            securityWindow.Closed += windowClosed;
            securityWindow.Show();
            securityWindow.Activate();
        }


        /// <summary>
        /// Single instance, handled the same way as the security zone window.
        /// </summary>
        private void itemShowDownloader_Click(object sender, RoutedEventArgs e)
        {
            int count;
            Window downloaderWindow = findToolWindow(typeof(Blt_Tof_Downloader.BltTofDownloaderWindow), out count);

            if (count > 0)
            {
                downloaderWindow.Show();
                downloaderWindow.Activate();
                return;
            }

            Window downloaderWindowNew = new Blt_Tof_Downloader.BltTofDownloaderWindow(bltTofApiExt_);
            windows_.Add(downloaderWindowNew);
            downloaderWindowNew.Closed += windowClosed;
            downloaderWindowNew.Show();
            downloaderWindowNew.Activate();
        }

        /// <summary>
        /// Single instance, handled the same way as the security zone window.
        /// </summary>
        private void itemShowLogger_Click(object sender, RoutedEventArgs e)
        {
            int count;
            Window loggerWindow = findToolWindow(typeof(Blt_Tof_Logger.BltTofLoggerWindow), out count);

            if (count > 0)
            {
                loggerWindow.Show();
                loggerWindow.Activate();
                return;
            }

            Window loggerWindowNew = new Blt_Tof_Logger.BltTofLoggerWindow(bltTofApiExt_);
            windows_.Add(loggerWindowNew);
            loggerWindowNew.Closed += windowClosed;
            loggerWindowNew.Show();
            loggerWindowNew.Activate();
        }

        /// <summary>
        /// Single instance, handled the same way as the security zone window.
        /// </summary>
        private void itemShowTester_Click(object sender, RoutedEventArgs e)
        {
            int count;
            Window testerWindow = findToolWindow(typeof(Blt_Tof_Tester.BltTofTesterWindow), out count);

            if (count > 0)
            {
                testerWindow.Show();
                testerWindow.Activate();
                return;
            }

            Window testerWindowNew = new Blt_Tof_Tester.BltTofTesterWindow(bltTofApiExt_);
            windows_.Add(testerWindowNew);
            testerWindowNew.Closed += windowClosed;
            testerWindowNew.Show();
            testerWindowNew.Activate();
        }

        /// <summary>
        /// Single instance, handled the same way as the security zone window.
        /// </summary>
        private void itemShowPresentationSwitch_Click(object sender, RoutedEventArgs e)
        {
            int count;
            Window presentationSwitchWindow = findToolWindow(typeof(Presentation_Switch.PresentationSwitchWindow), out count);

            if (count > 0)
            {
                presentationSwitchWindow.Show();
                presentationSwitchWindow.Activate();
                return;
            }

            Window presentationSwitchWindowNew = new Presentation_Switch.PresentationSwitchWindow(bltTofApiExt_);
            windows_.Add(presentationSwitchWindowNew);
            presentationSwitchWindowNew.Closed += windowClosed;
            presentationSwitchWindowNew.Show();
            presentationSwitchWindowNew.Activate();
        }

        /// <summary>
        /// Copies the whole log under the same lock as the timer. Passing true keeps the text on
        /// the clipboard after the application exits.
        /// </summary>
        private void bttnCopyLog_Click(object sender, RoutedEventArgs e)
        {
            lock (txtLog)
            {
                System.Windows.Forms.Clipboard.SetDataObject(txtLog.Text, true);
            }
        }

        /// <summary>
        /// Empties the log under the same lock the timer uses for appending and trimming.
        /// </summary>
        private void bttnClearLog_Click(object sender, RoutedEventArgs e)
        {
            lock (txtLog)
            {
                txtLog.Clear();
            }
        }

        /// <summary>
        /// Each mode menu item switches through setProgramMode, which also hides the item for the
        /// mode now active.
        /// </summary>
        private void itemSimpleMode_Click(object sender, RoutedEventArgs e)
        {
            setProgramMode(ProgramMode.SimpleMode);
        }

        private void itemDemoMode_Click(object sender, RoutedEventArgs e)
        {
            setProgramMode(ProgramMode.DemoMode);
        }

        private void itemExpertMode_Click(object sender, RoutedEventArgs e)
        {
            setProgramMode(ProgramMode.ExpertMode);
        }

    }
}
