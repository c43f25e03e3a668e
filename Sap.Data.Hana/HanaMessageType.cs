/*
 * Message categories with explicit integer values 0 to 3.
 */
namespace Sap.Data.Hana {
	public enum HanaMessageType {
		Info = 0,
		Warning = 1,
		Action = 2,
		Status = 3
	};
}
