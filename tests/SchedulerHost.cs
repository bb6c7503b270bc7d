/*
 * Builds a fresh copy of the sample project and its data set for each test, creates the scheduler
 * engine on it with one recorder in every feedback slot, and logs the engine's calculation events
 * in the order they are raised. Tests call Run with scheduler run IDs, then read results from the
 * engine's result connection through Value or Rows. Dispose closes the scheduler application
 * before deleting the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Xunit;

// The engine keeps its resumable run in a static field, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Tests
{
    /// <summary>
    /// The host's part: the sample project copied to a temporary folder, its data set, the engine
    /// created on it with one feedback object, and the calculation events it raised.
    /// </summary>
    internal sealed class SchedulerHost : IDisposable
    {
        public const int OptimizedRunID = 140;
        public const int ManualRunID = 141;
        public const int MissingScenarioRunID = 240;

        public SchedulerHost()
        {
            // Each host works on its own copy of model.xml in a new temporary folder, which
            // Dispose deletes recursively along with everything in it.
            Folder = Directory.CreateTempSubdirectory().FullName;
            ProjectFileName = Path.Combine(Folder, "model.xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "model.xml"), ProjectFileName);
            DataSet = new DomainDataSet(ProjectFileName, Path.Combine(AppContext.BaseDirectory, "SchedulerDomainDataSetType.xml"));
            Engine = new SchedulerNumericalEngine(DataSet, "Scheduler");
            // The same recorder fills all six feedback parameters, so every progress and UI
            // callback the engine makes lands in Feedback.
            Engine.SetFeedbackInterfaces(Feedback, Feedback, Feedback, Feedback, Feedback, Feedback);
            // Handlers are attached before any Run, so Events keeps every event of every run made
            // through this host, in the order raised.
            Engine.CalculationStarted += (sender, e) => Events.Add("CalculationStarted");
            Engine.ScenarioCalculationStarted += (sender, e) => Events.Add("ScenarioCalculationStarted");
            Engine.ScenarioCalculationFinished += (sender, e) => Events.Add("ScenarioCalculationFinished");
            Engine.CalculationFinished += (sender, e) => Events.Add("CalculationFinished");
        }

        public string Folder { get; }
        public string ProjectFileName { get; }
        public DomainDataSet DataSet { get; }
        public SchedulerNumericalEngine Engine { get; }
        public FeedbackRecorder Feedback { get; } = new FeedbackRecorder();
        public List<string> Events { get; } = new List<string>();
        public IResultDataConnection Connection => Engine.ResultDataConnection;

        public void Run(params int[] schedulerRunIDs)
        {
            ModelingElementCollection runs = new ModelingElementCollection();
            // Each ID is looked up among the SchedulerRun support elements, and all the runs are
            // passed to the engine in one collection, in the order given.
            runs.AddRange(schedulerRunIDs.Select(id => DataSet.SupportElementManager("SchedulerRun").Element(id)));
            Engine.Run(runs);
        }

        public object Value(string resultRecordTypeName, string fieldTypeName, int schedulerRunID, int solutionID = 0)
        {
            // Reads one field of one solution of one run from the engine's current result
            // connection; solutionID defaults to 0.
            return Connection.ResultRecordDataBroker(resultRecordTypeName).GetValue(solutionID, schedulerRunID, fieldTypeName, 0);
        }

        public DataRow[] Rows(string resultRecordTypeName, string fieldTypeName, int schedulerRunID, int solutionID = 0)
        {
            // The cast throws InvalidCastException if the field value is not a collection field
            // list manager.
            return ((ICollectionFieldListManager)Value(resultRecordTypeName, fieldTypeName, schedulerRunID, solutionID)).Table.Rows.Cast<DataRow>().ToArray();
        }

        public void Dispose()
        {
            Engine.OnSchedulerApplicationClosed();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// One object for all six feedback interfaces; it records the progress calls and can act on
    /// them.
    /// </summary>
    internal sealed class FeedbackRecorder : IOptimizationFeedBack, IMessyOptimizationFeedBack, IFitnessEvaluationFeedBack,
        ISchedulerRunFeedBack, ISchedulerUIResponsiveness, IUserWarningCallback
    {
        public List<int> Generations { get; } = new List<int>();
        public List<double> BestFitness { get; } = new List<double>();
        public int UIMessageCount { get; private set; }
        public Action<int> OnProgress { get; set; }

        public void UpdateOptimizationProgress(int generation, double bestFitness)
        {
            // Generations and BestFitness each gain one entry per call, so the same index in both
            // belongs to the same call.
            Generations.Add(generation);
            BestFitness.Add(bestFitness);
            // The hook runs after the call has been recorded and receives the generation number.
            OnProgress?.Invoke(generation);
        }

        public void ProcessUIMessages()
        {
            UIMessageCount++;
        }
    }
}
