/*
 * Carries one informational message from the server, holding its message type, native error number
 * and text. Each public getter writes a trace entry tagged with a per-instance id.
 */
using System;

namespace Sap.Data.Hana
{
    public sealed class HanaInfoMessageEventArgs : EventArgs
    {
        private int _nativeError;
        private String _msg;
        private HanaMessageType _msgType;
        private static int s_CurrentId;
        /// <summary>
        /// Each new instance takes the current static counter value and then increments it, so ids
        /// run 0, 1, 2 in creation order; the id is used only to label trace calls.
        /// </summary>
        private int _objectId = s_CurrentId++;

        internal HanaInfoMessageEventArgs(HanaMessageType msgType, int nativeError, String msg)
        {
            _msgType = msgType;
            _nativeError = nativeError;
            _msg = msg;
        }

        public HanaMessageType MessageType
        {
            get
            {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_MessageType|API>", _objectId);
                return _msgType; 
            }
        }

        public HanaErrorCollection Errors
        {
            get
            {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_Errors|API>", _objectId);
                // No error collection is stored, so this getter always returns null.
                return null;
            }
        }

        public String Message
        {
            get
            {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_Message|API>", _objectId);
                return _msg;
            }
        }
         
        public String Source
        {
            get
            {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_Source|API>", _objectId);
                // A fixed provider name is returned, whatever the message.
                return "SAP HANA Data Provider for .NET Core";
            }
        }

        public int NativeError
        {
            get
            {
                HanaTrace.PropertyCall("<HanaInfoMessageEventArgs.get_NativeError|API>", _objectId);
                return _nativeError;
            }
        }
        
        public override string ToString()
        {
            // Goes through the Message getter, so ToString also writes a trace entry.
            return Message;
        }

    }
}
