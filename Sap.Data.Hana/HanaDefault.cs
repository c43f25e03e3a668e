/// Summary: HanaDefault is a sealed class meant to represent default 
/// parameter value.
//


namespace Sap.Data.Hana
{
  /// <summary>
  ///		Represents a unique value that is sent as a parameter to a method for the purpose of 
  ///		discerning if the optional parameter had been sent with a given value.
  /// </summary>
  public sealed class HanaDefault
  {
       /// <summary>
        /// Gets a singleton value of this default parameter type.
        /// </summary>
       public static readonly HanaDefault Value;

       static HanaDefault()
       {
          Value = new HanaDefault();
       }

       /// <summary>
       /// Private, so Value is the only instance. An omitted argument is detected by comparing
       /// against that one object.
       /// </summary>
       private HanaDefault()
       {
       }
  }
 
}
