/*
 * Holds a serial number and the name bound to it as two mutable strings. LiveRoutine writes both
 * from a purchase result and reads them back when it validates the activation.
 */
namespace LiteActivate
{
    public class ActivationInfo
    {
        private string _serialNumber;
        private string _serialNumberName;

        public ActivationInfo(string sn, string snName)
        {
            _serialNumber = sn;
            _serialNumberName = snName;
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }


        public string SerialNumberName
        {
            get { return _serialNumberName; }
            set { _serialNumberName = value; }
        }
    }
}
