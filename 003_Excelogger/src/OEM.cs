/*
 * Holds per-distributor branding and USB identity data for the loggers: product names, names
 * reported over USB, logo locations and a preset FTDI X-series EEPROM image for the Excelog 6.
 * OEM_Data is a plain bag of public fields, and each of the three subclasses assigns every one of
 * them in its constructor and exposes one lazily built shared object through Instance. The three
 * EEPROM presets set identical hardware options and differ only in strings tied to the
 * distributor: description, manufacturer, manufacturer ID and serial-number prefix. Because the
 * fields are public and the instances shared, a change made through Instance is seen by every
 * later reader.
 */
using System;
using System.Windows.Media.Imaging;
using FTD2XX_NET;

namespace Excelogger
{
    /// <summary>
    /// The distributors, in the order of OEM's array of OEM_Data.
    /// </summary>
    public enum OEM_Name { OEM_Prinorix, OEM_Omega, OEM_Pelbemex }

    /// <summary>
    /// Base record for one distributor; its parameterless constructor leaves every field at its
    /// default value, so a subclass must assign them all.
    /// </summary>
    public class OEM_Data
    {
        /// <summary>
        /// Besides being shown, this value is copied into the EEPROM Manufacturer string by each
        /// subclass constructor.
        /// </summary>
        public string Name;
        public string ProgramName;
        public string Excelog6_Name;
        /// <summary>
        /// Excelog6_USBName becomes the EEPROM Description; the alternate name beside it is
        /// "Excelog6" without a space in all three subclasses.
        /// </summary>
        public string Excelog6_USBName;
        public string Excelog6_AltUSBName;
        public string Excelog12_Name;
        public string Excelog12_USBName;
        public string ExcelogOne_Name;
        public string ExcelogOne_USBName;
        /// <summary>
        /// OEMLogo is an image already built at construction, while the three product logos below
        /// stay as pack URI strings for the caller to load.
        /// </summary>
        public BitmapImage OEMLogo;
        public string Excelog6Logo;
        public string Excelog12Logo;
        public string ExcelogOneLogo;
        /// <summary>
        /// Preset contents for the Excelog 6 EEPROM; its SerialNumber holds a composite format
        /// string rather than a finished serial.
        /// </summary>
        public FTDI.FT_XSERIES_EEPROM_STRUCTURE Excelog6EEPROM;

        public OEM_Data() { }
    }

    public class OEM_Prinorix: OEM_Data
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the constructor at most once, on
        /// the first read of Instance, even when several threads read it at once; if the
        /// constructor throws, that exception is cached and rethrown on every later read.
        /// </summary>
        private static readonly Lazy<OEM_Prinorix> lazy =
            new Lazy<OEM_Prinorix>(() => new OEM_Prinorix());
        /// <summary>
        /// The constructor is public, so new OEM_Prinorix() gives a separate object that does not
        /// see changes made through Instance.
        /// </summary>
        public static OEM_Prinorix Instance {get{return lazy.Value;}}

