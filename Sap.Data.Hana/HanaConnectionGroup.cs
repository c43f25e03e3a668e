/*
 * Keeps a list of pooled internal connections together with an optional, weakly held transaction
 * object. The group does no locking of its own, so the pool locks the group instance around reads
 * and changes of its list.
 */
using System;
using System.Collections;

namespace Sap.Data.Hana
{
	/// <summary>
	/// A group of connections sharing the same transaction
	/// </summary>
	internal sealed class HanaConnectionGroup
	{
		private ArrayList _conns;
		/// <summary>
		/// A weak reference, so the group never keeps the transaction alive; Transaction returns
		/// null once the object is collected or when none was given.
		/// </summary>
		private WeakReference _dtcTran;
		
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
				else
				{
					return null;
				}
			}
		}

		public int Count
		{
			get { return _conns.Count; }
		}

		public HanaInternalConnection this[int index]
		{
			get { return (HanaInternalConnection)_conns[index]; }
		}

		public void AddConnection(HanaInternalConnection connection)
		{
			_conns.Add(connection);
		}

		public void RemoveConnection(int index)
		{
			_conns.RemoveAt(index);
		}

		public void RemoveConnection(HanaInternalConnection connection)
		{
			_conns.Remove(connection);		
		}
	}
}
