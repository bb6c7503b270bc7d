using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Tests
{
    public class SchedulerNumericalEngineTests
    {
        [Fact]
        public void OptimizedRunWritesTheTopSolutionsInRankOrderBesideTheProjectFile()
        {
            using SchedulerHost host = new SchedulerHost();

            host.Run(SchedulerHost.OptimizedRunID);
            host.Connection.Open(SchedulerHost.OptimizedRunID);

            DataTable solutions = host.Table("SchedulerRunResults", "SchedulerSolutionsCollection", SchedulerHost.OptimizedRunID);
            double[] fitness = solutions.Rows.Cast<DataRow>().Select(row => (double)row["SchedulerSolutionsCollection_Fitness"]).ToArray();
            Assert.Equal(5, fitness.Length);
            Assert.Equal(fitness.OrderBy(value => value), fitness);
            string resultFileName = Path.Combine(host.Folder, "model_1_140.dsb");
            Assert.Equal(resultFileName, SchedulerResultDataConnection.OutputFileName(host.DataSet, SchedulerHost.OptimizedRunID));
            Assert.True(File.Exists(resultFileName));
        }
    }
}
