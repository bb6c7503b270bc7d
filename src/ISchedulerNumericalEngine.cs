using Syrofen.Support.Library;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.LicensingFacade;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    /// <summary>
    /// The Scheduler calculation engine API used by the application: licence setup, feedback wiring
    /// and shutdown notice.
    /// </summary>
    public partial interface ISchedulerNumericalEngine
    {
        /// <summary>
        /// Set the interface through which the engine can provide feedback
        /// about calculation progress or requests additional information.
        /// </summary>
        /// <param name="optimizationFeedBack">
        /// The interface that will recieve feedback from the optimization
        /// engine.
        /// </param>
        /// <param name="messyOptimizationFeedBack">
        /// The interface that will recieve feedback from the optimization
        /// engine.
        /// </param>
        /// <param name="fitnessEvaluationFeedBack">
        /// The interface that will recieve feedback from the fitness evaluation
        /// engine.
        /// </param>
        /// <param name="schedulerRunFeedBack">
        /// The interface to which the engine can provide scheduler run feed back requests.
        /// </param>
        /// <param name="schedulerUIResponsiveness">
        /// The interface to which the engine can provide UI responsiveness requests.
        /// </param>
        /// <param name="userWarningCallback">
        /// The interface to which the engine can provide UI warnings and requests.
        /// </param>
		void SetFeedbackInterfaces(IOptimizationFeedBack optimizationFeedBack,
            IMessyOptimizationFeedBack messyOptimizationFeedBack,
            IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
            ISchedulerRunFeedBack schedulerRunFeedBack,
            ISchedulerUIResponsiveness schedulerUIResponsiveness,
            IUserWarningCallback userWarningCallback );

        /// <summary>
        /// Called when the Scheduler application closes.
        /// </summary>
        void OnSchedulerApplicationClosed();

    }
}
