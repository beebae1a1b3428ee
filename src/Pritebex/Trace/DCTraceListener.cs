using System;
using System.Diagnostics;

namespace Pritebex.Trace
{
    /// <summary>
    /// Only WriteLine adds the prefix, giving lines like "MM/dd/yyyy HH:mm:ss.fff [thread id]
    /// message" in local time. AthTrace.Init assigns its Writer.
    /// </summary>
    public class DCTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// Directs tracing or debugging output
        /// </summary>
        /// <param name="fileName">the file to write to</param>
        public DCTraceListener(string fileName) {}

        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <remarks>Write time stamp, thread ID and message</remarks>
        public override void WriteLine(string message)
        {
            // write time stamp first
            Write(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"));

            // then the thread ID
            Write(String.Format(" [{0}] ", System.Threading.Thread.CurrentThread.ManagedThreadId));

            // and now the message itself with CRLF newline defined in the base class.
            base.WriteLine(message);
        }
    }
}
