/*
 * An exception that carries an UpdateResult and a settable exit code. The message-only constructor
 * leaves ResultCode at its default, Completed, which is the zero member of UpdateResult.
 */
using System;

using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Kernel
{
    /// <summary>
    /// Represents a custom error for update progrss.
    /// </summary>
    public class UpdateException : Exception
    {
        public UpdateException(string message)
        : base(message)
        {
        }

        public UpdateException(string message, UpdateResult result)
                : base(message)
        {
            ResultCode = result;
        }

        public UpdateException(string message, Exception innerException, UpdateResult result)
                : base(message, innerException)
        {
            ResultCode = result;
        }

        public UpdateResult ResultCode { get; private set; }

        public int ExitCode { get; set; }
    }
}
