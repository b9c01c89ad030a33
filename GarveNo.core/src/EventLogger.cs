/*
 * Writes trace lines tagged with the GarveNo category, and puts a bracketed Type::Method header
 * before them whenever the calling method differs from the one last logged. The shared static
 * _lastSource holds that last header, so consecutive messages from one method share a single
 * header. TraceError wraps its text in blank lines and flushes it at once.
 */
using System;
using System.Diagnostics;

namespace GarveNo.core
{
    public class EventLogger
    {
        /// <summary>
        /// Last header written. It is shared by every caller and thread, and compared with each new
        /// source to decide whether a new header line is needed.
        /// </summary>
        public static string _lastSource;

        /// <summary>
        /// The blank lines set the error apart in the file, and the flush pushes it to the listener
        /// immediately.
        /// </summary>
        public static void TraceError(string message)
        {
            Trace("");
            Trace("Error [" + message + "]");
            Trace("");
            System.Diagnostics.Trace.Flush();
        }

        public static void TraceError(string message, Exception ex)
        {
            Trace("");
            // Keeps the exception message and stack trace on the same line as the error text.
            Trace("Error [" + message + "] Excpt [ " + ex.Message + " ] Stack --> " + ex.StackTrace);
            Trace("");
            System.Diagnostics.Trace.Flush();
        }

        public static void TraceEntry()
        {
            // Skipping one frame drops TraceEntry itself, so frame 0 is its caller.
            StackTrace stackTrace = new StackTrace(1);
            StackFrame frame = stackTrace.GetFrame(0);
            Type type = frame.GetMethod().ReflectedType;
            System.Reflection.MethodBase method = frame.GetMethod();
            string source = type.Name + "::" + method.Name;
            // For example, two calls in a row from Foo::Bar write "[Foo::Bar]" once; a call from
            // another method writes a new header.
            if (source != _lastSource)
            {
                _lastSource = source;
                System.Diagnostics.Trace.WriteLine("[" + _lastSource + "]", ApplicationTraceListener.CATEGORY_GARVENO);
            }
        }

        public static void Trace(string message)
        {
            StackTrace stackTrace = new StackTrace(1);
            StackFrame frame = stackTrace.GetFrame(0);
            // Called from TraceError, the header names TraceError's caller.
            if (frame.GetMethod().ReflectedType == typeof(EventLogger))
                frame = stackTrace.GetFrame(1);
            Type type = frame.GetMethod().ReflectedType;
            System.Reflection.MethodBase method = frame.GetMethod();
            string source = type.Name + "::" + method.Name;
            if (source != _lastSource)
            {
                _lastSource = source;
                System.Diagnostics.Trace.WriteLine("[" + _lastSource + "]", ApplicationTraceListener.CATEGORY_GARVENO);
            }

            // Only the "GarveNo" category is written by the application listener, so this
            // category tag is required for the line to appear.
            System.Diagnostics.Trace.WriteLine(message, ApplicationTraceListener.CATEGORY_GARVENO);
            System.Diagnostics.Trace.Flush();
        }
    }
}
