/*
 * Builds the signal panel: fills its combo boxes with Czech labels and turns the user's choices
 * into calls on the main window's ScpiCtrl object, which generate or stop a signal on output 1–3
 * and start or stop event capture on input 1–2. Every handler reads the selected combo text and
 * maps it, through a switch on the exact label strings, to a channel number or keyword. The check
 * boxes and the signal combo enable or disable the text boxes, and each output's status label
 * records the last command sent to it. Captured events arrive through addCatchedEvents as
 * comma-separated text and are shown newest first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace WpfApplication1
{
    /// <summary>
    /// Interaction logic for Signals.xaml
    /// </summary>
    public partial class Signals : UserControl
    {
        /// <summary>
        /// Kept as a field while the other item lists stay local. Its order makes index 0,
        /// "Událost", the signal selected at start.
        /// </summary>
        private List<string> signalComboList;

        /// <summary>
        /// Set to true when a signal is sent to that output and back to false when the output is
        /// deactivated.
        /// </summary>
        private Boolean out1Active = false;
        private Boolean out2Active = false;
        private Boolean out3Active = false;

        public Signals()
        {
            InitializeComponent();

            /* Doplnění položek od polí */
            signalComboList = new List<string>();
            // These label strings are matched verbatim by the switch cases in the handlers below,
            // so renaming an item means changing the matching case too.
            signalComboList.Add("Událost");
            signalComboList.Add("PPS");
            signalCombo.ItemsSource = signalComboList;
            signalCombo.SelectedIndex = 0;
            List<string> outComboList = new List<string>();
            outComboList.Add("OUT1");
            outComboList.Add("OUT2");
            outComboList.Add("OUT3");
            outCombo.ItemsSource = outComboList;
            outCombo.SelectedIndex = 0;
            List<string> eventComboList = new List<string>();
            eventComboList.Add("Hrana");
            eventComboList.Add("Puls");
            eventCombo.ItemsSource = eventComboList;
            eventCombo.SelectedIndex = 0;
            List<string> edgeComboList = new List<string>();
            edgeComboList.Add("Náběžná");
            edgeComboList.Add("Spádová");
            edgeCombo.ItemsSource = edgeComboList;
            edgeCombo.SelectedIndex = 0;
            List<string> inComboList = new List<string>();
            inComboList.Add("IN1");
            inComboList.Add("IN2");
            inCombo.ItemsSource = inComboList;
            inCombo.SelectedIndex = 0;
            List<string> inEdgeComboList = new List<string>();
            // Index 0 is the default and maps to the keyword BOTH in catchEvButton_Click.
            inEdgeComboList.Add("Obě hrany");
            inEdgeComboList.Add("Náběžná");
            inEdgeComboList.Add("Sestupná");
            inEdgeCombo.ItemsSource = inEdgeComboList;
            inEdgeCombo.SelectedIndex = 0;
        }

        /*
         * Vyčistí data z panelu o zachycených událostech.
         */
        public void clearAll()
        {
            // Only the event log is cleared; the output status labels keep their text.
            catchEvTextBox.Text = "";
        }

        /*
         * Přidá naposlední přijatou událost do panelu o zachycených událostech.
         * @param {string} text text události
         * @exception {ArgumentException} špatný parametr text
         */
        public void addCatchedEvents(string text)
        {
            // Expected form is "channel,edge,time", e.g. "1,POS,12.5". A channel other than 1 or
            // 2, or an edge other than POS or NEG, throws before anything is shown.
            string[] textParts = text.Split(',');
            String tempText = "";
            switch (textParts[0])
            {
                case "1":
                    tempText += "Vstup IN1: ";
                    break;
                case "2":
                    tempText += "Vstup IN2: ";
                    break;
                default:
                    throw new ArgumentException();
            }
            switch (textParts[1])
            {
                case "POS":
                    tempText += "náběžná hrana";
                    break;
                case "NEG":
                    tempText += "spádová hrana";
                    break;
                default:
                    throw new ArgumentException();
            }

            string[] timeArray = textParts[2].Split('.');
            // The seconds part is rejoined with a comma, so "12.5" is displayed as "12,5".
            tempText += " v čase " + timeArray[0] + "," + timeArray[1];

            // The new entry is placed in front of the existing text, so the latest event is at the
            // top. "1,POS,12.5" adds "Vstup IN1: náběžná hrana v čase 12,5".
            catchEvTextBox.Text = tempText + catchEvTextBox.Text;
        }

        private void periodicallyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the comparison treats an undetermined state as
            // unchecked.
            if (periodicallyCheckBox.IsChecked == true)
            {
                periodTextBox.Enabled = true;
            }
            else
            {
                periodTextBox.Enabled = false;
            }
        }

        /// <summary>
        /// Sending immediately needs no time, so the time box is disabled while this box is
        /// checked.
        /// </summary>
        private void timeImmediateCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (timeImmediateCheckBox.IsChecked == true)
            {
                timeOfGenTextBox.Enabled = false;
            }
            else
            {
                timeOfGenTextBox.Enabled = true;
            }
        }

        /*
         * Vygeneruje výstupní signál v závislosti na nastavených parametrech.
         * @exception {ArgumentException} špatný parametr signál, událost, hrana nebo výstupní kanál
         */
        private void generateButton_Click(object sender, RoutedEventArgs e)
        {
            // Each press fetches the ScpiCtrl object from the main window again instead of keeping
            // a reference.
            ScpiCtrl scpi = ((MainWindow)System.Windows.Application.Current.MainWindow).getScpi();
            
            // signal, evType, edge and time go to scpiGenEventOut as device keywords, while str
            // collects the Czech summary shown on the output's label.
            String signal = "";
            String time = "";
            String edge = "";
            String evType = "";
            String periodVal = "";
            String str = "";
            String[] timeArray;
            Boolean periodicity;

            switch ((String)signalCombo.SelectedItem)
            {
                case "PPS":
                    signal = "PPS";
                    str = "Generování PPS";
                    break;
                case "IRIG-B":
                    signal = "IRIG-B";
                    str = "Generování IRIG-B";
                    break;
                case "Událost":
                    signal = "EVENT";
                    str = "Generování události; v čase: ";
                    if (timeImmediateCheckBox.IsChecked == true)
                    {
                        // An immediate event is sent with the time "0,0".
                        time = "0,0";
                        str += "okamžitě; ";
                    }
                    else
                    {
                        // Spaces are removed and the text is split at the comma, e.g. "12, 500"
                        // becomes "12,500" with parts "12" and "500". For "12," the summary shows
                        // just "12".
                        time = timeOfGenTextBox.Text.Replace(" ", "");
                        timeArray = time.Split(new char[] { ',' });
                        str += (timeArray[0] + (timeArray[1] != "" ? "," + timeArray[1] : "")) + "; ";
                    }

                    switch ((String)eventCombo.SelectedItem)
                    {
                        case "Puls":
                            evType = "PULS";
                            break;
                        case "Hrana":
                            evType = "EDGE";
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    switch ((String)edgeCombo.SelectedItem)
                    {
                        case "Náběžná":
                            edge = "POSITIVE";
                            break;
                        case "Spádová":
                            edge = "NEGATIVE";
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    // The summary uses the displayed Czech labels, not the keywords sent to the
                    // device.
                    str += (String)eventCombo.SelectedItem + "; první hrana: " + (String)edgeCombo.SelectedItem;
                    break;
                default:
                    throw new ArgumentException();
            }
            // The periodic flag and the period text are read for every signal type, and the period
            // text is passed on even when the flag is false. Only the summary depends on the flag.
            periodicity = periodicallyCheckBox.IsChecked == true;
            periodVal = periodTextBox.Text.Replace(" ", "");
            if (periodicity)
            {
                str += "; perioda:" + periodVal;
            }

            // The output label picks the channel number 1–3 passed to the device. The label and
            // flag are updated only after scpiGenEventOut returns, so an exception leaves the
            // previous status visible.
            switch ((String)outCombo.SelectedItem)
            {
                case "OUT1":
                    scpi.scpiGenEventOut(1, signal, evType, edge, time, periodicity, periodVal);
                    out1StateLabel.Content = str;
                    out1Active = true;
                    break;
                case "OUT2":
                    scpi.scpiGenEventOut(2, signal, evType, edge, time, periodicity, periodVal);
                    out2StateLabel.Content = str;
                    out2Active = true;
                    break;
                case "OUT3":
                    scpi.scpiGenEventOut(3, signal, evType, edge, time, periodicity, periodVal);
                    out3StateLabel.Content = str;
                    out3Active = true;
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        private void signalCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the event signal uses time, event type, edge and period, so for any other
            // signal all of these controls are turned off.
            if ((string)signalCombo.SelectedItem != "Událost")
            {
                periodicallyCheckBox.IsEnabled = false;
                timeImmediateCheckBox.IsEnabled = false;
                // The text boxes are disabled after their check boxes. Re-applying a check box's
                // state can turn its text box back on, and that would otherwise undo this step.
                timeOfGenTextBox.Enabled = false;
                eventCombo.IsEnabled = false;
                edgeCombo.IsEnabled = false;
                periodTextBox.Enabled = false;
            }
            else 
            {
                // When the controls are re-enabled the text boxes are left as they are; the
                // IsEnabledChanged handlers below restore them from the check-box state.
                eventCombo.IsEnabled = true;
                edgeCombo.IsEnabled = true;
                periodicallyCheckBox.IsEnabled = true;
                timeImmediateCheckBox.IsEnabled = true;
            }
        }

        private void periodicallyCheckBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Passing null is acceptable because the click handler reads only the check box's
            // IsChecked and ignores both arguments.
            periodicallyCheckBox_Click(sender, null);
        }

        private void timeImmediateCheckBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            timeImmediateCheckBox_Click(sender, null);
        }

        /*
         * Vypne výstup.
         * @exception {ArgumentException} špatný výstupní kanál
         */
        private void deactivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike generating, the label and flag change before the device call here, so the
            // status reads "Deaktivováno" even if scpiDeactivateOut fails.
            ScpiCtrl scpi = ((MainWindow)System.Windows.Application.Current.MainWindow).getScpi();

            switch ((String)outCombo.SelectedItem)
            {
                case "OUT1":
                    out1StateLabel.Content = "Deaktivováno";
                    out1Active = false;
                    scpi.scpiDeactivateOut(1);
                    break;
                case "OUT2":
                    out2StateLabel.Content = "Deaktivováno";
                    out2Active = false;
                    scpi.scpiDeactivateOut(2);
                    break;
                case "OUT3":
                    out3StateLabel.Content = "Deaktivováno";
                    out3Active = false;
                    scpi.scpiDeactivateOut(3);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /*
         * Zachycení událostí.
         * @exception {ArgumentException} špatný vstupní kanál nebo hrana
         */
        private void catchEvButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)System.Windows.Application.Current.MainWindow).getScpi();
            int inputCh;
            String edge = "";
            // Maps the input label to channel 1 or 2; any other value throws before anything is
            // sent.
            switch ((String)inCombo.SelectedItem)
            {
                case "IN1":
                    inputCh = 1;
                    break;
                case "IN2":
                    inputCh = 2;
                    break;
                default:
                    throw new ArgumentException();
            }
            switch ((String)inEdgeCombo.SelectedItem)
            {
                case "Obě hrany":
                    edge = "BOTH";
                    break;
                case "Náběžná":
                    edge = "POSITIVE";
                    break;
                case "Sestupná":
                    edge = "NEGATIVE";
                    break;
                default:
                    throw new ArgumentException();
            }
            // The third argument is true only when inOneEdgeCheckBox is checked; an undetermined
            // state counts as false.
            scpi.scpiCatchEventInit(inputCh, edge, inOneEdgeCheckBox.IsChecked == true);
        }

        /*
         * Vypnutí zachycování událostí.
         * @exception {ArgumentException} špatný vstupní kanál
         */
        private void catchEvDisableButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)System.Windows.Application.Current.MainWindow).getScpi();
            int inputCh;
            switch ((String)inCombo.SelectedItem)
            {
                case "IN1":
                    inputCh = 1;
                    break;
                case "IN2":
                    inputCh = 2;
                    break;
                default:
                    throw new ArgumentException();
            }
            // Only the channel is sent; the edge choices do not affect disabling.
            scpi.scpiCatchEventDisable(inputCh);
        }
    }
}
