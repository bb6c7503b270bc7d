/*
 * Drives the scheduler engine through a SchedulerHost fixture and checks what each kind of run
 * leaves behind: the raised events, the per-generation feedback, the solutions in the results file
 * and whether the run can be resumed. Each test builds its own host and disposes it with using.
 * Rows are only read after host.Connection.Open for that run, so reading tests open the connection
 * after Run. Stop, resume, pressure-engine use and application close all act on one resume state,
 * which the tests read both from host.Engine.CanResume and from the static
 * SchedulerNumericalEngine.RunAbleToBeResumed.
 */
using System;
using System.IO;
using System.Linq;
using Syrofen.Calculations.Support;
using Xunit;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Tests
{
    public class SchedulerNumericalEngineTests
    {
        /// <summary>
        /// Events a completed run must raise in this order, with the scenario pair nested inside
        /// the calculation pair.
        /// </summary>
        private static readonly string[] PairedEvents =
            { "CalculationStarted", "ScenarioCalculationStarted", "ScenarioCalculationFinished", "CalculationFinished" };

        /// <summary>
        /// Close comes before Open because opening a run that is already active throws, as the
        /// connection tests check, while Close on a closed run is accepted; reopening also makes
        /// the reader see the file as last written. Row 0 is the best solution because the
        /// solutions are stored in ascending fitness order.
        /// </summary>
        private static double BestFitness(SchedulerHost host, int schedulerRunID)
        {
            host.Connection.Close(schedulerRunID);
            host.Connection.Open(schedulerRunID);
            return (double)host.Rows("SchedulerRunResults", "SchedulerSolutionsCollection", schedulerRunID)[0]["SchedulerSolutionsCollection_Fitness"];
        }

        [Fact]
        public void OptimizedRunRaisesPairedEventsReportsEachGenerationAndWritesTheTopSolutionsBesideTheProjectFile()
        {
            using SchedulerHost host = new SchedulerHost();

            host.Run(SchedulerHost.OptimizedRunID);
            host.Connection.Open(SchedulerHost.OptimizedRunID);

            Assert.Equal(PairedEvents, host.Events);
            // An optimized run reports generations 1 to 10 and sends one UI message per
            // generation.
            Assert.Equal(Enumerable.Range(1, 10), host.Feedback.Generations);
            Assert.Equal(10, host.Feedback.UIMessageCount);
            double[] fitness = host.Rows("SchedulerRunResults", "SchedulerSolutionsCollection", SchedulerHost.OptimizedRunID)
                .Select(row => (double)row["SchedulerSolutionsCollection_Fitness"]).ToArray();
            // Five solutions are kept in ascending order, and the first equals the last best
            // fitness fed back, so lower fitness is better.
            Assert.Equal(5, fitness.Length);
            Assert.Equal(fitness.OrderBy(value => value), fitness);
            Assert.Equal(host.Feedback.BestFitness.Last(), fitness[0]);
            // The results file sits in the host folder and its name ends in the run ID, 140 here.
            string resultFileName = Path.Combine(host.Folder, "model_1_140.dsb");
            Assert.Equal(resultFileName, SchedulerResultDataConnection.OutputFileName(host.DataSet, SchedulerHost.OptimizedRunID));
            Assert.True(File.Exists(resultFileName));
            Assert.True(host.Engine.CanResume);
            // The engine keeps the very element instance that the SchedulerRun manager returns for
            // this run as the resumable run.
            Assert.Same(host.DataSet.SupportElementManager("SchedulerRun").Element(SchedulerHost.OptimizedRunID), SchedulerNumericalEngine.RunAbleToBeResumed);
        }

        [Fact]
        public void ManualRunEvaluatesTheManualSettingsAloneAndCannotResume()
        {
            using SchedulerHost host = new SchedulerHost();

            host.Run(SchedulerHost.ManualRunID);
            host.Connection.Open(SchedulerHost.ManualRunID);

            Assert.Equal(PairedEvents, host.Events);
            Assert.Empty(host.Feedback.Generations);
            Assert.Single(host.Rows("SchedulerRunResults", "SchedulerSolutionsCollection", SchedulerHost.ManualRunID));
            // Pump PMP-1 (fixed speed, one lag pump) runs 0 2 1 0 units; pump station PS-2 (variable speed) 0.9 0 0.7 1.
            var pumpSettings = host.Rows("SchedulerPumpDecisionResults", "SchedulerPumpDecisionsSettingsCollection", SchedulerHost.ManualRunID)
                .Select(row => ((double)row["SchedulerPumpDecisionsSettingsCollection_Setting"], (int)row["SchedulerPumpDecisionsSettingsCollection_NumberOfRunningLagPumps"]));
            // A running pump is written as setting 1 with its lag count, so running units 2 become
            // (1.0, 1), and 1 becomes (1.0, 0).
            Assert.Equal(new[] { (0.0, 0), (1.0, 1), (1.0, 0), (0.0, 0) }, pumpSettings);
            // The coded ID packs solution 0 and collection index 1 into 0x0100, which selects the
            // second series.
            var stationSettings = host.Rows("SchedulerPumpStationDecisionResults", "SchedulerPumpStationDecisionsSettingsCollection", SchedulerHost.ManualRunID,
                    SchedulerResultDataConnection.CodedInt32From(0, 1))
                .Select(row => ((double)row["SchedulerPumpStationDecisionsSettingsCollection_Setting"], (int)row["SchedulerPumpStationDecisionsSettingsCollection_NumberOfRunningPumps"]));
            // Any nonzero speed is written with 3 running pumps; speed 0 is written with 0 pumps.
            Assert.Equal(new[] { (0.9, 3), (0.0, 0), (0.7, 3), (1.0, 3) }, stationSettings);
            Assert.False(host.Engine.CanResume);
        }

        [Theory]
        [InlineData(99)]
        [InlineData(null)]
        public void StudyWithoutAValidScenarioFailsWithScenarioNotFoundForTheStudy(object scenarioID)
        {
            using SchedulerHost host = new SchedulerHost();
            // Study 200 is pointed at scenario 99, which does not exist, or at null; both cases
            // must fail on the study itself.
            host.DataSet.SupportElementManager("SchedulerStudy").SetValue(200, "SchedulerStudy_SchedulerScenario", scenarioID);

            EngineFatalErrorException exception = Assert.Throws<EngineFatalErrorException>(() => host.Run(SchedulerHost.MissingScenarioRunID));

            Syrofen.Support.User.IUserNotification notification = Assert.Single(exception.UserNotifications);
            Assert.Equal(200, notification.ElementID);
            Assert.Equal(MessageKeys.SchedulerStudy_MessageKeys_SchedulerStudyScenarioNotFound, notification.MessageKey);
            // Only the outer calculation pair is raised, with no scenario events, and no results
            // file is written.
            Assert.Equal(new[] { "CalculationStarted", "CalculationFinished" }, host.Events);
            Assert.False(File.Exists(SchedulerResultDataConnection.OutputFileName(host.DataSet, SchedulerHost.MissingScenarioRunID)));
        }

        [Fact]
        public void RunWithNoRunElementOrSeveralDoesNothing()
        {
            using SchedulerHost host = new SchedulerHost();

            // Both an empty ID list and a list with two IDs are ignored: no events and no results.
            host.Run();
            host.Run(SchedulerHost.OptimizedRunID, SchedulerHost.ManualRunID);

            Assert.Empty(host.Events);
            Assert.False(host.Connection.HasResults(SchedulerHost.OptimizedRunID));
        }

        [Fact]
        public void StopFromFeedbackEndsEarlyAndResumeGoesOnWithMoreGenerations()
        {
            using SchedulerHost host = new SchedulerHost();
            string resultFileName = SchedulerResultDataConnection.OutputFileName(host.DataSet, SchedulerHost.OptimizedRunID);
            // The feedback callback stops the optimization at generation 3, yet results are still
            // written and the run stays resumable.
            host.Feedback.OnProgress = generation => { if (generation == 3) host.Engine.StopOptimization(); };

            host.Run(SchedulerHost.OptimizedRunID);

            Assert.Equal(new[] { 1, 2, 3 }, host.Feedback.Generations);
            Assert.True(File.Exists(resultFileName));
            Assert.True(host.Engine.CanResume);
            double stoppedBest = BestFitness(host, SchedulerHost.OptimizedRunID);
            // Deleting the file and clearing the events lets the test show that resume writes a
            // new file and raises its own full event sequence.
            File.Delete(resultFileName);
            host.Events.Clear();

            host.Engine.ResumeOptimization();

            // Resume carries on numbering from 4 to 13, adding ten generations to the three
            // already run, and its best fitness must not be worse.
            Assert.Equal(Enumerable.Range(1, 13), host.Feedback.Generations);
            Assert.Equal(PairedEvents, host.Events);
            Assert.True(File.Exists(resultFileName));
            Assert.True(BestFitness(host, SchedulerHost.OptimizedRunID) <= stoppedBest);
        }

        [Fact]
        public void PressureEngineUseLeavesNothingToResume()
        {
            using SchedulerHost host = new SchedulerHost();
            host.Run(SchedulerHost.OptimizedRunID);
            host.Events.Clear();

            // Pressure engine use clears the resumable run, so the following resume raises no
            // events and the generation count stays at 10.
            host.Engine.OnPressureEngineUse();
            host.Engine.ResumeOptimization();

            Assert.Null(SchedulerNumericalEngine.RunAbleToBeResumed);
            Assert.False(host.Engine.CanResume);
            Assert.Empty(host.Events);
            Assert.Equal(10, host.Feedback.Generations.Count);
        }

        [Fact]
        public void ApplicationClosedDropsTheFeedbackAndTheResumableRun()
        {
            using SchedulerHost host = new SchedulerHost();
            host.Run(SchedulerHost.OptimizedRunID);

            // After the application closes, nothing can be resumed and Stop is still accepted; the
            // generation count stays at 10 across the next Run.
            host.Engine.OnSchedulerApplicationClosed();

            Assert.False(host.Engine.CanResume);
            host.Engine.StopOptimization();
            host.Run(SchedulerHost.OptimizedRunID);
            Assert.Equal(10, host.Feedback.Generations.Count);
        }

        [Fact]
        public void StartOptimizationAndManualEvaluationAreOnlyReachedThroughRun()
        {
            using SchedulerHost host = new SchedulerHost();

            // Calling either entry point directly throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => host.Engine.StartOptimization());
            Assert.Throws<NotSupportedException>(() => host.Engine.ManualEvaluation());
        }
    }
}
