/*
 * Serves run-level scheduler results: the number of top solutions and a table that lists them,
 * both read from the run's open results file reader. When no reader is open for the run, GetValue
 * returns NaN, and unknown field names throw.
 */
using System;
using System.Data;

using Syrofen.Support.Library;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
	public class SchedulerRunResultsDataBroker : SchedulerResultRecordDataBrokerBase
    {
		public SchedulerRunResultsDataBroker( IResultDataConnection resultDataConnection ) :
            base( resultDataConnection, "SchedulerRunResults" )
		{
		}

		#region IResultRecordDataBroker implementation

		/// <summary>
		/// solutionIndex is not used, because both fields describe the whole run.
		/// </summary>
		public override object GetValue( int solutionIndex, int schedulerRunID, string fieldTypeName, int timeStep )
		{
			SchedulerResultsFileReader reader = SchedulerResultDataConnection.OutputReader( schedulerRunID );
			if ( reader != null )
			{
				if ( fieldTypeName.Equals( "SchedulerSolutionsCollectionCount" ) )
				{
					return reader.HeaderSection.GetTopSolutionCount();
				}
				else if ( fieldTypeName.Equals( "SchedulerSolutionsCollection" ) )
				{
					return GetSchedulerSolutionsCollection( reader );
				}
				else
				{
					throw new ArgumentException( "Unknown fieldTypeName in SchedulerRunResultsDataBroker::GetvValue()" );
				}
			}
			else
			{
				return Double.NaN;
			}
		}

		public override Array GetValuesOverTime( int solutionIndex, int schedulerRunID, string fieldTypeName )
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		#endregion

		#region PrivateMethods

		/// <summary>
		/// Adds one row per top solution from solution sections 0 up to the header's top solution
		/// count minus one, with the ID, fitness, total violation, energy use and energy cost. With
		/// a count of zero the returned manager holds an empty table.
		/// </summary>
		private object GetSchedulerSolutionsCollection( SchedulerResultsFileReader reader )
        {
            DataTable table    = null;
            IResultFieldType solutionsCollectionFieldType = (IResultFieldType)
				SchedulerResultDataConnection.DomainDataSet.DomainDataSetType().ResultRecordType
					( "SchedulerRunResults" ).FieldType( "SchedulerSolutionsCollection" );
            // Rows are loaded into the out table that backs the returned manager.
            ICollectionFieldListManager solutionsCollectionManager = NewEmptyCollectionFieldListManager(
				solutionsCollectionFieldType, CollectionFieldListManagerBase.NullFilterID, out table );

			DataColumn solutionIDColumn          = table.Columns["SchedulerSolutionsCollection_SolutionID"];
			DataColumn fitnessColumn             = table.Columns["SchedulerSolutionsCollection_Fitness"];
			DataColumn totalViolationColumn      = table.Columns["SchedulerSolutionsCollection_TotalViolation"];
			DataColumn totalEnergyUseColumn      = table.Columns["SchedulerSolutionsCollection_TotalEnergyUse"];
			DataColumn totalEnergyCostColumn     = table.Columns["SchedulerSolutionsCollection_TotalEnergyCost"];
			
			int size = reader.HeaderSection.GetTopSolutionCount();
			// Loading between BeginLoadData and EndLoadData defers constraint checks and index
			// updates until all rows are in.
			table.BeginLoadData();
			for ( int i = 0; i < size; i++ )
			{
				SolutionDataSection section = reader.SolutionSections[i];
				DataRow row = table.NewRow();
				// The row ID is the index stored in the section itself, not the loop counter.
				row[solutionIDColumn]          = section.SolutionIndex;
				row[fitnessColumn]             = section.TotalPrimaryFitness;
				row[totalViolationColumn]      = section.TotalViolation;
				row[totalEnergyUseColumn]      = section.TotalEnergy;
				row[totalEnergyCostColumn]     = section.TotalEnergyCost;
				table.Rows.Add( row );
			}
			table.EndLoadData();

			return solutionsCollectionManager;
        }
		#endregion PrivateMethods
	}
}
