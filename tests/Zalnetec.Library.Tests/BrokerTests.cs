using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Database;

namespace Zalnetec.Library.Tests
{
    public class TestItem : LayerObject
    {
        public int Amount { get; set; }
    }

    public class TestItemBroker : Broker<TestItem>
    {
        public TestItemBroker(IFacade facade) : base(facade, "lib_test_item", true, true)
        {
            TableColumns = new[] { "name", "amount" };
        }

        protected override TestItem FillObject(DataRow row, IDbConnection connection)
        {
            return new TestItem { Id = row.GetInt("id"), Name = row.GetString("name"), Amount = row.GetInt("amount") };
        }

        protected override List<IDbDataParameter> GetParameters(TestItem item)
        {
            return new List<IDbDataParameter>
            {
                new MySqlParameter("name", MySqlDbType.VarChar) { Value = item.Name },
                new MySqlParameter("amount", MySqlDbType.Int32) { Value = item.Amount },
            };
        }
    }

    /// <summary>
    /// A facade joined as awm joins its own: one broker and one cache, MySql connections.
    /// </summary>
    public class TestFacade : GenericDatabaseFacade
    {
        public TestFacade(DatabaseAccessConfiguration access) : base(access) { }

        protected override void RegisterBrokers() { AddBroker(new TestItemBroker(this)); }
        protected override void RegisterCaches() { AddCache(new IdCache<TestItem>()); }
        protected override void MarkAsNotDirty(LayerObject item) { item.MarkAsNotDirty(); }

        public override IDbConnection GetConnectionObject()
        {
            return new MySqlConnection(AccessInformation.ToMySqlConnectionString(50, 300));
        }
    }

    public class BrokerTests
    {
        [Fact]
        public void SaveQueryUpdateDeleteRoundTrip()
        {
            var access = TestDatabase.Access();
            TestDatabase.Execute(access, "DROP TABLE IF EXISTS lib_test_item; CREATE TABLE lib_test_item (id INT PRIMARY KEY, name VARCHAR(100), amount INT, last_change DATETIME)");
            try
            {
                var facade = new TestFacade(access);
                var first = new TestItem { Name = "first", Amount = 1 };
                var second = new TestItem { Name = "second", Amount = 2 };
                facade.Save<TestItem>(new List<TestItem> { first, second });

                Assert.Equal(new[] { 1, 2 }, new[] { first.Id, second.Id });
                Assert.False(first.IsDirty);

                var found = facade.GetAllPlainLayerObjects<TestItem>(new QueryParameter("name", QueryParameterOperator.IS, MySqlDbType.VarChar, "second"));
                Assert.Equal(second.Id, found.Single().Id);

                second.Amount = 5;
                second.SetDirty();
                facade.Save(second);
                facade.Evict(second);
                Assert.Equal(5, facade.Get<TestItem>(second.Id).Amount);

                facade.Delete<TestItem>(first.Id);
                Assert.False(facade.Exists<TestItem>(first.Id));
                Assert.True(facade.Exists<TestItem>("second"));
            }
            finally
            {
                TestDatabase.Execute(access, "DROP TABLE IF EXISTS lib_test_item");
            }
        }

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
