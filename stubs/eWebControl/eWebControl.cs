// Stand-in for the online store and activation service's SDK (eWebControl), a billing and
// licence service that is not rebuilt here: purchases answer unpaid, serial numbers and
// activations are always refused, and the store is never reached.
using System;

namespace eWebControl
{
    /// <summary>
    /// Result codes: success is zero or above, every failure is negative.
    /// </summary>
    public enum eWebReturnValues
    {
        UPDATE_OK = 1,
        SERIAL_NOT_FOUND = -1,
        SERIAL_NUMBER_USED_ELSEWHERE = -2,
        SERIAL_NUMBER_DISABLED = -3,
        SERIAL_BLOCKED_ACTIVATE_MAX = -4,
        SERIAL_BLOCKED_UPDATE_MAX = -5,
        INTERNAL_ERROR = -6,
        ACCESS_ABORTED = -7,
        INCORRECT_SN_NAME_KEY = -8,
        INVALID_PUBLISHER_KEY = -9,
        INVALID_STRING_FORMAT = -10,
        ERROR_OCCURRED_STATUS = -11,
        SERIAL_NOT_ACTIVATED = -12,
        SERIAL_NUMBER_TOO_LONG = -13
    }

    public interface eWebResultData
    {
        int eWeb_IndexGetResultDataValue(string table, string field, int index, out string value);
    }

    /// <summary>
    /// Holds no data: no purchase ever completes.
    /// </summary>
    public class eWebResultDataClass : eWebResultData
    {
        public int eWeb_IndexGetResultDataValue(string table, string field, int index, out string value)
        {
            value = null;
            return (int)eWebReturnValues.INTERNAL_ERROR;
        }
    }

    public interface eWebSDK
    {
        bool IsSystemCompatible { get; }
        int eWeb_InstallEngineFromPath(string path);
        int eWeb_Today();
        string eWeb_StandardizeSerialNumber(string serialNumber);
        int eWeb_ValidateSerialNumber(string serialNumber, string name, string extraData, string publisherKey);
        int eWeb_ConfirmSerialNumber(string publisherID, string serialNumber, bool askToConnect);
        int eWeb_ValidateActivation(string publisherID, string activationSet, string serialNumber);
        int eWeb_ActivateSerialNumber(string publisherID, string activationSet, string serialNumber, bool askToConnect);
        int eWeb_ManualActivateSerialNumber(string publisherID, string activationSet, string serialNumber, string appName, string extra);
        int eWeb_Purchase(string webStoreID, string sku, string previewCertificate, string layoutCertificate,
            string trackingID, string affiliateID, string couponID, string activationSet, string extra, eWebResultData resultData);
        int eWeb_CheckForUpdate(string webStoreID, string sku, string previewCertificate, string layoutCertificate,
            string trackingID, string affiliateID, string couponID, string activationSet, string extra, eWebResultData resultData);
    }

    public class eWebSDKClass : eWebSDK
    {
        public bool IsSystemCompatible
        {
            get { return true; }
        }

        public int eWeb_InstallEngineFromPath(string path)
        {
            return 0;
        }

        /// <summary>
        /// Today as the number of days since 1 January 2000.
        /// </summary>
        public int eWeb_Today()
        {
            return (DateTime.Today - new DateTime(2000, 1, 1)).Days;
        }

        /// <summary>
        /// Upper case, without blanks and dashes.
        /// </summary>
        public string eWeb_StandardizeSerialNumber(string serialNumber)
        {
            return serialNumber.Replace("-", "").Replace(" ", "").ToUpperInvariant();
        }

        public int eWeb_ValidateSerialNumber(string serialNumber, string name, string extraData, string publisherKey)
        {
            return (int)eWebReturnValues.SERIAL_NOT_FOUND;
        }

        public int eWeb_ConfirmSerialNumber(string publisherID, string serialNumber, bool askToConnect)
        {
            return (int)eWebReturnValues.SERIAL_NOT_FOUND;
        }

        public int eWeb_ValidateActivation(string publisherID, string activationSet, string serialNumber)
        {
            return (int)eWebReturnValues.SERIAL_NOT_ACTIVATED;
        }

        public int eWeb_ActivateSerialNumber(string publisherID, string activationSet, string serialNumber, bool askToConnect)
        {
            return (int)eWebReturnValues.SERIAL_NOT_ACTIVATED;
        }

        public int eWeb_ManualActivateSerialNumber(string publisherID, string activationSet, string serialNumber, string appName, string extra)
        {
            return (int)eWebReturnValues.SERIAL_NOT_ACTIVATED;
        }

        public int eWeb_Purchase(string webStoreID, string sku, string previewCertificate, string layoutCertificate,
            string trackingID, string affiliateID, string couponID, string activationSet, string extra, eWebResultData resultData)
        {
            return (int)eWebReturnValues.ACCESS_ABORTED;
        }

        public int eWeb_CheckForUpdate(string webStoreID, string sku, string previewCertificate, string layoutCertificate,
            string trackingID, string affiliateID, string couponID, string activationSet, string extra, eWebResultData resultData)
        {
            return (int)eWebReturnValues.ERROR_OCCURRED_STATUS;
        }
    }
}
