/*
 * Runs the trial and activation logic of a licensed application around one activation engine and
 * one LiteSettings object. The constructor builds the engine and points it at a web client DLL.
 * After that, each public call uses the engine: Purchase, ManualActivation, CheckForUpdates and
 * PCheck. RxD reads and writes installation-date data through Protection to count the remaining
 * trial days. A failure is turned into a user-facing text in _errorMsg by CheckActivationResult,
 * or set directly by PCheck, and callers read it from ErrorMessage. ManualActivation and PCheck
 * also build a plain-text log and write it to "activation.log" in the executing assembly's folder.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

using AxsUtils;
using LLCryptoLib;
using eWebControl;

namespace LiteActivate
{
    /// <summary>
    /// Do all the trial routine stuff.
    /// </summary>
    public class LiveRoutine
    {
        #region Public methods and properties

        /// <summary>
        /// Use this constructor for making the activation engine
        /// </summary>
        public LiveRoutine(LiteSettings ls, string webClientDLLPath)
        {
            _liteSettings = ls;
            _errorMsg = string.Empty;
            // The engine is built once per instance and then shared by every method below. Its web
            // client DLL is set to the supplied path before any of those methods can run.
            _activationEngine = new Activation("YOUR_PUBLISHER_ID", ls.PublisherKey);

            _activationEngine.ResetWebClientDll(webClientDLLPath);
        }

        /// <summary>
        /// Holds the last failure text. Only the constructor resets it, so a message from an
        /// earlier call stays in place after a later call succeeds.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMsg; }
        }

        public LiteSettings Application
        {
            get { return _liteSettings; }
            set { _liteSettings = value; }
        }
        /// <summary>
        /// Call this property to retrieve the number of remaining trial days or -1 on error
        /// </summary>
        public int RxD
        {
            get 
            {
                // PCheck sets "Invalid serial number." when the serial fails validation. Once that
                // happens, this property returns -1 until a new instance is created, so the result
                // depends on whether PCheck ran first.
                if (_errorMsg.StartsWith("Invalid")) 
                    return -1; // Error !

                int daysSpent = 0;

                Protection protect = new Protection(_liteSettings.Application, _liteSettings.SKU);

                // if the installation date is not "written" into reg: it is the first time we run
                if (!protect.IsInstallationDateOnReg)
                {
                    // The installation date is written only when Protection reports a first run.
                    // Otherwise the result becomes -123, which passes through unchanged because it
                    // is not above TRIAL_DAYS.
                    if (protect.IsFirstTimeRun())
                    {
                        protect.SaveInstallationDate();

                        // Initialize the Protection instance again to read the saved data
                        protect = new Protection(_liteSettings.Application, _liteSettings.SKU);

                        // For example, DaysSpentOnTrial 12 gives 30 - 12 = 18 days left.
                        daysSpent = LiveRoutine.TRIAL_DAYS - protect.DaysSpentOnTrial;
                    }
                    else
                    {
                        // Very bad! It should have been run before! Someone has been tampering with it!
                        daysSpent = -123;
                    }
                }
                else // 2nd or more time execution
                {
                    daysSpent = LiveRoutine.TRIAL_DAYS - protect.DaysSpentOnTrial;
                }

                // Secure case
                if (daysSpent > LiveRoutine.TRIAL_DAYS) // Answer betwen 0-30
                {
                    protect.SaveInstallationDate();
                    daysSpent = LiveRoutine.TRIAL_DAYS;
                }

                return daysSpent;
            }
        }

        /// <summary>
        /// Runs a purchase with empty tracking, coupon and extra values.
        /// </summary>
        public bool Purchase()
        {
            return Purchase(string.Empty, string.Empty, string.Empty, string.Empty);
        }


        /// <summary>
        /// The activationSet argument is not forwarded to the engine. On success, the serial number
        /// and its name key are copied into _liteSettings.SerialInfo and the method returns true.
        /// On failure it returns false with _errorMsg filled in.
        /// </summary>
        public bool Purchase(string trackingID, string couponID, string activationSet, string extra)
        {
            bool retValue = false;

            eWebResultData valueReadWebResultData = null;

            eWebReturnValues ev = _activationEngine.Purchase(_liteSettings, trackingID, couponID, extra, out valueReadWebResultData);

            string serialNumberValue;
            string serialNumberNameKeyValue;
            string activationResultValue;

            // (int) activation result < 0 = error
            if ((int)ev >= 0)
            {
                // Reads row 0 of the "_OrderItem" result group, so only the first ordered item is
                // used. Each lookup overwrites ev, and ev is not checked again after these calls.
                ev = (eWebReturnValues)valueReadWebResultData.eWeb_IndexGetResultDataValue("_OrderItem", "SerialNumber", 0, out serialNumberValue);
                ev = (eWebReturnValues)valueReadWebResultData.eWeb_IndexGetResultDataValue("_OrderItem", "ActivationResult", 0, out activationResultValue);
                ev = (eWebReturnValues)valueReadWebResultData.eWeb_IndexGetResultDataValue("_OrderItem", "SerialNumberNameKey", 0, out serialNumberNameKeyValue);

                _liteSettings.SerialInfo.SerialNumber = serialNumberValue;
                _liteSettings.SerialInfo.SerialNumberName = serialNumberNameKeyValue;

                retValue = true;
            }
            else
            {
                retValue = CheckActivationResult(ev);
            }
            return retValue;
        }


        /// <summary>
        /// Tries online activation first when the engine reports an internet connection. Only the
        /// two return codes tested below trigger a fallback to manual activation. Without a
        /// connection it goes straight to manual activation. In every case the log is written
        /// before the method returns true on a non-negative result, or false through
        /// CheckActivationResult.
        /// </summary>
        public bool ManualActivation(string serialNumber)
        {
            bool retValue = false;
            eWebReturnValues ev;

            // To store activation errors for debug purposes
            StringBuilder sb = new StringBuilder();
            sb.Append(_liteSettings.Application  + " activation log.");
            sb.AppendLine();
            sb.AppendLine("Activation date: " + TodayDate);
            sb.AppendLine("Operating System: " + AxsUtils.Win32.OS.OperatingSystem);
            sb.AppendLine();

            sb.AppendLine("Serial Number to activate: " + serialNumber);
            sb.AppendLine("Activation Set: " + _liteSettings.ActivationSet);
            sb.AppendLine();

            // first try activate serial number without manual. This will probably fail
            if (_activationEngine.IsInternetAvailable)
            {
                ev = _activationEngine.ActivateSerialNumber(serialNumber, _liteSettings.ActivationSet, false);
                sb.AppendLine("Activate Serial Number result: " + ev.ToString());

                // if it failed try to do the manual stuff if available
                if ((int)ev == -536739837 || (int)ev == -536739840)
                {
                    sb.AppendLine("Beginning manual activation...");
                    ev = _activationEngine.ManualActivation(serialNumber, _liteSettings.ActivationSet, "GarreZa Software");
                    sb.AppendLine("Done.");
                    sb.AppendLine("Manual activation result: " + ev.ToString());
                }
            }
            else
            {
                // there is no internet connection so just try manual way for activation
                sb.AppendLine("Internet Connection not available.");
                sb.AppendLine("Trying offline activation...");
                ev = _activationEngine.ManualActivation(serialNumber, _liteSettings.ActivationSet, "GarreZa Software");
                sb.AppendLine("Done.");
                sb.AppendLine("Manual activation result: " + ev.ToString());
            }

            // Covers whichever result came last: the online attempt or the manual fallback.
            if ((int)ev >= 0)
            {
                sb.AppendLine("Product successfully activated.");
                retValue = true;
            }
            else
            {
                sb.AppendLine("Product IS NOT activated.");
                retValue = CheckActivationResult(ev);
            }

            // Save the log next to the assembly
            FileManager fm = FileManager.Reference;
            string movedDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Called without the extra true argument that PCheck passes, so the two log writes may
            // behave differently depending on FileManager.SaveFile.
            fm.SaveFile(System.IO.Path.Combine(movedDir, "activation.log"), sb.ToString());

            return retValue;
        }


        public bool CheckForUpdates()
        {
            return CheckForUpdates(string.Empty, string.Empty, string.Empty);
        }


        /// <summary>
        /// Only UPDATE_OK counts as success. Any other non-negative value also returns false, but
        /// leaves _errorMsg untouched, because CheckActivationResult only writes a message for
        /// negative codes.
        /// </summary>
        public bool CheckForUpdates(string trackingID, string couponID, string extra)
        {
            bool retValue = false;

            eWebResultData valueReadWebResultData;

            eWebReturnValues ev = _activationEngine.CheckForUpdates(_liteSettings, trackingID, couponID, extra, out valueReadWebResultData);

            // update ok
            if (ev == eWebReturnValues.UPDATE_OK)
            {
                retValue = true;
            }
            else
            {
                retValue = CheckActivationResult(ev);
            }

            return retValue;
        }


        /// <summary>
        /// This method is the one that gets called to check if product is activated
        /// </summary>
        public bool PCheck()
        {
            // Validation has three steps. First the stored serial is checked offline against its
            // name with ValidateSerialNumber; a non-negative value means it is valid. Next the
            // stored activation is checked offline. If that check is negative, an online
            // activation is attempted. A valid serial that fails both activation checks gives
            // false with _errorMsg set by CheckActivationResult.
            bool retValue = false;

            string sn = _liteSettings.SerialInfo.SerialNumber;
            bool IsBasedOnName = _liteSettings.BasedOnName;

            // "nonreg" is the value SerialInfo holds when no serial is stored. The method returns
            // false immediately, without writing a log or setting _errorMsg.
            if (sn == "nonreg")// Serial number is not on reg. Nothing we can do at this point 
            {
                return retValue;
            }

            string activationSet = _liteSettings.ActivationSet;
            string snName = _liteSettings.SerialInfo.SerialNumberName;
            // To store activation errors for debug purposes
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            sb.Append("Activation request on ");
            sb.AppendLine(TodayDate);
            sb.AppendLine();
            sb.Append("Reg. Serial Number: ");
            sb.AppendLine(sn);
            sb.Append("Reg. Activation Set: ");
            sb.AppendLine(activationSet);
            sb.Append("Reg. SerialNumberName: ");
            sb.AppendLine(snName);

            sb.Append("Validating serial number: ");
            // The value is logged as a number of days, and any negative value sends control to the
            // invalid-serial branch.
            int v2 = _activationEngine.ValidateSerialNumber(_liteSettings.SerialNumberInit, sn, snName, null, IsBasedOnName);
            if(v2 >= 0)
            {
                // offline validate serial number, ie: check whatever SN and SN name matches
                sb.AppendLine(" SN is valid from ");
                sb.Append(v2);
                sb.AppendLine(" days.");

                sb.Append("Offline Validate activation: ");
                eWebReturnValues ev = _activationEngine.ValidateActivation(sn, activationSet);
                sb.AppendLine(ev.ToString());

                if ((int)ev < 0)
                {
                    // try an online activation... if it fails, then the activation code is invalid or not valid anymore...
                    sb.Append("Online activation: ");
                    // Run with the same false flag as in ManualActivation. Its result replaces the
                    // offline result, so only this online outcome decides the return value.
                    ev = _activationEngine.ActivateSerialNumber(sn, activationSet, false);

                    sb.AppendLine(ev.ToString());
                }
                if ((int)ev >= 0)
                {
                    sb.AppendLine("Ok, activation is valid.");
                    retValue = true;
                }
                else
                {
                    sb.AppendLine("KO, activation is not valid.");
                    retValue = CheckActivationResult(ev);
                }
            }
            else
            {
                // Serial number or serial number name has been tampered with, or the name was changed
                sb.AppendLine("Serial number " + sn + " is NOT valid.");
                // Check if serial number is valid online
                eWebReturnValues ev = _activationEngine.ConfirmSerialNumber(sn, true);
                sb.AppendLine("Serial number online confirmation: " + ev.ToString());
                _errorMsg = "Invalid serial number.";
            }

            // The log is written only on failure, so a successful check leaves no record.
            if (!retValue)
            {
                // Save the log next to the assembly
                FileManager fm = FileManager.Reference;
                string movedDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                fm.SaveFile(Path.Combine(movedDir, "activation.log"), sb.ToString(), true);
            }
            return retValue;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// retValue is never set to true, so this method always returns false. For a negative code
        /// it builds _errorMsg from the ApplicationName setting plus a text chosen by the code. For
        /// a non-negative code it returns false and changes nothing.
        /// </summary>
        private bool CheckActivationResult(eWebReturnValues result)
        {
            bool retValue = false;

            if ((int)result < 0)  // Activation has failed
            {
                string str = _liteSettings.ApplicationName;

                _errorMsg = "Product activation of " + str + " failed: ";
                switch (result)
                {
                    case eWebReturnValues.SERIAL_NOT_FOUND:
                        _errorMsg += "Serial Number Not Found (";
                        // Formatting the enum value puts its name into the text, so support can
                        // see which code was returned.
                        _errorMsg +=  String.Format("{0}", result);
                        _errorMsg += "): If you placed your order in the past few minutes, the servers may still be processing it. Please wait about 15 minutes and try activating your serial number again. If you receive this error at that time, contact support@vendor.example more information.";
                        break;
                    case eWebReturnValues.SERIAL_NUMBER_USED_ELSEWHERE:
                    case eWebReturnValues.SERIAL_NUMBER_DISABLED:
                        _errorMsg += " Please contact support@vendor.example for further information.";
                        break;
                    case eWebReturnValues.SERIAL_BLOCKED_ACTIVATE_MAX:
                    case eWebReturnValues.SERIAL_BLOCKED_UPDATE_MAX:
                        _errorMsg += str + " has already been registered on another computer. Please report to support page at http://www.vendor.example/.";
                        break;
                    case eWebReturnValues.INTERNAL_ERROR:
                        _errorMsg += " Internal Error. Please report to support page at http://www.vendor.example/.";
                        break;
                    case eWebReturnValues.ACCESS_ABORTED:
                        _errorMsg += "The user has canceled the operation.";
                        break;
                    case eWebReturnValues.INCORRECT_SN_NAME_KEY:
                    case eWebReturnValues.INVALID_PUBLISHER_KEY:
                    case eWebReturnValues.INVALID_STRING_FORMAT:
                    case eWebReturnValues.ERROR_OCCURRED_STATUS:
                    case eWebReturnValues.SERIAL_NOT_ACTIVATED:
                    case eWebReturnValues.SERIAL_NUMBER_TOO_LONG:
                    // The named cases above default are listed only for readability; they get the
                    // same generic text as any code without its own branch.
                    default:
                        _errorMsg += " Please report to support page at http://www.vendor.example/.";
                        break;
                }


            }

            return retValue;
        }

        #endregion

        #region Properties
        private string TodayDate
        {
            // Reads DateTime.Now twice, so the date and time parts can straddle midnight. Both
            // parts use the current culture's long formats.
            get { return DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString(); }
        }

        #endregion

        #region Useful Constants

        /// <summary>
        /// Upper bound for RxD, which caps its positive results at this value.
        /// </summary>
        private const int TRIAL_DAYS = 30;
        #endregion

        #region Private Settings
        /// <summary>
        /// Owned by this instance; replacing it through the Application property changes what every
        /// later call reads.
        /// </summary>
        private LiteSettings _liteSettings;
        private Activation _activationEngine;
        private string _errorMsg;

        #endregion

    }
}
