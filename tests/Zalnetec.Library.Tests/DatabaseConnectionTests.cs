using System;
using System.Data;
using MySql.Data.MySqlClient;
using Xunit;
using Zalnetec.Library.Database;

namespace Zalnetec.Library.Tests
{
    public class DatabaseConnectionTests
    {
        [Fact]
        public void ConnectionTesterRefusesWrongPassword()
        {
            var access = TestDatabase.Access();
            new DatabaseConnectionTester().Execute(access);

            access.DatabasePassword = "wrong-" + access.DatabasePassword;
            Assert.Throws<MySqlException>(() => new DatabaseConnectionTester().Execute(access));
        }

        [Fact]
        public void ReaderValuesOfOtherTypesAreConverted()
        {
            var table = new DataTable();
            table.Columns.Add("n", typeof(long));
            table.Columns.Add("x", typeof(decimal));
            table.Columns.Add("d", typeof(DateTime));
            table.Rows.Add(7L, 2.5m, new DateTime(2024, 3, 5));
            using (var reader = table.CreateDataReader())
            {
                reader.Read();
                Assert.Equal(7, reader.GetInt("n"));
                Assert.Equal(2.5, reader.GetDouble("x"));
                Assert.Equal(new DateTime(2024, 3, 5), reader.GetValidDateOrMinValue("d"));
            }
        }
    }
}
