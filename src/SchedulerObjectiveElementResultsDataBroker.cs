/*
 * Serves the "SchedulerObjectiveElementResults" record from a Scheduler results file. GetValue
 * finds the reader for the run and dispatches on the field name. Count fields are answered from
 * the file header. Collection fields are built for one solution by a helper that decodes the
 * solution index from the coded ID, creates an empty collection manager for the matching field
 * type, and fills its DataTable with one row per objective section of that solution. Pumps and
 * pump batteries share the PumpObjectiveDataSection shape, while tanks use
 * TankObjectiveDataSection with start, end and credit-or-deficit values.
 */
using System;
using System.Data;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Scheduler.Engine;
using Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    public class SchedulerObjectiveElementResultsDataBroker : SchedulerResultRecordDataBrokerBase
    {
        public SchedulerObjectiveElementResultsDataBroker(IResultDataConnection resultDataConnection)
            : base(resultDataConnection, "SchedulerObjectiveElementResults")
        {
        }

        /// <summary>
        /// timeStep is not read, so every time step gets the same value. Field names are compared
        /// with ordinal, case-sensitive string equality, so the spelling must match exactly.
        /// </summary>
        public override object GetValue(int solutionID, int schedulerRunID, string fieldTypeName, int timeStep)
        {
            SchedulerResultsFileReader reader = this.SchedulerResultDataConnection.OutputReader(schedulerRunID);
            // When the run has no output reader, double.NaN is returned boxed, even for count and
            // collection fields, so callers cannot rely on the result type alone.
            if (reader == null)
            {
                return double.NaN;
            }

            if (fieldTypeName.Equals("SchedulerObjectivePumpsCollectionCount"))
            {
                // Counts come from the header and ignore solutionID, so one count applies to every
                // solution in the file.
                return reader.HeaderSection.GetPumpObjectiveCount();
            }
            else if (fieldTypeName.Equals("SchedulerObjectivePumpsCollection"))
            {
                return GetSchedulerObjectivePumpsCollection(reader, solutionID);
            }
            else if (fieldTypeName.Equals("SchedulerObjectivePumpBatteriesCollectionCount"))
            {
                return reader.HeaderSection.GetPumpBatteryObjectiveCount();
            }
            else if (fieldTypeName.Equals("SchedulerObjectivePumpBatteriesCollection"))
            {
                return GetSchedulerObjectivePumpBatteriesCollection(reader, solutionID);
            }
            else if (fieldTypeName.Equals("SchedulerObjectiveTanksCollectionCount"))
            {
                return reader.HeaderSection.GetTankObjectiveCount();
            }
            else if (fieldTypeName.Equals("SchedulerObjectiveTanksCollection"))
            {
                return GetSchedulerObjectiveTanksCollection(reader, solutionID);
            }
            else
            {
                // Any field name outside the six handled above is rejected.
                throw new ArgumentException("Unknown fieldTypeName in SchedulerObjectiveElementResultsDataBroker::GetvValue()");
            }
        }

        public override Array GetValuesOverTime(int solutionID, int schedulerRunID, string fieldTypeName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private object GetSchedulerObjectivePumpsCollection(SchedulerResultsFileReader reader, int solutionID)
        {
            // Only the solution index is decoded from the coded ID. It selects which solution
            // section of the file supplies the rows.
            int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
            DataTable dataTable;
            IResultFieldType fieldType =
                (IResultFieldType)this.SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerObjectiveElementResults").FieldType("SchedulerObjectivePumpsCollection");
            // The manager's backing table comes back through the out parameter, and the rows added
            // to dataTable below are what the returned manager carries.
            ICollectionFieldListManager manager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out dataTable);

            // get column ordinals
            DataColumn PumpID = dataTable.Columns["SchedulerObjectivePumpsCollection_PumpID"];
            // Each column is looked up by name once, before the loop, so every row assignment uses
            // the DataColumn object rather than repeating a string lookup.
            DataColumn PumpLabel = dataTable.Columns["SchedulerObjectivePumpsCollection_PumpLabel"];
            DataColumn TotalEnergyUsed = dataTable.Columns["SchedulerObjectivePumpsCollection_TotalEnergyUsed"];
            DataColumn TotalEnergyCost = dataTable.Columns["SchedulerObjectivePumpsCollection_TotalEnergyCost"];
            DataColumn PeakDemandCharge = dataTable.Columns["SchedulerObjectivePumpsCollection_PeakDemandCharge"];

            // BeginLoadData suspends notifications, index maintenance and constraints while rows
            // are added. EndLoadData restores them, so the pair must stay around the whole loop.
            dataTable.BeginLoadData();

            // The header count bounds the loop, and each solution section is indexed with it. For
            // example, a count of 3 reads pump objective sections 0, 1 and 2 of the chosen
            // solution.
            int objectiveCount = reader.HeaderSection.GetPumpObjectiveCount();
            for (int iObjective = 0; iObjective < objectiveCount; iObjective++)
            {
                PumpObjectiveDataSection objectiveSection = reader.SolutionSections[solutionIndex].PumpObjectiveDataSections[iObjective];
                DataRow row = dataTable.NewRow();
                row[PumpID] = objectiveSection.PumpID;
                row[PumpLabel] = objectiveSection.ElementLabel;
                row[TotalEnergyUsed] = objectiveSection.TotalEnergy;
                row[TotalEnergyCost] = objectiveSection.TotalEnergyCost;
                row[PeakDemandCharge] = objectiveSection.PeakDemandCharge;

                dataTable.Rows.Add(row);
            }
            dataTable.EndLoadData();

            // With a header count of zero, the table stays empty and the empty manager is still
            // returned.
            return manager;
        }

        private object GetSchedulerObjectivePumpBatteriesCollection(SchedulerResultsFileReader reader, int solutionID)
        {
            int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
            DataTable dataTable;
            IResultFieldType fieldType =
                (IResultFieldType)this.SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerObjectiveElementResults").FieldType("SchedulerObjectivePumpBatteriesCollection");
            // This builder follows the same steps as the pump builder, but it uses the pump
            // battery field type and the battery count from the header.
            ICollectionFieldListManager manager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out dataTable);

            // get column ordinals
            DataColumn PumpBatteryID = dataTable.Columns["SchedulerObjectivePumpBatteriesCollection_PumpBatteryID"];
            DataColumn PumpBatteryLabel = dataTable.Columns["SchedulerObjectivePumpBatteriesCollection_PumpBatteryLabel"];
            DataColumn TotalEnergyUsed = dataTable.Columns["SchedulerObjectivePumpBatteriesCollection_TotalEnergyUsed"];
            DataColumn TotalEnergyCost = dataTable.Columns["SchedulerObjectivePumpBatteriesCollection_TotalEnergyCost"];
            DataColumn PeakDemandCharge = dataTable.Columns["SchedulerObjectivePumpBatteriesCollection_PeakDemandCharge"];

            dataTable.BeginLoadData();

            int objectiveCount = reader.HeaderSection.GetPumpBatteryObjectiveCount();
            for (int iObjective = 0; iObjective < objectiveCount; iObjective++)
            {
                // Pump battery sections reuse PumpObjectiveDataSection, so the battery ID column
                // is filled from its PumpID property.
                PumpObjectiveDataSection objectiveSection = reader.SolutionSections[solutionIndex].PumpBatteryObjectiveDataSections[iObjective];
                DataRow row = dataTable.NewRow();
                row[PumpBatteryID] = objectiveSection.PumpID;
                row[PumpBatteryLabel] = objectiveSection.ElementLabel;
                row[TotalEnergyUsed] = objectiveSection.TotalEnergy;
                row[TotalEnergyCost] = objectiveSection.TotalEnergyCost;
                row[PeakDemandCharge] = objectiveSection.PeakDemandCharge;


                dataTable.Rows.Add(row);
            }
            dataTable.EndLoadData();

            return manager;
        }

        private object GetSchedulerObjectiveTanksCollection(SchedulerResultsFileReader reader, int solutionID)
        {
            int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);

            DataTable dataTable;
            IResultFieldType fieldType =
                (IResultFieldType)this.SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerObjectiveElementResults").FieldType("SchedulerObjectiveTanksCollection");
            // The tank collection has nine columns, built in the same way as the pump collections.
            ICollectionFieldListManager manager = NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out dataTable);

            DataColumn TankID = dataTable.Columns["SchedulerObjectiveTanksCollection_TankID"];
            DataColumn TankLabel = dataTable.Columns["SchedulerObjectiveTanksCollection_TankLabel"];
            DataColumn InitialHGL = dataTable.Columns["SchedulerObjectiveTanksCollection_InitialHGL"];
            DataColumn FinalHGL = dataTable.Columns["SchedulerObjectiveTanksCollection_FinalHGL"];
            DataColumn InitialVolume = dataTable.Columns["SchedulerObjectiveTanksCollection_InitialVolume"];
            DataColumn FinalVolume = dataTable.Columns["SchedulerObjectiveTanksCollection_FinalVolume"];
            DataColumn StoredEnergy = dataTable.Columns["SchedulerObjectiveTanksCollection_StoredEnergy"];
            DataColumn StoredEnergyCost = dataTable.Columns["SchedulerObjectiveTanksCollection_StoredEnergyCost"];
            DataColumn PeakDemandCharge = dataTable.Columns["SchedulerObjectiveTanksCollection_PeakDemandCharge"];

            dataTable.BeginLoadData();

            int objectiveCount = reader.HeaderSection.GetTankObjectiveCount();
            for (int iObjective = 0; iObjective < objectiveCount; iObjective++)
            {
                TankObjectiveDataSection objectiveSection = reader.SolutionSections[solutionIndex].TankObjectiveDataSections[iObjective];
                DataRow row = dataTable.NewRow();
                row[TankID] = objectiveSection.TankID;
                row[TankLabel] = objectiveSection.ElementLabel;

                // The initial and final HGL and volume columns map to the section's Start and End
                // properties.
                row[InitialHGL] = objectiveSection.StartHGL;
                row[FinalHGL] = objectiveSection.EndHGL;
                row[InitialVolume] = objectiveSection.StartVolume;
                row[FinalVolume] = objectiveSection.EndVolume;
                // The stored energy and stored energy cost columns are filled from the section's
                // credit-or-deficit totals.
                row[StoredEnergy] = objectiveSection.TotalEnergyCreditOrDeficit;
                row[StoredEnergyCost] = objectiveSection.TotalEnergyCostCreditOrDeficit;
                row[PeakDemandCharge] = objectiveSection.PeakDemandCharge;

                dataTable.Rows.Add(row);
            }
            dataTable.EndLoadData();

            return manager;
        }
    }
}
