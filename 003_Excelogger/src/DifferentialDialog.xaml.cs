/*
 * Edits one logger channel's differential setting in a modal window, reading the current state
 * from a GenericModbusDevice through named Command calls and writing it back. ShowDialog(device,
 * channel) is the entry point, not the base ShowDialog. It stores the device and channel, loads
 * the sample period and maths mode, works out which radio buttons are enabled and checked, and
 * refreshes the channel-dependent labels before showing. Apply either checks a 1 to 60 sample
 * period and sends it with the channel's own index as maths mode, or sends the index of the
 * checked channel. It then polls the device every 100 ms until the write finishes or fails, and
 * closes with a true result on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using RalsaRo;

namespace Excelogger
{
    /// <summary>
    /// Interaction logic for DifferentialDialog.xaml
    /// </summary>
    public partial class DifferentialDialog : Window, INotifyPropertyChanged
    {   
        /// <summary>
        /// Device passed to ShowDialog; every read and write goes through its Command method, so
        /// Apply and the timer tick depend on ShowDialog having set it.
        /// </summary>
        protected GenericModbusDevice _device;

        /// <summary>
        /// Zero-based index of the channel being edited. The labels add one to it, ChannelLabel
        /// indexes the translated names with it, and ShowDialog uses it to pick the one disabled
        /// radio button.
        /// </summary>
        private int _channel;

        /// <summary>
        /// DataContext points at the window itself, so the bindings built by InitializeComponent
        /// resolve against this class's properties.
        /// </summary>
        public DifferentialDialog()
        {
            // Create Bindings
            this.DataContext = this;
            // Setup Components
            InitializeComponent();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings that a property changed; the null check skips raising when nothing is
        /// subscribed.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        #region Properties

        #region Display Controls

        /// <summary>
        /// Null until the first Apply, then reused, so the Tick handler is attached only once
        /// however often Apply is clicked.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Name of the tab to show. This class sets it only to BetweenChannelsTab or
        /// BetweenSamplesTab, and it stays empty until ShowDialog fills it.
        /// </summary>
        private string tabValue = "";
        public string TabValue
        {
            get { return tabValue; }
            set { tabValue = value; RaisePropertyChanged("TabValue"); }
        }

        /// <summary>
        /// Indexes the translated channel list with _channel, so _channel must lie inside that
        /// list. It is re-raised at the end of ShowDialog because setting _channel sends no
        /// notification.
        /// </summary>
        public string ChannelLabel
        {
            get { return Translation.Instance.L_Channels[_channel]; }
        }

        public string L_Differential
        {
            get { return Translation.Instance.L_Differential; }
        }

        public string L_BetweenChannels
        {
            get { return Translation.Instance.L_BetweenChannels; }
        }

        public string L_BetweenSamples
        {
            get { return Translation.Instance.L_BetweenSamples; }
        }

        public string L_SamplePeriod
        {
            get { return Translation.Instance.L_SamplePeriod; }
        }

        /// <summary>
        /// Labels the difference against another channel; for example _channel 2 gives CH3-CH1.
        /// Like the other five labels, it refreshes only through ShowDialog's notifications.
        /// </summary>
        public string CH_CH1Label
        {
            get { return string.Format("CH{0:D}-CH1", _channel + 1); }
        }

        public string CH_CH2Label
        {
            get { return string.Format("CH{0:D}-CH2", _channel + 1); }
        }

        public string CH_CH3Label
        {
            get { return string.Format("CH{0:D}-CH3", _channel + 1); }
        }

        public string CH_CH4Label
        {
            get { return string.Format("CH{0:D}-CH4", _channel + 1); }
        }

        public string CH_CH5Label
        {
            get { return string.Format("CH{0:D}-CH5", _channel + 1); }
        }

        public string CH_CH6Label
        {
            get { return string.Format("CH{0:D}-CH6", _channel + 1); }
        }


        /// <summary>
        /// One field backs both mode flags, so BetweenChannelsChecked and BetweenSamplesChecked are
        /// always opposites, and setting either one also switches TabValue to the matching tab.
        /// </summary>
        private bool betweenChannelsChecked = false;
        public bool BetweenChannelsChecked
        {
            get { return betweenChannelsChecked; }
            set
            {
                betweenChannelsChecked = value;

                if (betweenChannelsChecked)
                {
                    TabValue = "BetweenChannelsTab";
                }
                else
                {
                    TabValue = "BetweenSamplesTab";
                }

                RaisePropertyChanged("BetweenChannelsChecked");
            }
        }
        /// <summary>
        /// Derived from the same field. Its setter goes through BetweenChannelsChecked, so the tab
        /// change and the BetweenChannelsChecked notification follow from there.
        /// </summary>
        public bool BetweenSamplesChecked
        {
            get { return !betweenChannelsChecked; }
            set { BetweenChannelsChecked = !value; }
        }

        /// <summary>
        /// Sample period as text. ShowDialog fills it from the device and Apply parses it, so text
        /// that is not a number is only caught on Apply.
        /// </summary>
        private string samplePeriodValue = "";
        public string SamplePeriodValue
        {
            get { return samplePeriodValue; }
            set { samplePeriodValue = value; RaisePropertyChanged("SamplePeriodValue"); }
        }

        /// <summary>
        /// Apply turns this off while a write is pending, and the timer tick turns it back on after
        /// an error.
        /// </summary>
        private bool applyEnabled;
        public bool ApplyEnabled
        {
            get { return applyEnabled; }
            set { applyEnabled = value; RaisePropertyChanged("ApplyEnabled"); }
        }

        #endregion

        #region Channel Radio Buttons

        #region Checked

        /// <summary>
        /// One flag per possible other channel. Apply reads them in order CH1 to CH6 and takes the
        /// first one set, so if several are true the lowest wins.
        /// </summary>
        private bool cH_CH1Checked = false;
        public bool CH_CH1Checked
        {
            get { return cH_CH1Checked; }
            set { cH_CH1Checked = value; RaisePropertyChanged("CH_CH1Checked"); }
        }

        private bool cH_CH2Checked = false;
        public bool CH_CH2Checked
        {
            get { return cH_CH2Checked; }
            set { cH_CH2Checked = value; RaisePropertyChanged("CH_CH2Checked"); }
        }

        private bool cH_CH3Checked = false;
        public bool CH_CH3Checked
        {
            get { return cH_CH3Checked; }
            set { cH_CH3Checked = value; RaisePropertyChanged("CH_CH3Checked"); }
        }

        private bool cH_CH4Checked = false;
        public bool CH_CH4Checked
        {
            get { return cH_CH4Checked; }
            set { cH_CH4Checked = value; RaisePropertyChanged("CH_CH4Checked"); }
        }

        private bool cH_CH5Checked = false;
        public bool CH_CH5Checked
        {
            get { return cH_CH5Checked; }
            set { cH_CH5Checked = value; RaisePropertyChanged("CH_CH5Checked"); }
        }

        private bool cH_CH6Checked = false;
        public bool CH_CH6Checked
        {
            get { return cH_CH6Checked; }
            set { cH_CH6Checked = value; RaisePropertyChanged("CH_CH6Checked"); }
        }


        #endregion

        #region Enabled

        /// <summary>
        /// ShowDialog disables only the radio button of the dialog's own channel, so that channel
        /// cannot be selected against itself.
        /// </summary>
        private bool cH_CH1Enabled = false;
        public bool CH_CH1Enabled
        {
            get { return cH_CH1Enabled; }
            set { cH_CH1Enabled = value; RaisePropertyChanged("CH_CH1Enabled"); }
        }

        private bool cH_CH2Enabled = false;
        public bool CH_CH2Enabled
        {
            get { return cH_CH2Enabled; }
            set { cH_CH2Enabled = value; RaisePropertyChanged("CH_CH2Enabled"); }
        }

        private bool cH_CH3Enabled = false;
        public bool CH_CH3Enabled
        {
            get { return cH_CH3Enabled; }
            set { cH_CH3Enabled = value; RaisePropertyChanged("CH_CH3Enabled"); }
        }

        private bool cH_CH4Enabled = false;
        public bool CH_CH4Enabled
        {
            get { return cH_CH4Enabled; }
            set { cH_CH4Enabled = value; RaisePropertyChanged("CH_CH4Enabled"); }
        }

        private bool cH_CH5Enabled = false;
        public bool CH_CH5Enabled
        {
            get { return cH_CH5Enabled; }
            set { cH_CH5Enabled = value; RaisePropertyChanged("CH_CH5Enabled"); }
        }

        private bool cH_CH6Enabled = false;
        public bool CH_CH6Enabled
        {
            get { return cH_CH6Enabled; }
            set { cH_CH6Enabled = value; RaisePropertyChanged("CH_CH6Enabled"); }
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// All device reads happen here, before the window shows. The call returns only when the
        /// dialog closes, with true after a successful write.
        /// </summary>
        public bool? ShowDialog(GenericModbusDevice device, int channel)
        {
            _device = device;
            _channel = channel;
            ApplyEnabled = true;

            // The unboxing casts need Command to return a boxed UInt16; for example, a device
            // value of 5 shows as "5".
            SamplePeriodValue = ((UInt16)device.Command("GetDisplayInterval", channel)).ToString();
            // The maths mode holds a channel index. A value equal to the dialog's own channel
            // means differences between samples; any other value means the difference against that
            // channel, as Apply also writes it.
            UInt16 MathsMode = (UInt16)device.Command("GetChannelMaths", channel);

            // Example: channel 2 with mode 2 opens the samples tab, and channel 2 with mode 4
            // opens the channels tab.
            if (MathsMode == channel)
            {
                //Between same channels mode.
                TabValue = "BetweenSamplesTab";
                BetweenSamplesChecked = true;
            }
            else
            {
                TabValue = "BetweenChannelsTab";
                BetweenChannelsChecked = true;
            }

            //Check Current Logger Setting and set the between channels radio buttons and subtrahend text
            //Calculate channels are enabled when they are not the current channel
            if (channel == 0)
            {
                CH_CH1Enabled = false;
                CH_CH2Enabled = true;
                CH_CH3Enabled = true;
                CH_CH4Enabled = true;
                CH_CH5Enabled = true;
                CH_CH6Enabled = true;
            }
            else if (channel == 1)
            {
                CH_CH1Enabled = true;
                CH_CH2Enabled = false;
                CH_CH3Enabled = true;
                CH_CH4Enabled = true;
                CH_CH5Enabled = true;
                CH_CH6Enabled = true;
            }
            else if (channel == 2)
            {
                CH_CH1Enabled = true;
                CH_CH2Enabled = true;
                CH_CH3Enabled = false;
                CH_CH4Enabled = true;
                CH_CH5Enabled = true;
                CH_CH6Enabled = true;
            }
            else if (channel == 3)
            {
                CH_CH1Enabled = true;
                CH_CH2Enabled = true;
                CH_CH3Enabled = true;
                CH_CH4Enabled = false;
                CH_CH5Enabled = true;
                CH_CH6Enabled = true;
            }
            else if (channel == 4)
            {
                CH_CH1Enabled = true;
                CH_CH2Enabled = true;
                CH_CH3Enabled = true;
                CH_CH4Enabled = true;
                CH_CH5Enabled = false;
                CH_CH6Enabled = true;
            }
            else if (channel == 5)
            {
                CH_CH1Enabled = true;
                CH_CH2Enabled = true;
                CH_CH3Enabled = true;
                CH_CH4Enabled = true;
                CH_CH5Enabled = true;
                CH_CH6Enabled = false;
            }

            // Checks the radio button of the channel named by MathsMode. When that is the dialog's
            // own, disabled channel (samples mode), a default is checked instead: CH1, or CH2 for
            // channel 0. Example: channel 2 with mode 4 checks CH5, and channel 2 with mode 2
            // checks CH1. A mode above 5 leaves every checked flag as it was, and a channel
            // outside 0 to 5 left every enabled flag unchanged above.
            if (MathsMode == 0)
            {
                if (channel == 0)
                {
                    CH_CH1Checked = false;
                    CH_CH2Checked = true;
                }
                else
                {
                    CH_CH1Checked = true;
                    CH_CH2Checked = false;
                }
                CH_CH3Checked = false;
                CH_CH4Checked = false;
                CH_CH5Checked = false;
                CH_CH6Checked = false;
            }
            else if (MathsMode == 1)
            {
                if (channel == 1)
                {
                    CH_CH1Checked = true;
                    CH_CH2Checked = false;
                }
                else
                {
                    CH_CH1Checked = false;
                    CH_CH2Checked = true;
                }
                CH_CH3Checked = false;
                CH_CH4Checked = false;
                CH_CH5Checked = false;
                CH_CH6Checked = false;
            }
            else if (MathsMode == 2)
            {
                if (channel == 2)
                {
                    CH_CH1Checked = true;
                    CH_CH3Checked = false;
                }
                else
                {
                    CH_CH1Checked = false;
                    CH_CH3Checked = true;
                }
                CH_CH2Checked = false;
                CH_CH4Checked = false;
                CH_CH5Checked = false;
                CH_CH6Checked = false;
            }
            else if (MathsMode == 3)
            {
                if (channel == 3)
                {
                    CH_CH1Checked = true;
                    CH_CH4Checked = false;
                }
                else
                {
                    CH_CH1Checked = false;
                    CH_CH4Checked = true;
                }
                CH_CH2Checked = false;
                CH_CH3Checked = false;
                CH_CH5Checked = false;
                CH_CH6Checked = false;
            }
            else if (MathsMode == 4)
            {
                if (channel == 4)
                {
                    CH_CH1Checked = true;
                    CH_CH5Checked = false;
                }
                else
                {
                    CH_CH1Checked = false;
                    CH_CH5Checked = true;
                }
                CH_CH2Checked = false;
                CH_CH3Checked = false;
                CH_CH4Checked = false;
                CH_CH6Checked = false;
            }
            else if (MathsMode == 5)
            {
                if (channel == 5)
                {
                    CH_CH1Checked = true;
                    CH_CH6Checked = false;
                }
                else
                {
                    CH_CH1Checked = false;
                    CH_CH6Checked = true;
                }
                CH_CH2Checked = false;
                CH_CH3Checked = false;
                CH_CH4Checked = false;
                CH_CH5Checked = false;
            }

            // The label properties read _channel, but setting it raised nothing, so they are
            // notified here, after _channel is set and before the window shows.
            RaisePropertyChanged("ChannelLabel");
            RaisePropertyChanged("CH_CH1Label");
            RaisePropertyChanged("CH_CH2Label");
            RaisePropertyChanged("CH_CH3Label");
            RaisePropertyChanged("CH_CH4Label");
            RaisePropertyChanged("CH_CH5Label");
            RaisePropertyChanged("CH_CH6Label");

            // Blocks until the window closes. The result is the DialogResult set by the tick
            // handler, or false if the window closed any other way.
            return base.ShowDialog();
        }

        /// <summary>
        /// Checks and sends the new setting, then starts polling instead of closing, since
        /// completion is reported later through WritePending and WriteError.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            bool setCalcPeriod = false;
            // Defaults: a maths mode equal to the own channel (samples mode) and an interval of 1.
            // In channels mode with no radio button checked, the own channel is sent.
            int newMaths = _channel;
            int newInterval = 1;

            if (BetweenSamplesChecked)
            {
                //Between Samples
                try
                {
                    // Empty or non-numeric text throws FormatException, and a value above 65535,
                    // such as 70000, throws OverflowException. These and the range check below all
                    // show the same 1 to 60 message and return without sending anything.
                    newInterval = Convert.ToUInt16(SamplePeriodValue);
                }
                catch (FormatException)
                {
                    MessageBox.Show(Translation.Instance.L_EnterRange(1, 60, formatOutput: "{0:F0}"), L_SamplePeriod, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                catch (OverflowException)
                {
                    MessageBox.Show(Translation.Instance.L_EnterRange(1, 60, formatOutput: "{0:F0}"), L_SamplePeriod, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Parsing already limits the value to 0 to 65535; this narrows it to 1 to 60, so 0
                // or 61 is refused.
                if (newInterval < 1 || newInterval > 60)
                {
                    MessageBox.Show(Translation.Instance.L_EnterRange(1, 60, formatOutput: "{0:F0}"), L_SamplePeriod, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                setCalcPeriod = true;
            }
            else
            {
                //Between Channel
                if (CH_CH1Checked)
                {
                    // The first checked flag maps to index 0 to 5; for example, CH5 checked gives
                    // 4.
                    newMaths = 0;
                }
                else if (CH_CH2Checked)
                {
                    newMaths = 1;
                }
                else if (CH_CH3Checked)
                {
                    newMaths = 2;
                }
                else if (CH_CH4Checked)
                {
                    newMaths = 3;
                }
                else if (CH_CH5Checked)
                {
                    newMaths = 4;
                }
                else if (CH_CH6Checked)
                {
                    newMaths = 5;
                }
            }

            //Send Changes to PELBEMEX
            if (setCalcPeriod)
            {
                // The interval is written only in samples mode and before the maths mode; the
                // maths mode is written in both modes.
                _device.Command("SetDisplayInterval", _channel, newInterval);
            }
            _device.Command("SetChannelMaths", _channel, newMaths);

            // Apply stays off while the write is pending so that a second click cannot send again;
            // the tick turns it back on only after an error.
            ApplyEnabled = false;
            if (dispatcherTimer == null)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            }
            // Interval and Start are set on every Apply, so a reused timer runs again after an
            // earlier error stopped it.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// The error check runs before the pending check, so a reported error ends polling even
        /// while a write is still marked pending. On success the dialog closes with DialogResult
        /// true. On error it stays open, with Apply back on so that the user can try again.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Both queries are unboxed to bool, so the device must return a boxed bool for each.
            if ((bool)_device.Command("WriteError"))
            {
                //Error Occurred
                dispatcherTimer.Stop();
                ApplyEnabled = true;
                MessageBox.Show(Translation.Instance.L_SaveError, L_Differential, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if ((bool)_device.Command("WritePending"))
            {
                //Pending...
            }
            else
            {
                //Done
                dispatcherTimer.Stop();
                // This value becomes the result of ShowDialog(device, channel).
                DialogResult = true;
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // A write still pending when the dialog is closed is not waited for: the polling
            // stops with the window.
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            base.OnClosed(e);
        }
    }
}
