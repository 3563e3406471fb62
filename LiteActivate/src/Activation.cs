using System;
using eWebControl;

namespace LiteActivate
{
    #region Internal Activation Object

    /// <summary>
    /// Based on the eWebControl
    /// Provides all Activation and validation of serial numbers
    /// </summary>
    internal class Activation
    {
        //No need for an event listener.  
        private eWebControl.eWebSDK eSellerateEngine;
        private string _publisherKey;
        private string _publisherID;

        internal Activation(string publisherID, string publisherKey)
        {
            eSellerateEngine = new eWebSDKClass();
            _publisherKey = publisherKey;
            _publisherID = publisherID;
        }

        #region Activation API Methods

        /// <summary>
		/// Resets the web client dll.
		/// </summary>
		/// <param name="dllPath">The dll path.</param>
		internal void ResetWebClientDll(String dllPath)
        {
            // The compatibility check runs first, so an incompatible system always throws, even
            // when dllPath does not exist.
            if (eSellerateEngine.IsSystemCompatible)
            {
                // A missing file is skipped without any error, and the engine is left as it was.
                if (System.IO.File.Exists(dllPath))
                    eSellerateEngine.eWeb_InstallEngineFromPath(dllPath);
            }
            else
            {
                throw new AxsUtils.AxsException("System not compatible. Your system is not compatible for use with this product.");
            }
        }



        /// <summary>
		/// Gets the publisher ID.
		/// </summary>
		/// <value>The publisher ID.</value>
		internal string PublisherID
        {
            get { return _publisherID; }
        }

        /// <summary>
        /// Gets the publisher key.
        /// </summary>
        /// <value>The publisher key.</value>
        internal string PublisherKey
        {
            get { return _publisherKey; }
        }

        /// <summary>
        /// Validates the serial number.
        /// </summary>
        /// <param name="snInitString">The sn init string.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="nameBased">The name based.</param>
        /// <param name="extraData">The extra data.</param>
        /// <param name="basedOnName">if set to <c>true</c> [based on name].</param>
        /// <returns></returns>
        internal int ValidateSerialNumber(String snInitString, String serialNumber, String nameBased,
            String extraData, bool basedOnName)
        {
            int result;
            // A serial without the expected prefix is rejected before the engine is called. A null
            // serialNumber throws here.
            if (!serialNumber.StartsWith(snInitString))
                return -1;

            // The name only takes part in validation for name-based serials.
            if (!basedOnName)
                nameBased = "";

            result = eSellerateEngine.eWeb_ValidateSerialNumber(serialNumber, nameBased, extraData, _publisherKey);

            // A positive engine result is treated as a day number and turned into days elapsed up
            // to today. For example, today 1000 and result 990 gives 10. An engine result of zero
            // or below becomes -1.
            if (result > 0)
                result = eSellerateEngine.eWeb_Today() - result;
            else
                result = -1;

            /*
             * Valid if 
             * result = 0, single day use, no expiration
             * result > 0, named or site day based.
             * else result < 0, expired or invalid
             */
            return result;
        }


        /// <summary>
		/// Confirms the serial number.
		/// </summary>
		/// <param name="serialNumber">The serial number.</param>
		/// <param name="askToConnect">if set to <c>true</c> [ask to connect].</param>
		/// <returns></returns>
		internal eWebReturnValues ConfirmSerialNumber(String serialNumber, bool askToConnect)
        {
            // The raw engine code is cast to the enum. Codes the enum does not define pass through
            // unchanged.
            return (eWebReturnValues)eSellerateEngine.eWeb_ConfirmSerialNumber(_publisherID, serialNumber, askToConnect);
        }



        /// <summary>
		/// Determines whether is valid serial number the specified sn init string.
		/// </summary>
		/// <param name="serialNumber">The serial number.</param>
		/// <param name="activationSet">The activation set.</param>
		/// <returns></returns>
		internal eWebReturnValues ValidateActivation(string serialNumber, string activationSet)
        {
            // The serial is standardized first, so the same serial written in a different format
            // validates the same way.
            string sn = eSellerateEngine.eWeb_StandardizeSerialNumber(serialNumber);
            int result = eSellerateEngine.eWeb_ValidateActivation(_publisherID, activationSet, sn);
            return (eWebReturnValues)result;
        }

        /// <summary>
        /// Activates the serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="activationSet">The activation set.</param>
        /// <param name="askToConnect">if set to <c>true</c> [ask to connect].</param>
        /// <returns></returns>
        internal eWebReturnValues ActivateSerialNumber(String serialNumber, String activationSet, bool askToConnect)
        {
            // The same standardizing as in validation, so activation and validation see one form
            // of the serial.
            String SerialNumber = eSellerateEngine.eWeb_StandardizeSerialNumber(serialNumber);
            int result = eSellerateEngine.eWeb_ActivateSerialNumber(_publisherID, activationSet, SerialNumber, askToConnect);
            return (eWebReturnValues)result;
        }



        internal eWebReturnValues Purchase(LiteSettings app, string trackingID, string couponID, 
            string extra, out eWebResultData resultData)
        {
            // A new result object is created on every call, so resultData is assigned even when
            // the purchase fails.
            resultData = new eWebResultDataClass();
            return (eWebReturnValues)eSellerateEngine.eWeb_Purchase(app.WebStoreID, app.SKU, app.PreviewCertificate,
                app.LayoutCertificate, trackingID, string.Empty, couponID, app.ActivationSet, extra, resultData);
        }

        /// <summary>
        /// Manuals the activation.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="activationSet">The activation set.</param>
        /// <param name="appName">Name of the app.</param>
        /// <returns></returns>
        internal eWebReturnValues ManualActivation(String serialNumber, String activationSet, String appName)
        {
            return (eWebReturnValues)eSellerateEngine.eWeb_ManualActivateSerialNumber(_publisherID, activationSet, serialNumber, appName, String.Empty);
        }

        /// <summary>
        /// Reachability here means only that DNS resolves one well-known host. Any exception
        /// reports false.
        /// </summary>
        internal bool IsInternetAvailable
        {
            get
            {
                bool retVal = false;
                try
                {
                    // This is a synchronous lookup that blocks the caller until it resolves or
                    // times out. A cached entry can answer without a network connection.
                    System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry("www.google.com");
                    retVal = true;
                }
                catch { }
                return retVal;
            }
        }

             
        internal eWebReturnValues CheckForUpdates(LiteSettings app, string trackingID, string couponID,
            string extra, out eWebResultData resultData)
        {
            // A fresh result object is made for each check, the same as in Purchase.
            resultData = new eWebResultDataClass();
            return (eWebReturnValues)eSellerateEngine.eWeb_CheckForUpdate(app.WebStoreID, app.SKU, app.PreviewCertificate,
                app.LayoutCertificate, trackingID, String.Empty, couponID, app.ActivationSet, extra, resultData);
        }

        #endregion

    }

    #endregion
}
