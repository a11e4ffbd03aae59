// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.ExceptionHelper).
using System;

namespace CCSharpUtils.ExceptionHelper
{
    public static class IOExceptionHelper
    {
        private const int ErrorHandleDiskFull = unchecked((int)0x80070027);
        private const int ErrorDiskFull = unchecked((int)0x80070070);

        /// <summary>
        /// True when the exception, or one of its inner exceptions, reports a full disk.
        /// </summary>
        public static bool IsHardDiskFull(Exception ex)
        {
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current.HResult == ErrorDiskFull || current.HResult == ErrorHandleDiskFull)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
