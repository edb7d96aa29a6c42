/*
 * Runs one ordered scenario against StepDao. Two steps are inserted, found by text search, one is
 * updated and read back by Id, and then it is deleted. The counts checked here (two rows, then
 * one) rely on no other test in this class adding steps to the shared fixture database.
 */
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Xunit;

namespace Ralvenor.Tests
{
    /// <summary>StepDao on a database file: insert, search by text, update, delete.</summary>
    public class StepDaoTests : IClassFixture<TestDatabase>
    {
        readonly StepDao _dao;

        /// <summary>
        /// xUnit builds the fixture once for the class, so every test in this class sees rows left
        /// by earlier ones.
        /// </summary>
        public StepDaoTests(TestDatabase db) => _dao = new StepDao(db.ConnectionString);

        [Fact]
        public void InsertSearchUpdateDelete()
        {
            // InsertStep returns the number of rows written. The second step's last field is null
            // rather than empty, and it is accepted too.
            Assert.Equal(1, _dao.InsertStep(new Step("CORTE", "Corte de tela", "CT", 1, 2.5m, 10, 0.5m, "UND", "CORTE-01", 2, true, "")));
            Assert.Equal(1, _dao.InsertStep(new Step("COSTURA", "Costura recta", "CS", 2, 1m, 1, 0.25m, "UND", "COST-01", 1, true, null)));

            // The term matches Description or Code anywhere, in any case.
            var corte = Assert.Single(_dao.SearchSteps("tela"));
            Assert.Equal("CORTE", corte.Code);
            Assert.Equal(2.5m, corte.BaseTime);
            Assert.Equal(10, corte.BatchCapacity);
            Assert.True(corte.IsActive);
            Assert.Equal("COSTURA", Assert.Single(_dao.SearchSteps("costura")).Code);
            // An empty term matches both rows.
            Assert.Equal(2, _dao.SearchSteps("").Count);

            corte.Description = "Corte láser";
            corte.BaseTime = 3.75m;
            corte.IsActive = false;
            Assert.True(_dao.UpdateStep(corte));
            // corte came from SearchSteps, so it carries the stored Id, and GetStepById reads the
            // update back from the database.
            var updated = _dao.GetStepById(corte.Id);
            Assert.Equal("Corte láser", updated.Description);
            Assert.Equal(3.75m, updated.BaseTime);
            Assert.False(updated.IsActive);
            // A step with an unknown code and no Id set updates nothing and returns false.
            Assert.False(_dao.UpdateStep(new Step { Code = "NO-EXISTE" }));

            Assert.True(_dao.DeleteStep("CORTE"));
            // Deleting the same code a second time finds no row and returns false.
            Assert.False(_dao.DeleteStep("CORTE"));
            Assert.Equal("COSTURA", Assert.Single(_dao.GetAllSteps()).Code);
        }
    }
}
