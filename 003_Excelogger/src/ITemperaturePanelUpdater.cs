using System.ComponentModel;
using RalsaRo;

namespace Excelogger
{
    /// <summary>
    /// What Excelog6Panel and ExcelogOnePanel share: the main window hands the panel its device
    /// and subscribes Temperature_PropertyChanged to the device's and the units' PropertyChanged.
    /// </summary>
    public interface ITemperaturePanelUpdater
    {
        void SetDevice(GenericModbusDevice device);
        void Temperature_PropertyChanged(object sender, PropertyChangedEventArgs e);
    }
}
