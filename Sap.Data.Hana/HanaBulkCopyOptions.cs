using System;

namespace Sap.Data.Hana {
	/// <summary>
	/// Options of HanaBulkCopy; they can be combined.
	/// </summary>
	[Flags]
	public enum HanaBulkCopyOptions {
		Default = 0,
		KeepIdentity = 1,
		TableLock = 2,
		UseInternalTransaction = 4
	};
}
