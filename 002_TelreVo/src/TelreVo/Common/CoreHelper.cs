/*
 * Holds a base date for sync and fixed strings, each repeating a method name, one for each
 * Receive… method and its StartReceive… counterpart.
 */
using System;

namespace TelreVo.Common
{
    /// <summary>
    /// DefaultDateTime is static readonly, not const, because C# allows no DateTime constants.
    /// </summary>
    public static class CoreHelper
    {
        /// <summary>
        /// Last sync date of a table that was never synchronised: asks the server for everything
        /// </summary>
        public static readonly DateTime DefaultDateTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Const strings are copied into every assembly that uses them at compile time, so changing
        /// one needs those assemblies rebuilt.
        /// </summary>
        public const string ExceptionAtClass = "TelreVoClass";
        public const string ExceptionAtMethodReceiveClientInfo = "ReceiveClientInfo";
        public const string ExceptionAtMethodReceiveCustomersList = "ReceiveCustomersList";
        public const string ExceptionAtMethodReceiveDepartmentInfo = "ReceiveDepartmentInfo";
        public const string ExceptionAtMethodReceivePaymentTypesList = "ReceivePaymentTypesList";
        public const string ExceptionAtMethodReceivePosList = "ReceivePosList";
        public const string ExceptionAtMethodReceiveSupportContactDetailsList = "ReceiveSupportContactDetailsList";
        public const string ExceptionAtMethodStartReceiveClientInfo = "StartReceiveClientInfo";
        public const string ExceptionAtMethodStartReceiveCustomersList = "StartReceiveCustomersList";
        public const string ExceptionAtMethodStartReceiveDepartmentInfo = "StartReceiveDepartmentInfo";
        public const string ExceptionAtMethodStartReceivePaymentTypesList = "StartReceivePaymentTypesList";
        public const string ExceptionAtMethodStartReceivePosList = "StartReceivePosList";
        public const string ExceptionAtMethodStartReceiveSupportContactDetailsList = "StartReceiveSupportContactDetailsList";
    }
}
