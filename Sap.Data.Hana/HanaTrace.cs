/*
 * Formats provider diagnostic messages for four categories (function entry and exit, property
 * access, exceptions and connection pooling) and sends each one to up to two sinks. A message goes
 * to the TraceSource listeners when that category's tracing flag is set. It goes to HanaLogging
 * when a logger factory has enabled that category. The text is built only when at least one sink
 * wants it. Tracing flags are fixed when the type is initialized, whereas the logging check runs
 * on every call. Function scopes share a counter that numbers the enter and leave lines by nesting
 * depth.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Sap.Data.Hana
{
    static class HanaTrace
    {
        // switches to allow call site to determine whether optional string formatting should occur
        private static readonly BooleanSwitch s_allSwitch = new BooleanSwitch("HanaTraceAllSwitch", "Trace All Switch", "0");
        /// <summary>
        /// Every switch defaults to "0", which is off; HanaTraceAllSwitch turns on all four
        /// categories at once, and each other switch turns on one category.
        /// </summary>
        private static readonly BooleanSwitch s_exceptionSwitch = new BooleanSwitch("HanaTraceExceptionSwitch", "Trace Exception Switch", "0");
        private static readonly BooleanSwitch s_functionSwitch = new BooleanSwitch("HanaTraceFunctionSwitch", "Trace Function Switch", "0");
        private static readonly BooleanSwitch s_poolingSwitch = new BooleanSwitch("HanaTracePoolingSwitch", "Trace Pooling Switch", "0");
        private static readonly BooleanSwitch s_propertySwitch = new BooleanSwitch("HanaTracePropertySwitch", "Trace Property Switch", "0");

        /// <summary>
        /// Named after the namespace, Sap.Data.Hana, which is the source name that configuration
        /// uses to set its level and listeners.
        /// </summary>
        private static readonly TraceSource s_traceSource = new TraceSource(typeof(HanaTrace).Namespace);

        /// <summary>
        /// Computed once at type initialization: a category traces only if the source level is not
        /// Off and either the all switch or its own switch is on. Configuration changes made after
        /// that have no effect.
        /// </summary>
        private static readonly bool s_traceException = (s_traceSource.Switch.Level != SourceLevels.Off) && (s_allSwitch.Enabled || s_exceptionSwitch.Enabled);
        private static readonly bool s_traceFunction = (s_traceSource.Switch.Level != SourceLevels.Off) && (s_allSwitch.Enabled || s_functionSwitch.Enabled);
        private static readonly bool s_tracePooling = (s_traceSource.Switch.Level != SourceLevels.Off) && (s_allSwitch.Enabled || s_poolingSwitch.Enabled);
        private static readonly bool s_traceProperty = (s_traceSource.Switch.Level != SourceLevels.Off) && (s_allSwitch.Enabled || s_propertySwitch.Enabled);

        /// <summary>
        /// Sequence number for lines written by FireEvent, shared by all categories.
        /// </summary>
        private static int s_eventId = 0;
        /// <summary>
        /// Nesting depth of function scopes: FunctionScopeEnter raises it and FunctionScopeLeave
        /// lowers it.
        /// </summary>
        private static int s_numCalls = 0;

        /// <summary>
        /// Passes -1, so no object id is written.
        /// </summary>
        public static void FunctionScopeEnter(string msg, params string[] parameters)
        {
            FunctionScopeEnter(msg, -1, parameters);
        }

        /// <summary>
        /// Builds "enter_&lt;depth&gt; &lt;msg&gt; &lt;objectId&gt;# &lt;param&gt;...". Example:
        /// depth becoming 3, msg &lt;HanaTransaction.Commit|API&gt;, objectId 7 and no parameters
        /// give "enter_3 &lt;HanaTransaction.Commit|API&gt; 7#".
        /// </summary>
        public static void FunctionScopeEnter(string msg, int objectId, params string[] parameters)
        {
            // Logging is checked on every call, unlike the tracing flags, because a logger factory
            // can be installed at any time.
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Function);

            // When neither sink wants the line, no text is built and the depth counter is left
            // alone.
            if (s_traceFunction || isLoggingEnabled)
            {
                int id = Interlocked.Increment(ref s_numCalls);
                StringBuilder sb = new StringBuilder(256);
                sb.Append("enter_").Append(id).Append(' ').Append(msg).Append(' ');
                if (0 <= objectId)
                {
                    sb.Append(objectId).Append('#');
                }
                foreach (string s in parameters)
                {
                    sb.Append(' ').Append(s);
                }

                string eventMsg = sb.ToString();
                if (s_traceFunction)
                {
                    FireEvent(eventMsg);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Function, eventMsg);
                }
            }
        }

        /// <summary>
        /// Names the line after the current depth and then lowers it, so a leave pairs with the
        /// innermost enter: enter_1, enter_2, leave_2, leave_1.
        /// </summary>
        public static void FunctionScopeLeave()
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Function);

            if (s_traceFunction || isLoggingEnabled)
            {
                string eventMsg = "leave_" + s_numCalls.ToString();
                if (s_traceFunction)
                {
                    FireEvent(eventMsg);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Function, eventMsg);
                }

                // Lowered only inside the enabled branch, matching the increment in
                // FunctionScopeEnter.
                Interlocked.Decrement(ref s_numCalls);
            }
        }

        /// <summary>
        /// Writes "&lt;type full name|ERR&gt; message='text'" and, for a HanaException, "
        /// nativeError=" with its native code; the logger also receives the exception object
        /// itself.
        /// </summary>
        public static void Exception(System.Exception e)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Exception);

            if (s_traceException || isLoggingEnabled)
            {
                StringBuilder sb = new StringBuilder(256);
                sb.Append('<').Append(e.GetType().FullName).Append("|ERR> message='").Append(e.Message).Append('\'');

                HanaException hdbex = e as HanaException;
                if (null != hdbex)
                {
                    sb.Append(" nativeError=")
                      .Append(hdbex.NativeError);
                }

                string eventMsg = sb.ToString();

                if (s_traceException)
                {
                    FireEvent(eventMsg);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Exception, eventMsg, e);
                }
            }
        }

        /// <summary>
        /// Writes "&lt;msg&gt; &lt;objectId&gt;#", for example
        /// "&lt;HanaTransaction.get_Connection|API&gt; 7#".
        /// </summary>
        public static void PropertyCall(String msg, int objectId)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Property);

            if (s_traceProperty || isLoggingEnabled)
            {
                StringBuilder sb = new StringBuilder(64);
                sb.Append(msg).Append(' ').Append(objectId).Append('#');

                string eventMsg = sb.ToString();

                if (s_traceProperty)
                {
                    FireEvent(eventMsg);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Property, eventMsg);
                }
            }
        }

        /// <summary>
        /// The pooling methods differ only in the event label and the connection type; each writes
        /// the connection's SafeConnectionString inside quotes.
        /// </summary>
        public static void AllocateConnection(HanaInternalConnection conn)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Pooling);

            if (s_tracePooling || isLoggingEnabled)
            {
                string eventMessage = "<HanaConnectionPool.AllocateConnection|CPOOL> connectionString='" + conn.SafeConnectionString + "'";

                if (s_tracePooling)
                {
                    FireEvent(eventMessage);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Pooling, eventMessage);
                }
            }
        }

        /// <summary>
        /// Same message as the HanaInternalConnection overload, taken from the public
        /// HanaConnection.
        /// </summary>
        public static void AllocateConnection(HanaConnection conn)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Pooling);

            if (s_tracePooling || isLoggingEnabled)
            {
                string eventMessage = "<HanaConnectionPool.AllocateConnection|CPOOL> connectionString='" + conn.SafeConnectionString + "'";

                if (s_tracePooling)
                {
                    FireEvent(eventMessage);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Pooling, eventMessage);
                }
            }
        }

        public static void RemoveConnection(HanaInternalConnection conn)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Pooling);

            if (s_tracePooling || isLoggingEnabled)
            {
                string eventMessage = "<HanaConnectionPool.RemoveConnection|CPOOL> connectionString='" + conn.SafeConnectionString + "'";

                if (s_tracePooling)
                {
                    FireEvent(eventMessage);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Pooling, eventMessage);
                }
            }
        }

        public static void ReturnConnection(HanaInternalConnection conn)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Pooling);

            if (s_tracePooling || isLoggingEnabled)
            {
                string eventMessage = "<HanaConnectionPool.ReturnConnection|CPOOL> connectionString='" + conn.SafeConnectionString + "'";

                if (s_tracePooling)
                {
                    FireEvent(eventMessage);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Pooling, eventMessage);
                }
            }
        }

        public static void ReuseConnection(HanaConnection conn)
        {
            bool isLoggingEnabled = HanaLogging.IsEnabled(HanaEventType.Pooling);

            if (s_tracePooling || isLoggingEnabled)
            {
                string eventMessage = "<HanaConnectionPool.ReuseConnection|CPOOL> connectionString='" + conn.SafeConnectionString + "'";

                if (s_tracePooling)
                {
                    FireEvent(eventMessage);
                }
                if (isLoggingEnabled)
                {
                    HanaLogging.LogEvent(HanaEventType.Pooling, eventMessage);
                }
            }
        }

        /// <summary>
        /// The lock keeps lines from different threads whole and keeps ids in the order the lines
        /// are written. Each listener is called directly and flushed after every line.
        /// </summary>
        private static void FireEvent(string eventMsg)
        {
            lock (s_traceSource)    // lock on s_traceSource to avoid interleaved lines from multiple threads
            {
                int id = Interlocked.Increment(ref s_eventId);
                foreach (TraceListener listener in s_traceSource.Listeners)
                {
                    // A TraceEventCache is created only when the listener asks for extra output
                    // such as timestamps.
                    TraceEventCache eventCache = (listener.TraceOutputOptions == TraceOptions.None) ? null : new TraceEventCache();
                    // The message goes in the source-name argument of TraceListener.TraceEvent, so
                    // listeners print it where a source name would go, with the Information type
                    // and the sequence id.
                    listener.TraceEvent(eventCache, eventMsg, TraceEventType.Information, id);
                    listener.Flush();
                }
            }
        }
    }
}
