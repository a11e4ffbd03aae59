/*
 * An exception that carries only an UpdateErrorCode and keeps the default Exception message.
 */
using System;

using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Update
{
    public class UpdateFailException : Exception
    {
        public UpdateFailException(UpdateErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public UpdateErrorCode ErrorCode { get; private set; }
    }
}
