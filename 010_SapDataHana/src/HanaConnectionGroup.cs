namespace Sap.Data.Hana {
    using System;
    using System.Collections;

    /// <summary>
    /// HanaConnectionGroup represents a bunch of sqldbcConnection objects. This is necessary for 
    /// gc to do the cleanup correctly. When there are both:
    /// (1) DataReader object not closed 
    /// (2) connection object referenced by DataReader is closed unexpectedly 
    /// gc.Collect does not clean up the sqldbcConnection objects associated with Connection object.
    /// To solve this problem, a messy patch is "single" all sqldbcConnection objects together in
    /// this collection, such that when a Connection object got finalized, the collection object will
    /// call sqldbcConnection objects' Close method.
    /// </summary>
    internal sealed class HanaConnectionGroup
    {
        /// <summary>
        /// Holds HanaInternalConnection items. The class does no locking of its own, so callers
        /// lock the group object.
        /// </summary>
        ArrayList _conns; //the wrapper
        WeakReference _dtcTran;

        /// <summary>
        /// The transaction is held weakly, and Transaction returns null once it has been collected.
        /// </summary>
        public HanaConnectionGroup(object dtcTran)
        {
            _conns = new ArrayList();
            if (dtcTran != null)
            {
                _dtcTran = new WeakReference(dtcTran);
            }
            else
            {
                _dtcTran = null;
            }
        }
			
        public object Transaction
        {
            get
            {
                if (_dtcTran != null)
                {
                    return _dtcTran.Target;
                }
                return null;
            }
        }
		
        public int Count
        {
            get 
            {
                return _conns.Count;
            }
        }

        public HanaInternalConnection this[int index]
        {
            get 
            {
                return (HanaInternalConnection)(_conns[index]);
            }
        }

        public void AddConnection(HanaInternalConnection connection)
        {
            _conns.Add(connection);
        }

        public void RemoveConnection(int index)
        {
            _conns.RemoveAt(index);
        }

        /// <summary>
        /// ArrayList.Remove removes only the first occurrence and does nothing if the connection is
        /// absent, so removing twice is harmless.
        /// </summary>
        public void RemoveConnection(HanaInternalConnection connection)
        {
            _conns.Remove(connection);
        }
    } // HanaConnectionGroup
}
