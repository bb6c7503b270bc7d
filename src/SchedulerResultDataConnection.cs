/*
 * Manages the scheduler results files, one per scheduler run, and keeps an open reader for each
 * run in a dictionary keyed by run ID. Open checks a file's header and footer magic numbers before
 * it stores a reader. IsActive, OutputReader and Close work from that dictionary, and Deactivate
 * also deletes the file. File names are built from the data source file name, the domain data set
 * ID and the run ID. Record type names map to the scheduler brokers, which call back into
 * OutputReader and the static helpers that pack a solution index and a collection index into one
 * integer.
 */
using System;
using System.Globalization;
using System.IO;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;
using Syrofen.Support.Library;

using Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader;

using System.Collections;
using System.Collections.Generic;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
	public class SchedulerResultDataConnection : ResultDataConnectionBase
	{
		#region Constructors

		public SchedulerResultDataConnection( IDomainDataSet domainDataSet, INumericalEngine numericalEngine ) :
			base ( domainDataSet, numericalEngine )
		{
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Decodes the solution index from the low 8 bits of a coded value, so the result is always
		/// 0 to 255; for example, 515 (bits 0, 1 and 9 set) gives 3.
		/// </summary>
		public static int SolutionIndexFromCodedInt32( int codedInt32 )
		{
			BitArray codedBits    = new BitArray( new int[] { codedInt32 } );
			int      solutionIndex = 0;
			for ( int i = 0; i < SHORT_BYTE_SIZE; i++ )
			{
				if ( codedBits[ i ] )
				{
					solutionIndex = solutionIndex + Convert.ToInt32( Math.Pow( 2, i ) );
				}
			}
			return solutionIndex;
		}

		/// <summary>
		/// Decodes the collection index from bits 8 through 30, shifted down by 8, and ignores the
		/// sign bit; for 515 only bit 9 lies in this range, giving 2.
		/// </summary>
		public static int CollectionIndexFromCodedInt32( int codedInt32 )
		{
			BitArray codedBits    = new BitArray( new int[] { codedInt32 } );
			int      collectionIndex = 0;
			for ( int i = SHORT_BYTE_SIZE; i < MAX_BITS_BEFORE_SIGN_BIT; i++ )
			{
				if ( codedBits[ i ] )
				{
					collectionIndex = collectionIndex + Convert.ToInt32( Math.Pow( 2, i - SHORT_BYTE_SIZE ) );
				}
			}
			return collectionIndex;
		}

		/// <summary>
		/// Packs the solution index into bits 0 to 7 and the collection index into bits 8 to 30,
		/// leaving the sign bit clear so the result is never negative. Solution 3 with collection 2
		/// gives 3 + 2^9 = 515, which the two decoders above turn back into 3 and 2.
		/// </summary>
		public static int CodedInt32From( int solutionIndex, int collectionIndex )
		{
			if ( solutionIndex < 0 || solutionIndex > 255 )
			{
				throw new ArgumentException( "solutionIndex is outside allowable range." );
			}
			// 8388607 is 2^23 - 1, the largest value that fits in the 23 bits between the low byte
			// and the sign bit.
			if ( collectionIndex < 0 || collectionIndex > 8388607 )
			{
				throw new ArgumentException( "collectionIndex is outside allowable range." );
			}
			
			BitArray codedBits    = new BitArray( new int[] { collectionIndex } );
			int      codedInt32 = solutionIndex;
			for ( int i = SHORT_BYTE_SIZE; i < MAX_BITS_BEFORE_SIGN_BIT; i++ )
			{
				if ( codedBits[ i - SHORT_BYTE_SIZE ] )
				{
					codedInt32 = codedInt32 + Convert.ToInt32( Math.Pow( 2, i ) );
				}
			}
			return codedInt32;
		}
		#endregion Public Methods

		#region Invoked Methods

		/// <summary>
		/// Returns an empty array for every scenario; scheduler results expose no time steps
		/// through this connection.
		/// </summary>
		override public double[] TimeStepsInSeconds( int scenarioID )
		{
			return new double[ 0 ];
		}

		/// <summary>
		/// Acts only when a reader is open: the reader is closed and removed, so IsActive turns
		/// false and Open may be called again.
		/// </summary>
		override public void Close( int schedulerRunID )
		{
			SchedulerResultsFileReader reader = OutputReader( schedulerRunID );
			if ( reader != null )
			{
				SchedulerResultsFileReader directReader = Readers[ schedulerRunID ];
				if ( directReader != null )
				{
					directReader.Close();
					Readers.Remove( schedulerRunID );
				}
			}
		}

		/// <summary>
		/// Opening twice throws, so callers check IsActive first. If the file is missing or fails
		/// validation, no reader is stored and the call returns quietly, leaving the run inactive.
		/// </summary>
		override public void Open( int schedulerRunID )
		{
			if ( IsActive( schedulerRunID ) )
			{
				throw new Exception( "This connection is already active! Use IsActive to check before calling Open." );
			}
			
			string resultFileName = OutputFileName( this.DomainDataSet, schedulerRunID );
            if ( ValidResultsFileExists( resultFileName ) )
			{
				SchedulerResultsFileReader reader = new SchedulerResultsFileReader( resultFileName );
				reader.Open();
				Readers[ schedulerRunID ] = reader;
			}
		}

		/// <summary>
		/// Closes the run and deletes its results file, and any exception from either step is
		/// swallowed, so this call never throws.
		/// </summary>
		override public void Deactivate( int schedulerRunID )
		{
			try
			{
				Close( schedulerRunID );
                string resultFileName = OutputFileName( this.DomainDataSet, schedulerRunID );
				if ( File.Exists( resultFileName ) )
				{
					File.Delete( resultFileName );
				 }
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// True if a reader is open or a file with the run's name exists. The file is not validated
		/// here, so HasResults can be true while Open stores no reader.
		/// </summary>
		override public bool HasResults( int schedulerRunID )
		{
			return ( Readers.ContainsKey( schedulerRunID ) ||
				File.Exists( OutputFileName( this.DomainDataSet, schedulerRunID ) ) );
		}

        override public bool IsActive( int schedulerRunID )
        {
			return ( OutputReader( schedulerRunID ) != null );
        }

		/// <summary>
		/// Collects every results file of every scheduler run under the given database path, using
		/// the wildcard form of the name so that names continuing past the dsb extension are also
		/// found.
		/// </summary>
		override public string[] ResultPathAndFileNamesFor( string databasePathAndFileName )
		{
			HmIDCollection runIDs = ResultConnectionIDs();
			string[] pathAndFileNames = new string[ 0 ];
			for ( int i = 0; i < runIDs.Count; i++ )
			{
				int designerRunID = runIDs[ i ];
				
				//For file paths that have wild card charcters we need
				//to do a GetFiles on the system since there may me more
				//than one file that has the wild card characters
				string path = GetFileName( databasePathAndFileName, GetConnectionType( this.DomainDataSet ),
					this.DomainDataSet.Id, designerRunID, SCHEDULER_RESULT_EXTENSION, true );
                // GetFiles takes a directory and a file pattern separately, so the wildcard path
                // is split back into those two parts.
                string[] filePaths = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path));

				pathAndFileNames = ArrayLibrary.Combine( pathAndFileNames, filePaths );
			}
			return pathAndFileNames;
		}

		override public HmIDCollection ResultConnectionIDs()
		{
			return ( (IModelingElementManager)DomainDataSet.SupportElementManager( "SchedulerRun" ) ).ElementIDs();
		}
		#endregion Invoked Methods

		#region PublicMethods

		/// <summary>
		/// Name without a wildcard; for example, base name Model, data set 5 and run 12 give
		/// Model_5_12.dsb.
		/// </summary>
		public static string OutputFileName( IDomainDataSet domainDataSet, int schedulerRunID )
		{
			return GetFileName( GetProjectFileName( domainDataSet ), GetConnectionType( domainDataSet ),
				domainDataSet.Id, schedulerRunID, SCHEDULER_RESULT_EXTENSION, false );
		}

		/// <summary>
		/// Returns null instead of throwing when no reader is open, and the brokers treat that as
		/// no results.
		/// </summary>
		public SchedulerResultsFileReader OutputReader( int schedulerRunID )
		{
			if ( Readers.ContainsKey( schedulerRunID ) )
			{
				return Readers[ schedulerRunID ];
			}
			return null;
		}

		#endregion

		#region InheritedMethods
		/// <summary>
		/// Maps each scheduler result record type name to its broker, each built over this
		/// connection; unknown names throw.
		/// </summary>
		override protected IResultRecordDataBroker NewResultRecordDataBroker( string resultRecordTypeName )
		{
			if ( resultRecordTypeName.Equals( "SchedulerRunResults" ) )
			{
				return new SchedulerRunResultsDataBroker( this );
			}
			else if ( resultRecordTypeName.Equals( "SchedulerPumpDecisionResults" ) )
			{
				return new SchedulerPumpDecisionResultsDataBroker( this );
			}
			else if ( resultRecordTypeName.Equals( "SchedulerPumpStationDecisionResults" ) )
			{
				return new SchedulerPumpStationDecisionResultsDataBroker( this );
			}
			else if ( resultRecordTypeName.Equals( "SchedulerConstraintResults" ) )
			{
				return new SchedulerConstraintResultsDataBroker( this );
			}
			else if ( resultRecordTypeName.Equals( "SchedulerObjectiveElementResults" ) )
			{
				return new SchedulerObjectiveElementResultsDataBroker( this );
			}
			else
			{
				throw new Exception( "SchedulerResultDataConnection::NewResultRecordDataBroker()."
					+ " Unknown resultRecordTypeName." );
			}
		}

		override protected IResultRecordDataBroker NewStandardResultRecordDataBroker()
		{
			return new SchedulerStandardResultRecordDataBroker( this );
		}
		#endregion InheritedMethods

		#region PrivateConstants
        private const string SCHEDULER_RESULT_EXTENSION = "dsb";
		/// <summary>
		/// SHORT_BYTE_SIZE is the number of bits that hold the solution index, and
		/// MAX_BITS_BEFORE_SIGN_BIT is the exclusive upper bit bound of the collection index in
		/// coded values.
		/// </summary>
		private const int    SHORT_BYTE_SIZE            = 8;
		private const int    MAX_BITS_BEFORE_SIGN_BIT   = 31;
		#endregion PrivateConstants

		#region PrivateMethods

		/// <summary>
		/// With withWildCard set, "*" follows the extension, so the pattern matches every results
		/// file of that run.
		/// </summary>
		private static string OutputFileName( IDomainDataSet domainDataSet, int schedulerRunID, bool withWildCard )
		{
			return GetFileName( GetProjectFileName( domainDataSet ), GetConnectionType( domainDataSet ),
				domainDataSet.Id, schedulerRunID, SCHEDULER_RESULT_EXTENSION, withWildCard );
		}

		private static string GetFileName( string databasePathAndFileName, ConnectionType connType, int domainDataSetID,
			int designerRunID, string extension, bool withWildCard )
		{
			databasePathAndFileName = GetDatabasePathWithNoExtension( databasePathAndFileName, connType );
			if ( withWildCard )
			{
				return String.Format( CultureInfo.InvariantCulture, "{0}_{1}_{2}.{3}*",
					databasePathAndFileName, domainDataSetID, designerRunID, extension );
			}
			else
			{
				return String.Format( CultureInfo.InvariantCulture, "{0}_{1}_{2}.{3}",
					databasePathAndFileName, domainDataSetID, designerRunID, extension );
			}

		}

		private static string GetProjectFileName( IDomainDataSet domainDataSet )
		{
			return (string)( ( (IDataSourceConnection)domainDataSet.DomainDataSetManager.DataSource ).GetConnectionProperty( ConnectionProperty.FileName ) );
		}

		private static ConnectionType GetConnectionType( IDomainDataSet domainDataSet )
		{
			return (ConnectionType)( ( (IDataSourceConnection)domainDataSet.DomainDataSetManager.DataSource ).GetConnectionProperty( ConnectionProperty.ExtendedProperties ) );
		}

		/// <summary>
		/// Only ConnectionType.Database connections have their database extension stripped; other
		/// file names pass through unchanged.
		/// </summary>
		private static string GetDatabasePathWithNoExtension( string databasePathAndFileName, ConnectionType connType )
		{
			if ( connType != ConnectionType.Database )
			{
				return databasePathAndFileName;
			}

			return ConnectionPropertyHelper.GetFileNameWithNoDatabaseExtension( databasePathAndFileName, connType );
		}

		/// <summary>
		/// Validation uses a separate reader that is not stored in Readers and is closed in finally
		/// once the magic numbers are read. Both the header and the footer must hold the expected
		/// magic number, and any exception while reading them counts as invalid.
		/// </summary>
		private bool ValidResultsFileExists( String resultFileName )
		{
			if ( !File.Exists( resultFileName ) )
			{
				return false;
			}
			SchedulerResultsFileReader reader = new SchedulerResultsFileReader( resultFileName );
			if ( !reader.Open() )
			{
				return false;
			}
			try
			{
				//check if the magic number of the header is the expected value
				if ( reader.HeaderSection.GetMagicNumber() != 47234787 )
				{
					return false;
				}
				//check if the magic number of the footer is the expected value
				if ( reader.FooterSection.GetMagicNumber() != 47234787 )
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			finally
			{
				reader.Close();
			}
			
			return true;
		}
		#endregion PrivateMethods

		#region Properties
		/// <summary>
		/// Created on first use, so callers never see a null dictionary.
		/// </summary>
		private Dictionary<int,SchedulerResultsFileReader> Readers
		{
			get
			{
				if ( m_readers == null )
				{
					m_readers = new Dictionary<int,SchedulerResultsFileReader>();
				}
				return m_readers;
			}
		}
		#endregion Properties

		#region DataMembers
		Dictionary<int,SchedulerResultsFileReader> m_readers = null;
		#endregion DataMembers
	}
}
