/*
 * Reads back the optimized run's results through the connection's record brokers and checks them
 * against the result schema and the small test model. The schema test loads
 * SchedulerDomainDataSetType.xml from the output folder. For each non-Count field of each result
 * record type, it compares the number of rows read with that field's Count. Other tests recompute
 * energy, cost, starts, tank levels, pressures and volumes from the written pump settings and the
 * model constants. The last two tests cover broker behavior before the reader is open, for unknown
 * names, and through the standard broker.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Syrofen.Support.Support;
using Xunit;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Tests
{
    public class SchedulerResultBrokerTests
    {
        /// <summary>
        /// The result record types whose brokers are looked up by name, five in all.
        /// </summary>
        private static readonly string[] ResultRecordTypeNames =
        {
            "SchedulerRunResults", "SchedulerPumpDecisionResults", "SchedulerPumpStationDecisionResults",
            "SchedulerConstraintResults", "SchedulerObjectiveElementResults"
        };

        private const int RunID = SchedulerHost.OptimizedRunID;

        /// <summary>
        /// The caller owns the returned host and must dispose it.
        /// </summary>
        private static SchedulerHost OpenedOptimizedRun()
        {
            SchedulerHost host = new SchedulerHost();
            host.Run(RunID);
            host.Connection.Open(RunID);
            return host;
        }

        [Fact]
        public void EveryFieldOfTheSchemaReadsBackWithAsManyRowsAsItsCountSays()
        {
            using SchedulerHost host = OpenedOptimizedRun();
            XElement schema = XElement.Load(Path.Combine(AppContext.BaseDirectory, "SchedulerDomainDataSetType.xml"));

            foreach (XElement recordType in schema.Elements("ResultRecordType"))
            {
                string recordTypeName = (string)recordType.Attribute("Name");
                // Count fields are skipped as data because each one holds the row count of the
                // field with the same name minus "Count". For example,
                // SchedulerPumpDecisionsSettingsCollectionCount reads 4.
                foreach (string fieldName in recordType.Elements("FieldType").Select(field => (string)field.Attribute("Name")).Where(name => !name.EndsWith("Count")))
                {
                    DataRow[] rows = host.Rows(recordTypeName, fieldName, RunID);
                    Assert.Equal(host.Value(recordTypeName, fieldName + "Count", RunID), rows.Length);
                    Assert.NotEmpty(rows);
                    // Every row must be fully filled, with no DBNull in any column.
                    Assert.All(rows, row => Assert.DoesNotContain(DBNull.Value, row.ItemArray));
                }
            }
        }

        [Fact]
        public void BestSolutionValuesFollowFromTheModelAndTheWrittenSettings()
        {
            using SchedulerHost host = OpenedOptimizedRun();
            // Pump PMP-1: fixed speed, 1 + 1 lag pumps of 100 m3/h and 15 kW each.
            int[] pumpRunning = host.Rows("SchedulerPumpDecisionResults", "SchedulerPumpDecisionsSettingsCollection", RunID)
                .Select(row => (double)row["SchedulerPumpDecisionsSettingsCollection_Setting"] > 0 ? 1 + (int)row["SchedulerPumpDecisionsSettingsCollection_NumberOfRunningLagPumps"] : 0)
                .ToArray();
            DataRow pumpObjective = host.Rows("SchedulerObjectiveElementResults", "SchedulerObjectivePumpsCollection", RunID)
                .Single(row => (int)row["SchedulerObjectivePumpsCollection_PumpID"] == 10);
            // A step with setting above 0 runs the lead pump plus its lag pumps. Energy is running
            // × 15 kW × 6 per step, so running counts 0,2,1,0 give 3 × 90 = 270, and the cost is
            // 270 × 0.12 = 32.4.
            double energy = pumpRunning.Sum(running => running * 15.0 * 6);
            Assert.Equal(energy, (double)pumpObjective["SchedulerObjectivePumpsCollection_TotalEnergyUsed"], 6);
            Assert.Equal(energy * 0.12, (double)pumpObjective["SchedulerObjectivePumpsCollection_TotalEnergyCost"], 6);
            // The peak charge uses the largest running count: a peak of 2 pumps gives 2 × 15 × 5 =
            // 150.
            Assert.Equal(pumpRunning.Max() * 15.0 * 5, (double)pumpObjective["SchedulerObjectivePumpsCollection_PeakDemandCharge"], 6);
            // A start is a running step whose previous step ran nothing, and step 0 counts if it
            // runs; 0,2,1,0 has 1 start and 2,0,1,1 has 2.
            int starts = pumpRunning.Where((running, j) => running > 0 && (j == 0 || pumpRunning[j - 1] == 0)).Count();
            DataRow pumpConstraint = host.Rows("SchedulerConstraintResults", "SchedulerPumpConstraintsCollection", RunID).Single();
            Assert.Equal(starts, pumpConstraint["SchedulerPumpConstraintsCollection_ActualPumpStarts"]);

            // Tank T-1 (base 100 m, area 400 m2, outflow 200 m3/h) and junction J-1 at 60 m share one zone.
            double[] levels = host.Rows("SchedulerConstraintResults", "SchedulerTankConstraintsSimulatedCollection", RunID)
                .Select(row => (double)row["SchedulerTankConstraintsSimulatedCollection_SimulatedLevel"]).ToArray();
            double[] pressures = host.Rows("SchedulerConstraintResults", "SchedulerPressureConstraintsSimulatedCollection", RunID)
                .Select(row => (double)row["SchedulerPressureConstraintsSimulatedCollection_SimulatedPressure"]).ToArray();
            // There are five simulated levels against four settings, and the first is 3.
            Assert.Equal(5, levels.Length);
            Assert.Equal(3, levels[0]);
            // Pressure at J-1 is tank base 100 + level − junction 60, so level 3 gives 43.
            Assert.Equal(levels.Select(level => 100 + level - 60), pressures);
            DataRow tankConstraint = host.Rows("SchedulerConstraintResults", "SchedulerTankConstraintsCollection", RunID).Single();
            Assert.Equal(levels.Min(), tankConstraint["SchedulerTankConstraintsCollection_MinimumLevelSimulated"]);
            Assert.Equal(levels.Max(), tankConstraint["SchedulerTankConstraintsCollection_MaximumLevelSimulated"]);
            // The final level is the last of the five, levels[4].
            Assert.Equal(levels[4], tankConstraint["SchedulerTankConstraintsCollection_ActualFinalLevel"]);
            DataRow tankObjective = host.Rows("SchedulerObjectiveElementResults", "SchedulerObjectiveTanksCollection", RunID).Single();
            // Final volume is area 400 × final level.
            Assert.Equal(400 * levels[4], (double)tankObjective["SchedulerObjectiveTanksCollection_FinalVolume"], 6);

            DataRow best = host.Rows("SchedulerRunResults", "SchedulerSolutionsCollection", RunID)[0];
            // Pump and pump battery rows name their energy column differently, so the column is
            // found by its TotalEnergyUsed suffix. The sum over both must equal the best
            // solution's total energy use.
            double objectiveEnergy = host.Rows("SchedulerObjectiveElementResults", "SchedulerObjectivePumpsCollection", RunID)
                .Concat(host.Rows("SchedulerObjectiveElementResults", "SchedulerObjectivePumpBatteriesCollection", RunID))
                .Sum(row => (double)row[row.Table.Columns.Cast<DataColumn>().Single(column => column.ColumnName.EndsWith("TotalEnergyUsed"))]);
            Assert.Equal(objectiveEnergy, (double)best["SchedulerSolutionsCollection_TotalEnergyUse"], 6);
            Assert.Equal(0, best["SchedulerSolutionsCollection_SolutionID"]);
        }

        [Fact]
        public void ConstraintIndexPastTheListGivesAnEmptySeries()
        {
            using SchedulerHost host = OpenedOptimizedRun();
            // Coded 0x0100 means solution 0 and collection index 1, which lies past each
            // constraint list, so every series comes back empty.
            int pastTheList = SchedulerResultDataConnection.CodedInt32From(0, 1);

            Assert.Empty(host.Rows("SchedulerConstraintResults", "SchedulerPressureConstraintsSimulatedCollection", RunID, pastTheList));
            Assert.Empty(host.Rows("SchedulerConstraintResults", "SchedulerVelocityConstraintsSimulatedCollection", RunID, pastTheList));
            Assert.Empty(host.Rows("SchedulerConstraintResults", "SchedulerTankConstraintsSimulatedCollection", RunID, pastTheList));
        }

        [Fact]
        public void EveryBrokerGivesNaNWithoutAnOpenReaderAndRejectsAnUnknownField()
        {
            using SchedulerHost host = new SchedulerHost();
            host.Run(RunID);

            foreach (string recordTypeName in ResultRecordTypeNames)
            {
                // Before Open, an unknown field gives NaN from every broker; after Open, the same
                // call throws ArgumentException.
                Assert.Equal(double.NaN, host.Value(recordTypeName, "NoSuchField", RunID));
            }
            host.Connection.Open(RunID);
            foreach (string recordTypeName in ResultRecordTypeNames)
            {
                Assert.Throws<ArgumentException>(() => host.Value(recordTypeName, "NoSuchField", RunID));
            }
            // An unknown record type name throws exactly Exception, not a subtype.
            Assert.Throws<Exception>(() => host.Connection.ResultRecordDataBroker("NoSuchResults"));
        }

        [Fact]
        public void StandardBrokerReadsAFieldForEveryIdThroughItsRecordBroker()
        {
            using SchedulerHost host = OpenedOptimizedRun();
            // These coded IDs select solution 1 in collections 0 and 1.
            int fixedPump = SchedulerResultDataConnection.CodedInt32From(1, 0);
            int variablePump = SchedulerResultDataConnection.CodedInt32From(1, 1);

            IDictionary values = host.Connection.StandardResultRecordDataBroker.GetValues(
                new HmIDCollection(new[] { fixedPump, variablePump }), RunID, "SchedulerPumpDecisionsSettingsCollectionCount", 0);

            // The result has one entry per requested ID, keyed by the coded ID, and each pump has
            // four settings.
            Assert.Equal(2, values.Count);
            Assert.Equal(4, values[fixedPump]);
            Assert.Equal(4, values[variablePump]);
        }
    }
}
