namespace ZALNOREL_Testing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.IO;
    using System.Diagnostics;

    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        ///     An port for SCPI commands and for TriggerBox Lite.
        /// </summary>
        private const int SCPI_PORT = 5025;

        /// <summary>
        ///     An port for data bridges.
        /// </summary>
        private const int TCP_BRIDGE_PORT = 5027;

        /// <summary>
        ///     Time to wait before sending signal to TriggerBoxes from now.
        /// </summary>
        private const double TIME_TO_START_SIGNAL = 5;

        /// <summary>
        ///     Pulse period. In ZALNOREL lite demo runs every second.
        /// </summary>
        private const int PULSE_PERIOD = 1000000000;

        /// <summary>
        ///     The init thread sleep. Sets so initialization can run without problems.
        /// </summary>
        private const int INIT_THREAD_SLEEP = 500;

        /// <summary>
        ///     The message thread sleep.
        /// </summary>
        private const int MESSAGE_THREAD_SLEEP = 250;

        /// <summary>
        ///     Enables messageThread.
        /// </summary>
        private const bool ENABLE_COMMUNICATION_TEST = true;

        /// <summary>
        ///     Enables OutTest.
        /// </summary>
        private const bool ENABLE_OUT_TEST = false;

        /// <summary>
        ///     Enables status thread.
        /// </summary>
        private const bool ENABLE_STATUS_THREAD = true;

        /// <summary>
        ///     Enables PPS test.
        /// </summary>
        private const bool ENABLE_PPS_TEST = true;

        /// <summary>
        ///     The out test debug sleep.
        /// </summary>
        private const int OUT_TEST_DEBUG_SLEEP = 200;

        /// <summary>
        ///     The bridges baudrate.
        /// </summary>
        private const string BAUDRATE = "115200";

        /// <summary>
        ///     The stop bits.
        /// </summary>
        private const string STOP_BITS = "2";

        /// <summary>
        ///     The parity of bridge.
        /// </summary>
        private const string PARITY = "NONE";

        /// <summary>
        ///     The configuration of UART bridge.
        /// </summary>
        private const string UART_CONFIGURATION = "Baudrate: " + BAUDRATE + ", Stop bity: " + STOP_BITS + ", Parita: žádná.";

        /// <summary>
        ///     Holdoff offset, because we want different holdoffs.
        /// </summary>
        private const double PPS_TEST_HOLDOFF_OFFSET = 50e-6; // 50 us

        /// <summary>
        ///     The out test time to generate before test we have to wait 3s.
        /// </summary>
        private const int OUT_TEST_TIME_TO_GENERATE = 3000;

        /// <summary>
        ///     The out test time after test wait 1s.
        /// </summary>
        private const int OUT_TEST_TIME_AFTER_TEST = 1000;

        /// <summary>
        ///     Rate in which we have to wait before two consecutive outs.
        /// </summary>
        private const int OUT_TEST_TIME_BETWEEN_PULSES = 10;

        /// <summary>
        ///     The number of pulses we have to generate to test the out functionality.
        /// </summary>
        private const int OUT_TEST_COUNT_OF_PULSES = 10;

        /// <summary>
        ///     The cnt of ZALNOREL information rows. Must be changed to change something in trigger box status.
        /// </summary>
        private const int CNT_ZALNOREL_INFO_ROWS = 4;

        /// <summary>
        ///     The string to split and show sending of messages.
        /// </summary>
        private const string ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT = "\n\n\nStav odesílaných zpráv:\n";

        /// <summary>
        ///     Thread to receive status information from TriggerBoxes.
        /// </summary>
        private Thread statusThread;

        /// <summary>
        ///     The thread to init all TriggerBox Lites.
        /// </summary>
        private Thread initThread;

        /// <summary>
        ///     Test of out events.
        /// </summary>
        private Thread outTestThread;

        /// <summary>
        ///     Dispatcher timer for ZALNOREL system time.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        ///     An list containing TriggerBoxes.
        /// </summary>
        private List<ZALNORELControl> triggerBoxes;

        /// <summary>
        ///     The trigger box text boxes to show data back from all triggerboxes.
        /// </summary>
        private List<TextBlock> triggerBoxTextBoxes;

        /// <summary>
        ///     The trigger box border text boxes to surround text boxes to show who is master etc.
        /// </summary>
        private List<Border> triggerBoxTextBorders;

        /// <summary>
        ///     An array containing TriggerBox IP Address.
        /// </summary>
        private string[] TRIGGERBOX_IPS = { "192.168.1.11", "192.168.1.12" };

        /// <summary>
        ///     An array containing threads to testing messages between TriggerBox Lite
        /// </summary>
        private List<Thread> communThreadPool = new List<Thread>();

        /// <summary>
        ///     Demo is running.
        /// </summary>
        private bool demoRunning = false;

        /// <summary>
        ///     The initialization is ready.
        /// </summary>
        private bool initializationReady = false;

        /// <summary>
        ///     The index of master zalnorel.
        /// </summary>
        private int masterZALNORELIndex = -1;

        /// <summary>
        ///     The system time to show in the app. Increases by one second.
        /// </summary>
        private int systemTime = 0;

        /// <summary>
        ///     The configuration of testing method to show in app.
        /// </summary>
        private string TEST_CONFIGURATION = "Posílání a příjem zpráv délky "
                                     + (TestCmds.TEST_MESSAGE_LENGTH) + " znaků s prodlevou "
                                     + (MESSAGE_THREAD_SLEEP) + " ms";

        /// <summary>
        ///     The TBLOUT events configuration to show in app.
        /// </summary>
        private string tbloutConfiguration = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// The constructor must parse all TriggerBoxes IP addresses and after that init all variables.
        /// It also must create a TriggerBox text box.
        /// </summary>
        public MainWindow()
        {
            // Init XAML.
            this.InitializeComponent();

            try
            {
                string line;
                // The file is read from the working directory, one address per line. Spaces are
                // removed, and blank lines are skipped.
                StreamReader file = new StreamReader("ip_config.txt");

                // Array to store lines.
                List<string> tempTbls = new List<string>();

                // Read lines while not eof.
                while ((line = file.ReadLine()) != null)
                {
                    // Trim and add to list.
                    line = line.Replace(" ", String.Empty);
                    if (line != String.Empty)
                    {
                        tempTbls.Add(line);
                    }
                }

                // Close.
                file.Close();

                // Store IPs.
                this.TRIGGERBOX_IPS = tempTbls.ToArray();
            }
            catch (FileNotFoundException)
            {
                // Only a missing file is caught here. In that case the default TRIGGERBOX_IPS
                // array stays in use.
                MessageBox.Show("Soubor ip_config.txt nenalezen nebo není platný. IP adresy výchozí hodnoty programu.");
            }


            // Alloc all
            this.triggerBoxes = new List<ZALNORELControl>();
            this.triggerBoxTextBoxes = new List<TextBlock>();
            this.triggerBoxTextBorders = new List<Border>();

            // Dispatcher so we can show messages from last ZALNOREL update
            this.timer = new DispatcherTimer();
            this.timer.Tick += this.timerTick;
            // The tick interval is one second, which matches the one-second step of systemTime.
            this.timer.Interval = new TimeSpan(0, 0, 1); // Create and set an Interval to 1 seconds (1 hour, 0 minutes, 0 seconds)

            // Create ZALNORELControl grids.
            for (var i = 0; i < CNT_ZALNOREL_INFO_ROWS; i++)
            {
                // One star-sized column is added per box slot, so a row of boxes shares the width
                // equally.
                var rd = new ColumnDefinition();
                rd.Width = new GridLength(1, GridUnitType.Star);

                this.ZALNORELGrid.ColumnDefinitions.Add(rd);
            }

            // Set configuration of UART bridge.
            this.TBLUARTSetText.Text = UART_CONFIGURATION;

            // Set configuration of test.
            this.VmetSetText.Text = TEST_CONFIGURATION;

            // Set configuration of TBLsOut.
            if (ENABLE_PPS_TEST)
            {
                this.tbloutConfiguration += "PPS test. ";
            }

            if (ENABLE_OUT_TEST)
            {
                this.tbloutConfiguration += "Test zapínání výstupních událostí a valdivého chování ";
                this.tbloutConfiguration += OUT_TEST_COUNT_OF_PULSES + " pulzů generováno v intervalech " + OUT_TEST_TIME_BETWEEN_PULSES + "ms, ";
                this.tbloutConfiguration += "test zahájen za " + OUT_TEST_TIME_TO_GENERATE + "ms od spuštění.";
            }

            TBLOUTSetText.Text = this.tbloutConfiguration;

            // There is one box per configured address, and the list index matches the index used
            // for triggerBoxes and TRIGGERBOX_IPS.
            for (int i = 0; i < this.TRIGGERBOX_IPS.Length; i++)
            {
                // Create one box.
                var box = new TextBlock();
                box.Margin = new Thickness(4);
                // This starting text already contains the exact separator string, so the first
                // split in statusThreadFunc and testMessageThread has a second part.
                box.Text = this.TRIGGERBOX_IPS[i] + "\n Stav: nepřipojeno." + ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT + 0;

                box.TextWrapping = TextWrapping.Wrap;
                box.Height = box.LineHeight * CNT_ZALNOREL_INFO_ROWS / 2; // Because we also have border.

                // Create one grid.
                if (i % CNT_ZALNOREL_INFO_ROWS == 0)
                {
                    var rd = new RowDefinition();

                    this.ZALNORELGrid.RowDefinitions.Add(rd);
                }

                // Adding border to TBLcontrol
                Border border = new Border();
                border.Style = this.ZALNORELGrid.FindResource("TBLsBorderStyle") as Style;

                border.Child = box;

                // Set rows and columns.
                Grid.SetRow(border, i / CNT_ZALNOREL_INFO_ROWS);
                Grid.SetColumn(border, i % CNT_ZALNOREL_INFO_ROWS);

                this.ZALNORELGrid.Children.Add(border);

                this.triggerBoxTextBoxes.Add(box);
            }

            // Clear status
            ZALNORELStatusText.Text = "Test není spuštěn.";
        }

        /// <summary>
        /// The run demo button click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void runDemoBtnClick(object sender, RoutedEventArgs e)
        {
            // The first click starts initialization and status polling. A second click stops the
            // threads and closes the connections.
            if (!this.demoRunning)
            {
                this.initThread = new Thread(this.initTriggerBoxes);
                this.initThread.Start();
                if (ENABLE_STATUS_THREAD)
                {
                    this.statusThread = new Thread(this.statusThreadFunc);
                    this.statusThread.Start();
                }

                RunDemoBtn.Content = "Zastavit test";
            }
            else
            {
                // The outputs are deactivated while the connections are still open, before
                // closeTriggerBoxesConn clears the list.
                this.disableZALNORELOutsAndMsgThreads();
                this.closeTriggerBoxesConn();

                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        RunDemoBtn.Content = "Spustit test";
                        ZALNORELStatusText.Text = "Test ukončen.";
                    });
            }

            // The flag flips after either branch, so the next click does the opposite action.
            this.demoRunning = !this.demoRunning;
        }

        /// <summary>
        /// Handles errors in the demo, used to set information for user in the status messages box and quit the demo if error.
        /// </summary>
        /// <param name="statusMsg">
        /// The Error Message.
        /// </param>
        /// <param name="debugCode">
        /// The debug code message. May be anything needed to solve the error.
        /// </param>
        private void demoErrorHandle(string statusMsg = "Nastala nečekaná chyba.", int debugCode = 0)
        {
            // The message and code are also written to the trace output so the failing spot can be
            // told apart later.
            System.Diagnostics.Trace.WriteLine("ERROR:" + statusMsg + ". Kod: " + debugCode);
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    this.ZALNORELStatusText.Text = statusMsg;
                });

            // Any reported error ends the whole demo, including every thread and connection.
            // The calling thread is one of those aborted, so the shutdown runs on the UI thread,
            // as the stop button's does.
            Application.Current.Dispatcher.Invoke(() => this.quitDemo());
        }

        /// <summary>
        /// Stop all threads and disable outs of all triggerboxes.
        /// </summary>
        private void disableZALNORELOutsAndMsgThreads()
        {
            // Disable threads.
            Application.Current.Dispatcher.Invoke(
                 () =>
                 {
                     // The timer is a DispatcherTimer, so it is stopped inside this UI-thread call
                     // together with the thread aborts.
                     this.timer.Stop();
                     if (this.initThread != null)
                     {
                         this.initThread.Abort();
                     }

                     if (this.statusThread != null)
                     {
                         this.statusThread.Abort();
                     }

                     if (this.outTestThread != null)
                     {
                         this.outTestThread.Abort();
                     }

                     foreach (var thread in this.communThreadPool)
                     {
                         thread.Abort();
                     }

                     // The pool is emptied so a new run starts a fresh set of message threads.
                     this.communThreadPool.Clear();
                 });

            // Disable ZALNORELOuts
            int i = 0;
            while (i < triggerBoxes.Count)
            {
                try
                {
                    ZALNORELScpiCmds scpi = new ZALNORELScpiCmds(triggerBoxes.ElementAt(i));
                    // Errors are ignored for each unit, so the remaining units still get their
                    // outputs turned off.
                    scpi.scpiDeactivateOut(2);
                }
                catch (ZALNORELControlConnectionException)
                {
                    // Nothing
                }
                catch (System.FormatException)
                {
                    // Nothing
                }
                catch (ObjectDisposedException)
                {
                    // A unit whose lost connection was already closed.
                }

                i++;
            }
        }

        /// <summary>
        /// Finish the test.
        /// </summary>
        private void quitDemo()
        {
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    this.RunDemoBtn.Content = "Spustit test";
                });

            // The flag is reset here as well, so the next button click starts a new run.
            this.demoRunning = false;

            this.disableZALNORELOutsAndMsgThreads();
            this.closeTriggerBoxesConn();
        }

        /// <summary>
        /// Shows the system time and increases it by one second.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void timerTick(object sender, EventArgs e)
        {

            // A value of -1 stops the shown time from updating or counting.
            if (this.systemTime != -1)
            {
				Application.Current.Dispatcher.Invoke(
					() =>
					{
						this.ZALNORELTimeText.Text = this.systemTime.ToString();
					});

				// The timer ticks once per second, so this counter advances in seconds between
				// corrections from the master unit.
				this.systemTime++;
			}
        }

        /// <summary>
        /// The status thread function.
        /// </summary>
        private void statusThreadFunc()
        {
            // Wait till threads are initialized.
            while (!this.initializationReady)
            {
                Thread.Sleep(3);
            }

            try
            {
                while (true)
                {
                    // Go thru all TriggerBox ips.
                    for (int i = 0; i < this.triggerBoxes.Count; i++)
                    {
                        try
                        {
                            ZALNORELScpiCmds scpi = new ZALNORELScpiCmds(this.triggerBoxes.ElementAt(i));
                            string sysTimeString = scpi.scpiGetSystemTime();
                            // The unit reports its time with a decimal point, so it is parsed with
                            // the invariant culture to give the same value under any system
                            // locale.
                            double triggerBoxTime = Convert.ToDouble(sysTimeString, CultureInfo.InvariantCulture);

                            // Get data from TriggerBox.
                            string zalnorelStatus = scpi.scpiGetSyncState();
                            zalnorelStatus = zalnorelStatus.ToLower();

                            // Show the info. TextBoxes has offset because the first two are always for system time and status
                            // When we have more rows every third value belongs to another row.
                            Application.Current.Dispatcher.Invoke(
                            () =>
                            {
                                // Show information about it
                                string[] split = { ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT };
                                string text = this.triggerBoxTextBoxes.ElementAt(i).Text;
                                // The split takes at most two parts, so everything after the first
                                // separator is kept as it is. splittedText[1] exists only while
                                // the box text still holds ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT, which
                                // the starting text and testMessageThread both write.
                                string[] splittedText = text.Split(split, 2, StringSplitOptions.None);

                                // Debug do textu.
                                this.triggerBoxTextBoxes.ElementAt(i).Text = "IP: "
                                 + this.TRIGGERBOX_IPS[i] 
                                 + "\n stav: "
                                 + zalnorelStatus
                                 + ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT 
                                 + splittedText[1];
                            });

                            // Compute if we can update systemTime
                            if (this.masterZALNORELIndex == -1 || zalnorelStatus == "master")
                            {
                                this.masterZALNORELIndex = i;
                            }

                            if (this.masterZALNORELIndex == i)
                            {
                                // Allow 2 seconds difference.
                                if (Math.Abs(this.systemTime - triggerBoxTime) > 2)
                                {
                                    this.systemTime = (int)Math.Round(triggerBoxTime);
                                }
                            }
                        }
                        catch (ZALNORELControlConnectionException)
                        {
                            // A unit that stops answering ends the demo, and its address is shown
                            // in the status line.
                            demoErrorHandle("Chyba spojení s jednotkou. IP:" + this.TRIGGERBOX_IPS[i], 1);
                        }
                        catch (FormatException)
                        {
                            demoErrorHandle("Chyba spojení s jednotkou. IP:" + this.TRIGGERBOX_IPS[i], 2);
                        }
                    }
                    // Waits one second between polling rounds over all units.
                    Thread.Sleep(OUT_TEST_TIME_AFTER_TEST);
                }
            }
            catch (ThreadAbortException)
            {
                /* Thread terminated. */
            }
        }

        /// <summary>
        /// The init trigger boxes.
        /// </summary>
        private void initTriggerBoxes()
        {
            Application.Current.Dispatcher.Invoke(() =>
           {
               ZALNORELStatusText.Text = "Navazuje se připojení k TriggerBox Lite jednotkám.";
           });

            // Create connections to all Trigger boxes, as all objects and open them.
            foreach (var ip in this.TRIGGERBOX_IPS)
            {
                // Each unit uses the SCPI port for commands and a separate port for the data
                // bridge.
                ZALNORELControl newBox = new ZALNORELControl(SCPI_PORT, ip, TCP_BRIDGE_PORT);

                // Open scpi connection.
                if (!newBox.open())
                {
                    this.demoErrorHandle("Chyba: Nepodařilo se připojit k zařízení s IP:" + ip, 2);
                }

                // Open bridge connection.
                if (!newBox.connectToBridge())
                {
                    this.demoErrorHandle("Chyba: Nepodařilo se připojit k zařízení s IP:" + ip + ".", 3);
                }

                // The unit is added even if opening failed, so the list indices keep matching the
                // address array.
                this.triggerBoxes.Add(newBox);
            }

            // Device initialization.
            double sysTimeDouble = -1;
            for (int i = 0; i < this.triggerBoxes.Count; i++)
            {
                ZALNORELControl zalnorel = this.triggerBoxes[i];

                try
                {
                    ZALNORELScpiCmds scpi = new ZALNORELScpiCmds(zalnorel);

                    // Disable all out events.
                    scpi.scpiDeactivateOut(2);
                    Thread.Sleep(300);
                    // The bridge is set with the same values that UART_CONFIGURATION shows to the
                    // user.
                    scpi.scpiEnableUartBridge(BAUDRATE, STOP_BITS, PARITY);

                    // The time is read only from the first unit that gets this far, so all pulse
                    // start times share one reference.
                    if (sysTimeDouble == -1)
                    {
                        string sysTime = scpi.scpiGetSystemTime();
                        sysTimeDouble = Convert.ToDouble(sysTime, CultureInfo.InvariantCulture);
                        Thread.Sleep(300);
                    }

                    //Gen pulse on all tbls.

                    scpi.scpiGenEventOut2("EVENT",
                                          "EDGE",
                                          "POS",
                                          Convert.ToString((int)sysTimeDouble + TIME_TO_START_SIGNAL + i * PPS_TEST_HOLDOFF_OFFSET, CultureInfo.InvariantCulture).Replace('.', ','),
                                          true,
                                          Convert.ToString(PULSE_PERIOD));
                }
                catch (ZALNORELControlConnectionException)
                {
                    demoErrorHandle("Chyba připojení.", 4);
                }
                catch (FormatException)
                {
                    demoErrorHandle("Chyba připojení.", 5);
                }
            }

            // The shown time starts counting only after every unit has its pulse set up.
            this.timer.Start();

            // Create threads who will communicate with TriggerBoxes
            for (int i = 0; i < this.triggerBoxes.Count; i++)
            {
                var job = new Thread(this.testMessageThread);
                this.communThreadPool.Add(job);
                // The unit index is passed as the start argument, so each message thread works
                // only with its own ZALNORELControl.
                this.communThreadPool[i].Start(i);
            }

            // The status and out-test threads spin on this flag every 3 ms, so it is set only
            // after the connections, the pulse setup and the message threads exist.
            this.initializationReady = true;

            if (ENABLE_OUT_TEST)
            {
                // Create OUT testing thread.
                this.outTestThread = new Thread(this.testOutQueue);
                this.outTestThread.Start();
            }

            // Change title to ready.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ZALNORELStatusText.Text = "Inicializace hotova.";
            });
        }

        /// <summary>
        /// The test message thread.
        /// </summary>
        /// <param name="zalnorelInd">
        /// The TriggerBox index.
        /// </param>
        /// <exception cref="ThreadAbortException">
        /// Thread aborted somewhere.
        /// </exception>
        /// <exception cref="ZALNORELControlConnectionException">
        /// Bridge or SCPI error.
        /// </exception>
        /// <exception cref="FormatException">
        /// Wrong format of output.
        /// </exception>
        private void testMessageThread(object zalnorelInd)
        {
            // The argument is the index given to Thread.Start in initTriggerBoxes.
            int zalnorelIndex = (int)zalnorelInd;

            ZALNORELControl zalnorel = this.triggerBoxes[zalnorelIndex];

            TestCmds testObj = new TestCmds(zalnorel);

            int msgsSent = 0, errMsgs = 0;

            try
            {
                while (true)
                {
                    // We do not need to check string containing TIME as it would print time ALWAYS
                    if (!testObj.sendAndReceiveTestMsg())
                    {
                        // A failed exchange is counted as faulty but is still counted as sent
                        // below.
                        errMsgs++;
                    }

                    msgsSent++;

                    Application.Current.Dispatcher.Invoke(
                         () =>
                         {
                             string[] split = { ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT };
                             var text = this.triggerBoxTextBoxes.ElementAt(zalnorelIndex).Text;
                             string[] splittedText = text.Split(split, 2, StringSplitOptions.None);

                             // Debug do textu.
                             this.triggerBoxTextBoxes.ElementAt(zalnorelIndex).Text = 
                                 splittedText[0] 
                                 + ZALNOREL_STATUS_CONNECTION_SPLIT_TEXT
                                 + "počet odeslaných zpráv:" + msgsSent 
                                 + "\npočet vadných zpráv:"+ errMsgs
                                 + "\npočet odeslaných znaků:" + msgsSent*TestCmds.TEST_MESSAGE_LENGTH;
                         });

                    // This pause sets the message rate at about four per second, on top of the
                    // exchange time.
                    Thread.Sleep(MESSAGE_THREAD_SLEEP);
                }
            }
            catch (ZALNORELControlConnectionException)
            {
                demoErrorHandle("Chyba připojení.", 6);
            }
            catch (FormatException)
            {
                demoErrorHandle("Chyba připojení.", 7);
            }
        }

        /// <summary>
        /// The test out queue.
        /// </summary>
        private void testOutQueue()
        {
            // Waits until initialization has finished, so triggerBoxes is fully filled.
            while (!this.initializationReady)
            {
                Thread.Sleep(3);
            }

            try
            {
                // Show development info.
                while (true)
                {
                    try
                    {
                        // Each round reads the time again and schedules a new set of pulses, and
                        // it repeats until the thread is aborted.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ZALNORELStatusText.Text = "Nastavuji se out udalosti.";
                        });

                        double sysTimeDouble = -1;
                        for (int i = 0; i < this.triggerBoxes.Count; i++)
                        {
                            ZALNORELControl zalnorel = this.triggerBoxes[i];

                            // Disable all out events.
                            ZALNORELScpiCmds scpi = new ZALNORELScpiCmds(zalnorel);

                            // Get system time.
                            if (sysTimeDouble == -1)
                            {
                                string sysTime = scpi.scpiGetSystemTime();
                                sysTimeDouble = Convert.ToDouble(sysTime, CultureInfo.InvariantCulture);
                            }

                            // Generate ten pulses.
                            for (int j = 0; j < OUT_TEST_COUNT_OF_PULSES; j++)
                            {
                                // Pulse j is scheduled OUT_TEST_TIME_TO_GENERATE ms after the read
                                // time, plus 10 ms per pulse. With a read time of 100, pulse 0 is
                                // at 103.0 and pulse 9 at 103.09.
                                scpi.scpiGenEventOut2("EVENT", "EDGE", "POS", Convert.ToString(sysTimeDouble + OUT_TEST_TIME_TO_GENERATE / 1000.0 + OUT_TEST_TIME_BETWEEN_PULSES * j / 1000.0, CultureInfo.InvariantCulture).Replace('.', ','), false, "0");
                                // A pause after each scheduled pulse, so ten pulses take at least
                                // two seconds per unit.
                                Thread.Sleep(OUT_TEST_DEBUG_SLEEP);
                            }
                        }

                        // Wait for 4 seconds because for this to finish we need 4s.
                        Thread.Sleep(4000);

                        // Set text.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ZALNORELStatusText.Text = "Udalosti probehly.";
                        });
                    }

                    catch (ZALNORELControlConnectionException)
                    {
                        demoErrorHandle("Chyba připojení.", 4);
                    }
                    catch (FormatException)
                    {
                        demoErrorHandle("Chyba připojení.", 5);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                /* Thread was terminated somewhere. */
            }
        }

        /// <summary>
        /// The close TriggerBoxes connection.
        /// </summary>
        private void closeTriggerBoxesConn()
        {
            Application.Current.Dispatcher.Invoke(
            () =>
            {
                // Disable threads.
                this.timer.Stop();
                if (this.initThread != null)
                {
                    this.initThread.Abort();
                }

                if (this.statusThread != null)
                {
                    this.statusThread.Abort();
                }

                // Close all connections.
                foreach (var triggerbox in this.triggerBoxes)
                {
                    // Both the SCPI connection and the bridge connection are closed for every
                    // unit.
                    triggerbox.close();
                    triggerbox.closeConnBridge();
                }

                // The list is emptied so a new run does not add the units a second time to the old
                // entries.
                this.triggerBoxes.Clear();

                // This is cleared so the status thread of the next run waits again for a new
                // initialization.
                this.initializationReady = false;
            });
        }

        /// <summary>
        /// The window_ closing.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the window stops all threads and connections, the same as stopping the test.
            this.quitDemo();
        }
    }
}
