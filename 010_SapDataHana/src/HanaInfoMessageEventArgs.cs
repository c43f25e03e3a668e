using System;

namespace Sap.Data.Hana {
    /// <summary>
    /// Provides data for the event that is raised when a warning or an informational message from SAP HANA is sent by the server.
    /// </summary>
    public sealed class HanaInfoMessageEventArgs : EventArgs {

        /// <summary>
        /// Shared counter that numbers each instance for trace output; the increment is not
        /// synchronized, so instances created concurrently may share an id.
        /// </summary>
        static int s_CurrentId;
        /// <summary>
        /// Captured once at construction so every trace call from this instance carries the same
        /// id.
        /// </summary>
        readonly int _objectId = s_CurrentId++;

        private int _nativeError = 0;
        private String _msg = "";
        private HanaMessageType _msgType;

        /// <summary>
        /// Only created inside the library; msg is stored as given, so a null argument replaces the
        /// empty-string default.
        /// </summary>
        internal HanaInfoMessageEventArgs(HanaMessageType msgType, int nativeError, String msg) {
            _msgType = msgType;
            _nativeError = nativeError;
            _msg = msg;
        }

        /// <summary>
        /// Returns the <see cref="Sap.Data.Hana.HanaMessageType" /> of this message.
        /// </summary>
        public HanaMessageType MessageType {
            get {
                // Each public getter logs its call with the instance id before returning.
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_MessageType|API>", _objectId);
                return _msgType;
            }
        }

        /// <summary>
        /// Returns the <see cref="Sap.Data.Hana.HanaErrorCollection" /> of error for this message.
        /// </summary>
        public HanaErrorCollection Errors {
            get {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_Errors|API>", _objectId);
                // Always null here; the message text and code are exposed only through Message and
                // NativeError.
                return null;
            }
        }

        /// <summary>
        /// Returns the full text of the error sent from SAP HANA.
        /// </summary>
        public String Message {
            get {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_Message|API>", _objectId);
                return _msg;
            }
        }

        /// <summary>
        /// Returns the name of the object that generated the error.
        /// </summary>
        /// <remarks>
        /// Currently, we always return "SAP HANA Data Provider for Microsoft ADO.NET".
        /// </remarks>
        public String Source {
            get {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_Source|API>", _objectId);
                // Fixed text, independent of the message received.
                return "SAP HANA Data Provider for Microsoft ADO.NET";
            }
        }

        /// <summary>
        /// Returns the native error number sent from SAP HANA.
        /// </summary>
        public int NativeError {
            get {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_NativeError|API>", _objectId);
                return _nativeError;
            }
        }

        /// <summary>
        /// Returns the value of the <see cref="Message"/> property.
        /// </summary>
        public override String ToString() {
            // Goes through the property, so ToString also emits a trace entry.
            return Message;
        }
    }
}
