/*
 * Declares four exception types, each with an empty constructor and a message constructor, so
 * callers can catch specific failure kinds. DownloadFile raises FileConversionInProgressException
 * when a file stays in conversion, and TryProcessItem catches it and puts the item back to
 * Pending.
 */
using System;

namespace SmartPrintEngine
{
    public class InvalidPrinterException : ApplicationException
    {
        public InvalidPrinterException()
        {
        }

        public InvalidPrinterException(string message)
            : base(message)
        {
        }
    }

    public class ExpiredAccessTokenException : ApplicationException
    {
        public ExpiredAccessTokenException()
        {
        }

        public ExpiredAccessTokenException(string message)
            : base(message)
        {
        }
    }

    public class InvalidAccessTokenException : ApplicationException
    {
        public InvalidAccessTokenException()
        {
        }

        public InvalidAccessTokenException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown without a message, so Message is the base class's default text.
    /// </summary>
    public class FileConversionInProgressException : ApplicationException
    {
        public FileConversionInProgressException()
        {
        }

        public FileConversionInProgressException(string message)
            : base(message)
        {
        }
    }
}
