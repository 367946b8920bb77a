/*
 * Edits a logger's sample period, number of samples and output file name. ShowDialog copies the
 * three settings from the logger into text properties and seeds the file picker with the current
 * path. Browse opens the picker, whose FileOk handler forces a .csv extension and updates the
 * shown name. Apply parses and range-checks both numbers, writes all three settings back to the
 * logger only if both pass, then closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Excelog;
using RalsaRo;

namespace Excelogger
{
    public partial class DataLoggingDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each dialog gets its own picker, set up in the constructor. Keeping it as a field lets
        /// ShowDialog seed its folder and name, and lets Save_FileOk read the chosen name.
        /// </summary>
        Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
        private bool applyEnabled;
        private string samplePeriodValue;
        private string noOfSamplesValue;
        /// <summary>
        /// Starts empty so the bound text has a value before ShowDialog copies in the logger's file
        /// name.
        /// </summary>
        string filenameValue = "";

        DataLogging _logger;
        //--------------------------------------------------------------------------------------------
        // DataLoggingDialog
        //--------------------------------------------------------------------------------------------

        public DataLoggingDialog()
        {
            DataContext = this;
            InitializeComponent();
            saveFileDialog1.Filter = "CSV (Comma delimited) (*.csv)|*.csv|All files (*.*)|*.*";
            saveFileDialog1.FileOk += Save_FileOk;
            // With OverwritePrompt on, the picker asks before accepting a chosen file that already
            // exists.
            saveFileDialog1.OverwritePrompt = true;
        }

        /// <summary>
        /// Runs when the user confirms a name in the picker. The extension test is case-sensitive:
        /// "data.txt" and "data" both become "data.csv", and "DATA.CSV" becomes "DATA.csv".
        /// </summary>
        private void Save_FileOk(object sender, CancelEventArgs e)
        {
            if (!System.IO.Path.GetExtension(saveFileDialog1.FileName).Equals(".csv"))
                saveFileDialog1.FileName = System.IO.Path.ChangeExtension(saveFileDialog1.FileName, ".csv");

            // This is the only place a browsed name reaches the dialog. Cancelling the picker
            // leaves FilenameValue unchanged.
            FilenameValue = saveFileDialog1.FileName;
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

        public bool ApplyEnabled
        {
            get { return applyEnabled; }

            set
            {
                applyEnabled = value;
                RaisePropertyChanged("ApplyEnabled");
            }
        }

        //--------------------------------------------------------------------------------------------
        // L_NoOfSamples
        //--------------------------------------------------------------------------------------------

        public string L_NoOfSamples => Translation.Instance.L_NoOfSamples;

        //--------------------------------------------------------------------------------------------
        // L_SamplePeriod
        //--------------------------------------------------------------------------------------------

        public string L_SamplePeriod => Translation.Instance.L_SamplePeriod;

        //--------------------------------------------------------------------------------------------
        // L_LoggingSettings
        //--------------------------------------------------------------------------------------------

        public string L_Settings => Translation.Instance.L_LoggingSettings;

        //--------------------------------------------------------------------------------------------
        // L_EnterZero
        //--------------------------------------------------------------------------------------------

        public string L_EnterZero => Translation.Instance.L_EnterZero;

        public string L_Filename => "Filename";


        public string FilenameValue
        {
            get { return filenameValue; }

            set
            {
                filenameValue = value;
                RaisePropertyChanged("FilenameValue");
            }
        }

        public string SamplePeriodValue
        {
            get { return samplePeriodValue; }

            set
            {
                samplePeriodValue = value;
                RaisePropertyChanged("SamplePeriodValue");
            }
        }

        public string NoOfSamplesValue
        {
            get { return noOfSamplesValue; }

            set
            {
                noOfSamplesValue = value;
                RaisePropertyChanged("NoOfSamplesValue");
            }
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        // ShowDialog
        //--------------------------------------------------------------------------------------------

        public bool? ShowDialog(DataLogging logger)
        {
            _logger = logger;
            ApplyEnabled = true;
            SamplePeriodValue = logger._SamplePeriod.ToString();
            // Splits the stored path so the picker opens in its folder with its name preselected.
            // For example, logs\run.csv gives folder logs and name run.csv.
            saveFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(_logger._FileName);
            saveFileDialog1.FileName = System.IO.Path.GetFileName(_logger._FileName);
            NoOfSamplesValue = logger._NoOfSamples.ToString();
            FilenameValue = logger._FileName;

            return base.ShowDialog();
        }

        //--------------------------------------------------------------------------------------------
        // ApplyButton_Click    Apply
        //--------------------------------------------------------------------------------------------

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            int sample_period;

            try
            {
                // Convert.ToInt32 accepts whole numbers only, so "1.5" or empty text raises
                // FormatException and lands in the catch.
                sample_period = Convert.ToInt32(SamplePeriodValue);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(1, 86400, "{0:F0}"), L_SamplePeriod, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The range is 1 to 86400 inclusive. Zero is rejected here, although the sample count
            // below accepts it.
            if (sample_period < 1 || sample_period > 86400)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(1, 86400, "{0:F0}"), L_SamplePeriod, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            int no_of_samples;

            try
            {
                no_of_samples = Convert.ToInt32(NoOfSamplesValue);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(0, 86400, "{0:F0}"), L_NoOfSamples, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The range is 0 to 86400 inclusive; unparsable and out-of-range input get the same
            // message.
            if (no_of_samples < 0 || no_of_samples > 86400)
            {
                MessageBox.Show(Translation.Instance.L_EnterRange(0, 86400, "{0:F0}"), L_NoOfSamples, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Reached only after both checks pass, so a rejected field leaves all three logger
            // settings as they were. Close runs without setting DialogResult, so ShowDialog
            // returns false even here; the applied values are read from the logger object.
            _logger._NoOfSamples = no_of_samples;
            _logger._SamplePeriod = sample_period;
            _logger._FileName = FilenameValue;
            Close();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is not checked because Save_FileOk already stores any accepted name.
            saveFileDialog1.ShowDialog();
        }
    }
}
