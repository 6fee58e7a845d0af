/*
 * Defines the program's exception types: a general exception, an argument exception and a bare
 * exception with no message. The first two each take a plain message, a format string with
 * arguments that goes through StringUtils.Format, and an optional inner exception in either order.
 */
using System;

namespace EVTARIX.Misc
{
    public class TIException : Exception
    {
        public TIException(string msg) : base(msg) { }
        /// <summary>
        /// A call with only a string binds to the single-string constructor, so that message skips
        /// StringUtils.Format.
        /// </summary>
        public TIException(string format, params object[] args) : base(StringUtils.Format(format, args)) { }
        public TIException(string msg, Exception inner_exception) : base(msg, inner_exception) { }
        /// <summary>
        /// Same as the message-first overload with its arguments swapped, so callers may put the
        /// inner exception first.
        /// </summary>
        public TIException(Exception inner_exception, string msg) : base(msg, inner_exception) { }
        public TIException(Exception inner_exception, string format, params object[] args) : base(StringUtils.Format(format, args), inner_exception) { }
    }

    public class TIArgumentException : ArgumentException
    {
        public TIArgumentException(string msg) : base(msg) { }
        public TIArgumentException(string format, params object[] args) : base(StringUtils.Format(format, args)) { }
        public TIArgumentException(string msg, Exception inner_exception) : base(msg, inner_exception) { }
        public TIArgumentException(Exception inner_exception, string msg) : base(msg, inner_exception) { }
        public TIArgumentException(Exception inner_exception, string format, params object[] args) : base(StringUtils.Format(format, args), inner_exception) { }
    }

    public class NeverException : Exception { }
}
