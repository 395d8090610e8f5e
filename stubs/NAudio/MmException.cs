// Stand-in for NAudio's MmException (winmm is Windows only).
using System;

namespace NAudio
{
    public class MmException : Exception
    {
        /// <summary>
        /// Unlike NAudio's MmException, which also keeps the code in its Result property, this stub
        /// keeps the result only in the message text.
        /// </summary>
        public MmException(MmResult result, string function) : base($"{result} calling {function}")
        {
        }

        public static void Try(MmResult result, string function)
        {
            if (result != MmResult.NoError)
            {
                throw new MmException(result, function);
            }
        }
    }
}
