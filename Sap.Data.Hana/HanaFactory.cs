using System.Data.Common;

namespace Sap.Data.Hana
{
   /// <summary>
   /// Represents a set of methods for creating instances of the provider's data source classes.
   /// </summary>	
   /// <include file='FactoryDoc.xml' path='Class[@name="Factory"]/docs/doc[@for="HanaFactory"]/HanaFactory/*' />	
   /// <include file='FactoryDoc.xml' path='Class[@name="Factory"]/example/doc[@for="HanaFactory"]/HanaFactory/*' />	   
   public sealed class HanaFactory : System.Data.Common.DbProviderFactory
   {
      /// <summary>
      /// Gets the singleton instance of the HanaFactory class.
      /// </summary>
      public static readonly HanaFactory Instance;

      /// <summary>
      /// Runs once, before the first use of Instance, so every caller shares the same object.
      /// </summary>
      static HanaFactory() 
      {
        Instance = new HanaFactory();
      }
      /// <summary>
      /// Private, so Instance is the only factory. DbProviderFactories looks up a public static
      /// Instance field by convention.
      /// </summary>
      private HanaFactory() 
      {
      }

      /// <summary>
      /// Creates a new command.
      /// </summary>
      /// <returns>An instance of HanaCommand</returns>
      public override DbCommand CreateCommand()
      {
           // Every Create method returns a new object on each call. Nothing is cached or shared
           // between callers.
           return new HanaCommand();
      }

      /// <summary>
      /// Creates a new connection.
      /// </summary>
      /// <returns>An instance of HanaConnection</returns>
      public override DbConnection CreateConnection()
      {
         return new HanaConnection();
      }

       /// <summary>
      /// Creates a new command builder.
      /// </summary>
      /// <returns>An instance of HanaCommandBuilder</returns>
      public override DbCommandBuilder CreateCommandBuilder()
      {
         return new HanaCommandBuilder();
      }

      /// <summary>
      /// Creates a new data adapter.
      /// </summary>
      /// <returns>An instance of HanaDataAdapter</returns>
      public override DbDataAdapter CreateDataAdapter()
      {
         return new HanaDataAdapter();
      }

      /// <summary>
      /// Creates a new parameter.
      /// </summary>
      /// <returns>An instance of HanaParameter</returns>
      public override DbParameter CreateParameter()
      {
         return new HanaParameter();
      }

      /// <summary>
      /// Creates a new connection string builder.
      /// </summary>
      /// <returns>An instance of HanaConnectionStringBuilder</returns>
      public override DbConnectionStringBuilder CreateConnectionStringBuilder()
      {
         return new HanaConnectionStringBuilder();
      }

     /// <summary>
      /// Not supported
      /// </summary>
      /// <returns>False</returns>
      public override bool CanCreateDataSourceEnumerator
      {
       get
       {
        // False tells generic ADO.NET code not to call CreateDataSourceEnumerator, which the base
        // class leaves returning null.
        return false;
       }
      }
   }
}
