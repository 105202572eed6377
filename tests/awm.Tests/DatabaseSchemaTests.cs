using System.Linq;
using Xunit;

namespace awm.Tests
{
    [Collection("Database")]
    public class DatabaseSchemaTests
    {
        private readonly DatabaseSchemaFixture db;
        public DatabaseSchemaTests(DatabaseSchemaFixture db) { this.db = db; }

        [Fact]
        public void UpdatesRunInOrderAreRecordedAndSkippedOnceApplied()
        {
            Assert.True(db.Finished.Successful, db.Finished.Message);
            Assert.True(db.Finished.UpdatesInstalled);
            var done = db.Messages.Where(m => m.StartsWith("Update (")).ToList();
            Assert.Equal(new[] { "Update (292) wurde abgeschlossen...", "Update (293) wurde abgeschlossen...", "Update (294) wurde abgeschlossen..." }, done);
            Assert.Equal(DatabaseSchemaFixture.LastVersion, db.Facade.GetInstalledVersion());

            var updater = new DatabaseSchemaFixture.Updater(db.Access);
            Assert.Equal(Enumerable.Range(79, DatabaseSchemaFixture.LastVersion - 78), updater.GetUpdates(0, updater.UpdateAssemblyName).Select(u => u.Version));
            Assert.Empty(updater.GetUpdates(DatabaseSchemaFixture.LastVersion, updater.UpdateAssemblyName));
            Zalnetec.Library.Database.Updates.DatabaseUpdateEventArgs again = null;
            updater.UpdatingFinished += (s, e) => again = e;
            updater.InstallUpdates();
            Assert.False(again.UpdatesInstalled);
            Assert.Equal("Keine Updates benötigt", again.Message);
        }
    }
}