        public OEM_Prinorix()
        {
            Name = "Prinorix";
            ProgramName = "Excelog";
            Excelog6_Name = "Excelog 6";
            Excelog6_USBName = "Excelog 6";
            Excelog6_AltUSBName = "Excelog6";
            Excelog12_Name = "Excelog 12";
            Excelog12_USBName = "Excelog 12";
            ExcelogOne_Name = "Excelog-One";
            ExcelogOne_USBName = "Excelog-One";
            // The BitmapImage is built from the pack URI here, so the image resource must be
            // reachable in the running WPF application or the constructor throws.
            OEMLogo = new BitmapImage(new Uri(@"pack://application:,,,/Icons/Prinorix.png"));
            Excelog6Logo = "pack://application:,,,/Icons/photo-6ch-grey.png";
            Excelog12Logo = "pack://application:,,,/Icons/photo-6ch-grey.png";
            ExcelogOneLogo = "pack://application:,,,/Icons/Excelog-One-76px.png";

            // A fresh structure per instance, so no two presets share one EEPROM object.
            Excelog6EEPROM = new FTDI.FT_XSERIES_EEPROM_STRUCTURE();
            // Description and Manufacturer take the strings the fields hold at this moment, which
            // is why Name and Excelog6_USBName are assigned first; reassigning those fields later
            // leaves the EEPROM strings unchanged.
            Excelog6EEPROM.Description = Excelog6_USBName;
            Excelog6EEPROM.Manufacturer = Name;
            Excelog6EEPROM.ManufacturerID = "01";
            // MaxPower, VendorID, ProductID, the Cbus codes and every option below are identical
            // in all three presets.
            Excelog6EEPROM.MaxPower = 500;
            Excelog6EEPROM.ProductID = 0x6015;
            Excelog6EEPROM.RemoteWakeup = false;
            Excelog6EEPROM.SelfPowered = false;
            // Formatting this with 42 through String.Format gives "0101-00042": D5 pads to at
            // least five digits, and larger numbers simply get more; the prefix ends in this
            // preset's ManufacturerID.
            Excelog6EEPROM.SerialNumber = "0101-{0:D5}";
            Excelog6EEPROM.VendorID = 0x0403;
            Excelog6EEPROM.ACDriveCurrent = 4;
            Excelog6EEPROM.ACSchmittInput = 0;
            Excelog6EEPROM.ACSlowSlew = 0;
            Excelog6EEPROM.ADDriveCurrent = 4;
            Excelog6EEPROM.ADSchmittInput = 0;
            Excelog6EEPROM.ADSlowSlew = 0;
            Excelog6EEPROM.BCDDisableSleep = 1;
            Excelog6EEPROM.BCDEnable = 1;
            Excelog6EEPROM.BCDForceCbusPWREN = 1;
            Excelog6EEPROM.Cbus0 = 0x0E;
            Excelog6EEPROM.Cbus1 = 0x04;
            Excelog6EEPROM.Cbus2 = 0x05;
            Excelog6EEPROM.Cbus3 = 0x04;
            Excelog6EEPROM.Cbus4 = 0x00;
            Excelog6EEPROM.Cbus5 = 0x00;
            Excelog6EEPROM.Cbus6 = 0x00;
            Excelog6EEPROM.FT1248Cpol = 0;
            Excelog6EEPROM.FT1248FlowControl = 0;
            Excelog6EEPROM.FT1248Lsb = 0;
            Excelog6EEPROM.I2CDeviceId = 0x00;
            Excelog6EEPROM.I2CDisableSchmitt = 0;
            Excelog6EEPROM.I2CSlaveAddress = 0;
            Excelog6EEPROM.InvertCTS = 0;
            Excelog6EEPROM.InvertDCD = 0;
            Excelog6EEPROM.InvertDSR = 0;
            Excelog6EEPROM.InvertDTR = 0;
            Excelog6EEPROM.InvertRI = 0;
            Excelog6EEPROM.InvertRTS = 0;
            Excelog6EEPROM.InvertRXD = 0;
            Excelog6EEPROM.InvertTXD = 0;
            Excelog6EEPROM.IsVCP = 1;
            Excelog6EEPROM.PowerSaveEnable = 0;
            Excelog6EEPROM.PullDownEnable = false;
            Excelog6EEPROM.RS485EchoSuppress = 0;
            Excelog6EEPROM.SerNumEnable = true;
            Excelog6EEPROM.USBVersion = 0x0200;
            Excelog6EEPROM.USBVersionEnable = true;
        }
        
    }

    /// <summary>
    /// Unlike the other two, this preset uses RDXL model names and program name, blue product
    /// photos, and the matching Description in its EEPROM.
    /// </summary>
    public class OEM_Omega : OEM_Data
    {
        private static readonly Lazy<OEM_Omega> lazy =
            new Lazy<OEM_Omega>(() => new OEM_Omega());
        public static OEM_Omega Instance { get { return lazy.Value; } }

        public OEM_Omega()
        {
            Name = "Fabrikam";
            ProgramName = "RDXL-TempLog";
            Excelog6_Name = "RDXL6SD-USB";
            Excelog6_USBName = "RDXL6SD-USB";
            // The alternate USB name keeps the Excelog spelling even though the primary names here
            // are RDXL model names.
            Excelog6_AltUSBName = "Excelog6";
            Excelog12_Name = "RDXL12SD-USB";
            Excelog12_USBName = "RDXL12SD-USB";
            // The Excelog-One names and logo are the same in all three presets.
            ExcelogOne_Name = "Excelog-One";
            ExcelogOne_USBName = "Excelog-One";
            OEMLogo = new BitmapImage(new Uri(@"pack://application:,,,/Icons/Omega.png"));
            Excelog6Logo = "pack://application:,,,/Icons/photo-6ch-blue.png";
            Excelog12Logo = "pack://application:,,,/Icons/photo-6ch-blue.png";
            ExcelogOneLogo = "pack://application:,,,/Icons/Excelog-One-76px.png";

            Excelog6EEPROM = new FTDI.FT_XSERIES_EEPROM_STRUCTURE();
            Excelog6EEPROM.Description = Excelog6_USBName;
            Excelog6EEPROM.Manufacturer = Name;
            // ManufacturerID "02" pairs with the "0102" serial prefix below, following the same
            // pattern as the other presets.
            Excelog6EEPROM.ManufacturerID = "02";
            Excelog6EEPROM.MaxPower = 500;
            Excelog6EEPROM.ProductID = 0x6015;
            Excelog6EEPROM.RemoteWakeup = false;
            Excelog6EEPROM.SelfPowered = false;
            Excelog6EEPROM.SerialNumber = "0102-{0:D5}";
            Excelog6EEPROM.VendorID = 0x0403;
            Excelog6EEPROM.ACDriveCurrent = 4;
            Excelog6EEPROM.ACSchmittInput = 0;
            Excelog6EEPROM.ACSlowSlew = 0;
            Excelog6EEPROM.ADDriveCurrent = 4;
            Excelog6EEPROM.ADSchmittInput = 0;
            Excelog6EEPROM.ADSlowSlew = 0;
            Excelog6EEPROM.BCDDisableSleep = 1;
            Excelog6EEPROM.BCDEnable = 1;
            Excelog6EEPROM.BCDForceCbusPWREN = 1;
            Excelog6EEPROM.Cbus0 = 0x0E;
            Excelog6EEPROM.Cbus1 = 0x04;
            Excelog6EEPROM.Cbus2 = 0x05;
            Excelog6EEPROM.Cbus3 = 0x04;
            Excelog6EEPROM.Cbus4 = 0x00;
            Excelog6EEPROM.Cbus5 = 0x00;
            Excelog6EEPROM.Cbus6 = 0x00;
            Excelog6EEPROM.FT1248Cpol = 0;
            Excelog6EEPROM.FT1248FlowControl = 0;
            Excelog6EEPROM.FT1248Lsb = 0;
            Excelog6EEPROM.I2CDeviceId = 0x00;
            Excelog6EEPROM.I2CDisableSchmitt = 0;
            Excelog6EEPROM.I2CSlaveAddress = 0;
            Excelog6EEPROM.InvertCTS = 0;
            Excelog6EEPROM.InvertDCD = 0;
            Excelog6EEPROM.InvertDSR = 0;
            Excelog6EEPROM.InvertDTR = 0;
            Excelog6EEPROM.InvertRI = 0;
            Excelog6EEPROM.InvertRTS = 0;
            Excelog6EEPROM.InvertRXD = 0;
            Excelog6EEPROM.InvertTXD = 0;
            Excelog6EEPROM.IsVCP = 1;
            Excelog6EEPROM.PowerSaveEnable = 0;
            Excelog6EEPROM.PullDownEnable = false;
            Excelog6EEPROM.RS485EchoSuppress = 0;
            Excelog6EEPROM.SerNumEnable = true;
            Excelog6EEPROM.USBVersion = 0x0200;
            Excelog6EEPROM.USBVersionEnable = true;
        }

    }

    /// <summary>
    /// Matches the first preset in every product name, USB name and product logo; apart from its
    /// own logo, it differs only in Name, ManufacturerID "03" and serial prefix "0103".
    /// </summary>
    public class OEM_Pelbemex : OEM_Data
    {
        private static readonly Lazy<OEM_Pelbemex> lazy =
            new Lazy<OEM_Pelbemex>(() => new OEM_Pelbemex());
        public static OEM_Pelbemex Instance { get { return lazy.Value; } }

        public OEM_Pelbemex()
        {
            Name = "Contoso";
            ProgramName = "Excelog";
            Excelog6_Name = "Excelog 6";
            Excelog6_USBName = "Excelog 6";
            Excelog6_AltUSBName = "Excelog6";
            Excelog12_Name = "Excelog 12";
            Excelog12_USBName = "Excelog 12";
            ExcelogOne_Name = "Excelog-One";
            ExcelogOne_USBName = "Excelog-One";
            OEMLogo = new BitmapImage(new Uri(@"pack://application:,,,/Icons/Pelbemex.png"));
            Excelog6Logo = "pack://application:,,,/Icons/photo-6ch-grey.png";
            Excelog12Logo = "pack://application:,,,/Icons/photo-6ch-grey.png";
            ExcelogOneLogo = "pack://application:,,,/Icons/Excelog-One-76px.png";

            Excelog6EEPROM = new FTDI.FT_XSERIES_EEPROM_STRUCTURE();
            Excelog6EEPROM.Description = Excelog6_USBName;
            Excelog6EEPROM.Manufacturer = Name;
            Excelog6EEPROM.ManufacturerID = "03";
            Excelog6EEPROM.MaxPower = 500;
            Excelog6EEPROM.ProductID = 0x6015;
            Excelog6EEPROM.RemoteWakeup = false;
            Excelog6EEPROM.SelfPowered = false;
            // With 7 this formats to "0103-00007".
            Excelog6EEPROM.SerialNumber = "0103-{0:D5}";
            Excelog6EEPROM.VendorID = 0x0403;
            Excelog6EEPROM.ACDriveCurrent = 4;
            Excelog6EEPROM.ACSchmittInput = 0;
            Excelog6EEPROM.ACSlowSlew = 0;
            Excelog6EEPROM.ADDriveCurrent = 4;
            Excelog6EEPROM.ADSchmittInput = 0;
            Excelog6EEPROM.ADSlowSlew = 0;
            Excelog6EEPROM.BCDDisableSleep = 1;
            Excelog6EEPROM.BCDEnable = 1;
            Excelog6EEPROM.BCDForceCbusPWREN = 1;
            Excelog6EEPROM.Cbus0 = 0x0E;
            Excelog6EEPROM.Cbus1 = 0x04;
            Excelog6EEPROM.Cbus2 = 0x05;
            Excelog6EEPROM.Cbus3 = 0x04;
            Excelog6EEPROM.Cbus4 = 0x00;
            Excelog6EEPROM.Cbus5 = 0x00;
            Excelog6EEPROM.Cbus6 = 0x00;
            Excelog6EEPROM.FT1248Cpol = 0;
            Excelog6EEPROM.FT1248FlowControl = 0;
            Excelog6EEPROM.FT1248Lsb = 0;
            Excelog6EEPROM.I2CDeviceId = 0x00;
            Excelog6EEPROM.I2CDisableSchmitt = 0;
            Excelog6EEPROM.I2CSlaveAddress = 0;
            Excelog6EEPROM.InvertCTS = 0;
            Excelog6EEPROM.InvertDCD = 0;
            Excelog6EEPROM.InvertDSR = 0;
            Excelog6EEPROM.InvertDTR = 0;
            Excelog6EEPROM.InvertRI = 0;
            Excelog6EEPROM.InvertRTS = 0;
            Excelog6EEPROM.InvertRXD = 0;
            Excelog6EEPROM.InvertTXD = 0;
            Excelog6EEPROM.IsVCP = 1;
            Excelog6EEPROM.PowerSaveEnable = 0;
            Excelog6EEPROM.PullDownEnable = false;
            Excelog6EEPROM.RS485EchoSuppress = 0;
            Excelog6EEPROM.SerNumEnable = true;
            Excelog6EEPROM.USBVersion = 0x0200;
            Excelog6EEPROM.USBVersionEnable = true;
        }

    }
}
