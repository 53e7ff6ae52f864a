using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
namespace EvvoDor
{
    /// <summary>
    /// Interakční logika pro MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Port pro SCPI a TCP socket
        /// </summary>
        private const Int32 SCPI_PORT = 5025;
        /// <summary>
        /// Port pro TCP bridge
        /// </summary>
        private const int TCP_BRIDGE_PORT = 5027;

        //UART TCP BRIDGE
        /// <summary>
        /// Baudová rychlost pro TCP bridge.
        /// </summary>
        private const string BAUDRATE = "9600";
        /// <summary>
        /// Počet stop bitů v komunikaci UART.
        /// </summary>
        private const string STOP_BITS = "2";
        /// <summary>
        /// Parita v komunikaci UART.
        /// </summary>
        private const string PARITY = "NONE";
        /// <summary>
        /// Nastavení UART komunikace k TriggerBoxu.
        /// </summary>
        private const string UART_CONFIGURATION =
            "Baudrate: " + MainWindow.BAUDRATE + ", " +
            "Stop bity: " + MainWindow.STOP_BITS + ", " +
            "Parita: žádná.";
        //VMETR BURST
        /// <summary>
        /// Časový interval kdy by se mělo spustit měření v sekundách.
        /// </summary>
        private const double TIME_TO_START_MEAS_BURST = 5;
        /// <summary>
        /// Trigger pulse period passed as-is to the unit's event output; the plot divides it by
        /// GRAPH_TIME_DIVIDOR, so 10000000 / 1000000 gives 10 time units between consecutive
        /// samples on the X axis.
        /// </summary>
        private const Int32 BURST_PERIOD = 10000000;
        /// <summary>
        /// Počet požadovaných měření.
        /// </summary>
        private const int BURST_MEAS_CNT = 100;
        /// <summary>
        /// Typ měření z voltmetru.
        /// </summary>
        private const string MEAS_TYPE = "VOLT:DC 10,MAX";
        /// <summary>
        /// Čas uspání vlákna měření pro velké rozdíly času.
        /// </summary>
        private const int MEAS_THREAD_SLEEP = 1000;

        /// <summary>
        /// Nastavení voltmetru.
        /// </summary>
        private static readonly string VMET_CONFIGURATION =
            "Měření s ext. triggerem. Počet měření: "
            + BURST_MEAS_CNT + ".";
        //VMETR BURST END
        //ZALNOREL OUT
        /// <summary>
        /// Nastavení výstupu TriggerBox Lite.
        /// </summary>
        private static readonly string TBLOUT_CONFIGURATION =
            "Pulsy s periodou: " + BURST_PERIOD / 1000000
            + " ms, generování začne v daném čase.";

        /// <summary>
        /// Konstanta pro převod času na údajích ze zařízení
        /// na vykreslovací filtr.
        /// </summary>
        private const double GRAPH_TIME_DIVIDOR = 1000000;

        /// <summary>
        /// Konstanta se počtem řádků v levém sloupci v ZALNOREL listu.
        /// </summary>
        private const int CNT_ZALNOREL_INFO_ROWS = 4;

        /// <summary>
        /// Příznak toho, že se zrovna běží demo.
        /// </summary>
        private bool demoRunning = false;

        /// <summary>
        /// Příznak toho, že je připojení k zařízením k dispozici.
        /// </summary>
        private bool initializationReady = false;

        /// <summary>
        /// Vlákno pro měření.
        /// </summary>
        private Thread measureThread;
        /// <summary>
        /// Vlákno pro výpis informací o stavu synchronizace jednotek.
        /// </summary>
        private Thread statusThread;
        /// <summary>
        /// Thread inicializace připojení k jednotkám.
        /// </summary>
        private Thread initThread;
        /// <summary>
        /// Časovač. Tiká jednou za vteřinu.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// IP adresy triggerboxů na kterých se provádí testování. Lze editovat v konstruktoru.
        /// </summary>
        private readonly string[] TRIGGERBOX_IPS = new string[] {
            "192.168.1.11"
        };

