/*
 * Drives the Scheduler engine from the console. It builds a domain data set from the project path
 * in args[0] and the data set type XML that sits beside the executable, gives the engine its
 * licenses and one feedback object, then runs each SchedulerRun element in turn. After a run
 * succeeds, it opens the engine's result connection for that run id, prints the solutions table
 * and each row of BestSolutionTables, then closes the connection. A run that throws
 * EngineFatalErrorException prints its notifications and is skipped. When the engine reports that
 * it can resume, it resumes and prints the solutions table again.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.LicensingFacade;
using Syrofen.Support.User;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Example
{
    /// <summary>
    /// The host's part: loads the project file named on the command line, runs every scheduler run
    /// on the engine in id order and prints each run's results.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Each row: result record type, the best solution's collection, and the settings or
        /// simulated collection shown for the collection's first item.
        /// </summary>
        private static readonly string[][] BestSolutionTables =
        {
            new[] { "SchedulerPumpDecisionResults", "SchedulerPumpDecisionsCollection", "SchedulerPumpDecisionsSettingsCollection" },
            new[] { "SchedulerPumpStationDecisionResults", "SchedulerPumpStationDecisionsCollection", "SchedulerPumpStationDecisionsSettingsCollection" },
            new[] { "SchedulerConstraintResults", "SchedulerPressureConstraintsCollection", "SchedulerPressureConstraintsSimulatedCollection" },
            new[] { "SchedulerConstraintResults", "SchedulerVelocityConstraintsCollection", "SchedulerVelocityConstraintsSimulatedCollection" },
            new[] { "SchedulerConstraintResults", "SchedulerPumpConstraintsCollection" },
            new[] { "SchedulerConstraintResults", "SchedulerTankConstraintsCollection", "SchedulerTankConstraintsSimulatedCollection" },
            new[] { "SchedulerObjectiveElementResults", "SchedulerObjectivePumpsCollection" },
            new[] { "SchedulerObjectiveElementResults", "SchedulerObjectivePumpBatteriesCollection" },
            new[] { "SchedulerObjectiveElementResults", "SchedulerObjectiveTanksCollection" }
        };

        private static void Main(string[] args)
        {
            // args[0] must be present: with no argument this indexing throws
            // IndexOutOfRangeException before anything else runs.
            DomainDataSet dataSet = new DomainDataSet(args[0], Path.Combine(AppContext.BaseDirectory, "SchedulerDomainDataSetType.xml"));
            SchedulerNumericalEngine engine = new SchedulerNumericalEngine(dataSet, "Scheduler");
            // Both licenses and the feedback interfaces are set before the first Run call, so
            // every run in the loop uses them.
            engine.SetSchedulerLicensingInfo(new License());
            engine.SetWaterLicensingInfo(new License());
            ProgressFeedback feedback = new ProgressFeedback();
            // The same ProgressFeedback instance fills all six slots, so output from every
            // feedback interface goes to one console writer.
            engine.SetFeedbackInterfaces(feedback, feedback, feedback, feedback, feedback, feedback);

            IModelingElementManager runs = dataSet.SupportElementManager("SchedulerRun");
            foreach (int runID in runs.ElementIDs())
            {
                Console.WriteLine($"== Scheduler run {runID}");
                try
                {
                    // Each run is passed alone in a new collection, and a fatal error from one run
                    // is caught here so later runs still execute.
                    engine.Run(new ModelingElementCollection { runs.Element(runID) });
                }
                catch (EngineFatalErrorException exception)
                {
                    foreach (IUserNotification notification in exception.UserNotifications)
                    {
                        Console.WriteLine($"Error {notification.MessageKey} ({notification.MessageID}) for element {notification.ElementID}, source {notification.ErrorSource}");
                    }
                    // Skips opening the result connection for a run that failed and moves on to
                    // the next run id.
                    continue;
                }

                IResultDataConnection connection = engine.ResultDataConnection;
                // Open and Close bracket every read for this run id. The resume branch opens the
                // connection again because it was closed first.
                connection.Open(runID);
                PrintTable(connection, runID, "SchedulerRunResults", "SchedulerSolutionsCollection", 0);
                foreach (string[] tables in BestSolutionTables)
                {
                    PrintTable(connection, runID, tables[0], tables[1], 0);
                    if (tables.Length > 2)
                    {
                        // The third entry is read with the coded id built from (0, 0) instead of
                        // the plain solution id 0. Rows with only two entries, such as pump
                        // constraints and the three objective collections, print just their main
                        // collection.
                        PrintTable(connection, runID, tables[0], tables[2], SchedulerResultDataConnection.CodedInt32From(0, 0));
                    }
                }
                connection.Close(runID);

                if (engine.CanResume)
                {
                    // After resuming, the connection is reopened so the solutions table is read
                    // again. Only that table is printed a second time.
                    engine.ResumeOptimization();
                    connection.Open(runID);
                    PrintTable(connection, runID, "SchedulerRunResults", "SchedulerSolutionsCollection", 0);
                    connection.Close(runID);
                }
            }
            // Called once after the loop, so it also follows runs that failed.
            engine.OnSchedulerApplicationClosed();
        }

        private static void PrintTable(IResultDataConnection connection, int runID, string resultRecordTypeName, string fieldTypeName, int solutionID)
        {
            // The broker returns the field value as an object. The cast throws
            // InvalidCastException if it is not an ICollectionFieldListManager.
            DataTable table = ((ICollectionFieldListManager)connection.ResultRecordDataBroker(resultRecordTypeName).GetValue(solutionID, runID, fieldTypeName, 0)).Table;
            Console.WriteLine($"-- {fieldTypeName}");
            // The header keeps only the text after each column name's last underscore:
            // "Pump_Label" becomes "Label", and a name without an underscore prints whole.
            Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName.Split('_').Last())));
            foreach (DataRow row in table.Rows)
            {
                // Doubles print with at most three decimals and a dot, whatever the current
                // culture: 12.34567 prints as 12.346 and 2.0 as 2. Other values print through
                // their own ToString.
                Console.WriteLine(string.Join(" | ", row.ItemArray.Select(value => value is double number ? number.ToString("0.###", CultureInfo.InvariantCulture) : value)));
            }
        }

        /// <summary>
        /// One object for all six feedback interfaces; it prints the optimization's progress.
        /// </summary>
        private sealed class ProgressFeedback : IOptimizationFeedBack, IMessyOptimizationFeedBack, IFitnessEvaluationFeedBack,
            ISchedulerRunFeedBack, ISchedulerUIResponsiveness, IUserWarningCallback
        {
            public void UpdateOptimizationProgress(int generation, double bestFitness)
            {
                // Uses the same invariant 0.### format as the tables, so a fitness of 1234.5678
                // prints as 1234.568.
                Console.WriteLine($"Generation {generation}: best fitness {bestFitness.ToString("0.###", CultureInfo.InvariantCulture)}");
            }

            public void ProcessUIMessages()
            {
            }
        }
    }
}
