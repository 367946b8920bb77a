/*
 * Holds the app-wide OEM branding and temperature-unit singletons, and the WPF panels that show
 * live channel readings. OEM picks one OEM_Data entry by casting the current OEM_Name to an array
 * index, and every property forwards to that entry. Units keeps the °C/°F choice, writes it to the
 * settings object and raises "TemperatureUnits" on each toggle; its Format methods turn Celsius
 * values into the chosen unit and the DeFormat methods turn them back. The Excelog6 and ExcelogOne
 * panels react to named change events in Temperature_PropertyChanged, pull strings from the
 * device's Command calls, and push them into TemperaturePanel and MeasurementDetailPanel, which
 * bind their XAML to themselves.
 */
using System;
using System.ComponentModel;
using FTD2XX_NET;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LoggerGraphControl;
using Excelogger;
using RalsaRo;
using System.Windows.Markup;
using NanoFileSystem;

namespace Excelogger
{
    /// <summary>
    /// Lazily created singleton reached through Instance; it exposes the branding strings, logos
    /// and EEPROM template of whichever OEM is selected, defaulting to Pelbemex.
    /// </summary>
    public sealed class OEM : INotifyPropertyChanged
    {
        /// <summary>
        /// Used as an index into oems by every property below, so its numeric value must lie inside
        /// that array's range.
        /// </summary>
        private OEM_Name oem;
        /// <summary>
        /// Entry order must match the numeric values of OEM_Name, since lookups use (int)oem
        /// directly; reordering this array or the enum silently swaps one OEM's branding for
        /// another's.
        /// </summary>
        private OEM_Data[] oems;

        /// <summary>
        /// Lazy&lt;T&gt; with this constructor is thread-safe by default, so the single instance is
        /// built on the first read of Instance and every caller gets that same object.
        /// </summary>
        private static readonly Lazy<OEM> lazy = new Lazy<OEM>(() => new OEM());
        public static OEM Instance { get { return lazy.Value; } }

