using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana

{
	//
	// Summary:
	// T:System.Data.Common.DbParameterCollection is the .Net Framework Data Provider
	// for HANA implementation of a parameter collection.
	public sealed partial class HanaParameterCollection : DbParameterCollection
	{
		/// <summary>
		/// This is shared by all collections and advanced once for each new collection. It only
		/// gives each collection an id used in trace calls.
		/// </summary>
		private static int s_CurrentId;

		//
		// Summary:
		// Collection that contains all the parameters in the command.
		private HanaList _parms = new HanaList();

		//
		// Summary:
		// Id of this collection.
		private int _objectId = s_CurrentId++;

		//
		// Summary:
		// The command whose parameters these parameters belong.
		private HanaCommand _cmd = null;

		//
		// Summary:
		// Constructor to initialize this parameter collection with command that contains
		// it.
		//
		// Parameters:
		// cmd:
		internal HanaParameterCollection(HanaCommand cmd)
		{
			// Every change to the collection calls into cmd, so cmd must not be null.
			_cmd = cmd;
		}

		//
		// Summary:
		// Use this method to use larger list when it is predicted that we will have a
		// lot of parameters per command.
		//
		// Parameters:
		// initialCapacity:
		// Number of parameters initially in this collection.
		//
		// increment:
		// Nymber of parammeters to add each time when the collection is full.
		internal void UseLargeList(int initialCapacity, int increment)
		{
			// This replaces the list, so any parameters already added are dropped. Call it before
			// any Add.
			_parms = new HanaList(initialCapacity, increment);
		}

		//
		// Summary:
		// When a new parameters are added or removed from this collection we need to notify
		// the command that its parameters have changed, so it may new types, and calculate
		// new buffer sizes. The command will then recreate its parameters next time it
		// executes.
		internal void NotifyParameterChange()
		{
			_cmd.NotifyParameterChange();
		}

		private void CheckArgumentNull(string arg, object value)
		{
			if (value == null)
			{
				ArgumentNullException ex = new ArgumentNullException(arg);
				HanaTrace.Exception(ex);
				throw ex;
			}
		}

		private void CheckArgumentType(object value)
		{
			if (!(value is HanaParameter))
			{
				// A null value must be rejected before this check, because value.GetType() is
				// called on it.
				InvalidCastException ex = new InvalidCastException(HanaRes.GetString(11014, value.GetType().Name));
				HanaTrace.Exception(ex);
				throw ex;
			}
		}

		private void CheckIndex(int index)
		{
			if (index < 0 || index >= _parms.Count)
			{
				IndexOutOfRangeException ex = new IndexOutOfRangeException(HanaRes.GetString(11011, index.ToString(), _parms.Count.ToString()));
				HanaTrace.Exception(ex);
				throw ex;
			}
		}

		private void CheckIndex(string parameterName)
		{
			// Callers that go on to look up the index call FindIndex a second time, so the name is
			// scanned twice.
			int index = FindIndex(parameterName);
			if (index < 0)
			{
				IndexOutOfRangeException ex = new IndexOutOfRangeException(HanaRes.GetString(11012, parameterName));
				HanaTrace.Exception(ex);
				throw ex;
			}
		}

		//
		// Summary:
		// Gets the number of parameters in this collection.
		public override int Count => _parms.Count;

		//
		// Summary:
		// The access methods for the items in this collection.
		//
		// Parameters:
		// index:
		// Index of the item we need to get.
		//
		// parameterName:
		// Name of the parameter we need to get.
		protected override DbParameter GetParameter(int index)
		{
			CheckIndex(index);
			return _parms[index] as DbParameter;
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			CheckIndex(parameterName);
			return _parms[FindIndex(parameterName)] as DbParameter;
		}

		//
		// Summary:
		// Sets the parameters with the given values.
		//
		// Parameters:
		// index:
		// Index of the parameter we need to set.
		//
		// parameterName:
		// Name of the parameter we need to set.
		//
		// value:
		// Value to set the parameter to.
		protected override void SetParameter(int index, DbParameter value)
		{
			CheckIndex(index);
			CheckArgumentNull("value", value);
			(value as HanaParameter).ParameterCollection = this;
			_parms[index] = value;
			_cmd.NotifyParameterChange();
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			CheckIndex(parameterName);
			CheckArgumentNull("value", value);
			int index = FindIndex(parameterName);
			(value as HanaParameter).ParameterCollection = this;
			_parms[index] = value;
			(_parms[index] as HanaParameter).ParameterName = parameterName;
			_cmd.NotifyParameterChange();
		}

		//
		// Summary:
		// Access methods for the parameters in this collection.
		//
		// Parameters:
		// index:
		// Index of the parameter to access.
		//
		// parameterName:
		// Name of the parameter to access.
		//
		// value:
		// HanaParameter object with values to set the parameter with.
		//
		// Returns:
		// A HanaParameter object that represents the parameter.
		public new HanaParameter this[int index]
		{
			get
			{
				CheckIndex(index);
				return _parms[index] as HanaParameter;
			}
			set
			{
				CheckIndex(index);
				CheckArgumentNull("value", value);
				CheckArgumentType(value);
				value.ParameterCollection = this;
				_parms[index] = value;
				_cmd.NotifyParameterChange();
			}
		}

		public new HanaParameter this[string parameterName]
		{
			get
			{
				return GetParameter(parameterName) as HanaParameter;
			}
			set
			{
				SetParameter(parameterName, value);
			}
		}

		//
		// Summary:
		// Gets a value indicating whether this collection is synchronized.
		public override bool IsSynchronized => false;

		//
		// Summary:
		// Gets the object that can be used to synchronized access to the collection.
		public override object SyncRoot => this;

		//
		// Summary:
		// Gets a value indicating whether this collection is read-only.
		public override bool IsReadOnly => false;

		//
		// Summary:
		// Gets a value indicating whether this collection is fixed-size.
		public override bool IsFixedSize => false;

		private void CheckExistingParameters(object value)
		{
			// Duplicates are detected by the list's Contains on the parameter object itself. Two
			// different parameters with the same name are both accepted.
			if (_parms.Contains(value))
			{
				ArgumentException ex = new ArgumentException(HanaRes.GetString(11016, ((HanaParameter)value).ParameterName), "value");
				HanaTrace.Exception(ex);
				throw ex;
			}
		}

		private int AddParameter(HanaParameter value, bool checkExistingParms)
		{
			if (checkExistingParms)
			{
				CheckExistingParameters(value);
			}
			value.ParameterCollection = this;
			// The command is notified before the add. If the add throws, the command has still
			// been marked as changed, which only causes extra rebuild work.
			_cmd.NotifyParameterChange();
			return _parms.Add(value);
		}

		private HanaParameter AddParameter()
		{
			// The generated name is based on the current count. For example, with two parameters
			// already present the new one is named "p2". This name can collide with a name a
			// caller has set.
			string str = $"p{_parms.Count}";
			int index = AddParameter(new HanaParameter(str, (object)null), checkExistingParms: false);
			return _parms[index] as HanaParameter;
		}

		//
		// Summary:
		// Adds a HanaParameter to this collection.
		//
		// Parameters:
		// value:
		// HanaParameter to be added.
		//
		// Returns:
		// The index of the newly added HanaParameter.
		public override int Add(object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Add|API>", this._objectId, "value");
				CheckArgumentNull("value", value);
				CheckArgumentType(value);
				CheckExistingParameters(value);
				HanaParameter hanaParameter = (HanaParameter)value;
				hanaParameter.ParameterCollection = this;
				_cmd.NotifyParameterChange();
				return _parms.Add(hanaParameter);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Quick version of Add; checks for no duplicates or nulls
		internal int QuickAdd(HanaParameter value)
		{
			// Skips the duplicate check, and a null value fails at the ParameterCollection
			// assignment rather than with an ArgumentNullException.
			return AddParameter(value, checkExistingParms: false);
		}

		//
		// Summary:
		// Adds a HanaParameter to this collection.
		//
		// Parameters:
		// value:
		// HanaParameter to be added.
		//
		// Returns:
		// A reference to a newly added HanaParameter.
		public HanaParameter Add(HanaParameter value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Add|API>", this._objectId, "value");
				CheckArgumentNull("value", value);
				int index = AddParameter(value, checkExistingParms: true);
				return _parms[index] as HanaParameter;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds a HanaParameter to this collection.
		//
		// Parameters:
		// parameterName:
		// Name of parameter to be added.
		//
		// value:
		// Value of parameter to be added.
		//
		// Returns:
		// A reference to a newly added HanaParameter.
		public HanaParameter Add(string parameterName, object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Add|API>", this._objectId, "parameterName", "value");
				// The overloads that take a name do not check for duplicates, so the same name can
				// be added more than once. Name lookups then return the first match.
				int index = AddParameter(new HanaParameter(parameterName, value), checkExistingParms: false);
				return _parms[index] as HanaParameter;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds a HanaParameter to this collection.
		//
		// Parameters:
		// parameterName:
		// Name of parameter to be added.
		//
		// hanaDbType:
		// HanaDbType of the parameter to be added.
		//
		// Returns:
		// A reference to a newly added HanaParameter.
		public HanaParameter Add(string parameterName, HanaDbType hanaDbType)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Add|API>", this._objectId, "parameterName", "hanaDbType");
				int index = AddParameter(new HanaParameter(parameterName, hanaDbType), checkExistingParms: false);
				return _parms[index] as HanaParameter;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds a HanaParameter to this collection.
		//
		// Parameters:
		// parameterName:
		// Name of parameter to be added.
		//
		// hanaDbType:
		// HanaDbType of parameter to be added.
		//
		// size:
		// Size of the parameter to be added.
		//
		// Returns:
		// A reference to a newly added HanaParameter.
		public HanaParameter Add(string parameterName, HanaDbType hanaDbType, int size)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Add|API>", this._objectId, "parameterName", "hanaDbType", "size");
				int index = AddParameter(new HanaParameter(parameterName, hanaDbType, size), checkExistingParms: false);
				return _parms[index] as HanaParameter;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds a HanaParameter to the collection. Can be used in conjunction with DataAdapter.Update
		// to update an entire table, or to update a single row.
		//
		// Parameters:
		// parameterName:
		// Name of parameter to be added.
		//
		// hanaDbType:
		// HanaDbType of parameter to be added.
		//
		// size:
		// Size of the parameter to be added.
		//
		// sourceColumn:
		// Name of the source column.
		//
		// Returns:
		// A reference to a newly added HanaParameter.
		public HanaParameter Add(string parameterName, HanaDbType hanaDbType, int size, string sourceColumn)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Add|API>", this._objectId, "parameterName", "hanaDbType", "size", "sourceColumn");
				int index = AddParameter(new HanaParameter(parameterName, hanaDbType, size, sourceColumn), checkExistingParms: false);
				return _parms[index] as HanaParameter;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds a HanaParameter to this collection.
		//
		// Parameters:
		// parameterName:
		// Name of parameter to be added.
		//
		// value:
		// Value of parameter to be added. This can be of any .NET type.
		//
		// Returns:
		// A reference to a newly added HanaParameter.
		public HanaParameter AddWithValue(string parameterName, object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.AddWithValue|API>", this._objectId, "parameterName", "value");
				int index = AddParameter(new HanaParameter(parameterName, value), checkExistingParms: false);
				return _parms[index] as HanaParameter;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds a set of HanaParameters to this collection.
		//
		// Parameters:
		// values:
		// Set of parameters to be added.
		public override void AddRange(Array values)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.AddRange|API>", this._objectId, "values");
				if (values == null)
				{
					throw new ArgumentNullException("values");
				}
				foreach (object value in values)
				{
					// Only the exact HanaParameter type is accepted here, whereas Add and Insert
					// use an 'is' check. A null element throws a NullReferenceException from
					// GetType.
					if (value.GetType() != typeof(HanaParameter))
					{
						ArgumentException ex = new ArgumentException(HanaRes.GetString(15019, value.GetType().ToString()), "values");
						HanaTrace.Exception(ex);
						throw ex;
					}
					((HanaParameter)value).ParameterCollection = this;
				}
				// All elements are added in one step after every element has been checked, and the
				// command is notified once.
				_parms.AddRange(values);
				_cmd.NotifyParameterChange();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Adds HanaParameters to this collection.
		//
		// Parameters:
		// values:
		// Parameters to be added.
		public void AddRange(HanaParameter[] values)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.AddRange|API>", this._objectId, "values");
				AddRange((Array)values);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Clears all the parameters in this collection.
		public override void Clear()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Clear|API>", this._objectId);
				_parms.Clear();
				_cmd.NotifyParameterChange();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Checks to see if this collectio contains the specified parameter.
		//
		// Parameters:
		// value:
		// Parameter to look for. This could be HanaParameter or its name.
		//
		// Returns:
		// True if this collection contains this parameters; false otherwise.
		public override bool Contains(object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Contains|API>", this._objectId, "value");
				return _parms.Contains(value);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		public override bool Contains(string value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Contains|API>", this._objectId, "value");
				return FindIndex(value) >= 0;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Copies all the parameters in this collection into an array.
		//
		// Parameters:
		// array:
		// Array to copy the parameters into.
		//
		// index:
		// Place in the array to copy the parameters.
		public override void CopyTo(Array array, int index)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.CopyTo|API>", this._objectId, "array", "index");
				_parms.CopyTo(array, index);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Gets the index of specified parameter in the collection.
		//
		// Parameters:
		// value:
		// Parameter to search for.
		//
		// Returns:
		// If the parameter is found, returns the index of the parameter. Otherwise it
		// returns -1.
		public override int IndexOf(object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.IndexOf|API>", this._objectId, "value");
				if (value == null)
				{
					// Null is reported as not found rather than raising an error, but a value that
					// is not a HanaParameter throws.
					return -1;
				}
				CheckArgumentType(value);
				return _parms.IndexOf(value);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Gets the index of the parameter with the specified name.
		//
		// Parameters:
		// parameterName:
		// Name of the parameter to search for.
		//
		// Returns:
		// If the parameter is found, returns the index of the parameter; otherwise it
		// return -1;
		public override int IndexOf(string parameterName)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.IndexOf|API>", this._objectId, "parameterName");
				return FindIndex(parameterName);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Inserts a parameter into the collection at the specified location.
		//
		// Parameters:
		// index:
		// Location in collection to insert the parameter.
		//
		// value:
		// Parameter to be inserted.
		public override void Insert(int index, object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Insert|API>", this._objectId, "index", "value");
				CheckArgumentNull("value", value);
				CheckArgumentType(value);
				((HanaParameter)value).ParameterCollection = this;
				// The index is not checked here, so the range check depends on the list's Insert.
				_parms.Insert(index, value);
				_cmd.NotifyParameterChange();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Removes the specified parameter.
		//
		// Parameters:
		// value:
		// Parameter to be removed.
		public override void Remove(object value)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.Remove|API>", this._objectId, "value");
				CheckArgumentNull("value", value);
				CheckArgumentType(value);
				// Removing a parameter that is not in the collection raises an ArgumentException.
				if (!Contains(value))
				{
					ArgumentException ex = new ArgumentException(HanaRes.GetString(11015), "value");
					HanaTrace.Exception(ex);
					throw ex;
				}
				_parms.Remove(value);
				_cmd.NotifyParameterChange();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Removes a parameter at a specified index.
		//
		// Parameters:
		// index:
		// Location of the parameter to be removed.
		public override void RemoveAt(int index)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.RemoveAt|API>", this._objectId, "index");
				CheckIndex(index);
				_parms.RemoveAt(index);
				_cmd.NotifyParameterChange();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		public override void RemoveAt(string parameterName)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.RemoveAt|API>", this._objectId, "parameterName");
				CheckIndex(parameterName);
				_parms.RemoveAt(FindIndex(parameterName));
				_cmd.NotifyParameterChange();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		//
		// Summary:
		// Gets an object that could be used to enumerate the parameters.
		//
		// Returns:
		// Enumerator to enumerate the parameters.
		public override System.Collections.IEnumerator GetEnumerator()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaParameterCollection.GetEnumerator|API>", this._objectId);
				return _parms.GetEnumerator();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		internal int GetRebindParameterCount()
		{
			int count = 0;
			HanaParameter hanaParameter;
			for (int i = 0; i < _parms.Count; i++)
			{
				hanaParameter = (HanaParameter)_parms[i];
				if (hanaParameter.Rebind)
				{
					count++;
				}
			}
			return count;
		}

		//
		// Summary:
		// Get the count of all the input parameters in this collection.
		//
		// Returns:
		// Count of input parameters in this collection.
		internal int GetInputParameterCount()
		{
			int count = 0;
			for (int i = 0; i < _parms.Count; i++)
			{
				HanaParameter hanaParameter = _parms[i] as HanaParameter;
				if (hanaParameter.IsInputParameter())
				{
					count++;
				}
			}
			return count;
		}

		//
		// Summary:
		// Get the count of all the output parameters in this collection.
		//
		// Returns:
		// Count of output parameters in this collection.
		internal int GetOutputParameterCount()
		{
			int count = 0;
			for (int i = 0; i < _parms.Count; i++)
			{
				HanaParameter hanaParameter = _parms[i] as HanaParameter;
				if (hanaParameter.IsOutputParameter())
				{
					count++;
				}
			}
			return count;
		}

		//
		// Summary:
		// Get the parameters in native from this collection.
		//
		// Parameters:
		// count:
		// Count of all the parameters in this collection.
		//
		// ppParmsDM:
		// All the parameters in native format
		//
		// addValues:
		// If true, add the values of the parameters while the parameters are created.
		// Otherwise add just meta data; so called late binding would work with this setting.
		//
		// namedParms:
		// True if named parameters are used
		//
		// parmNames:
		// Parameter Names in SQL command text
		internal unsafe void GetParameterInfo(out int count, HanaParameterDM** ppParmsDM, bool addValues, bool namedParms, string[] parmNames)
		{
			// When no parameter is marked Rebind, nothing is allocated and *ppParmsDM is left
			// untouched. Callers must then pass the same count of zero to FreeParameterInfo.
			count = GetRebindParameterCount();
			if (count < 1)
			{
				return;
			}
			count = namedParms ? parmNames.GetLength(0) : _parms.Count;
			if (addValues)
			{
				// Null mapping has to run before any value is packed. It rewrites Value to 1 or 0
				// for source-column null-mapping parameters, and the packed data must see the
				// mapped value.
				MapNullParameters();
			}
			*ppParmsDM = (HanaParameterDM*)HanaUnmanagedMemory.Alloc(count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(HanaParameterDM)));
			HanaParameter hanaParameter;
			HanaParameterDM* ptr = *ppParmsDM;
			if (namedParms)
			{
				// In named mode the native slots follow the order of the names in the SQL text,
				// not the collection order. Slot i is matched by name, ignoring case, and takes
				// Ordinal i.
				for (int i = 0; i < parmNames.GetLength(0); i++)
				{
					for (int j = 0; j < _parms.Count; j++)
					{
						hanaParameter = (HanaParameter)_parms[j];
						if (String.Compare(parmNames[i], hanaParameter.ParameterName, true) == 0)
						{
							// Only the first parameter whose name matches is used. When no
							// parameter matches, the slot still gets its Ordinal and the pointer
							// still advances, but SetParameterInfo is not called for it.
							SetParameterInfo(hanaParameter, ptr, addValues);
							break;
						}
					}
					(ptr)->Ordinal = i;
					ptr++;
				}
			}
			else
			{
				for (int i = 0; i < _parms.Count; i++)
				{
					(ptr)->Ordinal = i;
					SetParameterInfo(_parms[i] as HanaParameter, ptr, addValues);
					ptr++;
				}
			}
		}

		/// <summary>
		/// Frees the Name of every native entry and then the array itself. count must be the value
		/// that GetParameterInfo returned, and the array must not be used after this call.
		/// </summary>
		internal unsafe void FreeParameterInfo(int count, HanaParameterDM* pParmsDM)
		{
			if (count > 0)
			{
				HanaParameterDM* ptr = pParmsDM;
				for (int i = 0; i < count; i++)
				{
					HanaUnmanagedMemory.Free(ptr->Name);
					ptr++;
				}
				HanaUnmanagedMemory.Free((IntPtr)pParmsDM);
			}
		}

		//
		// Summary:
		// Get input parameter values in native format.
		//
		// Parameters:
		// count:
		// Count of input parameters in this collection.
		//
		// values:
		// Input parameters
		internal unsafe void GetInputParameterValues(out int count, HanaValue** ppValues, string[] allParmNames, string[] inParmNames, bool _namedParms)
		{
			// The value array is sized from the count of input parameters only, so output-only
			// parameters take no slot.
			count = GetInputParameterCount();
			if (count < 1)
			{
				return;
			}
			// The null mapping runs here too, because values can be packed without
			// GetParameterInfo having been called with addValues set.
			MapNullParameters();
			*ppValues = (HanaValue*)HanaUnmanagedMemory.Alloc(count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(HanaValue)));
			HanaParameter hanaParameter;
			HanaValue* ptr = *ppValues;
			int i;
			if (_namedParms)
			{
				// The slots are filled in collection order. Each slot's Ordinal is the position of
				// its name in allParmNames, compared ordinally ignoring case. For example, with
				// allParmNames {"a","b"} and a single input parameter named "B", the first slot
				// gets Ordinal 1.
				for (i = 0; i < _parms.Count; ++i)
				{
					hanaParameter = (HanaParameter)_parms[i];
					if (hanaParameter.IsInputParameter())
					{
						String name = hanaParameter.ParameterName;
						for (int j = 0; j < allParmNames.GetLength(0); ++j)
						{
							if (String.Compare(name, allParmNames[j], StringComparison.OrdinalIgnoreCase) == 0)
							{
								(ptr)->Ordinal = j;
								// An input parameter whose name is not in allParmNames gets no
								// slot, and the pointer does not advance for it.
								SetParameterValue(hanaParameter, ptr);
								++ptr;
								break;
							}
						}
					}
				}
			}
			else
			{
				for (i = 0; i < _parms.Count; ++i)
				{
					hanaParameter = (HanaParameter)_parms[i];
					if (hanaParameter.IsInputParameter())
					{
						(ptr)->Ordinal = i;
						SetParameterValue(hanaParameter, ptr);
						++ptr;
					}
				}
			}
		}

		//
		// Summary:
		// Returns value for a HanaParameter as HanaValue
		private unsafe void SetParameterValue(HanaParameter parm, HanaValue* pVal)
		{
			// Writes exactly one of three states: a real value, DEFAULT, or NULL. Both flag fields
			// are set in every branch, so no state left over from earlier memory remains.
			object value = parm.Value;
			// If we are about to attempt to send a zero-element float array,
			// then seamlessly instead send a NULL, since the underlying engine
			// does not allow a zero-length-float-vector
			bool is_null = false;
			HanaParameter p = parm as HanaParameter;

			// The empty-vector case applies only when the parameter is typed RealVector and the
			// value is a float[]. Any other empty value goes on to the conversion path.
			if (p != null && p.HanaDbType == HanaDbType.RealVector && value is float[])
				if ((value as float[]).Length == 0)
				{
					is_null = true;
				}

			// A null reference, DBNull and an empty vector all end up in the NULL branch.
			// HanaDefault is checked here with Equals and below with reference equality.
			if (is_null == false && value != null && !(System.DBNull.Value.Equals(value) || HanaDefault.Value.Equals(value)))
			{
				// Only this branch calls the converter. The other branches send length 0 and value
				// 0, typed with the parameter's declared HanaDbType.
				HanaDataItem dataItem = HanaDataConvert.DotNetToHana(parm);
				(*pVal).Value.IsNull = 0;
				(*pVal).Value.IsDefault = 0;
				(*pVal).Value.HanaDataType = dataItem.HanaDataType;
				(*pVal).Value.Length = dataItem.Length;
				(*pVal).Value.Value = dataItem.Value;
			}
			else if (value == HanaDefault.Value)
			{
				(*pVal).Value.IsNull = 0;
				(*pVal).Value.IsDefault = 1;

				(*pVal).Value.Length = 0;
				(*pVal).Value.HanaDataType = (int)parm.HanaDbType;  // just go with specified type, even though it is a lie
				(*pVal).Value.Value = (IntPtr)0;
			}
			else
			{
				(*pVal).Value.IsNull = 1;
				(*pVal).Value.IsDefault = 0;

				(*pVal).Value.Length = 0;
				(*pVal).Value.HanaDataType = (int)parm.HanaDbType;  // just go with specified type, even though it is a lie
				(*pVal).Value.Value = (IntPtr)0;
			}
		}

		//
		// Summary:
		// If the parameters are nullable with dbnull values we change them to 1
		private void MapNullParameters()
		{
			for (int i = 0; i < _parms.Count; i++)
			{
				HanaParameter hanaParm = _parms[i] as HanaParameter;
				// This applies only to nullable Input or InputOutput parameters with
				// SourceColumnNullMapping set, the Original source version, and a source column
				// that is not blank.
				if (hanaParm.SourceColumnNullMapping && hanaParm.IsNullable &&
				   hanaParm.SourceVersion == DataRowVersion.Original && hanaParm.SourceColumn != null
				   && hanaParm.SourceColumn.Trim().Length > 0 && (hanaParm.Direction == ParameterDirection.Input
				   || hanaParm.Direction == ParameterDirection.InputOutput))
				{
					object value = hanaParm.Value;
					// The parameter's own Value is overwritten: null or DBNull becomes 1, and
					// anything else becomes 0. The original value is lost after a mapping pass.
					if (value == null || value is System.DBNull)
					{
						hanaParm.Value = 1;
					}
					else
					{
						hanaParm.Value = 0;
					}
				}
			}
		}

		//
		// Summary:
		// Frees the memeory used by the value structures.
		internal unsafe void FreeParameterValues(int count, HanaValue* pValues)
		{
			// When count is 0, nothing was allocated by GetInputParameterValues, so there is
			// nothing to free.
			if (count > 0)
			{
				HanaUnmanagedMemory.Free((IntPtr)pValues);
			}
		}

		//
		// Summary:
		// Helper method to find an index for a parameter by name.
		//
		// Parameters:
		// parameterName:
		// Name of the parameter to find the index of
		//
		// Returns:
		// If the parameter with due name is found, returns its index, otherwise -1.
		private int FindIndex(string parameterName)
		{
			for (int i = 0; i < _parms.Count; i++)
			{
				HanaParameter hanaParameter = (HanaParameter)_parms[i];
				// The name match here is case-sensitive and ordinal. The native binding code
				// instead matches names ignoring case.
				if (hanaParameter.ParameterName == parameterName)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
