/*
 * Shared base for the scheduler result brokers. It passes the connection and the record type name
 * to the base broker and can return an empty collection manager when the backing table isn't
 * needed. It also exposes the connection typed as SchedulerResultDataConnection.
 */
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Library;
using Syrofen.Support.Support;

using System.Data;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    public abstract class SchedulerResultRecordDataBrokerBase : ResultRecordDataBrokerBase
    {
        #region Construction

		public SchedulerResultRecordDataBrokerBase( IResultDataConnection resultDataConnection, string resultRecordTypeName ) :
			base( resultDataConnection, resultRecordTypeName )
		{
		}

		protected ICollectionFieldListManager NewEmptyCollection( IResultFieldType resultFieldType )
		{
			DataTable temp;
			return NewEmptyCollectionFieldListManager( resultFieldType,
				CollectionFieldListManagerBase.NullFilterID, out temp );
		}

		#endregion

		#region Properties
		/// <summary>
		/// The cast throws if the broker was built over any other connection type.
		/// </summary>
		protected SchedulerResultDataConnection SchedulerResultDataConnection
		{
			get
			{
				return (SchedulerResultDataConnection)ResultDataConnection;
			}
		}
		#endregion
	}
}
