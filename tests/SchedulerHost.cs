using System;
using System.Data;
using System.IO;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Xunit;

// The engine keeps its resumable run in a static field, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Tests
{
    /// <summary>
    /// The host's part: the sample project copied to a temporary folder, its data set, and the
    /// engine created on it.
    /// </summary>
    internal sealed class SchedulerHost : IDisposable
    {
        public const int OptimizedRunID = 140;
        public const int ManualRunID = 141;
        public const int MissingScenarioRunID = 240;

        public SchedulerHost()
        {
            Folder = Directory.CreateTempSubdirectory().FullName;
            ProjectFileName = Path.Combine(Folder, "model.xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "model.xml"), ProjectFileName);
            DataSet = new DomainDataSet(ProjectFileName, Path.Combine(AppContext.BaseDirectory, "SchedulerDomainDataSetType.xml"));
            Engine = new SchedulerNumericalEngine(DataSet, "Scheduler");
        }

        public string Folder { get; }
        public string ProjectFileName { get; }
        public DomainDataSet DataSet { get; }
        public SchedulerNumericalEngine Engine { get; }
        public IResultDataConnection Connection => Engine.ResultDataConnection;

        public void Run(int schedulerRunID)
        {
            Engine.Run(new ModelingElementCollection { DataSet.SupportElementManager("SchedulerRun").Element(schedulerRunID) });
        }

        public DataTable Table(string resultRecordTypeName, string fieldTypeName, int schedulerRunID, int solutionID = 0)
        {
            object value = Connection.ResultRecordDataBroker(resultRecordTypeName).GetValue(solutionID, schedulerRunID, fieldTypeName, 0);
            return ((ICollectionFieldListManager)value).Table;
        }

        public void Dispose()
        {
            Engine.OnSchedulerApplicationClosed();
            Directory.Delete(Folder, true);
        }
    }
}
