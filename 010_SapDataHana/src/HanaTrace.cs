/*
 * Writes driver trace events to the listeners of a TraceSource named after the namespace, gated by
 * five boolean switches that are read once when the class is initialized. Each public method
 * checks its category flag, builds one message with a StringBuilder and passes it to FireEvent.
 * FireEvent writes the message to every listener under a lock and numbers it with a shared, rising
 * event id. Function tracing pairs FunctionScopeEnter with FunctionScopeLeave through a shared
 * counter, so each Enter needs exactly one Leave, as the finally blocks in HanaTransaction
 * provide.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Sap.Data.Hana
{
    //
    // HanaTrace
    //
    // For usage, please refer to
    // http://msdn2.microsoft.com/en-us/library/system.diagnostics.tracesource.aspx
    //
    // <configuration>
    //   <system.diagnostics>
    //     <switches>
    //       <add name="HanaTraceAllSwitch" value="0"/>
    //       <add name="HanaTraceExceptionSwitch" value="0"/>
    //       <add name="HanaTraceFunctionSwitch" value="0"/>
    //       <add name="HanaTracePoolingSwitch" value="0"/>
    //       <add name="HanaTracePropertySwitch" value="0"/>
    //     </switches>
    //     <trace autoflush="true">
    //       <listeners>
    //         <remove name="Default"/>
    //         <add name="HanaTraceListener"
    //              type="System.Diagnostics.TextWriterTraceListener"
    //              initializeData="C:\ado.net.trace.log"/>
    //       </listeners>
    //     </trace>
    //   </system.diagnostics>
    // </configuration>
    //
    internal static class HanaTrace
    {
        /// <summary>
        /// s_eventId numbers each fired event across all categories. s_numCalls counts the open
        /// function scopes and is shared by all threads.
        /// </summary>
        private static int s_eventId   = 0;
        private static int s_numCalls  = 0;

        /// <summary>
        /// Each switch is off ("0") unless configuration sets it. The all switch turns on every
        /// category at once.
        /// </summary>
        private static BooleanSwitch s_allSwitch       = new BooleanSwitch("HanaTraceAllSwitch", "Trace All Switch", "0");
        private static BooleanSwitch s_exceptionSwitch = new BooleanSwitch("HanaTraceExceptionSwitch", "Trace Exception Switch", "0");
        private static BooleanSwitch s_functionSwitch  = new BooleanSwitch("HanaTraceFunctionSwitch", "Trace Function Switch", "0");
        private static BooleanSwitch s_poolingSwitch   = new BooleanSwitch("HanaTracePoolingSwitch", "Trace Pooling Switch", "0");
        private static BooleanSwitch s_propertySwitch  = new BooleanSwitch("HanaTracePropertySwitch", "Trace Property Switch", "0");

        private static TraceSource   s_traceSource     = new TraceSource(typeof(HanaTrace).Namespace);

        /// <summary>
        /// Static initializers run in text order, so the switches and source above already exist
        /// here. The flags are fixed once, so later changes to the switches or the source level do
        /// not affect them. A category is on only when the source level is not Off and either its
        /// own switch or the all switch is enabled.
        /// </summary>
        private static bool s_traceException = s_traceSource.Switch.Level != SourceLevels.Off && (s_allSwitch.Enabled || s_exceptionSwitch.Enabled);
        private static bool s_traceFunction  = s_traceSource.Switch.Level != SourceLevels.Off && (s_allSwitch.Enabled || s_functionSwitch.Enabled);
        private static bool s_tracePooling   = s_traceSource.Switch.Level != SourceLevels.Off && (s_allSwitch.Enabled || s_poolingSwitch.Enabled);
        private static bool s_traceProperty  = s_traceSource.Switch.Level != SourceLevels.Off && (s_allSwitch.Enabled || s_propertySwitch.Enabled);

        public static void FunctionScopeEnter(string msg, params string[] parameters)
        {
            // Passes -1 so that the object id part is left out of the message.
            if (s_traceFunction)
            FunctionScopeEnter(msg, -1, parameters);
        }

        public static void FunctionScopeEnter(string msg, int objectId, params string[] parameters)
        {
            if (s_traceFunction)
            {
                // Example: with two scopes already open, a call with msg M, objectId 7 and
                // parameters a and b writes "enter_3 M 7# a b".
                s_numCalls++;

                StringBuilder sb = new StringBuilder();

                sb.Append("enter_");
                sb.Append(s_numCalls);
                sb.Append(" ");
                sb.Append(msg);
                sb.Append(" ");

                // Zero is a valid id, since HanaTransaction ids start at 0. Only negative ids are
                // left out.
                if (objectId >= 0)
                {
                    sb.Append(objectId);
                    sb.Append("#");
                }

                // parameters must not be null. A params call with no extra arguments gives an
                // empty array and adds nothing.
                for (int i = 0; i < parameters.Length; i++)
                {
                    sb.Append(" ");
                    sb.Append(parameters[i]);
                }

                FireEvent(sb.ToString());
            }
        }

        public static void FunctionScopeLeave()
        {
            if (s_traceFunction)
            {
                // Writes the current count before decrementing it, so leave_N matches the enter_N
                // of the innermost open scope.
                FireEvent("leave_" + s_numCalls);
                s_numCalls--;
            }
        }

        public static void Exception(Exception e)
        {
            if (s_traceException)
            {
                StringBuilder sb = new StringBuilder();

                // Produces text such as "<System.ArgumentException|ERR> message='...'".
                // nativeError is added only for a HanaException.
                sb.Append("<");
                sb.Append(e.GetType().ToString());
                sb.Append("|ERR>");
                sb.Append(" message='");
                sb.Append(e.Message);
                sb.Append("'");

                HanaException ex = e as HanaException;

                if (ex != null)
                {
                    sb.Append(" nativeError=");
                    sb.Append(ex.NativeError);
                }

                FireEvent(sb.ToString());
            }
        }

        // property call on the object id
        public static void PropertyCall(string msg, int objectId)
        {
           // Writes "msg id#", for example "<HanaTransaction.get_Connection|API> 0#" for the first
           // transaction created.
           if (s_traceProperty)
           {
                StringBuilder sb = new StringBuilder();

                sb.Append(msg);
                sb.Append(" ");
                sb.Append(objectId);
                sb.Append("#");

                FireEvent(sb.ToString());
           }
        }

        /// <summary>
        /// The pooling methods log only SafeConnectionString, tagged with the pool operation. This
        /// overload and the next take the internal and the public connection type and write the
        /// same prefix.
        /// </summary>
        public static void AllocateConnection(HanaInternalConnection conn)
        {
            if (s_tracePooling)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<HanaConnectionPool.AllocateConnection|CPOOL> connectionString='");
                sb.Append(conn.SafeConnectionString);
                sb.Append("'");

                FireEvent(sb.ToString());
            }
        }

        public static void AllocateConnection(HanaConnection conn)
        {
            if (s_tracePooling)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<HanaConnectionPool.AllocateConnection|CPOOL> connectionString='");
                sb.Append(conn.SafeConnectionString);
                sb.Append("'");

                FireEvent(sb.ToString());
            }
        }

        public static void RemoveConnection(HanaInternalConnection conn)
        {
            if (s_tracePooling)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<HanaConnectionPool.RemoveConnection|CPOOL> connectionString='");
                sb.Append(conn.SafeConnectionString);
                sb.Append("'");

                FireEvent(sb.ToString());
            }
        }

        public static void ReturnConnection(HanaInternalConnection conn)
        {
            if (s_tracePooling)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<HanaConnectionPool.ReturnConnection|CPOOL> connectionString='");
                sb.Append(conn.SafeConnectionString);
                sb.Append("'");

                FireEvent(sb.ToString());
            }
        }

        public static void ReuseConnection(HanaConnection conn)
        {
            if (s_tracePooling)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<HanaConnectionPool.ReuseConnection|CPOOL> connectionString='");
                sb.Append(conn.SafeConnectionString);
                sb.Append("'");

                FireEvent(sb.ToString());
            }
        }

        /// <summary>
        /// The lock stops two threads from mixing listener output and id increments. All listeners
        /// get the same id for one event, and ids rise by one per event.
        /// </summary>
        private static void FireEvent(string eventMsg)
        {
            lock(s_traceSource)
            {
                foreach (TraceListener t in s_traceSource.Listeners)
                {
                    // A TraceEventCache is created only when the listener asks for extra output
                    // such as a time stamp or thread id.
                    TraceEventCache tec = (t.TraceOutputOptions == TraceOptions.None) ? null : new TraceEventCache();
                    
                    // This overload takes the message as its source argument and has no separate
                    // message text, so listeners write it where the source name usually goes.
                    t.TraceEvent(tec, eventMsg, TraceEventType.Information, s_eventId);
                    // Flushing after every event keeps the output current, at the cost of one
                    // write per event per listener.
                    t.Flush();
                }

                s_eventId++;
            }
        }
    }
}
