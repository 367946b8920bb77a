/*
 * Shows the communication diagnostics counters of an InterfaceRequestList as text in a modal
 * window and keeps them current while it is open. ShowDialog(request_list) stores the list and
 * subscribes to its Diagnostics change events before showing, then unsubscribes once the window
 * closes. Each change event is raised again under the name of the matching display property, and
 * the button resets the counters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using RalsaRo;

namespace Excelogger
{
    /// <summary>
    /// Interaction logic for InterfaceStatsDialog.xaml
    /// </summary>
    public partial class InterfaceStatsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until ShowDialog sets it. The count properties show "0" in that state, and the
        /// button handler needs it to be set.
        /// </summary>
        private InterfaceRequestList _request_list;

        public InterfaceStatsDialog()
        {
            // Create Bindings
            this.DataContext = this;
            // Setup Components
            InitializeComponent();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion        

        #region Properties

        #region Stats Values

        /// <summary>
        /// Each count property reads the live value from Diagnostics on every get, so a change
        /// notification is all a binding needs to refresh.
        /// </summary>
        public string SuccessCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.GoodCommCount.ToString();
                }
            }
        }

        public string FailCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.BadCommCount.ToString();
                }
            }
        }

        public string FailInARowCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.BadInARowMax.ToString();
                }
            }
        }

        public string TimeoutCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.TimeoutCount.ToString();
                }
            }
        }

        public string CRCCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.CRCMismatchCount.ToString();
                }
            }
        }

        public string ReplyMismatchCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.ReplyMismatchCount.ToString();
                }
            }
        }

        public string ExceptionCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.ExceptionCount.ToString();
                }
            }
        }
        public string UnknownErrorCount
        {
            get
            {
                if (_request_list == null)
                {
                    return "0";
                }
                else
                {
                    return _request_list.Diagnostics.UnknownErrorCount.ToString();
                }
            }
        }

        #endregion

        #endregion

        public bool? ShowDialog(InterfaceRequestList request_list)
        {
            _request_list = request_list;
            // request_list must not be null, because its Diagnostics is subscribed here before the
            // window shows.
            _request_list.Diagnostics.PropertyChanged += new PropertyChangedEventHandler(Diagnostics_PropertyChanged);

            // Blocks until the window closes. The removal that follows uses a new delegate
            // instance, which still matches the added one because delegates compare equal by
            // target and method.
            bool? result = base.ShowDialog();
            // The closed dialog no longer listens.
            _request_list.Diagnostics.PropertyChanged -= new PropertyChangedEventHandler(Diagnostics_PropertyChanged);
            return result;
        }

        /// <summary>
        /// Maps Diagnostics property names to this dialog's names: GoodCommCount to SuccessCount,
        /// BadCommCount to FailCount, BadInARowMax to FailInARowCount, and CRCMismatchCount to
        /// CRCCount. The other four keep their names, and any other name is ignored.
        /// </summary>
        private void Diagnostics_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "GoodCommCount"))
            {
                RaisePropertyChanged("SuccessCount");
            }
            if (string.Equals(e.PropertyName, "BadCommCount"))
            {
                RaisePropertyChanged("FailCount");
            }
            if (string.Equals(e.PropertyName, "BadInARowMax"))
            {
                RaisePropertyChanged("FailInARowCount");
            }
            if (string.Equals(e.PropertyName, "TimeoutCount"))
            {
                RaisePropertyChanged("TimeoutCount");
            }
            if (string.Equals(e.PropertyName, "ExceptionCount"))
            {
                RaisePropertyChanged("ExceptionCount");
            }
            if (string.Equals(e.PropertyName, "CRCMismatchCount"))
            {
                RaisePropertyChanged("CRCCount");
            }
            if (string.Equals(e.PropertyName, "ReplyMismatchCount"))
            {
                RaisePropertyChanged("ReplyMismatchCount");
            }
            if (string.Equals(e.PropertyName, "UnknownErrorCount"))
            {
                RaisePropertyChanged("UnknownErrorCount");
            }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the counters. No notification is sent here, so the display follows only
            // through the change events that Diagnostics raises.
            _request_list.Diagnostics.Reset();
        }
    }
}
