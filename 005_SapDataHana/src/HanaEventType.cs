namespace Sap.Data.Hana {
	/// <summary>
	/// Values are fixed numbers and may be exchanged outside managed code, so existing values must
	/// not be renumbered.
	/// </summary>
	enum HanaEventType {
		Function = 0, // Source = native call.(for back compatibility)
		Property = 1, // source = getter/setter
		Exception = 2,
		Pooling = 3
	};
}
