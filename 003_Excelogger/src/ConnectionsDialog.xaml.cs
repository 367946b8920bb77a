/*
 * Shows up to four detected loggers, each in its own fixed slot of bindable properties, and lets
 * the user pick one to connect to. The window is its own binding source. ShowDialog stores the
 * caller's port list and command, collapses all four slots, then fills and reveals one slot for
 * each list entry. It picks each slot's logo by matching the entry's description against the OEM
 * model names. A slot's button narrows the stored list to that single entry, hands it to the
 * caller's command and closes the window, so the command must be supplied before any button is
 * clicked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Excelog;


namespace Excelogger
{
    public partial class ConnectionsDialog : Window, INotifyPropertyChanged
    {
        #region "Private variables"

        private ICommand selectSensor;
        /// <summary>
        /// The slot fields are numbered 1 to 4 and match entries 0 to 3 of the port list. Each is
        /// written only through its property so that the bound view is notified.
        /// </summary>
        private Visibility logger1Visible;
        private Visibility logger2Visible;
        private Visibility logger3Visible;
        private Visibility logger4Visible;
        private BitmapImage logger1Image;
        private BitmapImage logger2Image;
        private BitmapImage logger3Image;
        private BitmapImage logger4Image;
        private string logger1Description;
        private string logger2Description;
        private string logger3Description;
        private string logger4Description;
        private string logger1SerialNo;
        private string logger2SerialNo;
        private string logger3SerialNo;
        private string logger4SerialNo;

        /// <summary>
        /// Holds the list passed to ShowDialog. After a button click it is replaced by a
        /// one-element array holding only the chosen entry, so any read after that sees just the
        /// selection.
        /// </summary>
        public PortInfo[] _port_info;

        #endregion

        //--------------------------------------------------------------------------------------------
        // ConnectionsDialog
        //--------------------------------------------------------------------------------------------

        public ConnectionsDialog()
        {
            // Set before InitializeComponent so that bindings created while the XAML loads already
            // resolve against this window's own properties.
            DataContext = this;
            InitializeComponent();
        }

        //--------------------------------------------------------------------------------------------
        // SelectSensor    Command to select sensor to connect to
        //--------------------------------------------------------------------------------------------

        public ICommand SelectSensor
        {
            get => selectSensor;
            set => selectSensor = value;
        }

        #region "INotifyPropertyChanged Members"

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter calls this with a property name. The name must match the bound property
        /// exactly, or the view keeps showing the old value.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        #region "Public properties"

        //--------------------------------------------------------------------------------------------
        // L_ConnectionList
        //--------------------------------------------------------------------------------------------

        public string L_ConnectionList => Translation.Instance.L_ConnectionList;


        /// <summary>
        /// The backing field starts at the enum's default value, Visible, so all four slots would
        /// show until ShowDialog collapses them.
        /// </summary>
        public Visibility Logger1Visible
        {
            get => logger1Visible;

            set
            {
                logger1Visible = value;
                RaisePropertyChanged("Logger1Visible");
            }
        }

        public Visibility Logger2Visible
        {
            get => logger2Visible;

            set
            {
                logger2Visible = value;
                RaisePropertyChanged("Logger2Visible");
            }
        }

        public Visibility Logger3Visible
        {
            get => logger3Visible;

            set
            {
                logger3Visible = value;
                RaisePropertyChanged("Logger3Visible");
            }
        }

        public Visibility Logger4Visible
        {
            get => logger4Visible;

            set
            {
                logger4Visible = value;
                RaisePropertyChanged("Logger4Visible");
            }
        }

        /// <summary>
        /// Stays null when the entry's description matches none of the three OEM names, and then
        /// that slot shows no logo.
        /// </summary>
        public BitmapImage Logger1Image
        {
            get => logger1Image;

            set
            {
                logger1Image = value;
                RaisePropertyChanged("Logger1Image");
            }
        }

        public BitmapImage Logger2Image
        {
            get => logger2Image;

            set
            {
                logger2Image = value;
                RaisePropertyChanged("Logger2Image");
            }
        }

        public BitmapImage Logger3Image
        {
            get => logger3Image;

            set
            {
                logger3Image = value;
                RaisePropertyChanged("Logger3Image");
            }
        }

        public BitmapImage Logger4Image
        {
            get => logger4Image;

            set
            {
                logger4Image = value;
                RaisePropertyChanged("Logger4Image");
            }
        }

        /// <summary>
        /// Taken unchanged from the port entry; the same string is compared to choose the logo.
        /// </summary>
        public string Logger1Description
        {
            get => logger1Description;

            set
            {
                logger1Description = value;
                RaisePropertyChanged("Logger1Description");
            }
        }

        public string Logger2Description
        {
            get => logger2Description;

            set
            {
                logger2Description = value;
                RaisePropertyChanged("Logger2Description");
            }
        }
        public string Logger3Description
        {
            get => logger3Description;

            set
            {
                logger3Description = value;
                RaisePropertyChanged("Logger3Description");
            }
        }

        public string Logger4Description
        {
            get => logger4Description;

            set
            {
                logger4Description = value;
                RaisePropertyChanged("Logger4Description");
            }
        }

        public string Logger1SerialNo
        {
            get => logger1SerialNo;

            set
            {
                logger1SerialNo = value;
                RaisePropertyChanged("Logger1SerialNo");
            }
        }

        public string Logger2SerialNo
        {
            get => logger2SerialNo;

            set
            {
                logger2SerialNo = value;
                RaisePropertyChanged("Logger2SerialNo");
            }
        }

        public string Logger3SerialNo
        {
            get => logger3SerialNo;

            set
            {
                logger3SerialNo = value;
                RaisePropertyChanged("Logger3SerialNo");
            }
        }

        public string Logger4SerialNo
        {
            get => logger4SerialNo;

            set
            {
                logger4SerialNo = value;
                RaisePropertyChanged("Logger4SerialNo");
            }
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        // ShowDialog
        //--------------------------------------------------------------------------------------------

        public bool? ShowDialog(PortInfo[] port_info, ICommand selectsensor)
        {
            // Stored so that the button handlers can index into it later. A null list would throw
            // at the first Length check below.
            _port_info = port_info;
            SelectSensor = selectsensor;

            // All slots are collapsed first because the fields default to Visible. Only the slots
            // backed by a list entry are shown again below.
            Logger1Visible = Visibility.Collapsed;
            Logger2Visible = Visibility.Collapsed;
            Logger3Visible = Visibility.Collapsed;
            Logger4Visible = Visibility.Collapsed;

            // Each Length check guards one slot. A list of two entries fills slots 1 and 2 and
            // leaves 3 and 4 collapsed. Entries past the fourth are never shown.
            if (port_info.Length > 0)
            {
                Logger1Visible = Visibility.Visible;
                Logger1Description = port_info[0].description;
                Logger1SerialNo = port_info[0].serialno;
                // string.Equals is an exact, case-sensitive ordinal match, so a description that
                // differs only in case or spacing gets no logo. The logo string goes to the Uri
                // constructor, which throws UriFormatException unless the string is an absolute
                // URI.
                if (string.Equals(port_info[0].description, OEM.Instance.Excelog6_Name))
                    Logger1Image = new BitmapImage(new Uri(OEM.Instance.Excelog6Logo));
                else if (string.Equals(port_info[0].description, OEM.Instance.Excelog12_Name))
                    Logger1Image = new BitmapImage(new Uri(OEM.Instance.Excelog12Logo));
                else if (string.Equals(port_info[0].description, OEM.Instance.ExcelogOne_Name))
                    Logger1Image = new BitmapImage(new Uri(OEM.Instance.ExcelogOneLogo));
            }
            if (port_info.Length > 1)
            {
                Logger2Visible = Visibility.Visible;
                Logger2Description = port_info[1].description;
                Logger2SerialNo = port_info[1].serialno;
                if (string.Equals(port_info[1].description, OEM.Instance.Excelog6_Name))
                    Logger2Image = new BitmapImage(new Uri(OEM.Instance.Excelog6Logo));
                else if (string.Equals(port_info[1].description, OEM.Instance.Excelog12_Name))
                    Logger2Image = new BitmapImage(new Uri(OEM.Instance.Excelog12Logo));
                else if (string.Equals(port_info[1].description, OEM.Instance.ExcelogOne_Name))
                    Logger2Image = new BitmapImage(new Uri(OEM.Instance.ExcelogOneLogo));
            }
            if (port_info.Length > 2)
            {
                Logger3Visible = Visibility.Visible;
                Logger3Description = port_info[2].description;
                Logger3SerialNo = port_info[2].serialno;
                if (string.Equals(port_info[2].description, OEM.Instance.Excelog6_Name))
                    Logger3Image = new BitmapImage(new Uri(OEM.Instance.Excelog6Logo));
                else if (string.Equals(port_info[2].description, OEM.Instance.Excelog12_Name))
                    Logger3Image = new BitmapImage(new Uri(OEM.Instance.Excelog12Logo));
                else if (string.Equals(port_info[2].description, OEM.Instance.ExcelogOne_Name))
                    Logger3Image = new BitmapImage(new Uri(OEM.Instance.ExcelogOneLogo));
            }
            if (port_info.Length > 3)
            {
                Logger4Visible = Visibility.Visible;
                Logger4Description = port_info[3].description;
                Logger4SerialNo = port_info[3].serialno;
                if (string.Equals(port_info[3].description, OEM.Instance.Excelog6_Name))
                    Logger4Image = new BitmapImage(new Uri(OEM.Instance.Excelog6Logo));
                else if (string.Equals(port_info[3].description, OEM.Instance.Excelog12_Name))
                    Logger4Image = new BitmapImage(new Uri(OEM.Instance.Excelog12Logo));
                else if (string.Equals(port_info[3].description, OEM.Instance.ExcelogOne_Name))
                    Logger4Image = new BitmapImage(new Uri(OEM.Instance.ExcelogOneLogo));
            }
            // Blocks until the window closes. Nothing in this class sets DialogResult, so this
            // returns false even after a selection. The choice reaches the caller through the
            // command instead.
            return base.ShowDialog();
        }


        //--------------------------------------------------------------------------------------------
        // Button1_Click .. Button4_Click    connect to the chosen logger
        //--------------------------------------------------------------------------------------------

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // The chosen entry is wrapped in a one-element array, so the command gets the same
            // shape of list that ShowDialog was given. For example, clicking the first button when
            // three ports were found passes just entry 0.
            PortInfo[] new_list = new PortInfo[1];
            new_list[0] = _port_info[0];
            _port_info = new_list;
            // Execute is called directly, so whatever the command does finishes before the window
            // closes.
            SelectSensor.Execute(new_list);
            Close();
        }

        /// <summary>
        /// Same as Button1_Click but for entry 1. The list must have at least two entries, or the
        /// index throws.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            PortInfo[] new_list = new PortInfo[1];
            new_list[0] = _port_info[1];
            _port_info = new_list;
            SelectSensor.Execute(new_list);
            Close();
        }

        /// <summary>
        /// Same as Button1_Click for entry 2, which needs at least three list entries.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            PortInfo[] new_list = new PortInfo[1];
            new_list[0] = _port_info[2];
            _port_info = new_list;
            SelectSensor.Execute(new_list);
            Close();
        }
        /// <summary>
        /// Same as Button1_Click for entry 3, which needs at least four list entries.
        /// </summary>
        private void Button4_Click(object sender, RoutedEventArgs e)
        {
            PortInfo[] new_list = new PortInfo[1];
            new_list[0] = _port_info[3];
            _port_info = new_list;
            SelectSensor.Execute(new_list);
            Close();
        }

    }
}
