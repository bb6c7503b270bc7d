/*
 * Serves pump-station decision results for a scheduler run from the run's open results file
 * reader. GetValue picks the answer by field name. The two count fields come straight from the
 * header and the solution sections. The two collection fields fill a data table behind a
 * collection field list manager. The solutionID passed in is a coded integer with a solution index
 * in its low byte and a collection index above it, decoded by SchedulerResultDataConnection.
 * Fixed-speed pump group decisions come first and variable-speed ones follow, so one collection
 * index can address both lists.
 */
using System;
using System.Data;

using Syrofen.Support.Library;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
	public class SchedulerPumpStationDecisionResultsDataBroker : SchedulerResultRecordDataBrokerBase
    {
		/// <summary>
		/// Registers the broker under the SchedulerPumpStationDecisionResults record type, the same
		/// name the private methods below use to look up field types.
		/// </summary>
		public SchedulerPumpStationDecisionResultsDataBroker(IResultDataConnection resultDataConnection) :
			base(resultDataConnection, "SchedulerPumpStationDecisionResults")
		{
		}

		#region IResultRecordDataBroker implementation

		public override object GetValue( int solutionID, int schedulerRunID, string fieldTypeName, int timeStep )
		{
			// Null means the run has no open reader on the connection, for example when its file
			// failed validation in Open; NaN is then returned instead of a value.
			SchedulerResultsFileReader reader = SchedulerResultDataConnection.OutputReader( schedulerRunID );
			if ( reader != null )
			{
				if ( fieldTypeName.Equals( "SchedulerPumpStationDecisionsCollectionCount" ) )
				{
					// Total number of pump station decision collections, fixed-speed plus
					// variable-speed; for example, 3 fixed and 2 variable give 5.
					return reader.HeaderSection.GetFixedSpeedPumpGroupDecisionCount()
						+ reader.HeaderSection.GetVariableSpeedPumpGroupDecisionCount();
				}
				else if ( fieldTypeName.Equals( "SchedulerPumpStationDecisionsCollection" ) )
				{
					return GetSchedulerPumpStationDecisionsCollection( reader, solutionID );
				}
				else if ( fieldTypeName.Equals( "SchedulerPumpStationDecisionsSettingsCollectionCount" ) )
				{
					int count = 0;
					// Both indices come from the same coded solutionID: the solution index selects
					// the solution section and the collection index selects the decision within
					// it.
					int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32( solutionID );
					int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32( solutionID );
					
					int numberOfFixedSpeedPumpGroupDecisions = reader.HeaderSection.GetFixedSpeedPumpGroupDecisionCount();
					// Indices below the fixed-speed count address the fixed-speed list, and higher
					// ones are shifted into the variable-speed list. With 3 fixed decisions, index
					// 2 reads fixed entry 2 and index 4 becomes variable entry 1.
					if ( collectionIndex <= numberOfFixedSpeedPumpGroupDecisions - 1 )
					{
						count = reader.SolutionSections[solutionIndex]
							.FixedSpeedPumpGroupDecisionDataSections[collectionIndex].NumberOfDecisions;
					}
					else
					{
						collectionIndex = collectionIndex - numberOfFixedSpeedPumpGroupDecisions;
						count = reader.SolutionSections[solutionIndex]
							.VariableSpeedPumpGroupDecisionDataSections[collectionIndex].NumberOfDecisions;
					}
					return count;
				}
				else if ( fieldTypeName.Equals( "SchedulerPumpStationDecisionsSettingsCollection" ) )
				{
					return GetSchedulerPumpStationDecisionsSettingsCollection( reader, solutionID );
				}
				else
				{
					// Any field name not matched above is rejected rather than answered with a
					// default value.
					throw new ArgumentException( "Unknown fieldTypeName in "
						+ "SchedulerRunResultsDataBroker::GetvValue()" );
				}
			}
			else
			{
				return Double.NaN;
			}
		}

		public override Array GetValuesOverTime( int solutionID, int schedulerRunID, string fieldTypeName )
		{
			// This broker does not serve values over time, and every call throws.
			throw new Exception( "The method or operation is not implemented." );
		}

		#endregion

		#region PrivateMethods

		/// <summary>
		/// Builds one row per pump station decision of the decoded solution, fixed-speed rows first
		/// and then variable-speed rows, so the row order matches the collection indices used by
		/// the settings lookups. Only the solution part of solutionID is used here.
		/// </summary>
		private object GetSchedulerPumpStationDecisionsCollection( SchedulerResultsFileReader reader, int solutionID )
        {
			int solutionIndex = SchedulerResultDataConnection.SolutionIndexFromCodedInt32( solutionID );
            DataTable table    = null;
            IResultFieldType fixedSpeedPumpDecisionCollectionFieldType = (IResultFieldType)
				SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType
					( "SchedulerPumpStationDecisionResults" ).FieldType( "SchedulerPumpStationDecisionsCollection" );
            // The out table backs the returned manager; rows are added to it below, and the caller
            // receives the manager.
            ICollectionFieldListManager fixedSpeedPumpGroupDecisionsManager = NewEmptyCollectionFieldListManager(
				fixedSpeedPumpDecisionCollectionFieldType, CollectionFieldListManagerBase.NullFilterID, out table );

			int numberOfFixedSpeedPumpGroupDecisions  = reader.HeaderSection.GetFixedSpeedPumpGroupDecisionCount();
			int numberOfVariableSpeedPumpGroupDecisions = reader.HeaderSection.GetVariableSpeedPumpGroupDecisionCount();
			// With no decisions of either kind, the empty manager is returned before any column
			// lookup or solution section access.
			if ( numberOfFixedSpeedPumpGroupDecisions + numberOfVariableSpeedPumpGroupDecisions == 0 )
			{
				return fixedSpeedPumpGroupDecisionsManager;
			}

			DataColumn pumpStationIDColumn        = table.Columns[
				"SchedulerPumpStationDecisionsCollection_PumpStationID" ];
			DataColumn pumpDefinitionIDColumn     = table.Columns[
				"SchedulerPumpStationDecisionsCollection_PumpDefinitionID" ];
			DataColumn labelColumn                = table.Columns[
				"SchedulerPumpStationDecisionsCollection_PumpStationDecisionLabel" ];
			DataColumn pumpStationPumpDecisionType = table.Columns[
				"PumpStationPumpDecisionType" ];
			DataColumn numberOfControlTimesColumn = table.Columns[
				"SchedulerPumpStationDecisionsCollection_NumberOfControlTimes" ];
			
			// BeginLoadData suspends notifications, index maintenance and constraint checks until
			// EndLoadData, which keeps bulk insertion cheap; the two calls stay paired.
			table.BeginLoadData();
			for ( int i = 0; i < numberOfFixedSpeedPumpGroupDecisions; i++ )
			{
				PumpGroupDecisionDataSection section =
					reader.SolutionSections[solutionIndex].FixedSpeedPumpGroupDecisionDataSections[i];
				DataRow row = table.NewRow();
				row[pumpStationIDColumn]      = section.PumpStationID;
				row[pumpDefinitionIDColumn]   = section.PumpDefinitionID;
				row[labelColumn]              = section.ElementLabel;
				// Tags each row with the decision kind as an integer, so fixed-speed and
				// variable-speed rows can be told apart in the combined table.
				row[pumpStationPumpDecisionType] = (int)FixedSpeedPumpGroupDecisionSetting.FixedSpeedPump;
				row[numberOfControlTimesColumn] = section.NumberOfDecisions;
				table.Rows.Add( row );
			}
			for ( int i = 0; i < numberOfVariableSpeedPumpGroupDecisions; i++ )
			{
				PumpGroupDecisionDataSection section =
					reader.SolutionSections[solutionIndex].VariableSpeedPumpGroupDecisionDataSections[i];
				DataRow row = table.NewRow();
				row[pumpStationIDColumn]      = section.PumpStationID;
				row[pumpDefinitionIDColumn]   = section.PumpDefinitionID;
				row[labelColumn]              = section.ElementLabel;
				row[pumpStationPumpDecisionType] = (int)FixedSpeedPumpGroupDecisionSetting.VariableSpeedPump;
				row[numberOfControlTimesColumn] = section.NumberOfDecisions;
				table.Rows.Add( row );
			}
			table.EndLoadData();

			return fixedSpeedPumpGroupDecisionsManager;
        }

		/// <summary>
		/// Returns the timed settings of one decision as one row per control time, holding the
		/// time, the setting and the number of running pumps, all read from that decision's time
		/// data section.
		/// </summary>
		private object GetSchedulerPumpStationDecisionsSettingsCollection(
				SchedulerResultsFileReader reader, int solutionID )
		{
			int solutionIndex   = SchedulerResultDataConnection.SolutionIndexFromCodedInt32( solutionID );
			int collectionIndex = SchedulerResultDataConnection.CollectionIndexFromCodedInt32( solutionID );

			DataTable table    = null;
			IResultFieldType fixedSpeedPumpDecisionCollectionFieldType = (IResultFieldType)
				SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType
				( "SchedulerPumpStationDecisionResults" ).FieldType( "SchedulerPumpStationDecisionsSettingsCollection" );
			ICollectionFieldListManager fixedSpeedPumpGroupDecisionsManager = NewEmptyCollectionFieldListManager(
				fixedSpeedPumpDecisionCollectionFieldType, CollectionFieldListManagerBase.NullFilterID, out table );

			int numberOfFixedSpeedPumpGroupDecisions  = reader.HeaderSection.GetFixedSpeedPumpGroupDecisionCount();
			int numberOfVariableSpeedPumpGroupDecisions = reader.HeaderSection.GetVariableSpeedPumpGroupDecisionCount();
			if ( numberOfFixedSpeedPumpGroupDecisions + numberOfVariableSpeedPumpGroupDecisions == 0 )
			{
				return fixedSpeedPumpGroupDecisionsManager;
			}
			
			DataColumn controlTimeColumn          = table.Columns[
				"SchedulerPumpStationDecisionsSettingsCollection_ControlTime" ];
			DataColumn settingColumn              = table.Columns[
				"SchedulerPumpStationDecisionsSettingsCollection_Setting" ];
			DataColumn numberOfRunningPumpsColumn = table.Columns[
				"SchedulerPumpStationDecisionsSettingsCollection_NumberOfRunningPumps" ];
			table.BeginLoadData();
			// Same split as in GetValue: the collection index is checked against the fixed-speed
			// list first and otherwise rebased onto the variable-speed list.
			if ( collectionIndex <= numberOfFixedSpeedPumpGroupDecisions - 1 )
			{
				PumpGroupDecisionDataSection section =
					reader.SolutionSections[solutionIndex].FixedSpeedPumpGroupDecisionDataSections[collectionIndex];
				int size = section.NumberOfDecisions;
				// NumberOfDecisions sets how many control times are read; when it is zero the
				// table stays empty.
				for ( int i = 0; i < size; i++ )
				{
					PumpGroupDecisionTimeDataSection timeSection = section.TimeDataSection;
					DataRow row = table.NewRow();
					row[controlTimeColumn]           = timeSection.TimeAt( i );
					row[settingColumn]               = timeSection.SettingAt( i );
					row[numberOfRunningPumpsColumn]  = timeSection.NumberOfRunningPumpsAt( i );
					table.Rows.Add( row );
				}
			}
			else
			{
				collectionIndex = collectionIndex - numberOfFixedSpeedPumpGroupDecisions;
				PumpGroupDecisionDataSection section =
					reader.SolutionSections[solutionIndex].VariableSpeedPumpGroupDecisionDataSections[collectionIndex];
				int size = section.NumberOfDecisions;
				for ( int i = 0; i < size; i++ )
				{
					PumpGroupDecisionTimeDataSection timeSection = section.TimeDataSection;
					DataRow row = table.NewRow();
					row[controlTimeColumn]           = timeSection.TimeAt( i );
					row[settingColumn]               = timeSection.SettingAt( i );
					row[numberOfRunningPumpsColumn]  = timeSection.NumberOfRunningPumpsAt( i );
					table.Rows.Add( row );
				}
			}
			table.EndLoadData();

			return fixedSpeedPumpGroupDecisionsManager;
		}

		#endregion PrivateMethods
	}
}
