/*
 * HanaConnection is opened once and shared by every command; the commands run in order, dropping,
 * creating, filling and reading FRUIT, and the using block closes the connection even when a step
 * throws.
 */
using System;
using Sap.Data.Hana;

// Opens a connection, creates a table, inserts rows with parameters, reads them back and prints
// them. The connection string may be given as the first argument.
class Program
{
    static void Main(string[] args)
    {
        string connectionString = args.Length > 0 ? args[0]
            : "Server=localhost:30015;Database=EXAMPLE;UserName=SYSTEM;Password=manager";
        using (var conn = new HanaConnection(connectionString))
        {
            conn.Open();
            // Only the error with NativeError 259 is swallowed; any other HanaException ends the
            // run.
            try
            {
                new HanaCommand("DROP TABLE FRUIT", conn).ExecuteNonQuery();
            }
            catch (HanaException e) when (e.NativeError == 259)
            {
                // No table yet: the first run.
            }
            new HanaCommand("CREATE TABLE FRUIT (ID INTEGER PRIMARY KEY, NAME NVARCHAR(20), PRICE DECIMAL(6,2))", conn).ExecuteNonQuery();

            // One command is reused for all rows; its ? markers take the parameters in the order
            // they are added, matching the columns ID, NAME, PRICE.
            var insert = new HanaCommand("INSERT INTO FRUIT VALUES (?, ?, ?)", conn);
            insert.Parameters.Add(new HanaParameter("id", HanaDbType.Integer));
            insert.Parameters.Add(new HanaParameter("name", HanaDbType.NVarChar, 20));
            insert.Parameters.Add(new HanaParameter("price", HanaDbType.Decimal));
            string[] names = { "apple", "pear", "plum" };
            for (int i = 0; i < names.Length; i++)
            {
                insert.Parameters[0].Value = i + 1;
                insert.Parameters[1].Value = names[i];
                // Prices grow by 0.75 per row: apple 0.75, pear 1.50, plum 2.25, all within
                // DECIMAL(6,2).
                insert.Parameters[2].Value = 0.75m * (i + 1);
                insert.ExecuteNonQuery();
            }

            using (HanaDataReader reader = new HanaCommand("SELECT ID, NAME, PRICE FROM FRUIT ORDER BY ID", conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    Console.WriteLine("{0} {1} {2}", reader.GetInt32(0), reader.GetString(1), reader.GetDecimal(2));
                }
            }
        }
    }
}