        /// <summary>
        /// Jednotlivá připojení k TriggerBox Lite.
        /// </summary>
        private List<ZALNORELControl> triggerBoxes;

        /// <summary>
        /// Index TriggerBoxu, který je označen jako "MASTER".
        /// </summary>
        private int masterZALNORELIndex = -1;

        /// <summary>
        /// Seconds shown in the time box; advanced once per timer tick and overwritten from the
        /// master unit's clock when they drift more than 2 apart. The value -1 freezes the display,
        /// because timerTick returns early on it.
        /// </summary>
        private int systemTime = 0;
        /// <summary>
        /// Objekty v horním panelu pro vypisování informací o TriggerBoxech.
        /// </summary>
        private List<TextBlock> triggerBoxTextBoxes;
        /// <summary>
        /// Objekty v horním panelu pro vypisování informací o TriggerBoxech.
        /// </summary>
        private List<Border> triggerBoxTextBorders;
        /// <summary>
        /// Barvy grafů.
        /// </summary>
        private readonly Color[] GRAPH_LINE_COLORS =
        {
            Colors.Red,Colors.Blue,Colors.Orange,
            Colors.Green,Colors.Yellow,Colors.Gray,
            Colors.Brown,Colors.Black
        };

        /// <summary>
        /// Konstruktor hlavního okna aplikace.
        /// Nastaví se komponenty a načítají se konfigurace z jiných souborů.
        /// Konfigurace hlavně IP adres a portů.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //Načtení konfigurace IP adres z ip_config.txt
            //Objekt ze souboru načteného textu.
            String line;
            // Only FileNotFoundException falls back to the built-in IP list; other read errors are
            // not caught here.
            try
            {
                //Objekt obsahující načtená data ze souboru.
                StreamReader sr = new StreamReader("ip_config.txt");
                List<String> ips = new List<String>();
                while ((line = sr.ReadLine()) != null)
                {
                    // Spaces are stripped from each line, and every line that is not empty
                    // becomes an IP entry.
                    line = line.Replace(" ", string.Empty);
                    if (line != string.Empty)
                        ips.Add(line);
                }
                //Zavření souboru.
                sr.Close();
                //Přiřazení ip adres.
                TRIGGERBOX_IPS = ips.ToArray();
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Soubor ip_config.txt nenalezen nebo není platný." +
                                " IP adresy výchozí hodnoty programu.");
            }
            //Vytvoření listů komponent.
            triggerBoxes = new List<ZALNORELControl>();
            triggerBoxTextBoxes = new List<TextBlock>();
            triggerBoxTextBorders = new List<Border>();
            //Vytvoření časovače pro časové okénko.
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timerTick);
            //Nastavení intervalu časovače na vteřinu.
            timer.Interval = new TimeSpan(0, 0, 1);

            //Přidání sloupců do spodní části s výpisy o TriggerBoxech.
            for (int i = 0; i < MainWindow.CNT_ZALNOREL_INFO_ROWS; i++)
            {
                ColumnDefinition coldef = new ColumnDefinition();
                coldef.Width = new GridLength(1, GridUnitType.Star);
                ZALNORELGrid.ColumnDefinitions.Add(coldef);
            }

            //Nastavení nadpisů horní části.
            TBLUARTSetText.Text = MainWindow.UART_CONFIGURATION;
            VmetSetText.Text = MainWindow.VMET_CONFIGURATION;
            TBLOUTSetText.Text = MainWindow.TBLOUT_CONFIGURATION;

            //Inicializace horního panelu s vypisováním informací o Trigger BOXech.
            for (int i = 0; i < TRIGGERBOX_IPS.Length; i++)
            {
                //Přidání nového TexxBloku do spodní části.
                TextBlock textBlock = new TextBlock();
                textBlock.Margin = new Thickness(4);
                textBlock.Text = TRIGGERBOX_IPS[i] + "\n Stav: nepřipojeno.";
                textBlock.TextWrapping = TextWrapping.Wrap;
                // LineHeight is NaN by default, so this height depends on whether a line height
                // has been set in a style.
                textBlock.Height = textBlock.LineHeight * 2;
                //Přidání nového Row do spodního panelu, pokud aktuální v nějakém rowDefinitions není prázdný.
                //Aktuální row je v kterém se nacházejí jednotky / celé číslo.
                if (i % MainWindow.CNT_ZALNOREL_INFO_ROWS == 0)
                {
                    RowDefinition rwDef = new RowDefinition();
                    ZALNORELGrid.RowDefinitions.Add(rwDef);
                }
                //Vytvoření obalu.
                Border border = new Border();
                border.Style = FindResource("TBLsBorderStyle") as Style;
                border.Child = textBlock;
                //Nastavení pozice Borderu.
                Grid.SetRow(border, i / MainWindow.CNT_ZALNOREL_INFO_ROWS);
                //Indexy sloupců počítány podle počtu konstanty počtu
                // vypisovacích labelů v jednom sloupci(ZALNOREL).
                Grid.SetColumn(border, i % MainWindow.CNT_ZALNOREL_INFO_ROWS);

                ZALNORELGrid.Children.Add(border);
                //Textblooky pro vypisování informací o připojených Trigger Boxech.
                triggerBoxTextBoxes.Add(textBlock);
            }
        }

        /// <summary>
        /// Událost kliknutí na tlačítko "spustit demo".
        /// </summary>
        /// <param name="sender">Reference na objekt co spustil událost.</param>
        /// <param name="e">Argumenty dané události.</param>
        private void runDemoBtnClick(object sender, RoutedEventArgs e)
        {
            // All three threads are started together; the measurement and status threads spin
            // until initTriggerBoxes sets initializationReady.
            if (!demoRunning)
            {//Spuštění dema.
                initThread = new System.Threading.Thread(new ThreadStart(initTriggerBoxes));
                initThread.Start();
                //Thread pro měření a thread pro aktualizace synchronizace / stavu jednotek.
                measureThread = new System.Threading.Thread(new ThreadStart(measureThreadFunc));
                measureThread.Start();
                statusThread = new System.Threading.Thread(new ThreadStart(statusThreadFunc));
                statusThread.Start();
                //Přepsaní textu tlačítka na ukončení.
                RunDemoBtn.Content = "Zastavit demo";
            }
            else
            {
                //Uzavření připojení do Trigger Boxů.
                closeTriggerBoxesConn();
                //Změna textu na tlačítku.
                Application.Current.Dispatcher.Invoke(() => {
                    RunDemoBtn.Content = "Spustit demo";
                    ZALNORELStatusText.Text = "Demo ukončeno.";
                });
            }
            // Toggled after either branch, so a stop followed by quitDemo from an error path
            // leaves the flag consistent only because quitDemo also assigns it.
            demoRunning = !demoRunning;
        }

        /// <summary>
        /// Funkce jednotného ošetřování chyb.
        /// </summary>
        /// <param name="statusMsg">Výpis o jaké chybě se jedná.</param>
        /// <param name="debugCode">Pro debug.</param>
        private void demoErrorHandle(String statusMsg = "Nastala nečekaná chyba.", int debugCode = 0)
        {
            // Zápis chyby do trace výpisu.
            Trace.WriteLine("ERROR:" + statusMsg + ". " +
                           "Kod: " + debugCode);
            // Invoke blocks the worker until the UI thread has updated the text, so the message is
            // shown before quitDemo aborts the threads.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ZALNORELStatusText.Text = statusMsg;
            });
            //Ukončení dema
            quitDemo();
        }

        /// <summary>
        /// Ukončuje demo, uzavírá spojení s TriggerBOXy.
        /// Volá v případě erroru více threadů.
        /// </summary>
        private void quitDemo()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                RunDemoBtn.Content = "Spustit demo";
            });
            // Called from worker threads and from Window_Closing; closeTriggerBoxesConn does the
            // real teardown on the dispatcher.
            demoRunning = false;
            closeTriggerBoxesConn();
        }
        /// <summary>
        /// Metoda časovače. Volána 1x za vteřinu.
        /// </summary>
        /// <param name="sender">Reference na objekt co spustil událost.</param>
        /// <param name="e">Argumenty dané události.</param>
        private void timerTick(object sender, EventArgs e)
        {
            // A system time of -1 suppresses both the display update and the increment.
            if (this.systemTime == -1)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                //Změna popisku.
                this.ZALNORELTimeText.Text = this.systemTime.ToString();
            });
            //Zvýšení systémového času.
            systemTime++;
        }

        /// <summary>
        /// Funkce měřícího vlákna.
        /// </summary>
        private void measureThreadFunc()
        {
            // Polls every 3 ms until initialization finishes; the flag is set only after all units
            // were opened and the timer started.
            while (!initializationReady)
            {
                //Čekání na inicializaci.
                Thread.Sleep(3);
            }
            try
            {
                while (true)
                {
                    //Nastavení spojení. Vytvoření bursrt mode a nastavení UART.
                    initMeasurement();
                    //Uspaní vlákna měření na tolik jak je dlouhé měření.
                    Thread.Sleep((Convert.ToInt32(MainWindow.TIME_TO_START_MEAS_BURST) * MainWindow.MEAS_THREAD_SLEEP) + MainWindow.MEAS_THREAD_SLEEP);
                    //Nahrání dat a zobrazení v grafu.
                    processMeasData();
                    //Uspaní vlákna měření na tolik jak je dlouhé měření.
                    Thread.Sleep(MainWindow.MEAS_THREAD_SLEEP);
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
        }

        /// <summary>
        /// Metoda vlákna pro aktualizaci statusu TriggerBox závislostí na synchronizaci.
        /// </summary>
        private void statusThreadFunc()
        {
            while (!initializationReady)
            {
                //Čekání na inicializaci.
                Thread.Sleep(3);
            }

            try
            {
                while (true)
                {
                    for (int i = 0; i < triggerBoxes.Count; i++)
                    {
                        try
                        {
                            //Dotaz na status jednotky v test setupu
                            ZALNORELScpiCmds scpiCmds = new ZALNORELScpiCmds(triggerBoxes.ElementAt(i));
                            //Vyžádání systémového času.
                            string time = scpiCmds.scpiGetSystemTime();
                            //Převod udaného času na double.
                            double recvTime = Convert.ToDouble(time, System.Globalization.CultureInfo.InvariantCulture);
                            //Požádání o status enable.
                            string zalnorelStatus = scpiCmds.scpiGetSyncState();
                            // Lower-cased so the comparison with "master" does not depend on the
                            // unit's letter case.
                            zalnorelStatus = zalnorelStatus.ToLower();
                            //Aktualizace horního panelu s připojenými TriggerBoxami.
                            
                            //Změna textu v horním panelu.
                            Application.Current.Dispatcher.Invoke(() => {
                                // ElementAt(i) relies on the text blocks and triggerBoxes sharing
                                // the order of TRIGGERBOX_IPS.
                                triggerBoxTextBoxes.ElementAt(i).Text =
                                    "IP: " + TRIGGERBOX_IPS[i] + "\n stav: " + zalnorelStatus;
                            });
                            // The first unit polled becomes master until one reports "master"; the
                            // comparison needs the lower-cased reply, so any reply with extra
                            // characters never matches and the first unit stays master.
                            if (masterZALNORELIndex == -1 || zalnorelStatus == "master")
                            {
                                //Nejedná-li se o masterZALNORELIndex, je nastaven na tento prvek.
                                masterZALNORELIndex = i;
                            }
                            //Jestli se jedná o master.
                            if (masterZALNORELIndex == i)
                            {
                                //Aktualizace systémového času podle masterZALNORELIndex.
                                if (Math.Abs(systemTime - recvTime) > 2)
                                {
                                    // Resync only when the gap exceeds 2 seconds, so the local
                                    // one-second tick is not reset on every poll by sub-second
                                    // differences, e.g. local 100 against received 101.4 leaves
                                    // 100 untouched, while 103.6 sets 104.
                                    systemTime = (int)Math.Round(recvTime);
                                }
                            }
                        }
                        catch (ZALNORELControlConnectionException)
                        {
                            demoErrorHandle("Chyba spojení s jednotkou. IP:" + TRIGGERBOX_IPS[i], 1);
                        }
                        catch (FormatException)
                        {
                            demoErrorHandle("Chyba spojení s jednotkou. IP:" + TRIGGERBOX_IPS[i], 2);
                        }
                    }
                    // Units are polled once per second, the same period as the display timer.
                    Thread.Sleep(MainWindow.MEAS_THREAD_SLEEP);
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
        }

        /// <summary>
        /// Metoda inicializačního vlákna.
        /// </summary>
        private void initTriggerBoxes()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ZALNORELStatusText.Text =
                    "Navazuje se připojení k TriggerBox Lite jednotkám.";
            });

            foreach (String IP in TRIGGERBOX_IPS)
            {
                ZALNORELControl newBox = new ZALNORELControl(MainWindow.SCPI_PORT, IP,
                    MainWindow.TCP_BRIDGE_PORT);
                // A failed open still reports the error, then the code goes on to the bridge
                // connection and adds the unit.
                if (!newBox.open())
                {
                    demoErrorHandle("Chyba: Nepodařilo se připojit k zařízení s " +
                                    "IP:" + IP, 2);
                }
                if (!newBox.connectToBridge())
                {
                    demoErrorHandle("Chyba: Nepodařilo se připojit k zařízení s " +
                                    "IP:" + IP + ".", 3);
                }
                triggerBoxes.Add(newBox);
            }
            // The display clock starts only after all units are in the list, so the first shown
            // time follows a completed connection pass.
            timer.Start();

            // Releases the measurement and status threads waiting in their polling loops.
            initializationReady = true;
        }

        /// <summary>
        /// Metoda pro uzavírání připojení k zařízením a zastavování vláken.
        /// </summary>
        private void closeTriggerBoxesConn()
        {
            // Runs on the UI thread because the timer is a DispatcherTimer and the list is read by
            // the worker threads.
            Application.Current.Dispatcher.Invoke(() =>
            {
                //Kontroly kvůli chybě při zavírání demo aplikace.
                if (timer != null)
                {
                    timer.Stop();
                }
                if (initThread != null)
                {
                    // Aborting raises ThreadAbortException in each worker; the measurement and
                    // status loops catch it and return.
                    initThread.Abort();
                }
                if (measureThread != null)
                {
                    measureThread.Abort();
                }
                if (statusThread != null)
                {
                    statusThread.Abort();
                }
                // Each unit closes its SCPI connection first and then its bridge connection.
                foreach (ZALNORELControl triggerBox in triggerBoxes)
                {
                    triggerBox.close();
                    triggerBox.closeConnBridge();
                }
                // Emptied and the ready flag reset so a new start connects again from scratch and
                // the workers wait anew.
                triggerBoxes.Clear();
                initializationReady = false;
            });
        }

        /// <summary>
        /// Inicializace měření (uart a vmetr).
        /// </summary>
        private void initMeasurement()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ZALNORELStatusText.Text =
                    "Nastavuje se měření.";
            });
            //Čas startu měření, negativní => dosud neznámý.
            double burstStartTime = -1;
            //Nastavení spojovacích mezi zařízeními a měření.
            foreach (ZALNORELControl trigbox in triggerBoxes)
            {
                try
                {
                    //Nastavení UART bridge na daném triggerboxu.
                    ZALNORELScpiCmds zalnorelCmds = new ZALNORELScpiCmds(trigbox);
                    VmetScpiCmds vmetCmds = new VmetScpiCmds(trigbox);
                    zalnorelCmds.scpiEnableUartBridge(MainWindow.BAUDRATE,
                        MainWindow.STOP_BITS,
                        MainWindow.PARITY);
                    // The voltmeter is configured through the UART bridge just enabled, so the
                    // bridge must be set up first.
                    vmetCmds.setBurstTriggerMeas(MainWindow.BURST_MEAS_CNT, MainWindow.MEAS_TYPE);
                    //Individuální nastavení startu měří, jen pokud to není nastaveno.

                    if (burstStartTime == -1)
                    {
                        //Výpočet společného času startu měření a generace událostí (burst mode).
                        string time = zalnorelCmds.scpiGetSystemTime();
                        burstStartTime = Convert.ToDouble(time,
                            System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // Start time is the unit's system time plus 5 seconds, passed as
                    // "seconds,fraction" whatever the current culture.
                    zalnorelCmds.scpiGenEventOut2("EVENT", "EDGE", "POS",
                        Convert.ToString(burstStartTime + MainWindow.TIME_TO_START_MEAS_BURST,
                            System.Globalization.CultureInfo.InvariantCulture).Replace('.', ','),
                        true,
                        Convert.ToString(BURST_PERIOD)
                        );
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

        /// <summary>
        /// Metoda pro načítání dat z měření.
        /// </summary>
        private void processMeasData()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ZALNORELStatusText.Text =
                    "Načítají se data z měření.";
            });
            //Odstranění dat.
            Application.Current.Dispatcher.Invoke(() =>
            {
                plotter.Children.RemoveAll(typeof(LineGraph));
            });
            //Index ZALNOREL.
            int i = 0;
            foreach (ZALNORELControl trigbox in triggerBoxes)
            {
                try
                {
                    
                    ZALNORELScpiCmds zalnorelCmds = new ZALNORELScpiCmds(trigbox); //ZALNOREL SCPI commands
                    VmetScpiCmds vmetCmds = new VmetScpiCmds(trigbox);
                    // Output 2 is switched off before reading so no further triggers arrive while
                    // the burst data are fetched; the bridge is disabled only after the fetch
                    // because the voltmeter is reached through it.
                    zalnorelCmds.scpiDeactivateOut(2);
                    List<double> values = vmetCmds.fetchDataFromBurst();
                    zalnorelCmds.scpiDisableUartBridge();
                    //Update informací a zobrazení dat v grafu.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        //Zobrazení grafu.
                        showDataOnPlot(values, i);
                    });
                }
                catch (ZALNORELControlConnectionException)
                {
                    demoErrorHandle("Chyba připojení.", 5);
                }
                i++;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                //Automatické nastavení Viewportu.
                plotter.FitToView();
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                ZALNORELStatusText.Text = "Měření dokončeno.";
            });
        }

        /// <summary>
        /// Vykresluje daná data do bodového grafu.
        /// </summary>
        /// <param name="values">Data k vykreslení.</param>
        /// <param name="zalnorelIndex">Index ZALNOREL v zařízeních.</param>
        private void showDataOnPlot(List<double> values, int zalnorelIndex)
        {
            double[] timeArray = new double[values.Count];
            double[] valueArray = new double[values.Count];
            for (var i = 0; i < values.Count; i++)
            {
                //Čas měření v ms odvozený od periody triggeru.
                timeArray[i] = i * (BURST_PERIOD / GRAPH_TIME_DIVIDOR);
                valueArray[i] = values.ElementAt(i);
            }

            //Pro bodový graf je třeba dat formátu příjmajícího v konstruktoru:IPointDataSource.
            //X odpovídá ose X; Y odpovídá ose Y.
            var xDataSource = timeArray.AsXDataSource();
            var yDataSource = valueArray.AsYDataSource();

            //Vytvoření data source.
            var datasource = xDataSource.Join(yDataSource);

            //Přidání dat do bodového grafu.
            plotter.AddLineGraph(datasource, GRAPH_LINE_COLORS[zalnorelIndex % GRAPH_LINE_COLORS.Length], 1,
                                    TRIGGERBOX_IPS.ElementAt(zalnorelIndex));
        }

        /// <summary>
        /// Funkce volána při ukončování aplikace.
        /// </summary>
        /// <param name="sender">Reference na objekt co spustil událost.</param>
        /// <param name="e">Argumenty dané události.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Zavírání připojení k zařízením.
            quitDemo();
        }

    }
}
