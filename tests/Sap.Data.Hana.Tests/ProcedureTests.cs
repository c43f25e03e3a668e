/*
 * Calls a SQLScript procedure that has an IN, an OUT and an INOUT parameter. The procedure also
 * returns a result set. The test first calls it as a stored procedure by name, then through a CALL
 * statement with named markers. It then derives the parameter list from the catalog, and finally
 * checks that the call fails once the procedure is dropped.
 */
using System;
using System.Data;
using Sap.Data.Hana;
using Xunit;

public class ProcedureTests
{
    [Fact]
    public void CallsProceduresWithOutputParametersAndResultSetsAndDerivesParameters()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE ACC (ID INTEGER, OWNER NVARCHAR(20), AMOUNT INTEGER)");
            conn.Execute("INSERT INTO ACC VALUES (1, 'ann', 10), (2, 'bob', 20), (3, 'ann', 5)");
            // The procedure sets total to the owner's summed AMOUNT times factor and raises factor
            // by 1. It then returns that owner's rows ordered by ID.
            conn.Execute("CREATE PROCEDURE TOTAL (IN who NVARCHAR(20), OUT total INTEGER, INOUT factor INTEGER) LANGUAGE SQLSCRIPT AS BEGIN " +
                         "SELECT SUM(AMOUNT) * :factor, :factor + 1 INTO total, factor FROM ACC WHERE OWNER = :who; " +
                         "SELECT ID, AMOUNT FROM ACC WHERE OWNER = :who ORDER BY ID; END");

            var call = new HanaCommand("TOTAL", conn) { CommandType = CommandType.StoredProcedure };
            call.Parameters.AddWithValue("who", "ann");
            call.Parameters.Add(new HanaParameter("total", HanaDbType.Integer) { Direction = ParameterDirection.Output });
            call.Parameters.Add(new HanaParameter("factor", HanaDbType.Integer) { Direction = ParameterDirection.InputOutput, Value = 2 });
            call.ExecuteNonQuery();
            // For ann, 10 + 5 = 15 times factor 2 gives 30, and factor comes back as 2 + 1 = 3.
            Assert.Equal(30, call.Parameters["total"].Value);
            Assert.Equal(3, call.Parameters["factor"].Value);

            // The INOUT value has to be reset because the previous call overwrote it with 3.
            call.Parameters["factor"].Value = 1;
            using (HanaDataReader reader = call.ExecuteReader())
            {
                Assert.True(reader.Read());
                // Ann's rows are IDs 1 and 3, so the first row's ID is 1 and the second row's
                // AMOUNT is 5.
                Assert.Equal(1, reader.GetInt32(0));
                Assert.True(reader.Read());
                Assert.Equal(5, reader.GetInt32(1));
                Assert.False(reader.Read());
            }
            // Output values are filled once the reader is closed, giving 15 × 1 = 15.
            Assert.Equal(15, call.Parameters["total"].Value);

            var named = new HanaCommand("CALL TOTAL(:who, :total, :factor)", conn);
            // The parameters are added out of order, and the :name markers still bind each one by
            // name.
            named.Parameters.Add(new HanaParameter("factor", HanaDbType.Integer) { Direction = ParameterDirection.InputOutput, Value = 3 });
            named.Parameters.Add(new HanaParameter("total", HanaDbType.Integer) { Direction = ParameterDirection.Output });
            named.Parameters.AddWithValue("who", "bob");
            named.ExecuteNonQuery();
            // For bob, 20 × 3 = 60, and factor returns 3 + 1 = 4.
            Assert.Equal(60, named.Parameters["total"].Value);
            Assert.Equal(4, named.Parameters["factor"].Value);

            var derived = new HanaCommand("TOTAL", conn) { CommandType = CommandType.StoredProcedure };
            HanaCommandBuilder.DeriveParameters(derived);
            Assert.Equal(3, derived.Parameters.Count);
            Assert.Equal("who", derived.Parameters[0].ParameterName);
            Assert.Equal(HanaDbType.NVarChar, derived.Parameters[0].HanaDbType);
            // DeriveParameters reads the declared names, types, sizes and directions in
            // declaration order, including the NVARCHAR(20) length.
            Assert.Equal(20, derived.Parameters[0].Size);
            Assert.Equal(ParameterDirection.Output, derived.Parameters[1].Direction);
            Assert.Equal(ParameterDirection.InputOutput, derived.Parameters[2].Direction);

            Assert.Equal(new[] { "TOTAL" }, new[] { (string)conn.GetSchema("Procedures").Rows[0]["ROUTINE_NAME"] });
            conn.Execute("DROP PROCEDURE TOTAL");
            // The earlier command object is reused after DROP PROCEDURE, so execution must raise a
            // HanaException.
            Assert.Throws<HanaException>(() => call.ExecuteNonQuery());
        }
    }
}
