/*
 * Runs a device self-test as a chain of asynchronous requests and records the results as CSV text
 * lines. Start resets the run and issues the first read, and every request then calls back into
 * Progress, which moves the `step` counter forward and issues the next request. The run saves the
 * device mode and settings, then sets each thermocouple type in turn to five test temperatures.
 * After each temperature it waits for the timer and reads the measured value. It then restores the
 * saved settings and mode, marks the data valid and calls the finish callback.
 */
using RalsaRo;
using System;
using System.Collections.Generic;
using System.Timers;

namespace Excelog.One
{
    public class SelfTester
    {
        protected Settings           _settings;
        protected CalSettings        _cal_settings;
        protected WorkingRegisters   _working;
        protected Mode               _mode;
        protected bool               _data_valid;
        protected InterfaceRequestList _request_list;

        protected int tc_type;    // 0 to num_types-1
        protected int temp_index; // 0 to num_temps-1
        
        /// <summary>
        /// These hold the values read before the test so that steps 7, 8 and 9 can write them back
        /// afterwards.
        /// </summary>
        protected ushort current_mode;
        protected ushort current_tc_type;
        protected ushort current_measure_simulate;
        protected float  current_temperature_out;
        protected ushort current_output_mode;

        /// <summary>
        /// Returns null until step 10 completes, and again from the moment Start begins a new run.
        /// </summary>
        public List<string> SelfTestFile
        {
            get
            {
                if (_data_valid)
                    return self_test_file;
                else
                    return null;
            }
        }

        protected List<string> self_test_file = new List<string>();
        
        /// <summary>
        /// Holds seven rows of five test temperatures each. The row index matches
        /// thermocouple_type_strings and thermocouple_types, so tc_type selects all three together.
        /// </summary>
        protected readonly float[][] thermocouple_temps =
        {
            new float[] { -150.0F,    0.0F,  500.0F,   800.0F,  1190.0F },
            new float[] { -150.0F,    0.0F,  500.0F,   800.0F,  1360.0F },
            new float[] { -150.0F,    0.0F,  200.0F,   300.0F,   390.0F },
            new float[] {    0.0F,  500.0F,  800.0F,  1000.0F,  1760.0F },
            new float[] {    0.0F,  500.0F,  800.0F,  1000.0F,  1760.0F },
            new float[] {    0.0F,  500.0F,  800.0F,  1000.0F,  1290.0F },
            new float[] { -150.0F,    0.0F,  500.0F,   800.0F,   990.0F }
        };

        protected readonly string[] thermocouple_type_strings =
        {
            "J", "K", "T", "R", "S", "N", "E"
        };

        /// <summary>
        /// Holds the code written to the device for each row. For example, row 0 is labelled "J"
        /// but writes code 1.
        /// </summary>
        protected readonly UInt16[] thermocouple_types =
        {
            1, 0, 2, 5, 6, 3, 4
        };

        /// <summary>
        /// Called once, with 0, when step 10 completes.
        /// </summary>
        protected InterfaceRequestFunction _finish;

        /// <summary>
        /// The current state of Progress. Each value is handled once per callback.
        /// </summary>
        protected int step;

        public SelfTester(Settings settings, CalSettings cal, WorkingRegisters working, Mode mode, InterfaceRequestList request_list)
        {
            _settings     = settings;
            _cal_settings = cal;
            _working      = working;
            _mode         = mode;
            _request_list = request_list;
        }