        /// <summary>
        /// Raises only "OEM_Name", not the names of the individual forwarding properties, so a
        /// listener must re-read whichever branding values it shows; an out-of-range value fails on
        /// the next property read rather than here.
        /// </summary>
        public void Set(OEM_Name name)
        {
            oem = name;
            RaisePropertyChanged("OEM_Name");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        OEM()
        {
            oem = OEM_Name.OEM_Pelbemex;
            oems = new OEM_Data[] {
                new OEM_Prinorix(), 
                new OEM_Omega(),  
                new OEM_Pelbemex(), 
            };
        }

        public String Name
        {
            get
            {
                return oems[(int)oem].Name;
            }
        }

        public String ProgramName
        {
            get
            {
                return oems[(int)oem].ProgramName;
            }
        }
        public String Excelog6_Name
        {
            get
            {
                return oems[(int)oem].Excelog6_Name;
            }
        }
        public String Excelog6_USBName
        {
            get
            {
                return oems[(int)oem].Excelog6_USBName;
            }
        }
        public String Excelog6_AltUSBName
        {
            get
            {
                return oems[(int)oem].Excelog6_AltUSBName;
            }
        }
        public String Excelog12_Name
        {
            get
            {
                return oems[(int)oem].Excelog12_Name;
            }
        }
        public String Excelog12_USBName
        {
            get
            {
                return oems[(int)oem].Excelog12_USBName;
            }
        }
        public String ExcelogOne_Name
        {
            get
            {
                return oems[(int)oem].ExcelogOne_Name;
            }
        }
        public String ExcelogOne_USBName
        {
            get
            {
                return oems[(int)oem].ExcelogOne_USBName;
            }
        }
       
        public BitmapImage OEMLogo
        {
            get
            {
                return oems[(int)oem].OEMLogo;
            }
        }

        public String Excelog6Logo
        {
            get
            {
                return oems[(int)oem].Excelog6Logo;
            }
        }
        public String Excelog12Logo
        {
            get
            {
                return oems[(int)oem].Excelog12Logo;
            }
        }
        public String ExcelogOneLogo
        {
            get
            {
                return oems[(int)oem].ExcelogOneLogo;
            }
        }

        /// <summary>
        /// Builds a new EEPROM structure for one Excelog6 unit from the selected OEM's template,
        /// copying every field one by one so the template itself is never modified; returns null
        /// when that OEM has no Excelog6 template.
        /// </summary>
        public FTDI.FT_XSERIES_EEPROM_STRUCTURE Excelog6EEPROM(uint serialno)
        {
            if (oems[(int)oem].Excelog6EEPROM != null)
            {
                FTDI.FT_XSERIES_EEPROM_STRUCTURE ee = new FTDI.FT_XSERIES_EEPROM_STRUCTURE();
                ee.Description = oems[(int)oem].Excelog6EEPROM.Description;
                ee.Manufacturer = oems[(int)oem].Excelog6EEPROM.Manufacturer;
                ee.ManufacturerID = oems[(int)oem].Excelog6EEPROM.ManufacturerID;
                ee.MaxPower = oems[(int)oem].Excelog6EEPROM.MaxPower;
                ee.ProductID = oems[(int)oem].Excelog6EEPROM.ProductID;
                ee.RemoteWakeup = oems[(int)oem].Excelog6EEPROM.RemoteWakeup;
                ee.SelfPowered = oems[(int)oem].Excelog6EEPROM.SelfPowered;
                // The template's SerialNumber is used as a composite format string with serialno
                // as argument {0}; for example a template of "AB{0}" with serialno 17 gives
                // "AB17".
                ee.SerialNumber = String.Format(oems[(int)oem].Excelog6EEPROM.SerialNumber, serialno);
                ee.VendorID = oems[(int)oem].Excelog6EEPROM.VendorID;

                ee.ACDriveCurrent = oems[(int)oem].Excelog6EEPROM.ACDriveCurrent;
                ee.ACSchmittInput = oems[(int)oem].Excelog6EEPROM.ACSchmittInput;
                ee.ACSlowSlew = oems[(int)oem].Excelog6EEPROM.ACSlowSlew;
                ee.ADDriveCurrent = oems[(int)oem].Excelog6EEPROM.ADDriveCurrent;
                ee.ADSchmittInput = oems[(int)oem].Excelog6EEPROM.ADSchmittInput;
                ee.ADSlowSlew = oems[(int)oem].Excelog6EEPROM.ADSlowSlew;
                ee.BCDDisableSleep = oems[(int)oem].Excelog6EEPROM.BCDDisableSleep;
                ee.BCDEnable = oems[(int)oem].Excelog6EEPROM.BCDEnable;
                ee.BCDForceCbusPWREN = oems[(int)oem].Excelog6EEPROM.BCDForceCbusPWREN;
                ee.Cbus0 = oems[(int)oem].Excelog6EEPROM.Cbus0;
                ee.Cbus1 = oems[(int)oem].Excelog6EEPROM.Cbus1;
                ee.Cbus2 = oems[(int)oem].Excelog6EEPROM.Cbus2;
                ee.Cbus3 = oems[(int)oem].Excelog6EEPROM.Cbus3;
                ee.Cbus4 = oems[(int)oem].Excelog6EEPROM.Cbus4;
                ee.Cbus5 = oems[(int)oem].Excelog6EEPROM.Cbus5;
                ee.Cbus6 = oems[(int)oem].Excelog6EEPROM.Cbus6;
                ee.FT1248Cpol = oems[(int)oem].Excelog6EEPROM.FT1248Cpol;
                ee.FT1248FlowControl = oems[(int)oem].Excelog6EEPROM.FT1248FlowControl;
                ee.FT1248Lsb = oems[(int)oem].Excelog6EEPROM.FT1248Lsb;
                ee.I2CDeviceId = oems[(int)oem].Excelog6EEPROM.I2CDeviceId;
                ee.I2CDisableSchmitt = oems[(int)oem].Excelog6EEPROM.I2CDisableSchmitt;
                ee.I2CSlaveAddress = oems[(int)oem].Excelog6EEPROM.I2CSlaveAddress;
                ee.InvertCTS = oems[(int)oem].Excelog6EEPROM.InvertCTS;
                ee.InvertDCD = oems[(int)oem].Excelog6EEPROM.InvertDCD;
                ee.InvertDSR = oems[(int)oem].Excelog6EEPROM.InvertDSR;
                ee.InvertDTR = oems[(int)oem].Excelog6EEPROM.InvertDTR;
                ee.InvertRI = oems[(int)oem].Excelog6EEPROM.InvertRI;
                ee.InvertRTS = oems[(int)oem].Excelog6EEPROM.InvertRTS;
                ee.InvertRXD = oems[(int)oem].Excelog6EEPROM.InvertRXD;
                ee.InvertTXD = oems[(int)oem].Excelog6EEPROM.InvertTXD;
                ee.IsVCP = oems[(int)oem].Excelog6EEPROM.IsVCP;
                ee.PowerSaveEnable = oems[(int)oem].Excelog6EEPROM.PowerSaveEnable;
                ee.PullDownEnable = oems[(int)oem].Excelog6EEPROM.PullDownEnable;
                ee.RS485EchoSuppress = oems[(int)oem].Excelog6EEPROM.RS485EchoSuppress;
                ee.SerNumEnable = oems[(int)oem].Excelog6EEPROM.SerNumEnable;
                ee.USBVersion = oems[(int)oem].Excelog6EEPROM.USBVersion;
                ee.USBVersionEnable = oems[(int)oem].Excelog6EEPROM.USBVersionEnable;

                return ee;
            }
            return null;
        }
    }

