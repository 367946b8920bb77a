using Excelog.One;
using RalsaRo;
using System;

namespace Excelogger
{
    /// <summary>
    /// The one-channel Excelog-One on its Excelog.One register blocks. The settings and the
    /// working registers are polled while the device lives: each successful read queues the next
    /// one, and a failed read is retried by the list.
    /// </summary>
    internal class PrinorixExcelogOne : GenericModbusDevice
    {
        /// <summary>
        /// The blocks, also handed to SelfTester.
        /// </summary>
        public Settings settings;
        public CalSettings cal;
        public WorkingRegisters working;
        public Mode mode;

        private Boolean s_valid;
        private Boolean wr_valid;

        public PrinorixExcelogOne(byte SlaveAddress, InterfaceRequestList RequestList)
        {
            id = OEM.Instance.ExcelogOne_Name;
            data_valid = false;

            _SlaveAddress = SlaveAddress;
            _RequestList = RequestList;

            settings = new Settings(SlaveAddress, RequestList);
            cal = new CalSettings(SlaveAddress, RequestList);
            working = new WorkingRegisters(SlaveAddress, RequestList);
            mode = new Mode(SlaveAddress, RequestList);

            settings.SetupRead(ProcessSettings);
            working.SetupRead(Process);
        }

        public override object Get(string Name)
        {
            if (string.Equals(Name, "T_CJ[0]"))
                return working.t_cj;

            throw new ArgumentException("Invalid name", Name);
        }

        /// <summary>
        /// The channel index must be 0, the Excelog-One's only channel.
        /// </summary>
        public override object Command(string command, params object[] args)
        {
            int index = (int)args[0];

            if (index != 0)
            {
                throw new ArgumentException("Invalid index", command);
            }

            if (string.Equals(command, "Get_T_DISP"))
            {
                return working.t_in;
            }

            if (string.Equals(command, "GetChannelString"))
            {
                bool longchannel = (bool)args[1];

                if (longchannel)
                    return "CH1 (" + Translation.Instance.L_Types[settings.ThermocoupleType] + ")";
                return "CH1";
            }

            if (string.Equals(command, "GetTemperatureString"))
            {
                if (!data_valid)
                    return "-----";
                // Out of the input type's range an arrow marker shows instead of a number, as on
                // the Excelog 6.
                if (working.t_in > PrinorixExcelog6.InputMax[settings.ThermocoupleType])
                    return "˄˄˄˄˄";
                if (working.t_in < PrinorixExcelog6.InputMin[settings.ThermocoupleType])
                    return "˅˅˅˅˅";
                return string.Format("{0:F1}", Units.Instance.Format(working.t_in));
            }

            if (string.Equals(command, "GetVoltageString"))
            {
                if (!data_valid)
                    return "-----";
                return string.Format("{0:F3}", working.v_in);          // mV
            }

            throw new ArgumentException("Invalid command", command);
        }

        /// <summary>
        /// Handles the working-register read and queues the next one.
        /// </summary>
        protected override UInt32 Process(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                wr_valid = true;
                data_valid = s_valid && wr_valid;
                working.SetupRead(Process);
                OnPropertyChanged("Temperatures");
            }
            else if ((_RequestList.FailCount() >= 10) && data_valid)
            {
                wr_valid = false;
                data_valid = false;
                OnPropertyChanged("Temperatures");
            }
            return 0x00;
        }

        protected UInt32 ProcessSettings(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                s_valid = true;
                data_valid = s_valid && wr_valid;
                settings.SetupRead(ProcessSettings);
                OnPropertyChanged("Settings");
            }
            else if (_RequestList.FailCount() >= 10)
            {
                s_valid = false;
                data_valid = false;
            }
            return 0x00;
        }
    }
}
