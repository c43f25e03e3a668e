/// Summary: Represents an error returned by SAP.Data.Hana.
//

using System;

namespace Sap.Data.Hana
{
 /// <summary>
 /// Collects information relevant to a warning or error returned by SAP HANA
 /// </summary>
 [Serializable]
 public sealed class HanaError
 {
        private int _nativeError;
        private string _message;
        private string _sqlState;

  /// <summary>
  /// Internal, so only the library creates errors. All three values are stored exactly as given,
  /// including null.
  /// </summary>
  internal HanaError(int nativeError, string message, string sqlState)
  {
   _nativeError = nativeError;
   _message = message;
   _sqlState = sqlState;
  }

  /// <summary>
  /// Gets the native error code.
  /// </summary>
  ///<remarks>
  /// The native error code returned by the server.
  ///</remarks>
  public int NativeError
  {
   get { return _nativeError; }
  }
  
  /// <summary>
  /// Gets the complete text of the error message.
  /// </summary>
  ///<remarks>
  /// Message is the complete text of the error.
  ///</remarks>
  public string Message
  {
   get { return _message; }
  }

  /// <summary>
  /// Gets the five-character error code following the ANSI-92 SQLSTATE standard.
  /// </summary>
  ///<remarks>
  ///SqlState is the five-character error code following the ANSI-92 SQLSTATE standard. 
  ///</remarks>
  public string SqlState
  {
   get { return _sqlState; }
  }

  /// <summary>
  /// Gets the name of the SAP HANA source.
  /// </summary>
  ///<remarks>
  ///Gets the name of the SAP data source.
  ///</remarks>
  public string Source
  {
   // A fixed provider name, the same for every error whatever the server reported.
   get { return "SAP HANA Data Provider for .NET Core"; }
  }

  public override string ToString()
  {
    // Prefixes the class name, so a message "x" prints as "HanaError:x".
    return GetType().Name+":"+_message;
  } 

 }
}
