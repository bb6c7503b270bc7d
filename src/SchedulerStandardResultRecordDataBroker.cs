using System.Collections;
using Syrofen.Domain;
using Syrofen.Support.Support;
using Syrofen.Domain.ModelingObjects;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    /// <summary>
    /// Passes every request straight to the standard base broker without changing it.
    /// </summary>
    internal class SchedulerStandardResultRecordDataBroker : StandardResultRecordDataBrokerBase
	{
        public SchedulerStandardResultRecordDataBroker(IResultDataConnection resultDataConnection)
            : base(resultDataConnection)
		{
		}

        /// <summary>
        /// Returns the dictionary of results with domainElementId as the key
        /// and results value as a value.
        /// </summary>
        /// <param name="domainElementTypeIDs">
        /// Collection of <see cref="HmIDCollection"/> for which results values are
        /// required
        /// </param>
        /// <param name="scenarioID">
        /// The scenario for which the results are required.
        /// </param>
        /// <param name="fieldTypeName">
        /// The name of the domain field type for which the result fields are required. This
        /// will allow broker to locate the needed result record stream objects.
        /// </param>
        /// <param name="timeStep">
        /// The time step for which the results are required.
        /// </param>
        /// <returns>
        /// The dictionary of result values, as returned by the base broker.
        /// </returns>
		public override IDictionary GetValues( HmIDCollection domainElementTypeIDs,
			int scenarioID, string fieldTypeName, int timeStep )
		{
			return base.GetValues( domainElementTypeIDs, scenarioID, fieldTypeName, timeStep );
		}
    }
}
