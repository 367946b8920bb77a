using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Excelog;
using Excelog.One;
using FTD2XX_NET;
using LoggerGraphControl;
using RalsaRo;

namespace Excelogger
{
    /// <summary>
    /// The main window: connects to a logger, shows its panel over the graph, and opens every
    /// dialog and device command from its menus.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each language's name as shown in its own language, in the order of LanguageName.
        /// </summary>
        private static readonly string[] LanguageNames = { "English", "Français", "Español", "Italiano", "Deutsch", "日本語", "中文" };

        private PortInfo _port;
        private InterfaceRequestList _request_list;
        private GenericModbusDevice _device;
        private ITemperaturePanelUpdater _panel;
        private int _channels;
        private DataLogging _logging = new DataLogging();

        public MainWindow()
        {
            InitializeComponent();
            Icon = OEM.Instance.OEMLogo;

            for (int i = 0; i <= (int)Translation.LanguageName.LastLanguageIndex; i++)
            {
                MenuItem item = new MenuItem { Header = LanguageNames[i], Tag = (Translation.LanguageName)i };
                item.Click += Language_Click;
                LanguageMenu.Items.Add(item);
            }

            Graph.GraphPoints = new List<GraphPoint>();
            Graph.UnitsFormat = Units.Instance.Format;
            Graph.UnitsFormatDiff = Units.Instance.FormatDiff;
            Graph.GetUnitString = () => Units.Instance.UnitString;
            Graph.LegendEnabled = true;

            // The window's own texts are read again when the language changes.
            Translation.Instance.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentLanguage")
                    SetTexts();
            };
            SetTexts();
        }

        private void SetTexts()
        {
            Translation t = Translation.Instance;
            Title = OEM.Instance.ProgramName;
            ConnectMenu.Header = t.L_ConnectionList + "...";
            ChannelsMenu.Header = t.L_ChannelSettings;
            SettingsMenu.Header = t.L_Settings;
            PowerOptionsMenu.Header = t.L_PowerOptions + "...";
            SerialNoMenu.Header = t.L_SerialNo;
            LanguageMenu.Header = t.L_Language;
            LoggingMenu.Header = t.L_Logging;
            LoggingSettingsMenu.Header = t.L_LoggingSettings + "...";
            StartLoggingMenu.Header = t.L_StartLogging;
            StopLoggingMenu.Header = t.L_StopLogging;
            ResetGraphButton.Content = t.L_ResetGraph;
            Graph.L_XAxis = t.L_XAxis;
            Graph.L_YAxis = t.L_Temperature;
            foreach (MenuItem item in LanguageMenu.Items)
                item.IsChecked = (Translation.LanguageName)item.Tag == t.CurrentLanguage;

            ChannelsMenu.Items.Clear();
            for (int channel = 0; channel < 6; channel++)
                ChannelsMenu.Items.Add(ChannelMenu(channel));
        }

        //--------------------------------------------------------------------------------------------
        // Connect
        //--------------------------------------------------------------------------------------------

        /// <summary>
        /// Lists the attached loggers by their USB description and lets the user pick one.
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            FTDI ftdi = new FTDI();
            uint count = 0;
            ftdi.GetNumberOfDevices(ref count);
            FTDI.FT_DEVICE_INFO_NODE[] nodes = new FTDI.FT_DEVICE_INFO_NODE[count];
            ftdi.GetDeviceList(nodes);

            List<PortInfo> ports = new List<PortInfo>();
            foreach (FTDI.FT_DEVICE_INFO_NODE node in nodes)
            {
                string description;
                if ((node.Description == OEM.Instance.Excelog6_USBName) || (node.Description == OEM.Instance.Excelog6_AltUSBName))
                    description = OEM.Instance.Excelog6_Name;
                else if (node.Description == OEM.Instance.ExcelogOne_USBName)
                    description = OEM.Instance.ExcelogOne_Name;
                else
                    continue;

                string comport;
                if (ftdi.OpenBySerialNumber(node.SerialNumber) != FTDI.FT_STATUS.FT_OK)
                    continue;
                ftdi.GetCOMPort(out comport);
                ftdi.Close();
                ports.Add(new PortInfo { description = description, serialno = node.SerialNumber, comport = comport });
            }

            if (ports.Count == 0)
            {
                MessageBox.Show(Translation.Instance.L_NoDataLoggerFound, OEM.Instance.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            new ConnectionsDialog { Owner = this }.ShowDialog(ports.ToArray(), new ConnectCommand(Connect));
        }

        /// <summary>
        /// The command ConnectionsDialog runs with the chosen logger.
        /// </summary>
        private class ConnectCommand : ICommand
        {
            private readonly Action<PortInfo> _connect;

            public ConnectCommand(Action<PortInfo> connect)
            {
                _connect = connect;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _connect(((PortInfo[])parameter)[0]);
            }
        }

        private void Connect(PortInfo port)
        {
            _logging.Stop();
            if (_device != null)
            {
                _device.PropertyChanged -= _panel.Temperature_PropertyChanged;
                _device.PropertyChanged -= Device_PropertyChanged;
                Units.Instance.PropertyChanged -= _panel.Temperature_PropertyChanged;
            }
            // The list disposes its interface, which closes the previous port.
            if (_request_list != null)
                _request_list.Dispose();

            _port = port;
            _request_list = new InterfaceRequestList(new Modbus2(port.comport));
            if (port.description == OEM.Instance.ExcelogOne_Name)
            {
                _device = new PrinorixExcelogOne(1, _request_list);
                _panel = new ExcelogOnePanel();
                _channels = 1;
            }
            else
            {
                _device = new PrinorixExcelog6(1, _request_list);
                _panel = new Excelog6Panel();
                _channels = 6;
            }
            _panel.SetDevice(_device);
            _device.PropertyChanged += _panel.Temperature_PropertyChanged;
            Units.Instance.PropertyChanged += _panel.Temperature_PropertyChanged;
            _device.PropertyChanged += Device_PropertyChanged;
            PanelHost.Content = _panel;

            Graph.GraphPoints.Clear();
            Graph.Reset();
            for (int i = 0; i < 6; i++)
            {
                if (i < _channels)
                    Graph.EnablePoint(i);
                else
                    Graph.DisablePoint(i);
            }

            bool excelog6 = _device is PrinorixExcelog6;
            ChannelsMenu.IsEnabled = excelog6;
            PowerOptionsMenu.IsEnabled = excelog6;
            SynchroniseTimeMenu.IsEnabled = excelog6;
            SerialNoMenu.IsEnabled = excelog6;
            SelfTestMenu.IsEnabled = !excelog6;
            InterfaceStatsMenu.IsEnabled = true;
            StartLoggingMenu.IsEnabled = true;
            StopLoggingMenu.IsEnabled = true;
        }

        /// <summary>
        /// Adds a graph point on each reading, names the legend from the settings, and shows the
        /// logger's clock in the status line.
        /// </summary>
        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Temperatures")
            {
                // The graph takes one point per second of PointTime.
                uint seconds = (uint)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
                if ((Graph.GraphPoints.Count > 0) && (Graph.GraphPoints[Graph.GraphPoints.Count - 1].PointTime == seconds))
                    return;
                string[] status = new string[6];
                float[] values = new float[6];
                bool[] differential = new bool[6];
                for (int i = 0; i < 6; i++)
                {
                    status[i] = ((i < _channels) && _device.DataValid()) ? "OK" : "Error";
                    values[i] = (i < _channels) ? (float)_device.Command("Get_T_DISP", i) : float.NaN;
                    differential[i] = (_device is PrinorixExcelog6) && ((ushort)_device.Command("GetDisplayTemp", i) == 2);
                }
                Graph.GraphPoints.Add(new GraphPoint(seconds, status, values, differential));
                Graph.UpdateGraph = true;
                Graph.Update();
            }
            else if (e.PropertyName == "Settings")
            {
                for (int i = 0; i < _channels; i++)
                    Graph.SetPointName(i, (string)_device.Command("GetChannelString", i, false));
            }
            else if (e.PropertyName == "ExcelogTime")
            {
                StatusText.Text = Translation.Instance.L_FormatDateTime(((PrinorixExcelog6)_device).loggertime);
            }
        }

        private void ResetGraph_Click(object sender, RoutedEventArgs e)
        {
            Graph.Reset();
        }

        //--------------------------------------------------------------------------------------------
        // Channels (Excelog 6)
        //--------------------------------------------------------------------------------------------

        private MenuItem ChannelMenu(int channel)
        {
            Translation t = Translation.Instance;
            MenuItem menu = new MenuItem { Header = t.L_Channels[channel] };
            menu.Items.Add(Item(t.L_Correction + "...", () => new CorrectionDialog { Owner = this }.ShowDialog(_device, channel)));
            menu.Items.Add(Item(t.L_Differential + "...", () => new DifferentialDialog { Owner = this }.ShowDialog(_device, channel)));
            menu.Items.Add(Choices(t.L_InputType, t.L_Types, channel, "GetInputType", "SetInputType"));
            menu.Items.Add(Choices(t.L_DisplayOptions, new[] { t.L_UnfilteredTempEx, t.L_AverageTempEx, t.L_DifferentialTempEx }, channel, "GetDisplayTemp", "SetDisplayTemp"));
            // L_ExternalCJ's choice is a format for the external junction's 0 degrees and unit.
            // Only channels 1 to 4 have a cold-junction setting.
            if (channel < 4)
            {
                string[] cjs = Array.ConvertAll(t.L_CJs, cj => String.Format(cj, Units.Instance.Format(0), Units.Instance.UnitString));
                menu.Items.Add(Choices(t.L_ColdJunction, cjs, channel, "GetColdJunction", "SetColdJunction"));
            }
            return menu;
        }

        /// <summary>
        /// A submenu whose choice i sets the channel's value to i; the current value is checked
        /// when it opens.
        /// </summary>
        private MenuItem Choices(string header, string[] choices, int channel, string get, string set)
        {
            MenuItem menu = new MenuItem { Header = header };
            for (int i = 0; i < choices.Length; i++)
            {
                int choice = i;
                menu.Items.Add(Item(choices[i], () => _device.Command(set, channel, choice)));
            }
            menu.SubmenuOpened += (sender, e) =>
            {
                ushort current = (ushort)_device.Command(get, channel);
                for (int i = 0; i < menu.Items.Count; i++)
                    ((MenuItem)menu.Items[i]).IsChecked = (i == current);
            };
            return menu;
        }

        private static MenuItem Item(string header, Action action)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += (sender, e) => action();
            return item;
        }

        //--------------------------------------------------------------------------------------------
        // Settings
        //--------------------------------------------------------------------------------------------

        private void PowerOptions_Click(object sender, RoutedEventArgs e)
        {
            new PowerOptionsDialog { Owner = this }.ShowDialog(_device);
        }

        private void SynchroniseTime_Click(object sender, RoutedEventArgs e)
        {
            _device.Command("SynchroniseTime");
        }

        /// <summary>
        /// Writes the serial number to the logger and the matching EEPROM to its USB chip.
        /// </summary>
        private void SerialNo_Click(object sender, RoutedEventArgs e)
        {
            uint serialno;
            string text = Microsoft.VisualBasic.Interaction.InputBox(Translation.Instance.L_SerialNo, OEM.Instance.ProgramName, "");
            if (!uint.TryParse(text, out serialno))
                return;

            _device.Command("WriteSerialNo", serialno);
            FTDI ftdi = new FTDI();
            if (ftdi.OpenBySerialNumber(_port.serialno) == FTDI.FT_STATUS.FT_OK)
            {
                ftdi.WriteXSeriesEEPROM(OEM.Instance.Excelog6EEPROM(serialno));
                ftdi.Close();
            }
        }

        private void InterfaceStats_Click(object sender, RoutedEventArgs e)
        {
            new InterfaceStatsDialog { Owner = this }.ShowDialog(_request_list);
        }

        private void Language_Click(object sender, RoutedEventArgs e)
        {
            Translation.LanguageName language = (Translation.LanguageName)((MenuItem)sender).Tag;
            Translation.Instance.CurrentLanguage = language;
            LanguageSetter.SetLanguage(App.Cultures[(int)language]);
            if (_device is PrinorixExcelog6)
                _device.Command("WriteLanguage", (ushort)language);
        }

        //--------------------------------------------------------------------------------------------
        // Logging and self-test
        //--------------------------------------------------------------------------------------------

        private void LoggingSettings_Click(object sender, RoutedEventArgs e)
        {
            new DataLoggingDialog { Owner = this }.ShowDialog(_logging);
        }

        private void StartLogging_Click(object sender, RoutedEventArgs e)
        {
            _logging.Start(_device, _channels);
        }

        private void StopLogging_Click(object sender, RoutedEventArgs e)
        {
            _logging.Stop();
        }

        private void SelfTest_Click(object sender, RoutedEventArgs e)
        {
            PrinorixExcelogOne one = (PrinorixExcelogOne)_device;
            SelfTester tester = new SelfTester(one.settings, one.cal, one.working, one.mode, _request_list);
            SelfTestMenu.IsEnabled = false;
            // The finish runs inside the list's callback, so the save dialog waits until it returns.
            tester.Start(arg =>
            {
                Dispatcher.BeginInvoke(new Action(() => SaveSelfTest(tester)));
                return 0;
            });
        }

        private void SaveSelfTest(SelfTester tester)
        {
            SelfTestMenu.IsEnabled = true;
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV (Comma delimited) (*.csv)|*.csv",
                FileName = "SelfTest.csv"
            };
            if (dialog.ShowDialog(this) != true)
                return;
            try
            {
                File.WriteAllLines(dialog.FileName, tester.SelfTestFile);
            }
            catch (IOException)
            {
                MessageBox.Show(Translation.Instance.L_SaveError, OEM.Instance.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