    /// <summary>
    /// Lazily created singleton holding the display unit for temperatures; every value reaching it
    /// is Celsius, and the flag only decides how that value is shown.
    /// </summary>
    public sealed class Units: INotifyPropertyChanged
    {
        private static readonly Lazy<Units> lazy = new Lazy<Units>(() => new Units());

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts from the stored DefaultDegC setting, so the unit chosen in an earlier run is
        /// restored on first use of Instance.
        /// </summary>
        Units()
        {
            _degC = Properties.Settings.Default.DefaultDegC;
        }
        public static Units Instance { get { return lazy.Value; } }
        
        private bool _degC;
        public bool IsDegC
        {
            get { return _degC; }
        }

        /// <summary>
        /// Flips between °C and °F, stores the new choice in the settings object, then raises
        /// "TemperatureUnits", the name the panels' Temperature_PropertyChanged handlers check to
        /// relabel their units. Nothing here calls Save on the settings.
        /// </summary>
        public void Toggle()
        {
            if (_degC == true)
                _degC = false;
            else
                _degC = true;

            Properties.Settings.Default.DefaultDegC = _degC;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("TemperatureUnits"));
        }
        /// <summary>
        /// Converts regardless of the current unit flag; for example 100 °C gives 100 * 9 / 5 + 32
        /// = 212.
        /// </summary>
        public float ToDegF(float TempC)
        {
            return (TempC * 9 / 5 + 32);
        }
        /// <summary>
        /// Converts an absolute Celsius reading to the display unit; with °F selected, 25 becomes
        /// 25 * 9 / 5 + 32 = 77.
        /// </summary>
        public float Format(float TempC)
        {
            if (_degC == true)
                return TempC;
            else
                return (TempC * 9 / 5 + 32);
        }
        /// <summary>
        /// Inverse of Format, turning a value entered in the display unit back into Celsius; 77 °F
        /// gives (77 - 32) / 9 * 5 = 25.
        /// </summary>
        public float DeFormat(float Temp)
        {
            if (_degC == true)
                return Temp;
            else
                return ((Temp - 32) / 9 * 5);
        }
        /// <summary>
        /// For temperature differences, such as offsets or spans, the +32 offset must not be
        /// applied; a 10 °C difference becomes 18 °F.
        /// </summary>
        public float FormatDiff(float TempC)
        {
            if (_degC == true)
                return TempC;
            else
                return ((TempC * 9 / 5));
        }
        /// <summary>
        /// Inverse of FormatDiff; 18 in °F mode gives 18 / 9 * 5 = 10.
        /// </summary>
        public float DeFormatDiff(float Temp)
        {
            if (_degC == true)
                return Temp;
            else
                return ((Temp / 9 * 5));
        }

        public String UnitString
        {
            get
            {
                if (_degC == true)
                    return "°C";
                else
                    return "°F";
            }
        }
    }

    /// <summary>
    /// Interaction logic for Excelog6Panel.xaml
    /// </summary>
    public partial class Excelog6Panel : UserControl, INotifyPropertyChanged, ITemperaturePanelUpdater
    {
        /// <summary>
        /// Holds the six channel controls in channel order, so index l here matches the channel
        /// index passed to the device commands.
        /// </summary>
        TemperaturePanel[] panels;
        /// <summary>
        /// Stays null until SetDevice is called; every handler branch checks for that before
        /// touching it.
        /// </summary>
        public GenericModbusDevice _device;

        public Excelog6Panel()
        {
            InitializeComponent();
            panels = new TemperaturePanel[] { CH1, CH2, CH3, CH4, CH5, CH6 };

            for (int i=0; i <6; i++)
            {
                // Default names CH1 to CH6, from the zero-based loop index plus one, until a
                // "Settings" event replaces them with names read from the device.
                panels[i].ChannelLabel = String.Format("CH{0:D}", i+1);
                panels[i].UnitsLabel = Units.Instance.UnitString;
            }
        }

