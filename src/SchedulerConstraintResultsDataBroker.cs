/*
 * Answers requests for scheduler constraint results by field name, reading the values from the
 * results file reader that the result data connection gives for a scheduler run. GetValue picks a
 * branch from the field type name. Count names return either a constraint count from the header
 * section or the number of hydraulic times in one solution section. Collection names build a
 * collection field list manager and fill the DataTable behind it one row at a time. Summary
 * collections give one row per constraint of a kind (pressure, velocity, pump or tank), while
 * simulated collections give one row per hydraulic time for the single constraint chosen by a
 * collection index. That collection index and the solution index are both decoded from the same
 * coded solutionID through the connection.
 */
using System;
using System.Data;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
  /// <summary>
  /// SchedulerEngineConstraintResults data broker
  /// </summary>
  public class SchedulerConstraintResultsDataBroker : SchedulerResultRecordDataBrokerBase
  {

    /// <summary>
    /// SchedulerEngineConstraintResultDataBroker constructor
    /// </summary>
    /// <param name="resultDataConnection"></param>
    public SchedulerConstraintResultsDataBroker(Syrofen.Domain.IResultDataConnection resultDataConnection)
      : base(resultDataConnection, "SchedulerConstraintResults")
    {
      // Empty     
    }
       
    #region IResultRecordDataBroker Members

    /// <summary>
    /// GetValue
    /// </summary>
    /// <param name="solutionID"></param>
    /// <param name="schedulerRunID"></param>
    /// <param name="fieldTypeName"></param>
    /// <param name="timeStep"></param>
    /// <returns></returns>
    public override object GetValue(int solutionID, int schedulerRunID, string fieldTypeName, int timeStep)
    {
      // A reader is fetched on each call for the given run. When it is null, no field name is
      // checked at all, so even count fields and unknown names give NaN.
      SchedulerResultsFileReader sfr = SchedulerResultDataConnection.OutputReader(schedulerRunID);

      if (sfr != null)
      {        
        // string.Equals(string) is an ordinal, case-sensitive comparison, so a name differing only
        // in case falls through to the exception. The first matching name returns, and the order
        // of the checks does not affect the result because the names are all distinct.
        if (fieldTypeName.Equals("SchedulerPressureConstraintsCollectionCount"))
        {
          return sfr.HeaderSection.GetPressureConstraintCount();
        }
        if (fieldTypeName.Equals("SchedulerPressureConstraintsCollection"))
        {
          return GetSchedulerPressureConstaintsCollection(sfr, solutionID);
        }
        if (fieldTypeName.Equals("SchedulerPressureConstraintsSimulatedCollectionCount"))
        {
          // The simulated count is the number of hydraulic times in the decoded solution section,
          // not a number of constraints, because each simulated collection holds one row per time.
          // For example, a solution with 25 hydraulic times reports 25 whichever constraint the
          // collection index picks.
          int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
          return sfr.SolutionSections[solutionIndex].NumberOfHydraulicTimes;
        }
        if (fieldTypeName.Equals("SchedulerPressureConstraintsSimulatedCollection"))
        {
          return GetSchedulerPressureConstaintsSimulatedCollection(sfr, solutionID);
        }
        if (fieldTypeName.Equals("SchedulerVelocityConstraintsCollectionCount"))
        {
          return sfr.HeaderSection.GetVelocityConstraintCount();
        }
        if (fieldTypeName.Equals("SchedulerVelocityConstraintsCollection"))
        {
          return GetSchedulerVelocityConstaintsCollection(sfr, solutionID);
        }
        if (fieldTypeName.Equals("SchedulerVelocityConstraintsSimulatedCollectionCount"))
        {
          // Same as the pressure simulated count: the velocity simulated collection also has one
          // row per hydraulic time of the solution.
          int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
          return sfr.SolutionSections[solutionIndex].NumberOfHydraulicTimes;
        }
        if (fieldTypeName.Equals("SchedulerVelocityConstraintsSimulatedCollection"))
        {
          return GetSchedulerVelocityConstaintsSimulatedCollection(sfr, solutionID);
        }
        // Pump constraints have only a count and a summary collection here; no simulated pump
        // field name is handled, so one falls through to the exception.
        if (fieldTypeName.Equals("SchedulerPumpConstraintsCollectionCount"))
        {
          return sfr.HeaderSection.GetPumpConstraintCount();
        }
        if (fieldTypeName.Equals("SchedulerPumpConstraintsCollection"))
        {
          return GetSchedulerPumpConstaintsCollection(sfr, solutionID);
        }

        if (fieldTypeName.Equals("SchedulerTankConstraintsCollectionCount"))
        {
          return sfr.HeaderSection.GetTankConstraintCount();
        }
        if (fieldTypeName.Equals("SchedulerTankConstraintsCollection"))
        {
          return GetSchedulerTankConstaintsCollection(sfr, solutionID);
        }
        if (fieldTypeName.Equals("SchedulerTankConstraintsSimulatedCollectionCount"))
        {
          // The tank simulated count again comes from the hydraulic time count of the decoded
          // solution section.
          int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
          return sfr.SolutionSections[solutionIndex].NumberOfHydraulicTimes;
        }
        if (fieldTypeName.Equals("SchedulerTankConstraintsSimulatedCollection"))
        {
          return GetSchedulerTankConstaintsSimulatedCollection(sfr, solutionID);
        }
        // Reached only when a reader exists and none of the names matched.
        throw new ArgumentException("Unknown fieldTypeName in SchedulerConstraintResultsDataBroker::GetvValue()");
      }
      // NaN is returned boxed as a double, so callers that expect a count or a collection must
      // check the type.
      return Double.NaN;

    }

    /// <summary>
    /// GetValuesOverTime
    /// </summary>
    /// <param name="solutionID"></param>
    /// <param name="schedulerRunID"></param>
    /// <param name="fieldTypeName"></param>
    /// <returns></returns>
    public override System.Array GetValuesOverTime(int solutionID, int schedulerRunID, string fieldTypeName)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion

    #region Private Methods 

    /// <summary>
    /// GetSchedulerPressureConstaintsCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerPressureConstaintsCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      // Only the solution index is decoded here. It selects which solution section of the file
      // supplies the per-constraint rows.
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);

      DataTable ResultDataTable;
      // The field type is looked up under the same record type name that the constructor passes to
      // the base class. Its definition decides which columns the new table has.
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerPressureConstraintsCollection");
      // The manager and its DataTable come from one call. Filling that out-table is the only work
      // done before the manager is returned, so the rows added below are what the caller sees.
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      // Columns are looked up by their field-prefixed names once, before the loop, so each row
      // assignment uses a DataColumn object instead of repeating the name search.
      DataColumn nodeID = ResultDataTable.Columns["SchedulerPressureConstraintsCollection_NodeID"];
      DataColumn nodeLabel = ResultDataTable.Columns["SchedulerPressureConstraintsCollection_NodeLabel"];
      DataColumn minimumPressure = ResultDataTable.Columns["SchedulerPressureConstraintsCollection_MinimumPressure"];
      DataColumn maximumPressure = ResultDataTable.Columns["SchedulerPressureConstraintsCollection_MaximumPressure"];
      DataColumn pressurePenalty = ResultDataTable.Columns["SchedulerPressureConstraintsCollection_PressurePenalty"];

      // BeginLoadData turns off notifications, index maintenance and constraints while rows are
      // added. The matching EndLoadData after the loop turns them back on, so the two calls must
      // stay paired around the loop.
      ResultDataTable.BeginLoadData();
      // The loop bound comes from the header, but the rows are read from the chosen solution's
      // list. Each solution section must hold at least that many pressure sections; for example, a
      // header count of 3 reads indices 0, 1 and 2.
      int constaintCount = reader.HeaderSection.GetPressureConstraintCount();
      for (int i = 0; i < constaintCount; i++)
      {
        PressureConstraintDataSection containerConstraintDataSection = reader.SolutionSections[solutionIndex].PressureConstraintDataSections[i];

        DataRow row = ResultDataTable.NewRow();
        // The node ID and the element label become the row's identity columns. The limits and the
        // penalty are copied without change.
        row[nodeID] = containerConstraintDataSection.NodeID;
        row[nodeLabel] = containerConstraintDataSection.ElementLabel;
        row[minimumPressure] = containerConstraintDataSection.MinimumPressure;
        row[maximumPressure] = containerConstraintDataSection.MaximumPressure;
        row[pressurePenalty] = containerConstraintDataSection.PressurePenalty;
        ResultDataTable.Rows.Add(row);
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }

    /// <summary>
    /// GetSchedulerPressureConstaintsSimulatedCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerPressureConstaintsSimulatedCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      // Both indices come from the same coded solutionID. The solution index picks the solution
      // section, and the collection index picks one constraint whose time series becomes the rows.
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
      int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32(solutionID);

      DataTable ResultDataTable;
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerPressureConstraintsSimulatedCollection");
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      DataColumn controlTime = ResultDataTable.Columns["SchedulerPressureConstraintsSimulatedCollection_ControlTime"];
      DataColumn simulatedPressure = ResultDataTable.Columns["SchedulerPressureConstraintsSimulatedCollection_SimulatedPressure"];
      DataColumn violation = ResultDataTable.Columns["SchedulerPressureConstraintsSimulatedCollection_Violation"];

      ResultDataTable.BeginLoadData();
      // When the collection index is past the end of the list, no rows are added and an empty
      // collection is returned instead of an error. For example, with 2 pressure sections, index 2
      // gives an empty table.
      if (reader.SolutionSections[solutionIndex].PressureConstraintDataSections.Count > collectionIndex)
      {
        // The number of rows is set by the solution's hydraulic time count, not by any length of
        // the time section itself.
        int numberOfTimes = reader.SolutionSections[solutionIndex].NumberOfHydraulicTimes;
        PressureConstraintDataSection containerConstraintDataSection = reader.SolutionSections[solutionIndex].PressureConstraintDataSections[collectionIndex];

        for (int i = 0; i < numberOfTimes; i++)
        {
          // The same time section is taken on every pass; only the index i changes from row to
          // row.
          ConstraintTimeDataSection timeLevelSection = containerConstraintDataSection.TimeDataSection;
          DataRow row = ResultDataTable.NewRow();
          // Each row pairs the time at index i with the actual simulated value and the violation
          // at that same index.
          row[controlTime] = timeLevelSection.TimeAt(i);
          row[simulatedPressure] = timeLevelSection.ActualValueAt(i);
          row[violation] = timeLevelSection.ViolationAt(i);

          ResultDataTable.Rows.Add(row);
        }
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }

    /// <summary>
    /// GetSchedulerVelocityConstaintsCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerVelocityConstaintsCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      // Velocity summary rows come from the decoded solution section, bounded by the header's
      // velocity constraint count.
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);

      DataTable ResultDataTable;
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerVelocityConstraintsCollection");
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      DataColumn pipeID = ResultDataTable.Columns["SchedulerVelocityConstraintsCollection_PipeID"];
      DataColumn pipeLabel = ResultDataTable.Columns["SchedulerVelocityConstraintsCollection_PipeLabel"];
      DataColumn maximumVelocity = ResultDataTable.Columns["SchedulerVelocityConstraintsCollection_MaximumVelocity"];
      DataColumn velocityPenalty = ResultDataTable.Columns["SchedulerVelocityConstraintsCollection_VelocityPenalty"];

      ResultDataTable.BeginLoadData();
      // As with pressure, the header count must not exceed the solution's velocity section count,
      // or the index read fails.
      int constaintCount = reader.HeaderSection.GetVelocityConstraintCount();
      for (int i = 0; i < constaintCount; i++)
      {
        VelocityConstraintDataSection containerConstraintDataSection = reader.SolutionSections[solutionIndex].VelocityConstraintDataSections[i];

        DataRow row = ResultDataTable.NewRow();
        // A velocity constraint's LinkID fills the PipeID column.
        row[pipeID] = containerConstraintDataSection.LinkID;
        row[pipeLabel] = containerConstraintDataSection.ElementLabel;
        row[maximumVelocity] = containerConstraintDataSection.MaximumVelocity;
        row[velocityPenalty] = containerConstraintDataSection.VelocityPenalty;
        ResultDataTable.Rows.Add(row);
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }

    /// <summary>
    /// GetSchedulerVelocityConstaintsSimulatedCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerVelocityConstaintsSimulatedCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
      // The collection index chooses which velocity constraint's time series is expanded into
      // rows.
      int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32(solutionID);

      DataTable ResultDataTable;
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerVelocityConstraintsSimulatedCollection");
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      DataColumn controlTime = ResultDataTable.Columns["SchedulerVelocityConstraintsSimulatedCollection_ControlTime"];
      DataColumn simulatedVelocity = ResultDataTable.Columns["SchedulerVelocityConstraintsSimulatedCollection_SimulatedVelocity"];
      DataColumn violation = ResultDataTable.Columns["SchedulerVelocityConstraintsSimulatedCollection_Violation"];

      ResultDataTable.BeginLoadData();
      // An out-of-range collection index leaves the table empty instead of failing.
      if (reader.SolutionSections[solutionIndex].VelocityConstraintDataSections.Count > collectionIndex)
      {
        int numberOfTimes = reader.SolutionSections[solutionIndex].NumberOfHydraulicTimes;
        VelocityConstraintDataSection containerConstraintDataSection = reader.SolutionSections[solutionIndex].VelocityConstraintDataSections[collectionIndex];

        for (int i = 0; i < numberOfTimes; i++)
        {
          // The time section is the same on every pass; rows differ only by the time index i.
          ConstraintTimeDataSection timeLevelSection = containerConstraintDataSection.TimeDataSection;
          DataRow row = ResultDataTable.NewRow();
          row[controlTime] = timeLevelSection.TimeAt(i);
          row[simulatedVelocity] = timeLevelSection.ActualValueAt(i);
          row[violation] = timeLevelSection.ViolationAt(i);
          
          ResultDataTable.Rows.Add(row);
        }
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }

    /// <summary>
    /// GetSchedulerPumpConstaintsCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerPumpConstaintsCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      // Pump summary rows are read from the decoded solution section, one per pump constraint
      // counted in the header.
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);

      DataTable ResultDataTable;
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerPumpConstraintsCollection");
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      DataColumn pumpID = ResultDataTable.Columns["SchedulerPumpConstraintsCollection_PumpID"];
      DataColumn pumpLabel = ResultDataTable.Columns["SchedulerPumpConstraintsCollection_PumpLabel"];
      DataColumn MaximumPumpStarts = ResultDataTable.Columns["SchedulerPumpConstraintsCollection_MaximumPumpStarts"];
      DataColumn actualPumpStarts = ResultDataTable.Columns["SchedulerPumpConstraintsCollection_ActualPumpStarts"];
      DataColumn pumpStartsPenalty = ResultDataTable.Columns["SchedulerPumpConstraintsCollection_PumpStartsPenalty"];
      DataColumn violation = ResultDataTable.Columns["SchedulerPumpConstraintsCollection_Violation"];

      ResultDataTable.BeginLoadData();
      int constaintCount = reader.HeaderSection.GetPumpConstraintCount();
      for (int i = 0; i < constaintCount; i++)
      {
        PumpConstraintDataSection containerConstraintDataSection = reader.SolutionSections[solutionIndex].PumpConstraintDataSections[i];

        DataRow row = ResultDataTable.NewRow();
        // LinkID fills PumpID. The section's Penalty fills PumpStartsPenalty, and Violation is
        // copied per pump, since pump rows carry no time series here.
        row[pumpID] = containerConstraintDataSection.LinkID;
        row[pumpLabel] = containerConstraintDataSection.ElementLabel;
        row[MaximumPumpStarts] = containerConstraintDataSection.MaximumPumpStarts;
        row[actualPumpStarts] = containerConstraintDataSection.ActualPumpStarts;
        row[pumpStartsPenalty] = containerConstraintDataSection.Penalty;
        row[violation] = containerConstraintDataSection.Violation;

        ResultDataTable.Rows.Add(row);
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }
    

    /// <summary>
    /// GetSchedulerTankConstaintsCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerTankConstaintsCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      // Tank rows merge two parallel lists in the solution section: final-level sections and level
      // sections.
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);

      // Decided once per call. When the level list is empty, the allowed and simulated level
      // columns and the combined penalty are left unset on every row. When it is not empty, index
      // i is used in both lists, so they must line up and hold at least the header count.
      bool hasAdditonalTankData = (reader.SolutionSections[solutionIndex].TankConstraintDataSections.Count > 0);

      DataTable ResultDataTable;
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerTankConstraintsCollection");
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      DataColumn tankID = ResultDataTable.Columns["SchedulerTankConstraintsCollection_TankID"];
      DataColumn tankLabel = ResultDataTable.Columns["SchedulerTankConstraintsCollection_TankLabel"];
      DataColumn minimumLevelAllowed = ResultDataTable.Columns["SchedulerTankConstraintsCollection_MinimumLevelAllowed"];
      DataColumn minimumLevelSimulated = ResultDataTable.Columns["SchedulerTankConstraintsCollection_MinimumLevelSimulated"];
      DataColumn maximumLevelAllowed = ResultDataTable.Columns["SchedulerTankConstraintsCollection_MaximumLevelAllowed"];
      DataColumn maximumLevelSimulated = ResultDataTable.Columns["SchedulerTankConstraintsCollection_MaximumLevelSimulated"];
      DataColumn minimumRequiredLevel = ResultDataTable.Columns["SchedulerTankConstraintsCollection_MinimumRequiredLevel"];
      DataColumn actualFinalLevel = ResultDataTable.Columns["SchedulerTankConstraintsCollection_ActualFinalLevel"];
      DataColumn combinedPenalty = ResultDataTable.Columns["SchedulerTankConstraintsCollection_CombinedPenalty"];

      ResultDataTable.BeginLoadData();
      // The loop bound comes from the header tank count and indexes the final-level list, which
      // therefore must hold at least that many sections.
      int constaintCount = reader.HeaderSection.GetTankConstraintCount();
      for (int i = 0; i < constaintCount; i++)
      {
        TankFinalLevelConstraintDataSection tankFinalLevelConstraintDataSection = reader.SolutionSections[solutionIndex].TankFinalLevelConstraintDataSections[i];

        DataRow row = ResultDataTable.NewRow();
        row[tankID] = tankFinalLevelConstraintDataSection.TankID;
        row[tankLabel] = tankFinalLevelConstraintDataSection.ElementLabel;

        // Kept outside the first branch so the combined penalty below can reuse the same level
        // section.
        TankConstraintDataSection tankConstraintDataSection = null;

        if (hasAdditonalTankData)
        {
          tankConstraintDataSection = reader.SolutionSections[solutionIndex].TankConstraintDataSections[i];

          // Only the solution's hydraulic times are scanned when finding the simulated minimum and
          // maximum levels.
          int numberOfTimes = reader.SolutionSections[solutionIndex].NumberOfHydraulicTimes;

          row[minimumLevelAllowed] = tankConstraintDataSection.MinimumLevel;
          // The simulated minimum and maximum come from scanning the level section's actual values
          // over all hydraulic times, using the two helpers below.
          row[minimumLevelSimulated] = GetMinimumSimulatedValue(tankConstraintDataSection.TimeDataSection, numberOfTimes); 
          row[maximumLevelAllowed] = tankConstraintDataSection.MaximumLevel;
          row[maximumLevelSimulated] = GetMaximumSimulatedValue(tankConstraintDataSection.TimeDataSection, numberOfTimes);
        }
        // The final-level values are written whether or not level data exists.
        row[minimumRequiredLevel] = tankFinalLevelConstraintDataSection.MinimumRequiredFinalLevel;
        row[actualFinalLevel] = tankFinalLevelConstraintDataSection.ActualFinalLevel;

        if (hasAdditonalTankData)
        {
          // The two penalties are added together; for example, a final-level penalty of 2.5 and a
          // level penalty of 1.0 give a combined penalty of 3.5.
          row[combinedPenalty] = tankFinalLevelConstraintDataSection.Penalty + tankConstraintDataSection.LevelPenalty;
        }
        ResultDataTable.Rows.Add(row);
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }

    /// <summary>
    /// Starts at double.MinValue so the first real value replaces it. With zero or negative
    /// numberOfHydraulicTimes the loop never runs and double.MinValue is returned. A NaN value
    /// never compares greater, so it is skipped. For example, values 4.0, 6.5 and 5.2 give 6.5.
    /// </summary>
    double GetMaximumSimulatedValue(ConstraintTimeDataSection constraintTimeDataSection, int numberOfHydraulicTimes)
    {
      double retValue = double.MinValue;
      for (int i = 0; i < numberOfHydraulicTimes; i++)
      {
        double simulatedValue = constraintTimeDataSection.ActualValueAt(i);
        if (simulatedValue > retValue)
        {
          retValue = simulatedValue;
        }
      }
      return retValue;  
    }

    /// <summary>
    /// Mirrors the maximum helper and starts at double.MaxValue, which is returned when there are
    /// no times. NaN values are skipped because they never compare less. For example, values 4.0,
    /// 6.5 and 5.2 give 4.0.
    /// </summary>
    double GetMinimumSimulatedValue(ConstraintTimeDataSection constraintTimeDataSection, int numberOfHydraulicTimes)
    {
      double retValue = double.MaxValue;
      for (int i = 0; i < numberOfHydraulicTimes; i++)
      {
        double simulatedValue = constraintTimeDataSection.ActualValueAt(i);
        if (simulatedValue < retValue)
        {
          retValue = simulatedValue;
        }
      }
      return retValue;  
    }

    /// <summary>
    /// GetSchedulerTankConstaintsSimulatedCollection
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="solutionID"></param>
    /// <returns></returns>
    ICollectionFieldListManager GetSchedulerTankConstaintsSimulatedCollection(SchedulerResultsFileReader reader, int solutionID)
    {
      int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32(solutionID);
      // The collection index picks one tank constraint whose simulated levels become the rows.
      int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32(solutionID);

      DataTable ResultDataTable;
      IResultFieldType resultFieldType = (IResultFieldType)SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType("SchedulerConstraintResults").FieldType("SchedulerTankConstraintsSimulatedCollection");
      ICollectionFieldListManager fieldList = NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out ResultDataTable);

      DataColumn controlTime = ResultDataTable.Columns["SchedulerTankConstraintsSimulatedCollection_ControlTime"];
      DataColumn simulatedLevel = ResultDataTable.Columns["SchedulerTankConstraintsSimulatedCollection_SimulatedLevel"];
      DataColumn violation = ResultDataTable.Columns["SchedulerTankConstraintsSimulatedCollection_Violation"];

      ResultDataTable.BeginLoadData();
      // The guard checks the tank level list, not the final-level list, because the time series
      // lives in the level sections. An index past its end gives an empty table.
      if (reader.SolutionSections[solutionIndex].TankConstraintDataSections.Count > collectionIndex)
      {
        int numberOfTimes = reader.SolutionSections[solutionIndex].NumberOfHydraulicTimes;
        TankConstraintDataSection containerConstraintDataSection = reader.SolutionSections[solutionIndex].TankConstraintDataSections[collectionIndex];

        for (int i = 0; i < numberOfTimes; i++)
        {
          // The same time section is taken on each pass; the index i selects the time, the level
          // and the violation.
          ConstraintTimeDataSection timeLevelSection = containerConstraintDataSection.TimeDataSection;
          DataRow row = ResultDataTable.NewRow();
          row[controlTime] = timeLevelSection.TimeAt(i);
          row[simulatedLevel] = timeLevelSection.ActualValueAt(i);
          row[violation] = timeLevelSection.ViolationAt(i);

          ResultDataTable.Rows.Add(row);
        }
      }
      ResultDataTable.EndLoadData();

      return fieldList;
    }

    #endregion //Private Methods
  }
}
