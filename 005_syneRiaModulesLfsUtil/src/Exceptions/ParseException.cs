/*
 * Exception signalling a parse failure, with a message and optionally the exception that caused
 * it.
 */
using System;

namespace syneRia.Modules.LfsUtil.Exceptions
{
    public class ParseException : Exception
    {
        public ParseException(String message)
            : this(message, null)
        {
        }

        public ParseException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
