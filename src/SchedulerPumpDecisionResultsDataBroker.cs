/*
 * Serves the "SchedulerPumpDecisionResults" record, which holds the pump decisions of one solution
 * in a Scheduler results file. Fixed-speed and variable-speed decisions sit in two separate
 * section lists, but they are presented as one combined list: fixed-speed entries come first and
 * variable-speed entries follow. A combined index below the fixed-speed count picks a fixed-speed
 * section. A higher index is shifted down by that count into the variable-speed list. The
 * decisions collection gives one row per pump, and the settings collection gives one row per
 * control time for the single pump whose combined index is coded into solutionID. The settings
 * count uses the same mapping, so it agrees with the row count of the settings collection.
 */
using System;
using System.Data;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Scheduler.Engine;
using Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    public class SchedulerPumpDecisionResultsDataBroker : SchedulerResultRecordDataBrokerBase
    {
        public SchedulerPumpDecisionResultsDataBroker(IResultDataConnection resultDataConnection)
            : base(resultDataConnection, "SchedulerPumpDecisionResults")
        {
        }

        /// <summary>
        /// timeStep is ignored. When no reader exists, a boxed double.NaN is returned for every
        /// field type.
        /// </summary>
        public override object GetValue(int solutionID, int schedulerRunID, string fieldTypeName, int timeStep)
        {
            SchedulerResultsFileReader reader = this.SchedulerResultDataConnection.OutputReader(schedulerRunID);
            if (reader == null)
            {
                return double.NaN;
            }

            if (fieldTypeName.Equals("SchedulerPumpDecisionsCollectionCount"))
            {
                // The sum of both kinds equals the number of rows the decisions collection
                // produces for any solution.
                return reader.HeaderSection.GetFixedSpeedPumpDecisionCount() +
                       reader.HeaderSection.GetVariableSpeedPumpDecisionCount();
            }
            else if (fieldTypeName.Equals("SchedulerPumpDecisionsCollection"))
            {
                return GetSchedulerPumpDecisionsCollection(reader, solutionID);
            }
            else if (fieldTypeName.Equals("SchedulerPumpDecisionsSettingsCollectionCount"))
            {
                int numberOfResults = 0;

                // solutionID packs two values: the solution to read and the combined collection
                // index of one pump decision.
                int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
                int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32(solutionID);

                int fixedSpeedCount = reader.HeaderSection.GetFixedSpeedPumpDecisionCount();
                // The test is the same as collectionIndex < fixedSpeedCount. For example, with 2
                // fixed-speed decisions, index 1 reads the second fixed-speed section, and index 3
                // becomes 3 - 2 = 1, the second variable-speed section. With no fixed-speed
                // decisions, every index goes to the variable-speed list.
                if (collectionIndex <= fixedSpeedCount - 1)
                {
                    numberOfResults = reader.SolutionSections[solutionIndex].FixedSpeedPumpDecisionDataSections[collectionIndex].NumberOfDecisions;
                }
                else
                {
                    collectionIndex -= fixedSpeedCount;
                    numberOfResults = reader.SolutionSections[solutionIndex].VariableSpeedPumpDecisionDataSections[collectionIndex].NumberOfDecisions;
                }

                // This is the number of control times for that pump, which equals the number of
                // rows in its settings collection.
                return numberOfResults;
            }
            else if (fieldTypeName.Equals("SchedulerPumpDecisionsSettingsCollection"))
            {
                return GetSchedulerPumpDecisionsSettingsCollection(reader, solutionID);
            }
            else
            {
                throw new ArgumentException("Unknown fieldTypeName in SchedulerRunResultsDataBroker::GetvValue()");
            }
        }

        public override Array GetValuesOverTime(int solutionID, int schedulerRunID, string fieldTypeName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private object GetSchedulerPumpDecisionsCollection(SchedulerResultsFileReader reader, int solutionID)
        {
            // Only the solution index is decoded here. The collection index is not used, because
            // this collection lists every pump.
            int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
            DataTable dataTable;
            IResultFieldType fieldType =
                (IResultFieldType)this.SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerPumpDecisionResults").FieldType("SchedulerPumpDecisionsCollection");
            ICollectionFieldListManager manager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out dataTable);

            int fixedSpeedDecisionCount = reader.HeaderSection.GetFixedSpeedPumpDecisionCount();
            int variableSpeedDecisionCount = reader.HeaderSection.GetVariableSpeedPumpDecisionCount();
            // When the file has no decisions of either kind, the empty manager is returned before
            // any column lookup or data load.
            if (fixedSpeedDecisionCount + variableSpeedDecisionCount == 0)
            {
                return manager;
            }

            // get column ordinals
            DataColumn PumpID = dataTable.Columns["SchedulerPumpDecisionsCollection_PumpID"];
            DataColumn PumpLabel = dataTable.Columns["SchedulerPumpDecisionsCollection_PumpLabel"];
            DataColumn PumpDecisionType = dataTable.Columns["PumpDecisionType"];
            DataColumn NumberOfControlTimes = dataTable.Columns["SchedulerPumpDecisionsCollection_NumberOfControlTimes"];

            // BeginLoadData and EndLoadData suspend and then restore constraint checks and
            // notifications around the bulk row adds.
            dataTable.BeginLoadData();

            // Fixed-speed rows are added before variable-speed rows. A row's position therefore
            // equals the combined collection index that the settings field decodes from
            // solutionID.
            for (int iDecision = 0; iDecision < fixedSpeedDecisionCount; iDecision++)
            {
                PumpDecisionDataSection decisionSection = reader.SolutionSections[solutionIndex].FixedSpeedPumpDecisionDataSections[iDecision];
                DataRow row = dataTable.NewRow();
                row[PumpID] = decisionSection.PumpID;
                row[PumpLabel] = decisionSection.ElementLabel;
                // Pump decisions use the same fixed and variable speed types as pump station
                // decisions. Readers of this table depend on these values.
                row[PumpDecisionType] = (int)FixedSpeedPumpGroupDecisionSetting.FixedSpeedPump;
                row[NumberOfControlTimes] = decisionSection.NumberOfDecisions;

                dataTable.Rows.Add(row);
            }

            for (int iDecision = 0; iDecision < variableSpeedDecisionCount; iDecision++)
            {
                PumpDecisionDataSection decisionSection = reader.SolutionSections[solutionIndex].VariableSpeedPumpDecisionDataSections[iDecision];
                DataRow row = dataTable.NewRow();
                row[PumpID] = decisionSection.PumpID;
                row[PumpLabel] = decisionSection.ElementLabel;
                // Variable-speed rows are tagged with the variable-speed value of the same
                // enumeration used for fixed-speed rows.
                row[PumpDecisionType] = (int)FixedSpeedPumpGroupDecisionSetting.VariableSpeedPump;
                row[NumberOfControlTimes] = decisionSection.NumberOfDecisions;

                dataTable.Rows.Add(row);
            }

            dataTable.EndLoadData();

            return manager;
        }

        private object GetSchedulerPumpDecisionsSettingsCollection(SchedulerResultsFileReader reader, int solutionID)
        {
            int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
            // Here the collection index chooses the single pump whose control times are listed.
            int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32(solutionID);

            DataTable dataTable;
            IResultFieldType fieldType =
                (IResultFieldType)this.SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerPumpDecisionResults").FieldType("SchedulerPumpDecisionsSettingsCollection");
            ICollectionFieldListManager manager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out dataTable);

            int fixedSpeedDecisionCount = reader.HeaderSection.GetFixedSpeedPumpDecisionCount();
            int variableSpeedDecisionCount = reader.HeaderSection.GetVariableSpeedPumpDecisionCount();
            if (fixedSpeedDecisionCount + variableSpeedDecisionCount == 0)
            {
                return manager;
            }
            
            DataColumn ControlTime = dataTable.Columns["SchedulerPumpDecisionsSettingsCollection_ControlTime"];
            DataColumn Setting = dataTable.Columns["SchedulerPumpDecisionsSettingsCollection_Setting"];
            DataColumn NumberOfRunningLagPumps = dataTable.Columns["SchedulerPumpDecisionsSettingsCollection_NumberOfRunningLagPumps"];

            dataTable.BeginLoadData();

            // The fixed-speed or variable-speed choice and the index shift match the settings
            // count branch in GetValue, so the row count here equals that count.
            if (collectionIndex <= fixedSpeedDecisionCount - 1)
            {
                PumpDecisionDataSection decisionSection = reader.SolutionSections[solutionIndex].FixedSpeedPumpDecisionDataSections[collectionIndex];
                PumpDecisionTimeDataSection timeSection = decisionSection.TimeDataSection;

                // Each control time becomes one row, and the time, setting and running lag pump
                // count are read at the same position iTimeIndex.
                for (int iTimeIndex = 0; iTimeIndex < decisionSection.NumberOfDecisions; iTimeIndex++)
                {
                    DataRow row = dataTable.NewRow();
                    row[ControlTime] = timeSection.TimeAt(iTimeIndex);
                    row[Setting] = timeSection.SettingAt(iTimeIndex);
                    row[NumberOfRunningLagPumps] = timeSection.NumberOfRunningLagPumpsAt(iTimeIndex);

                    dataTable.Rows.Add(row);
                }
            }
            else
            {
                // This shift turns the combined index into an index within the variable-speed
                // section list.
                collectionIndex -= fixedSpeedDecisionCount;
                PumpDecisionDataSection decisionSection = reader.SolutionSections[solutionIndex].VariableSpeedPumpDecisionDataSections[collectionIndex];
                PumpDecisionTimeDataSection timeSection = decisionSection.TimeDataSection;

                for (int iTimeIndex = 0; iTimeIndex < decisionSection.NumberOfDecisions; iTimeIndex++)
                {
                    DataRow row = dataTable.NewRow();
                    row[ControlTime] = timeSection.TimeAt(iTimeIndex);
                    row[Setting] = timeSection.SettingAt(iTimeIndex);
                    row[NumberOfRunningLagPumps] = timeSection.NumberOfRunningLagPumpsAt(iTimeIndex);

                    dataTable.Rows.Add(row);
                }
            }

            dataTable.EndLoadData();

            return manager;
        }
    }
}
