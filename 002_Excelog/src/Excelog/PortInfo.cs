namespace Excelog
{
    /// <summary>
    /// One attached logger as ConnectionsDialog lists it and hands it back: its product name,
    /// serial number and the COM port that the program then opens.
    /// </summary>
    public class PortInfo
    {
        public string description;
        public string serialno;
        public string comport;
    }
}
