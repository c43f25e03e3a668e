namespace Sap.Data.Hana {
	/// <summary>
	/// The type a connection string option's value is converted to by
	/// HanaConnectionStringBuilderBase.ConvertValue.
	/// </summary>
	internal enum ConnectionOptionType {
		String,
		Bool,
		Int32,
		UInt16,
		UInt32
	};
}
