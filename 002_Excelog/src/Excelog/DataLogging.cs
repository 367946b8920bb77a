using System;
using System.Globalization;
using System.IO;
using System.Windows.Threading;
using RalsaRo;

namespace Excelog
{
    /// <summary>
    /// Logs a device's temperatures to a CSV file: a header row, then one row every sample
    /// period until _NoOfSamples rows are written (0 = until stopped) or Stop is called. The rows
    /// are read from a DispatcherTimer, on the thread that owns the device.
    /// </summary>
    public class DataLogging
    {
        public int _SamplePeriod = 1;                  // Seconds
        public int _NoOfSamples = 0;                   // 0 = until stopped
        public string _FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Excelog.csv");

        private DispatcherTimer _timer;
        private GenericModbusDevice _device;
        private int _channels;
        private int _sample;
        private string _separator;

        public void Start(GenericModbusDevice device, int channels)
        {
            Stop();
            _device = device;
            _channels = channels;
            _sample = 0;

            // Fields are joined with the culture's list separator: temperatures are formatted in
            // the current culture, whose decimal separator may be a comma.
            _separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            string header = "Sample no." + _separator + "Date" + _separator + "Time";
            for (int i = 0; i < _channels; i++)
            {
                header += _separator + (string)_device.Command("GetChannelString", i, true);
            }
            File.WriteAllText(_FileName, header + Environment.NewLine);

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(_SamplePeriod);
            _timer.Tick += Sample;
            _timer.Start();
        }

        private void Sample(object sender, EventArgs e)
        {
            _sample++;
            DateTime now = DateTime.Now;
            string row = string.Format("{0:D}{2}{1:yyyy-MM-dd}{2}{1:HH:mm:ss}", _sample, now, _separator);
            for (int i = 0; i < _channels; i++)
            {
                row += _separator + (string)_device.Command("GetTemperatureString", i);
            }
            File.AppendAllText(_FileName, row + Environment.NewLine);

            if ((_NoOfSamples != 0) && (_sample >= _NoOfSamples))
            {
                Stop();
            }
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }
    }
}
