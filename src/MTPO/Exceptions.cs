using System;

namespace MTPO
{
    /// <summary>
    /// A conversion failed (exit code 200).
    /// </summary>
    public class ProcessException : Exception
    {
        public ProcessException(string message) : base(message) { }
    }

    /// <summary>
    /// The Office application could not be started (exit code 300).
    /// </summary>
    public class NoMSOfficeException : Exception
    {
        public NoMSOfficeException(string message) : base(message) { }
    }

    /// <summary>
    /// OpenOffice could not be started (exit code 350).
    /// </summary>
    public class NoOpenOfficeException : Exception
    {
        public NoOpenOfficeException(string message) : base(message) { }
    }

    /// <summary>
    /// The document is password protected (exit code 205).
    /// </summary>
    public class PasswordProtectedException : Exception
    {
        public PasswordProtectedException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown by TerminationTimer when its callback fails.
    /// </summary>
    public class TimeOutException : Exception
    {
        public TimeOutException(string message) : base(message) { }
    }

    /// <summary>
    /// An option's value is missing or not numeric (exit code 100).
    /// </summary>
    public class CommandLineException : Exception
    {
        public CommandLineException(string message) : base(message) { }
    }
}
