using System;

// Exception types used by the vendored 7-Zip (LZMA) decoder.

namespace SevenZip
{
    /// <summary>
    /// Both exceptions carry fixed messages with no detail about the failing input.
    /// </summary>
    internal class DataErrorException : ApplicationException
    {
        public DataErrorException() : base("Data Error") { }
    }

    internal class InvalidParamException : ApplicationException
    {
        public InvalidParamException() : base("Invalid Parameter") { }
    }
}
