namespace Sap.Data.Hana {
	/// <summary>
	/// SQL types of the server. The numbers are sent to the native driver as parameter types and
	/// are the ProviderDbType values of the DataTypes metadata collection; keep them stable.
	/// </summary>
	public enum HanaDbType {
		AlphaNum = 1,
		BigInt = 2,
		Blob = 3,
		Boolean = 4,
		Clob = 5,
		Date = 6,
		Decimal = 7,
		Double = 8,
		Integer = 9,
		NClob = 10,
		NVarChar = 11,
		Real = 12,
		RealVector = 13,
		SecondDate = 14,
		ShortText = 15,
		SmallDecimal = 16,
		SmallInt = 17,
		Text = 18,
		Time = 19,
		TimeStamp = 20,
		TinyInt = 21,
		VarBinary = 22,
		VarChar = 23,
		TableType = 24
	};
}
