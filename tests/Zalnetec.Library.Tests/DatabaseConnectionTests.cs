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
    }
}
