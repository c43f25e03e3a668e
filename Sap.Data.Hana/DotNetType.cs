namespace Sap.Data.Hana {
	/// <summary>
	/// The .NET type a native value is converted to. Zero is left unused, so the empty slots of
	/// the mapping tables in HanaDataConvert never match a real entry.
	/// </summary>
	internal enum DotNetType {
		Boolean = 1,
		Byte,
		Bytes,
		Char,
		Chars,
		DateTime,
		DateTimeOffset,
		Decimal,
		Double,
		Single,
		Guid,
		Int16,
		Int32,
		Int64,
		String,
		TimeSpan
	};
}
