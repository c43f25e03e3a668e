using System;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace Sap.Data.Hana
{
	/// <summary>
	/// Represents a parameter to an <see cref="Sap.Data.Hana.HanaCommand"/> and optionally, its mapping to <see cref="System.Data.DataSet"/> columns. This class cannot be inherited.
	/// </summary>
	public sealed class HanaParameter : System.Data.Common.DbParameter, ICloneable 
	{

		#region Fields
		
		private DbType _dbType; 
		
		private ParameterDirection _direction;
		
		private bool _isNullable;
		
		private int _offset;
		
		private string _name;
		
		private byte _precision;
		
		private byte _scale;
		
		private int _size;
		
		private string _sourceColumn;
		
		private DataRowVersion _dataRowVer;
		
		private HanaDbType _hanaDbType;
		
		private object _value;

		/// <summary>
		/// Set whenever something that affects the binding changes. Code in the library reads and
		/// resets it through Rebind.
		/// </summary>
		private bool _rebind;
		
		/// <summary>
		/// Set only by the Value setter and cleared only by Init within this class.
		/// </summary>
		private bool _valueChanged;
		
		/// <summary>
		/// True until DbType or HanaDbType is set explicitly. While true, assigning a non-null
		/// Value derives both types from it.
		/// </summary>
		private bool _inferType;

		private bool _sourceColumnNullMapping;

		private HanaDataItem _hanaDataItem; 
		
		/// <summary>
		/// Only CacheHanaDataItem sets this. Every change to type, direction, size, precision,
		/// scale, name, offset, source or value clears it, so a stale item is never reused.
		/// </summary>
		private bool _useCachedHanaDataItem;
		
		private bool _isDuplicateParm;
		
		/// <summary>
		/// Shared by all instances. Each construction takes the next number for _objectId.
		/// </summary>
		private static int s_CurrentId;

		~HanaParameter()
		{
		   // Releases the unmanaged buffer the data item points to when the parameter is
		   // collected.
		   HanaUnmanagedMemory.Free(_hanaDataItem.Value);
		}
		

	    
	#endregion 

	    private HanaParameterCollection _parmList = null;

	    private int _objectId = s_CurrentId++;

	#region Constructors

	/// <summary>
	///		Infers the parameter type from value specified
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter"]/HanaParameter/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/HanaParameter"]/HanaParameter/*' />
	public HanaParameter() 
	{
		Init();
		
	}

	
	/// <summary>
	///		Infers the parameter type from value specified.
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter2"]/HanaParameter/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/HanaParameter2"]/HanaParameter/*' />
	public HanaParameter(string parameterName, Object value): this()
	{
		// Value is assigned last, after Init left inference on, so the parameter types come from
		// the value.
		ParameterName = parameterName;
		Value = value;
	}
  
  	/// <summary>
	///		Will create the Hana parameter based on the parameter name
	///		and the HANA data type that specified
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter3"]/HanaParameter/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/HanaParameter3"]/HanaParameter/*' />
	public HanaParameter(string parameterName, HanaDbType dbType)
	{
		// The type is assigned through the HanaDbType property. That turns inference off, so later
		// Value assignments keep this type.
		Init(parameterName, dbType);
	}

	/// <summary>
	///		Will create the Hana parameter based on the parameter name,
	///		the HANA date tyep, and the size of the field
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter4"]/HanaParameter/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/HanaParameter4"]/HanaParameter/*' />
	public HanaParameter(string parameterName, HanaDbType dbType, int size)
	{
		Init(parameterName, dbType);
		// A negative size throws an ArgumentException naming "size"; zero is accepted.
		SetSize(size, "size");
	}

	/// <summary>
	///		Will create the Hana parameter with parameter name, Hana data type, size,
	///		and source column name
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter5"]/HanaParameter/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter5"]/HanaParameter/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/HanaParameter5"]/HanaParameter/*' />
	public HanaParameter(string parameterName, HanaDbType dbType, int size, string sourceColumn)
	{
		Init(parameterName, dbType);
		SetSize(size, "size");
		
        SourceColumn = sourceColumn;
	}

	/// <summary>
	///		Creates a copy of the object passed in
	///	</summary>
	internal HanaParameter(HanaParameter other) 
	{
	    // An ICloneable value is copied so the clone and the original don't share a mutable
	    // object. Other values are shared by reference.
	    ICloneable cloneable = other._value as ICloneable;
		if (cloneable != null)
		{
			_value = cloneable.Clone();
		}
		else
		{
			_value = other._value;
		}
		
		// _parmList is not copied, so the clone belongs to no collection and notifies nobody until
		// added to one.
		_name				= other._name;
		_precision			= other._precision;
		_scale				= other._scale;
		_size				= other._size;
		_sourceColumn		= other._sourceColumn;
		_sourceColumnNullMapping = other._sourceColumnNullMapping;
		_direction			= other._direction;
		_dataRowVer			= other._dataRowVer;
		_isNullable			= other._isNullable;
		_dbType				= other._dbType;
		_hanaDbType			= other._hanaDbType;
		_offset				= other._offset;
		_rebind				= other._rebind;
		_valueChanged       = other._valueChanged;
		_inferType			= other._inferType;
		_isDuplicateParm	= other._isDuplicateParm;
	}

	/// <summary>
	///		Will create the Hana parameter with name, Hana data type, size,
	///		the direction, if its nullable or not (boolean value), number 
	///		of decimal places to which Value is resolved, number of 
	///		decimal places to which Value is
	///		resolved, Name of the source column that is used
	///		for loading or returning the value, DataRowVersion to use when 
	///		loading value and actual Parameter value.
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter7"]/HanaParameter/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/HanaParameter7"]/HanaParameter/*' />
    ///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/HanaParameter7"]/HanaParameter/*' />
	public HanaParameter(
		string						parameterName, 
		HanaDbType					dbType, 
		Int32						size, 
		ParameterDirection			direction, 
		bool						isNullable, 
		byte						precision, 
		byte						scale,
		String						sourceColumn, 
		DataRowVersion				sourceVersion, 
		Object						value)
	{
		Init(parameterName, dbType);
		SetSize(size, "size");
		SetPrecision(precision, "precision");
        Direction = direction;
        IsNullable = isNullable;
        Scale = scale;
        SourceColumn = sourceColumn;
        SourceVersion = sourceVersion;
        // The type was already set through Init, so inference is off and this value does not
        // change it.
        Value = value;
	}

     
   #endregion 

   #region Properties
		       	

       /// <summary>
       /// Set by the owning collection. Null while the parameter belongs to none.
       /// </summary>
       internal HanaParameterCollection ParameterCollection
       {
         get { return _parmList;}
         set { _parmList = value;}
       }

       internal HanaDataItem GetHanaDataItem()
        {
          return _hanaDataItem;
        }
      
      internal bool UseCachedHanaDataItem()
       {
        return _useCachedHanaDataItem;
       }
      /// <summary>
      /// Marks the data item as reusable until the next change that affects binding.
      /// </summary>
      internal void CacheHanaDataItem()
       {
         _useCachedHanaDataItem = true;
       }

      internal int GetHanaDataItemDataType()
        {
          return _hanaDataItem.HanaDataType;
        }
      internal void SetHanaDataItemDataType(int dataType)
        {
          _hanaDataItem.HanaDataType = dataType;
        }

      internal int GetHanaDataItemLength()
        {
          return _hanaDataItem.Length;
        }

      internal void SetHanaDataItemLength(int length)
        {
         _hanaDataItem.Length = length;
        }
      
      internal int GetHanaDataItemBufferLength()
        {
          return _hanaDataItem.BufferLength;
        }

      internal void SetHanaDataItemBufferLength(int bufferLength)
        {
          _hanaDataItem.BufferLength = bufferLength;
        }

      internal IntPtr GetHanaDataItemValue()
        {
          return _hanaDataItem.Value;
        }

      /// <summary>
      /// Ownership rule: the previous buffer is freed before the new one is stored, so val must not
      /// be the pointer already held. After the call this parameter owns val.
      /// </summary>
      internal void SetHanaDataItemValue(IntPtr val)
        {
          HanaUnmanagedMemory.Free(_hanaDataItem.Value);
          _hanaDataItem.Value = val;
        }
  
   /// <summary>
   /// 	Returns a copy of this parameter object
   /// </summary>
   ///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter/Clone"]/HanaParameter/*' />
   ///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter/Clone"]/HanaParameter/*' />
   Object ICloneable.Clone()
      {
		HanaParameter clone = new HanaParameter(this);
		return clone;
	  }

   #endregion

   #region Methods
	
   private void Init()
	{
		_name = "";
		_precision = 0;
		_scale = 0;
		_size = 0;
		_sourceColumn = "";
		_value = null;

		_direction = ParameterDirection.Input;
		
		_dataRowVer = DataRowVersion.Current;
		
		_isNullable = false;
		
		// Until a type is set or inferred, a parameter binds as String/NVarChar.
		_dbType = DbType.String;
		_hanaDbType = HanaDbType.NVarChar;
		
		_offset = 0;

		// A new parameter always starts out needing a binding.
		_rebind = true;
        _valueChanged = false;
        _inferType = true;

        _hanaDataItem.BufferLength = 0;
        _useCachedHanaDataItem = false;
        _isDuplicateParm = false;
	}

	private void Init(string parameterName, HanaDbType dbType)
	{
		Init();
		
	 _name = parameterName;
	 HanaDbType = dbType;		
	}
   
   internal bool IsDuplicateParameter {
				get { return _isDuplicateParm; }
				set { _isDuplicateParm = value; }
   }

   internal bool IsInputParameter()
     {
		
	// InputOutput counts as both input and output. ReturnValue counts only as output.
	return ((_direction == ParameterDirection.Input ||
			_direction == ParameterDirection.InputOutput ));
      
     }

   internal bool IsOutputParameter()
     {
		
	return (
			_direction == ParameterDirection.Output	||
			_direction == ParameterDirection.InputOutput ||  
			_direction == ParameterDirection.ReturnValue );
     }

    /// <summary>
    /// A parameter outside a collection has nobody to notify, but the change is still recorded in
    /// _rebind.
    /// </summary>
    internal void NotifyParameterChange()
    {
		if(_parmList != null)
		   _parmList.NotifyParameterChange();
    }

	#endregion

	#region Public Properties
		
	/// <summary>
	///		Represents .Net dbtype that is accepted by DbParameter object 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.DbType"]/DbType/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.DbType"]/DbType/*' />
	public override DbType DbType 
	{
		get { return _dbType; }
		set 
		{
			// These three types are rejected before any state changes, so a failed set leaves the
			// parameter as it was.
			if ((value == DbType.Object) ||
			    (value == DbType.SByte) ||
			    (value == DbType.VarNumeric)) 
			{
			    Exception exc = new ArgumentException(HanaRes.GetString(11008, value.ToString()), "value");
				HanaTrace.Exception(exc);
				throw exc;
			}
			// Setting the same DbType again neither rebinds nor notifies, yet it still turns
			// inference off below.
			if(_dbType != value)
			{
			    _dbType = value;
			    // HanaDbType is derived from DbType so the two always describe the same type after
			    // this setter.
			    _hanaDbType = HanaDataConvert.MapToHanaDbType(_dbType);
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			    NotifyParameterChange();
			}
			_inferType = false;
		}
	}

	/// <summary>
	///		Resets the .Net dbtype used by the this DbParameter object 
	/// </summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.ResetDbType"]/ResetDbType/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.ResetDbType"]/ResetDbType/*' />
	override public void ResetDbType() 
	{
		try 
		{
			// Inference is turned back on. With a null, DBNull or HanaDefault value the current
			// types remain until a real value is assigned.
			_inferType = true;
			_useCachedHanaDataItem = false;
			if (ShouldInferType()) 
			{
				SetTypeFromValue();				
			}
		}
		finally
		{
			HanaTrace.FunctionScopeLeave();
		}
	}
	/// <summary>
	///		Represents whether the parameter is an input/output parameter,output parameter, 
	///		input parameter or return value 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.Direction"]/Direction/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.Direction"]/Direction/*' />
	public override ParameterDirection Direction 
	{
		get { return _direction; }
		set 
		{ 
			if(_direction != value)
			{
			    _direction = value;
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			    NotifyParameterChange();
			}
		}
	}

	/// <summary>
	///		Represents whether the parameter accepts null value or not 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.IsNullable"]/IsNullable/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.IsNullable"]/IsNullable/*' />
	public override Boolean IsNullable 
	{
		get { return _isNullable; }
		set 
		{ 
			if(_isNullable != value)
			{
			    _isNullable = value;
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			    NotifyParameterChange();
			}
		}
	}

	/// <summary>
	///		Represents the offset to the <see cref="Sap.Data.Hana.HanaParameter.Value"/>
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.Offset"]/Offset/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.Offset"]/Offset/*' />
	public int Offset 
	{
		get { return _offset; }
		set 
		{ 
			if(_offset != value)
			{
			    _offset = value;
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			}
		}
	}

	/// <summary>
	///		Represents the name of the HanaParameter object 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.ParameterName"]/ParameterName/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.ParameterName"]/ParameterName/*' />
	public override string ParameterName 
	{
		get { return _name; }
		set 
		{ 
			if(_name != value)
			{
			    // A null name is stored as an empty string.
			    if(value != null) 
			    {
				   _name = value;
			    }
			    else
			    {
				   _name = "";
			    }
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			}
		}
	}

	/// <summary>
	///		 Represents the total number of digits used to represent
	///		the resolved value 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.Precision"]/Precision/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.Precision"]/Precision/*' />
	public override byte Precision 
	{
		get { return _precision; }
		set { SetPrecision(value, "value"); }
	}

	private void SetPrecision(byte precision, string parmName) 
	{
		if(_precision != precision)
		{
		    _precision = precision;
		    _rebind = true;
		    _useCachedHanaDataItem = false;
		    NotifyParameterChange();
		}
	}

	/// <summary>
	///		 Represents the number of digits to the right of the decimal point 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.Scale"]/Scale/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.Scale"]/Scale/*' />
	public override byte Scale 
	{
		get { return _scale; }
		set 
		{ 
			if(_scale != value)
			{
			    _scale = value;
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			    NotifyParameterChange();
			}
		}
	}

	/// <summary>
	///		 Represents the maximum size in bytes of the HanaParameter 
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.Size"]/Size/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.Size"]/Size/*' />
	public override int Size 
	{
		get { return _size; }
		set { SetSize(value, "value"); }
	}

	private void SetSize(int size, string parmName) 
	{
		// Rejected before any state changes. Zero is a valid size.
		if(size < 0) 
		{
		    Exception exc = new ArgumentException(HanaRes.GetString(11009, size.ToString()), parmName);
			HanaTrace.Exception(exc);
			throw exc;
		}
		if(_size != size)
		{
		    _size = size;
		    _rebind = true;
		    _useCachedHanaDataItem = false;
		    NotifyParameterChange();
		}
	}

	/// <summary>
	///		 Represents the actual Hana data type
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.HanaDbType"]/HanaDbType/*' />	
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.HanaDbType"]/HanaDbType/*' />
	public HanaDbType HanaDbType 
	{
		  get { return _hanaDbType; }
		  set 
		  {
			     // TableType cannot be chosen through the public setter. Only the internal
			     // SetHanaDbType accepts it.
			     if (value == HanaDbType.TableType) 
			     {
			       Exception exc = new NotSupportedException();
				   HanaTrace.Exception(exc);
				   throw exc;
			     }
     
			    // The same type assigned again does not rebind, but inference is still turned off.
			    if (_hanaDbType != value)
			     {
			       _hanaDbType = value;
			       _dbType = HanaDataConvert.MapToDbType(_hanaDbType);
			       _rebind = true;
			       _useCachedHanaDataItem = false;
			       NotifyParameterChange();
			     }      
			     _inferType = false;
		  }
	 }

	 /// <summary>
	 /// Internal path that accepts TableType. It leaves _rebind, the cache mark and the collection
	 /// untouched, and changes DbType only for TableType.
	 /// </summary>
	 internal void SetHanaDbType(HanaDbType hanaDbType) 
	 {
		  if (_hanaDbType != hanaDbType) 
	      {
		       _hanaDbType = hanaDbType;
		       if (_hanaDbType == HanaDbType.TableType) 
	           {
			     _dbType = DbType.Object;
		       }
	       }     
	       _inferType = false;
	 }

	 /// <summary>
	 /// Matching is exact and case-sensitive. An unknown name leaves the type unchanged without
	 /// error. A match goes through the HanaDbType setter, so inference turns off and TableType
	 /// throws.
	 /// </summary>
	 private void SetParameterType(string type)
	 {
		string[] names = Enum.GetNames(typeof(HanaDbType));
		Array types = Enum.GetValues(typeof(HanaDbType));
		for(int i=0; i < names.Length; i++)
		    if( names[i].Equals(type) )
			     {	          
				  HanaDbType = (HanaDbType)types.GetValue(i);
				  return;
			     }
	}

 

	/// <summary>
	///		Represents the name of the source column mapped to the parameter
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.SourceColumn"]/SourceColumn/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.SourceColumn"]/SourceColumn/*' />
	public override string SourceColumn 
	{
		get { return _sourceColumn; }
		set 
		{
			if(_sourceColumn != value) 
			{
			    // A null source column is stored as an empty string.
			    if(value != null) 
			    {
				   _sourceColumn = value;
			    }
			    else
			    {
				   _sourceColumn = "";
			    }
			    _rebind = true;
			    _useCachedHanaDataItem = false;
			}
        }
	}

	/// <summary>
	///		Represents the DataRowVersion to use when loading the value.
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.SourceVersion"]/SourceVersion/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.SourceVersion"]/SourceVersion/*' />
	public override DataRowVersion SourceVersion
	{
		get { return _dataRowVer; }
		set 
		{
			if (_dataRowVer != value)
			{
				_dataRowVer = value;
				_rebind = true;
				_useCachedHanaDataItem = false;
			}
		}
	}

	/// <summary>
	///		Represents whether the source column is nullable
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.SourceColumnNullMapping"]/SourceColumnNullMapping/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.SourceColumnNullMapping"]/SourceColumnNullMapping/*' />
	public override bool SourceColumnNullMapping 
	{
		get { return _sourceColumnNullMapping; }
		set 
		{
			// This flag does not affect binding, so it triggers no rebind and no notification.
			_sourceColumnNullMapping = value;
		}
	}

	/// <summary>
	///		Represents the Value of the parameter
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.Value"]/Value/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.Value"]/Value/*' />
	public override Object Value 
	{
		get { return _value; }
		set 
		{
			// This compares references on object. Assigning a second boxed 5 over a boxed 5 counts
			// as a change: it sets _valueChanged, drops the cache mark and may re-infer the type.
			if(_value != value) 
			{
				_value = value;
				_valueChanged = true;
				_useCachedHanaDataItem = false;
				// Types are inferred only while no type was set explicitly. A null, DBNull or
				// HanaDefault value keeps the previous types.
				if (ShouldInferType()) 
				{       
					SetTypeFromValue();           
				}	
			}
		}
	}

	/// <summary>
	/// Example: new HanaParameter("p", 5) takes its types from the int. Once DbType or HanaDbType
	/// is set, assigning "x" keeps that type.
	/// </summary>
	private bool ShouldInferType() 
	{
		return _inferType && (_value != null) && 
		(!DBNull.Value.Equals(_value)) && 
		(!HanaDefault.Value.Equals(_value));
	}

	private void SetTypeFromValue() 
	{
		try 
		{
			_hanaDbType = HanaDataConvert.GetHanaDbTypeFromValue(_value);
			_dbType = HanaDataConvert.GetDbTypeFromValue(_value);
		} 
		catch (Exception)
		{
		    // _value is non-null here because both callers check ShouldInferType first. Any
		    // mapping failure is reported as an ArgumentException naming the value's CLR type.
		    Exception exc = new ArgumentException(HanaRes.GetString(11007, _value.GetType().Name), "value");
            HanaTrace.Exception(exc);
			throw exc;
		}
	}

	/// <summary>
	/// Settable inside the library. This class itself only ever sets it to true.
	/// </summary>
	internal bool Rebind 
	{
		get { return _rebind; }
		set { _rebind = value; }
	}

	internal bool ValueChanged 
	{ 
		get { return _valueChanged; }
	}
	
    /// <summary>
	///		Returns the name of the parameter
	///	</summary>
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/docs/doc[@for="HanaParameter.ToString"]/ToString/*' />
	///	<include file='ParameterDoc.xml' path='Class[@name="Parameter"]/example/doc[@for="HanaParameter.ToString"]/ToString/*' />
	public override String ToString() 
	{
		// Returns the name as stored, which is empty for a parameter never given one.
		return _name;
	}
	#endregion
    
  }
}
