/*
 * Provides the signal page that turns combo-box and check-box choices into SCPI commands for three
 * outputs and two inputs, and shows the input events reported back. The constructor fills each
 * combo box with fixed strings. Each click handler maps the selected string back to a command
 * value through a switch and throws ArgumentException on any other value. Each handler fetches the
 * ScpiCtrl from the application's MainWindow when it runs instead of holding it.
 * signalCombo_SelectionChanged and the two IsEnabledChanged handlers keep the time and period text
 * boxes in step with the controls that apply to the chosen signal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace WpfApplication1
{
    /// <summary>
    /// Logique d'interaction pour Signals.xaml
    /// </summary>
    public partial class Signals : UserControl
    {
        /// <summary>
        /// Backs signalCombo; its texts are matched literally in generateButton_Click and
        /// signalCombo_SelectionChanged.
        /// </summary>
        private List<string> signalComboList;
        /// <summary>
        /// One flag per output number 1 to 3: set true when generateButton_Click sends to that
        /// output and false in deactivateButton_Click.
        /// </summary>
        private bool out1Active;
        private bool out2Active;
        private bool out3Active;

        public Signals()
        {
            InitializeComponent();
            signalComboList = new List<string>();
            // Index 0 is selected below, so event generation is the default choice.
            signalComboList.Add("Událost");
            signalComboList.Add("PPS");
            signalCombo.ItemsSource = signalComboList;
            signalCombo.SelectedIndex = 0;
            /////////////////////
            List<string> outComboList = new List<string>();
            // Item text must match the "OUT1" to "OUT3" cases in generateButton_Click and
            // deactivateButton_Click, which map them to output numbers 1 to 3.
            outComboList.Add("OUT1");
            outComboList.Add("OUT2");
            outComboList.Add("OUT3");
            outCombo.ItemsSource = outComboList;
            outCombo.SelectedIndex = 0; 
            /////////////////////
            List<string> eventComboList = new List<string>();
            eventComboList.Add("Hrana");
            eventComboList.Add("Puls");
            eventCombo.ItemsSource = eventComboList;
            eventCombo.SelectedIndex = 0;
            /////////////////////
            List<string> edgeComboList = new List<string>();
            // Mapped to POSITIVE and NEGATIVE in generateButton_Click, so the text must match
            // those cases exactly.
            edgeComboList.Add("Náběžná");
            edgeComboList.Add("Spádová");
            edgeCombo.ItemsSource = edgeComboList;
            edgeCombo.SelectedIndex = 0;
            /////////////////////
            List<string> inComboList = new List<string>();
            inComboList.Add("IN1");
            inComboList.Add("IN2");
            inCombo.ItemsSource = inComboList;
            inCombo.SelectedIndex = 0;
            /////////////////////
            List<string> inEdgeComboList = new List<string>();
            // Index 0 maps to BOTH in catchEvButton_Click; the second item shares its text with
            // edgeComboList, but each list is matched by its own switch.
            inEdgeComboList.Add("Obě hrany");
            inEdgeComboList.Add("Náběžná");
            inEdgeComboList.Add("Sestupná");
            inEdgeCombo.ItemsSource = inEdgeComboList;
            inEdgeCombo.SelectedIndex= 0;
        }

        /// <summary>
        /// Empties the log that addCatchedEvents prepends to.
        /// </summary>
        public void clearAll()
        {
            catchEvTextBox.Text = "";
        }

        /// <summary>
        /// Parses one reported event as "input,edge,time". For example, "1,POS,12.345" becomes
        /// "Vstup IN1: náběžná hrana v čase 12,345" and is placed before the existing text, so the
        /// newest event is on top.
        /// </summary>
        public void addCatchedEvents(string text)
        {
            String[] textTab = text.Split(',');
            String newEvent = "";
            switch (textTab[0])
            {
                case "1":
                    newEvent += "Vstup IN1: ";
                    break;
                case "2":
                    newEvent += "Vstup IN2: ";
                    break;
                // Only inputs "1" and "2" are understood; any other value throws before the log
                // changes.
                default:
                    throw new ArgumentException();
            }
            switch (textTab[1])
            {
                case "POS":
                    newEvent += "náběžná hrana";
                    break;
                case "NEG":
                    newEvent += "spádová hrana";
                    break;
                default:
                    throw new ArgumentException();
            }
            // The time must contain a dot, and the parts before and after it are rejoined with a
            // comma; a time with no dot, or text with fewer than three fields, throws
            // IndexOutOfRangeException.
            string[] time = textTab[2].Split('.');
            newEvent += " v čase " + time[0] + "," + time[1];
            catchEvTextBox.Text = newEvent + catchEvTextBox.Text;
        }

        /// <summary>
        /// The period text box is editable only while repetition is checked.
        /// periodicallyCheckBox_IsEnabledChanged also replays this method, passing null event args,
        /// which this method does not read.
        /// </summary>
        private void periodicallyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (periodicallyCheckBox.IsChecked == true)
            {
                this.periodTextBox.Enabled = true;
            }
            else
            {
                this.periodTextBox.Enabled = false;
            }
        }


        /// <summary>
        /// This is the inverse of the period logic: an explicit generation time is editable only
        /// while immediate generation is unchecked.
        /// </summary>
        private void timeImmediateCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (timeImmediateCheckBox.IsChecked == true)
            {
                this.timeOfGenTextBox.Enabled = false;
            }
            else
            {
                this.timeOfGenTextBox.Enabled = true;
            }
        }

        /// <summary>
        /// Builds the arguments for scpiGenEventOut and a readable summary label from the current
        /// selections, sends them to the chosen output, then updates that output's state label and
        /// flag.
        /// </summary>
        private void generateButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            string eventSignal="";
            string time = "";
            string edge = "";
            string eventPulse = "";
            string period = "";
            string label = "";
            bool periodicallyActivate;

            switch (((string)signalCombo.SelectedItem))
            {
                // PPS sends only the signal name, leaving time, pulse mode and edge as empty
                // strings.
                case "PPS":
                    eventSignal = "PPS";
                    label = "Generování PPS";
                    break;
                case "IRIG-B":
                    eventSignal = "IRIG-B";
                    label = "Generování IRIG-B";
                    break;
                case "Událost":
                    eventSignal = "EVENT";
                    label = "Generování události; v čase: ";
                    if (timeImmediateCheckBox.IsChecked == true)
                    {
                        // "0,0" is the time sent for immediate generation.
                        time = "0,0";
                        label += "okamžitě; ";
                    }
                    else
                    {
                        // Spaces are removed, and the text must contain a comma. For example, "12,
                        // 5" is sent as "12,5" and labelled "12,5; ", while "12," gives the label
                        // "12; ". Text without a comma throws IndexOutOfRangeException.
                        time = timeOfGenTextBox.Text.Replace(" ", "");
                        String[] timeTab =  time.Split(',');
                        label += timeTab[0] + (timeTab[1] != "" ? "," + timeTab[1] : "") + "; ";
                    }
                    switch ((string)eventCombo.SelectedItem)
                    {
                        case "Puls":
                            eventPulse = "PULS";
                            break;
                        case "Hrana":
                            eventPulse = "EDGE";
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    switch ((string)edgeCombo.SelectedItem)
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
                    // The label shows the item texts, not the SCPI values.
                    label += ((string)eventCombo.SelectedItem) + "; první hrana: " + ((string)edgeCombo.SelectedItem);
                    break;
                default:
                    throw new ArgumentException();

            }
            periodicallyActivate = (periodicallyCheckBox.IsChecked == true);
            // The period text is read and sent even when repetition is off, so scpiGenEventOut
            // receives both the flag and the raw period.
            period = periodTextBox.Text.Replace(" ", "");

            if (periodicallyActivate == true)
            {
                label += "; perioda:" +  period;
            }

            switch ((string)outCombo.SelectedItem)
            {
                case "OUT1":
                    // The command is sent before the label and flag change, so an exception from
                    // scpiGenEventOut leaves the displayed state unchanged.
                    scpi.scpiGenEventOut(1, eventSignal, eventPulse, edge, time, periodicallyActivate, period);
                    this.out1StateLabel.Content = label;
                    out1Active = true;
                    break;
                case "OUT2":
                    scpi.scpiGenEventOut(2, eventSignal, eventPulse, edge, time, periodicallyActivate, period);
                    this.out2StateLabel.Content = label;
                    out2Active = true;
                    break;
                case "OUT3":
                    scpi.scpiGenEventOut(3, eventSignal, eventPulse, edge, time, periodicallyActivate, period);
                    this.out3StateLabel.Content = label;
                    out3Active = true;
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Only event mode uses time, pulse, edge and period, so other signals disable those
        /// controls. The event branch does not set the text boxes; the IsEnabledChanged handlers
        /// below replay the click logic to restore them from the check states.
        /// </summary>
        private void signalCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((string)signalCombo.SelectedItem) == "Událost")
            {
                this.eventCombo.IsEnabled = true;
                this.edgeCombo.IsEnabled = true;
                this.periodicallyCheckBox.IsEnabled = true;
                this.timeImmediateCheckBox.IsEnabled = true;
            }
            else
            {
                this.periodicallyCheckBox.IsEnabled = false;
                this.timeImmediateCheckBox.IsEnabled = false;
                // Each text box is disabled after its check box, so this assignment overrides
                // whatever the check-box handlers set when the check boxes change state.
                this.timeOfGenTextBox.Enabled = false;
                this.eventCombo.IsEnabled = false;
                this.edgeCombo.IsEnabled = false;
                this.periodTextBox.Enabled = false;
            }
        }

        /// <summary>
        /// Passes null event args; the click logic reads only the check box state.
        /// </summary>
        private void periodicallyCheckBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            periodicallyCheckBox_Click(sender,null);
        }

        private void timeImmediateCheckBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            timeImmediateCheckBox_Click(sender, null);
        }

        /// <summary>
        /// Updates the label and flag before calling scpiDeactivateOut, so they read as deactivated
        /// even if the command throws.
        /// </summary>
        private void deactivateButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            switch ((string)outCombo.SelectedItem)
            {
                case "OUT1":
                    this.out1StateLabel.Content = "Deaktivováno";
                    out1Active = false;
                    scpi.scpiDeactivateOut(1);
                    break;
                case "OUT2":
                    this.out2StateLabel.Content = "Deaktivováno";
                    out2Active = false;
                    scpi.scpiDeactivateOut(2);
                    break;
                case "OUT3":
                    this.out3StateLabel.Content = "Deaktivováno";
                    out3Active = false;
                    scpi.scpiDeactivateOut(3);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Arms event capture on the selected input. The third argument is true only when
        /// inOneEdgeCheckBox is checked; a null state counts as false.
        /// </summary>
        private void catchEvButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            int input;
            string edges="";

            switch ((string)inCombo.SelectedItem)
            {
                case "IN1":
                    input = 1;
                    break;
                case "IN2":
                    input = 2;
                    break;
                default:
                    throw new ArgumentException();
            }
            switch ((string)inEdgeCombo.SelectedItem)
            {
                case "Obě hrany":
                    edges = "BOTH";
                    break;
                case "Náběžná":
                    edges = "POSITIVE";
                    break;
                case "Sestupná":
                    edges = "NEGATIVE";
                    break;
                default:
                    throw new ArgumentException();
            }
            scpi.scpiCatchEventInit(input, edges, inOneEdgeCheckBox.IsChecked == true);
        }

        /// <summary>
        /// Uses the same input mapping as catchEvButton_Click; the edge selection plays no part in
        /// disabling capture.
        /// </summary>
        private void catchEvDisableButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            int input;
            switch ((string)inCombo.SelectedItem)
            {
                case "IN1":
                    input = 1;
                    break;
                case "IN2":
                    input = 2;
                    break;
                default:
                    throw new ArgumentException();
            }
            scpi.scpiCatchEventDisable(input);
        }

      
    }
}
