// Stand-in for FTDI's D2XX .NET wrapper (namespace FTD2XX_NET): outside code with a USB device
// behind it, which no registry serves. It lists the devices named in the text file that the
// environment variable EXCELOGGER_FTDI_DEVICES points at, one device a line:
//     description,serial number,COM port
// (none when the variable is unset), and keeps the EEPROM last written to each device in memory.
using System;
using System.Collections.Generic;
using System.IO;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_INVALID_PARAMETER = 6
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
            public string SerialNumber;
        }

        /// <summary>
        /// The EEPROM of an FT-X series chip.
        /// </summary>
        public class FT_XSERIES_EEPROM_STRUCTURE
        {
            public string Description;
            public string Manufacturer;
            public string ManufacturerID;
            public ushort MaxPower;
            public ushort ProductID;
            public bool RemoteWakeup;
            public bool SelfPowered;
            public string SerialNumber;
            public ushort VendorID;
            public byte ACDriveCurrent;
            public byte ACSchmittInput;
            public byte ACSlowSlew;
            public byte ADDriveCurrent;
            public byte ADSchmittInput;
            public byte ADSlowSlew;
            public byte BCDDisableSleep;
            public byte BCDEnable;
            public byte BCDForceCbusPWREN;
            public byte Cbus0;
            public byte Cbus1;
            public byte Cbus2;
            public byte Cbus3;
            public byte Cbus4;
            public byte Cbus5;
            public byte Cbus6;
            public byte FT1248Cpol;
            public byte FT1248FlowControl;
            public byte FT1248Lsb;
            public uint I2CDeviceId;
            public byte I2CDisableSchmitt;
            public uint I2CSlaveAddress;
            public byte InvertCTS;
            public byte InvertDCD;
            public byte InvertDSR;
            public byte InvertDTR;
            public byte InvertRI;
            public byte InvertRTS;
            public byte InvertRXD;
            public byte InvertTXD;
            public byte IsVCP;
            public byte PowerSaveEnable;
            public bool PullDownEnable;
            public byte RS485EchoSuppress;
            public bool SerNumEnable;
            public ushort USBVersion;
            public bool USBVersionEnable;
        }

        /// <summary>
        /// The EEPROM last written to each device, by serial number.
        /// </summary>
        public static readonly Dictionary<string, FT_XSERIES_EEPROM_STRUCTURE> EEPROMs = new Dictionary<string, FT_XSERIES_EEPROM_STRUCTURE>();

        private string[] _opened;

        private static List<string[]> Devices()
        {
            List<string[]> devices = new List<string[]>();
            string file = Environment.GetEnvironmentVariable("EXCELOGGER_FTDI_DEVICES");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return devices;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split(',');
                if (fields.Length == 3)
                    devices.Add(new[] { fields[0].Trim(), fields[1].Trim(), fields[2].Trim() });
            }
            return devices;
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Devices().Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            List<string[]> devices = Devices();
            if (devicelist.Length < devices.Count)
                return FT_STATUS.FT_INVALID_PARAMETER;
            for (int i = 0; i < devices.Count; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { Description = devices[i][0], SerialNumber = devices[i][1] };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            _opened = Devices().Find(d => d[1] == serialnumber);
            return _opened != null ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = _opened != null ? _opened[2] : "";
            return _opened != null ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS WriteXSeriesEEPROM(FT_XSERIES_EEPROM_STRUCTURE ee)
        {
            if (_opened == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            EEPROMs[_opened[1]] = ee;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            _opened = null;
            return FT_STATUS.FT_OK;
        }
    }
}
