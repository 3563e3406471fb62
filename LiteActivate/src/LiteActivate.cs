/*
 * Declares the public types shared with callers of the activation library: a delegate taking a
 * serial number and returning a bool, a choice of next action, a list of applications, and the
 * library's exception type.
 */
using System;
using System.Windows.Forms;
using eWebControl;
using AxsUtils;
using System.Runtime.Serialization;

namespace LiteActivate
{
    public delegate bool ActivateFunction(String serialNumber);

    public enum ReturnAction
    {
        BUY_NOW,
        TRY,
        ENTER_SN
    }

    /// <summary>
    /// This enumeration should map one-to-one with the Product Enumeration in GarreZaSuites when
    /// released.
    /// </summary>
    public enum GarreZaApplication
    {
        /// <summary>
        /// Members get values from 0 in declaration order, so reordering or inserting changes each
        /// later value.
        /// </summary>
        NCRYPT_TX,
        NCRYPT_XL,
        FOLDERCRYPT,
        ISIDE,
        PALOMA,
        NSHRED
    }

    [Serializable]
    public class LiteActivateException : Exception
    {
        #region Constructors - boiler plate copy code.

        public LiteActivateException() : base("LiteActivate General Exception") { }

        public LiteActivateException(string message) : base(message) { }

        public LiteActivateException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Together with the Serializable attribute, this constructor lets the exception be
        /// serialized and rebuilt.
        /// </summary>
        protected LiteActivateException(SerializationInfo info, StreamingContext context) :
                base(info, context) { }
        #endregion
    }

}