        public void Start(InterfaceRequestFunction finish)
        {
            _finish = finish;

            // A second run starts again from the first step and type.
            step = 0;
            tc_type = 0;
            _data_valid = false;

            self_test_file.Clear();
            self_test_file.Add("Self-test file");
            self_test_file.Add("Date/time:," + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            self_test_file.Add("");

            if (_timer == null)
            {
                _timer = new System.Timers.Timer();
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
            }

            _timer.Interval = 3000.0;            // In ms  -- = 3 seconds

            // Stops a timer left running by an unfinished earlier run, so it cannot fire before
            // step 6 starts it.
            _timer.Stop();

            // When this read completes, Progress is called with step 0.
            _mode.SetupRead(Progress);
        }

        protected System.Timers.Timer _timer;

        protected uint Progress(uint arg)
        {
            // On any status other than StatusOK, `step` stays the same and no new request is
            // issued, so the run stops at that point.
            if (_request_list.Status() == Interface_Status.StatusOK)
            {
                if (step == 0)
                {
                    current_mode = _mode.mode;
                    _mode.SetupWrite(51914, Progress);
                    step = 1;
                }
                else if (step == 1)
                {
                    _settings.SetupRead(Progress);
                    step = 2;
                }
                else if (step == 2)             // read cal settings
                {
                    _cal_settings.SetupRead(Progress);
                    step = 3;
                }
                else if (step == 3)             // read working registers
                {
                    _working.SetupRead(Progress);
                    step = 4;
                }
                else if (step == 4)             // setup self-test configuration
                {
                    // Saves these values before the self-test writes overwrite them on the device.
                    current_tc_type = _settings.ThermocoupleType;
                    current_measure_simulate = _settings.measure_simulate;
                    current_temperature_out = _settings.TemperatureOut;
                    current_output_mode = _settings.OutputMode;

                    // For example, SerialNo 42 is written as "0203-00042".
                    self_test_file.Add("Serial no.:," + string.Format("0203-{0:D5}", _cal_settings.SerialNo));
                    self_test_file.Add("CJ temperature:," + string.Format("{0:F1}", _working.t_cj));
                    self_test_file.Add("");
                    self_test_file.Add("TC Type,T1,T2,T3,T4,T5");

                    // tc_type is 0 here after Start, so the row begins "J,".
                    line = thermocouple_type_strings[tc_type] + ",";

                    _settings.WriteOutputMode(16, Progress);
                    step = 5;
                }
                else if (step == 5)             // setup up first thermocouple type
                {
                    tc_type    = 0;
                    temp_index = 0;
                    SetupTemperature();
                    step = 6;
                }
                else if (step == 6)             // start wait for temp to stabilize
                {
                    // Starts a 3-second wait. When it elapses, _timer_Elapsed reads the working
                    // registers, and that read calls Progress at step 7.
                    _timer.Start();
                    step = 7;
                }
                else if (step == 7)             // stored measured temperature
                {
                    // Each reading adds one "F1" field with a trailing comma, giving rows such as
                    // "J,-150.0,0.0,500.0,800.0,1190.0,".
                    line += string.Format("{0:F1},", _working.t_in);

                    temp_index++;
                    step = 6;

                    if (temp_index >= 5)
                    {
                        // Stored result for current thermcouple

                        self_test_file.Add(line);

                        tc_type++;
                        temp_index = 0;

                        // After the seventh type, the saved settings are written back. The early
                        // return skips SetupTemperature, which would otherwise index past the end
                        // of the arrays.
                        if (tc_type >= thermocouple_temps.Length)
                        {
                            // All done
                            _settings.WriteSelfTest(current_tc_type, current_measure_simulate, current_temperature_out, Progress);
                            step = 8;
                            return 0;
                        }
                        else // Next thermocouple type
                        {
                            line = thermocouple_type_strings[tc_type] + ",";        // Updated for next thermocouple test
                        }
                    }

                    // Sends the next temperature to the device. Its completion arrives at step 6
                    // and restarts the wait.
                    SetupTemperature();
                } 
                else if (step == 8)             // restore normal mode
                {
                    _settings.WriteOutputMode(current_output_mode, Progress);
                    step = 9;
                }   
                else if (step == 9)             // restore old mode
                {
                    _mode.SetupWrite(current_mode, Progress);
                    step = 10;
                }
                else if (step == 10)            // finish
                {
                    // Marking the data valid only at this point keeps SelfTestFile null while a
                    // run is still in progress.
                    _data_valid = true;

                    if (_timer != null)
                    {
                        // Start makes a new one for the next run.
                        _timer.Dispose();
                        _timer = null;
                    }

                    if (_finish != null)
                        _finish(0);
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the device code and test temperature for the current tc_type and temp_index.
        /// Progress is the callback for this write.
        /// </summary>
        protected void SetupTemperature()
        {
            _settings.WriteSelfTest(thermocouple_types[tc_type], 3, thermocouple_temps[tc_type][temp_index], Progress);
        }

        /// <summary>
        /// Builds one CSV row, a type label followed by its five readings. The row is added to
        /// self_test_file after the fifth reading.
        /// </summary>
        protected string line = "";

        /// <summary>
        /// System.Timers.Timer raises this event on a thread-pool thread. Stopping the timer first
        /// means each wait produces only one read.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();

            _working.SetupRead(Progress);
        }
    }
}