        public void SetDevice(GenericModbusDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Dispatches on the changed property name; names not listed below are ignored.
        /// </summary>
        public void Temperature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Temperatures")
            {
                // When no device is set or its data is not valid, every channel shows dashes
                // instead of a stale reading.
                if (_device != null && _device.DataValid())
                {
                    for (int l = 0; l < 6; l++)
                    {
                        // Command returns object, so this cast relies on the device answering
                        // "GetTemperatureString" with a string.
                        panels[l].TemperatureLabel = (String)_device.Command("GetTemperatureString", l);
                    }
                }
                else
                {
                    for (int l = 0; l < 6; l++)
                    {
                        panels[l].TemperatureLabel = "-----";
                    }
                }
            }
            else if (e.PropertyName == "TemperatureUnits")
            {
                for (int l = 0; l < 6; l++)
                    panels[l].UnitsLabel = Units.Instance.UnitString;

                // Lets bindings on this panel to L_ExternalCJ re-read that value after a unit
                // change.
                RaisePropertyChanged("L_ExternalCJ");
            }
            else if (e.PropertyName == "Settings")
            {
                // Without a valid device the current channel names stay as they are.
                if (_device != null && _device.DataValid())
                {
                    for (int l = 0; l < 6; l++)
                    {
                        // Passes an extra true argument after the channel index; the panel only
                        // displays the returned string.
                        panels[l].ChannelLabel = (String)_device.Command("GetChannelString", l, true);
                    }
                }
            }
            else if (e.PropertyName == "AlarmTriggers")
            {
                // With no valid device the colours are left unchanged rather than reset.
                if (_device != null && _device.DataValid())
                {
                    bool[] trig1 = new bool[6];
                    bool[] trig2 = new bool[6];
                    for (int l = 0; l < 6; l++)
                    {
                        trig1[l] = (bool)_device.Command("GetAlarm1Triggered", l);
                        trig2[l] = (bool)_device.Command("GetAlarm2Triggered", l);
                        // Either alarm on a channel turns its panel red; only when both are clear
                        // does it return to black.
                        if (trig1[l] || trig2[l])
                        {
                            panels[l].BackgroundColour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        }
                        else
                        {
                            panels[l].BackgroundColour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// Interaction logic for ExcelogOnePanel.xaml
    /// </summary>
    public partial class ExcelogOnePanel : UserControl, INotifyPropertyChanged, ITemperaturePanelUpdater
    {
        /// <summary>
        /// Set through SetDevice; null until then, which every branch below checks.
        /// </summary>
        protected GenericModbusDevice _device;

        /// <summary>
        /// Single-channel layout: one TemperaturePanel plus a detail panel showing cold-junction
        /// temperature and voltage.
        /// </summary>
        public ExcelogOnePanel()
        {
            InitializeComponent();
            CH1.ChannelLabel = String.Format("CH1");
            CH1.UnitsLabel = Units.Instance.UnitString;

            // Labels come from the Translation singleton, read once here; changing the language
            // later does not update them from this class.
            Details.CJLabel = Translation.Instance.L_ColdJunction;
            Details.VoltageLabel = Translation.Instance.L_Voltage;
            Details.UnitsLabel = Units.Instance.UnitString;

        }

        public void SetDevice(GenericModbusDevice device)
        {
            _device = device;
        }

        public void Temperature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Temperatures")
            {
                if (_device != null && _device.DataValid())
                {
                    // The cold-junction value below is read raw with Get and converted through
                    // Units.Format, while the channel and voltage strings arrive already formatted
                    // from Command.
                    CH1.TemperatureLabel = (String)_device.Command("GetTemperatureString", 0);
                    // This shows one decimal in the unit selected; for example, 23.456 displays as
                    // "23.5".
                    Details.CJValueLabel = String.Format("{0:F1}", Units.Instance.Format((float)_device.Get("T_CJ[0]")));
                    // The returned string is shown as given; this class adds no units to it.
                    Details.mVValueLabel = (String)_device.Command("GetVoltageString", 0);
                }
                else
                {
                    // All three readouts fall back to dashes together, so no partial or stale
                    // values are shown when data is invalid.
                    CH1.TemperatureLabel = "-----";
                    Details.CJValueLabel = "-----";
                    Details.mVValueLabel = "-----";
                }
            }
            else if (e.PropertyName == "TemperatureUnits")
            {
                // Both child panels are relabelled because each holds its own copy of the unit
                // string.
                CH1.UnitsLabel = Units.Instance.UnitString;
                Details.UnitsLabel = Units.Instance.UnitString;

                RaisePropertyChanged("L_ExternalCJ");
            }
            else if(e.PropertyName == "Settings")
            {
                if (_device != null && _device.DataValid())
                {
                    // Only channel 0 exists on this device.
                    CH1.ChannelLabel = (String)_device.Command("GetChannelString", 0, true);
                }
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    public partial class MeasurementDetailPanel : UserControl, INotifyPropertyChanged
    {
        private String cjLabel;
        private String voltageLabel;
        private string cjValueLabel;
        private string mVvalueLabel;
        private string unitsLabel;
        private Brush backgroundColour;

        /// <summary>
        /// DataContext is set to the control itself so its XAML binds to the properties below;
        /// fields are filled before InitializeComponent so the first binding pass already sees
        /// them, and writing the fields directly raises no change events.
        /// </summary>
        public MeasurementDetailPanel()
        {
            this.DataContext = this;
            unitsLabel = Units.Instance.UnitString;
            cjLabel = Translation.Instance.L_ColdJunction;
            voltageLabel = Translation.Instance.L_Voltage;
            mVvalueLabel = "-----";
            cjValueLabel = "-----";
            backgroundColour = new SolidColorBrush(Colors.Black);
            InitializeComponent();

        }

        /// <summary>
        /// Each setter stores the value and then raises its own property name, which is what
        /// refreshes the bound XAML element.
        /// </summary>
        public String CJLabel
        {
            get { return cjLabel; }
            set { cjLabel = value; RaisePropertyChanged("CJLabel"); }
        }
        public String VoltageLabel
        {
            get { return voltageLabel; }
            set { voltageLabel = value; RaisePropertyChanged("VoltageLabel"); }
        }
        public String CJValueLabel
        {
            get { return cjValueLabel; }
            set { cjValueLabel = value; RaisePropertyChanged("CJValueLabel"); }
        }
        public String mVValueLabel
        {
            get { return mVvalueLabel; }
            set { mVvalueLabel = value; RaisePropertyChanged("mVValueLabel"); }
        }
        public String UnitsLabel
        {
            get { return unitsLabel; }
            set { unitsLabel = value; RaisePropertyChanged("UnitsLabel"); }
        }
        public Brush BackgroundColour
        {
            get { return backgroundColour; }
            set { backgroundColour = value; RaisePropertyChanged("BackgroundColour"); }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Changes the global unit through Units.Toggle; this panel's UnitsLabel changes only when
        /// a parent handling "TemperatureUnits" sets it.
        /// </summary>
        private void unitButton_Click(object sender, RoutedEventArgs e)
        {
            Units.Instance.Toggle();
        }

    }

    public partial class TemperaturePanel : UserControl, INotifyPropertyChanged
    {
        private String temperatureLabel;
        private String channelLabel;
        private String unitsLabel;
        private Brush backgroundColour;

        /// <summary>
        /// Same self-binding pattern as MeasurementDetailPanel: DataContext and defaults are set
        /// before InitializeComponent, with "CHx" and dashes shown until a parent panel fills them
        /// in.
        /// </summary>
        public TemperaturePanel()
        {
            this.DataContext = this;
            temperatureLabel = "-----";
            channelLabel = "CHx";
            unitsLabel = Units.Instance.UnitString;
            backgroundColour = new SolidColorBrush(Colors.Black);
            InitializeComponent();
        }

        public String TemperatureLabel
        {
            get { return temperatureLabel; }
            set { temperatureLabel = value; RaisePropertyChanged("TemperatureLabel"); }
        }
        public String ChannelLabel
        {
            get { return channelLabel; }
            set { channelLabel = value; RaisePropertyChanged("ChannelLabel"); }
        }
        public String UnitsLabel
        {
            get { return unitsLabel; }
            set { unitsLabel = value; RaisePropertyChanged("UnitsLabel"); }
        }
        public Brush BackgroundColour
        {
            get { return backgroundColour; }
            set { backgroundColour = value; RaisePropertyChanged("BackgroundColour"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Toggles the unit for the whole application, not just this channel; the new label arrives
        /// from the parent panel's "TemperatureUnits" handling.
        /// </summary>
        private void unitButton_Click(object sender, RoutedEventArgs e)
        {
            Units.Instance.Toggle();
        }

    }
}
