using RalsaRo;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Excelogger
{
    public partial class PowerOptionsDialog : Window, INotifyPropertyChanged
    {
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        protected GenericModbusDevice _device;
        private string idleTimeValue;
        private bool enablePowerSaving;
        private bool applyEnabled;

        #region Interface implementation

        /// <summary>
        ///   Property changed event necessary to implement UI interface<see cref="INotifyPropertyChanged" >
        ///   . </see></summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>   Invokes a PropertyChanged event. </summary>
        /// <param name="propName"> Name of property. </param>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        #region Local translated strings

        /// <summary>   Gets the translated power options label. </summary>
        /// <value> The translated power options label. </value>
        public string L_PowerOptions
        {
            get { return Translation.Instance.L_PowerOptions; }
        }

        /// <summary>   Gets the translated enable power saving label. </summary>
        /// <value> The translated enable power saving label. </value>
        public string L_EnablePowerSaving
        {
            get { return Translation.Instance.L_EnablePowerSaving; }
        }

        /// <summary>   Gets the translated idle time label. </summary>
        /// <value> The translated idle time label. </value>
        public string L_IdleTime
        {
            get { return Translation.Instance.L_IdleTime; }
        }

        #endregion

        #region Bindings

        /// <summary>   Gets or sets the value of the idle time. </summary>
        /// <value> The value of the idle time. </value>
        public string IdleTimeValue
        {
            get { return idleTimeValue; }
            set
            {
                idleTimeValue = value;
                RaisePropertyChanged("IdleTimeValue");
            }
        }

        /// <summary>   Gets or sets a value indicating whether the enable power saving. </summary>
        /// <value> True if enable power saving, false if not. </value>
        public bool EnablePowerSaving
        {
            get { return enablePowerSaving; }
            set
            {
                enablePowerSaving = value;
                RaisePropertyChanged("EnablePowerSaving");
            }
        }

        /// <summary>   Gets or sets a value indicating whether the apply button is enabled. </summary>
        /// <value> True if apply enabled, false if not. </value>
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

        /// <summary>   Constructor. </summary>
        public PowerOptionsDialog()
        {
            // The dialog is its own binding source, so the XAML bindings resolve to the properties
            // declared here.
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>   Shows the dialog and loads the current power options from the device. </summary>
        /// <param name="device">   The device. </param>
        /// <returns>   The dialog result. </returns>
        public bool? ShowDialog(GenericModbusDevice device)
        {
            // Apply is re-enabled on every show, because a previous apply leaves it disabled.
            _device = device;
            ApplyEnabled = true;
            // The device stores idle time in seconds and the dialog shows whole minutes; integer
            // division truncates, so 150 s shows as "2". The cast unboxes, so Get must return a
            // boxed ushort.
            IdleTimeValue = ((ushort)device.Get("IdleTime") / 60).ToString();
            // Any value other than 1 reads as power saving off.
            EnablePowerSaving = ((ushort)device.Get("PowerSavingEnable") == 1);

            return base.ShowDialog();
        }

        /// <summary>   Handles the apply button click event. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            int idleTime;

            //store the power options
            try
            {
                // A null string converts to 0, which the range check below rejects; non-numeric
                // text throws FormatException.
                idleTime = Convert.ToInt32(IdleTimeValue);
            }
            catch (FormatException)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(1, 60, "{0:F0}") , L_IdleTime, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            catch (OverflowException)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(1, 60, "{0:F0}"), L_IdleTime, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Capping at 60 minutes keeps the value written below at most 3600 s, well inside
            // ushort.
            if (idleTime < 1 || idleTime > 60)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(1, 60, "{0:F0}"), L_IdleTime, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Minutes go back to seconds, so 5 becomes 300.
            _device.Command("WritePowerOptions", (ushort)(idleTime * 60), EnablePowerSaving);
            // Disabling OK prevents a second write from starting while this one is being polled.
            ApplyEnabled = false;

            //start a dispatcher to wait for the pending bit to reset before reading back and toggling the controls
            if (dispatcherTimer == null)
            {
                dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            }
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();
        }

        /// <summary>   Event handler to handle the dispatcher timer tick event. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The error flag is checked before the pending flag, so a failed write stops polling
            // even if pending is still set.
            if ((bool)_device.Command("WriteError"))
            {
                dispatcherTimer.Stop();
                // Apply comes back so that the user can try the write again.
                ApplyEnabled = true;
                MessageBox.Show(Translation.Instance.L_SaveError, L_PowerOptions, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if ((bool)_device.Command("WritePending"))
            {
                return;
            }
            else
            {
                dispatcherTimer.Stop();
                // This is the only path on which ShowDialog returns true.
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
