/*
 * Isolation levels with explicit values 0 to 3, so each name keeps its number whatever the
 * declaration order.
 */
namespace Sap.Data.Hana {
  public enum HanaIsolationLevel {
    ReadUncommitted = 0,
    ReadCommitted = 1,
    RepeatableRead = 2,
    Serializable = 3
  };
}
