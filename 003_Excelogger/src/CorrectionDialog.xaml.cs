/*
 * Edits the user gain and offset correction of one device channel and writes them back. ShowDialog
 * reads the current values through named device commands and shows them as text. Apply parses and
 * range-checks both values, sends them to the device, then polls it every 100 ms until the write
 * finishes or fails. Success sets DialogResult to true and closes the window. A failed write or a
 * validation error leaves the window open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalsaRo;
using Excelog;


namespace Excelogger
{
    public partial class CorrectionDialog : Window, INotifyPropertyChanged
    {
        #region "Private variables"

        /// <summary>
        /// Created on the first Apply and reused afterwards, so its Tick handler is attached only
        /// once.
        /// </summary>
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Set by ShowDialog. Every read and write of the correction goes through its Command
        /// method, together with the channel number.
        /// </summary>
        protected GenericModbusDevice _device;
        /// <summary>
        /// Used both as the index into the translated channel names and as the channel argument of
        /// each device command.
        /// </summary>
        private int _channel;
        private string gainValue;
        private string offsetValue;
        private bool applyEnabled;

        #endregion

        //--------------------------------------------------------------------------------------------
        // CorrectionDialog
        //--------------------------------------------------------------------------------------------

        public CorrectionDialog()
        {
            DataContext = this;
            InitializeComponent();

        }

        #region "INotifyPropertyChanged Members"

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion


        #region "Public properties"


        /// <summary>
        /// This property has no setter, so ShowDialog raises its notification by hand after storing
        /// the channel. Before that it shows the name at index 0.
        /// </summary>
        public string ChannelLabel
        {
            get { return Translation.Instance.L_Channels[_channel]; }
        }

        //--------------------------------------------------------------------------------------------
        // L_Correction
        //--------------------------------------------------------------------------------------------

        public string L_Correction => Translation.Instance.L_Correction;


        //--------------------------------------------------------------------------------------------
        // L_CorrectionSpan
        //--------------------------------------------------------------------------------------------

        public string L_CorrectionSpan => Translation.Instance.L_CorrectionSpan;


        //--------------------------------------------------------------------------------------------
        // L_CorrectionOffset
        //--------------------------------------------------------------------------------------------

        public string L_CorrectionOffset => Translation.Instance.L_CorrectionOffset;


        //--------------------------------------------------------------------------------------------
        // UnitsLabel
        //--------------------------------------------------------------------------------------------

        public string UnitsLabel => Units.Instance.UnitString;


        /// <summary>
        /// Holds the text as typed; it is parsed only when Apply is clicked.
        /// </summary>
        public string GainValue
        {
            get { return gainValue; }

            set
            {
                gainValue = value;
                RaisePropertyChanged("GainValue");
            }
        }

        public string OffsetValue
        {
            get { return offsetValue; }

            set
            {
                offsetValue = value;
                RaisePropertyChanged("OffsetValue");
            }
        }

        public bool ApplyEnabled
        {
            get { return applyEnabled; }

            set
            {
                applyEnabled = value;
                RaisePropertyChanged("ApplyEnabled");
            }
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        // ShowDialog
        //--------------------------------------------------------------------------------------------

        public bool? ShowDialog(GenericModbusDevice device, int channel)
        {
            _device = device;
            _channel = channel;

            // Apply starts enabled and is turned off while a write is being polled.
            ApplyEnabled = true;
            // The gain is shown with four decimals, so a device value of 1 appears as "1.0000".
            // The offset is first converted to display units by FormatDiff and then rounded to one
            // decimal.
            GainValue = string.Format("{0:F4}", (float) device.Command("GetUserGain", channel));
            OffsetValue = string.Format("{0:F1}", Units.Instance.FormatDiff((float) device.Command("GetUserOffset", channel)));
            RaisePropertyChanged("ChannelLabel");

            return base.ShowDialog();
        }

        //--------------------------------------------------------------------------------------------
        // ApplyButton_Click    Apply
        //--------------------------------------------------------------------------------------------

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            float gain;


            try
            {
                // Convert.ToSingle uses the current culture, so the decimal separator it expects
                // depends on system settings. Text such as "abc" or an empty string lands in the
                // catch.
                gain = Convert.ToSingle(GainValue);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(0.5f, 2.0f, "{0:F1}"), L_CorrectionSpan, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The limits are inclusive: 0.5 and 2.0 pass, 2.01 is rejected. Unparsable and
            // out-of-range input get the same message.
            if (gain < 0.5f || gain > 2.0f)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(0.5f, 2.0f, "{0:F1}"), L_CorrectionSpan, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            float offset;
            try
            {
                // The typed offset is in display units, and DeFormatDiff converts it back before
                // the range check. So the limits of -10 to 10 apply in device units, while the
                // message shows those limits converted for display.
                offset = Units.Instance.DeFormatDiff(Convert.ToSingle(OffsetValue));
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(Units.Instance.FormatDiff(-10), Units.Instance.FormatDiff(10), "{0:F1}"), L_CorrectionOffset, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (offset < -10 || offset > 10)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(Units.Instance.FormatDiff(-10), Units.Instance.FormatDiff(10), "{0:F1}"), L_CorrectionOffset, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Both values are written only after both pass validation, gain first and then offset.
            _device.Command("SetUserGain", _channel, gain);
            _device.Command("SetUserOffset", _channel, offset);
            // Disabled so that a second Apply cannot start another write while this one is being
            // polled.
            ApplyEnabled = false;

            if (dispatcherTimer == null)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += dispatcherTimer_Tick;
            }
            // The interval is set again on every Apply because Stop leaves the timer in place for
            // reuse.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The error is checked before pending, so a failed write stops polling even if a write
            // is still reported pending. The dialog stays open after an error, with Apply back on
            // so that the user can try again.
            if ((bool) _device.Command("WriteError"))
            {
                dispatcherTimer.Stop();
                ApplyEnabled = true;
                MessageBox.Show(Translation.Instance.L_SaveError, L_Correction, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if ((bool) _device.Command("WritePending"))
            {
                return;
            }
            // Neither error nor pending means the write finished. DialogResult is set before
            // Close, so ShowDialog returns true to the caller.
            dispatcherTimer.Stop();
            DialogResult = true;
            Close();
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
