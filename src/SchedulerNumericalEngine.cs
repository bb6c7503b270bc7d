using System;
using System.Collections;
using System.Collections.Generic;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.LicensingFacade;
using Syrofen.Support.User;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    /// <summary>
    /// This is the interface exposed by the Scheduler optimizer. SchedulerApplication
    /// creates a concrete implementation of the Scheduler numerical engine and provides a
    /// reference to that engine using this interface. 
    /// </summary>
    public partial interface ISchedulerNumericalEngine : INumericalEngine
    {
        /// <summary>
        /// Indicates if the current optimization can be resumed to achieve an improved result.
        /// </summary>
        bool CanResume { get; }

        /// <summary>
        /// Sets the Scheduler product and maintenance expiration dates.
        /// </summary>
        /// <param name="license">The Scheduler license.</param>
        void SetSchedulerLicensingInfo(License license);

        /// <summary>
        /// Sets the Scheduler product and maintenance expiration dates.
        /// </summary>
        /// <param name="license">The Water Domain license.</param>
        void SetWaterLicensingInfo(License license);


        /// <summary>
        /// Starts a genetic algorithm optimization of the pump schedule solution for the given
        /// active Scheduler project file.
        /// </summary>
        void StartOptimization();

        /// <summary>
        /// Interrupts any genetic algorithm optimization that is being executed.
        /// </summary>
        void StopOptimization();

        /// <summary>
        /// Resumes a genetic algorithm optimization in an attempt to improve
        /// a result.
        /// </summary>
        void ResumeOptimization();

        /// <summary>
        /// Calculates the objective function value and constraint violation penalty
        /// for the active manual solution.
        /// </summary>
        void ManualEvaluation();
    }


    /// <summary>
    /// This is the interface exposed to the Scheduler UI.
    /// </summary>
    public interface ISchedulerUIInteraction
    {
        /// <summary>
        /// Called when the the Scheduler application is closed.
        /// </summary>
        void OnSchedulerApplicationClosed();

        /// <summary>
        /// Sets the optimizer's feedback interfaces.
        /// </summary>
        /// <param name="optimizationFeedBack">Provides the current best feasible solution and/or the current main iteration statistics at regular intervals for the optimization.</param>
        /// <param name="messyOptimizationFeedBack">Provides additional statistics that are going to be less stable during the optimization whose volatility would create distracting and misleading noise if presented via the <see cref="IOptimizationFeedBack"/> interface.</param>
        /// <param name="fitnessEvaluationFeedBack">Provides the user a chance to abort a fitness evaluation in the middle of it evaluating the current penalty function weight settings.</param>
        /// <param name="schedulerRunFeedBack">Provides Scheduler with the run id for the solutions in <see cref="IOptimizationFeedBack"/>, an indication of 
        /// which feedback methods the Scheduler UI is currently interested in, and the optimizer's currently used objective function weights.</param>
        /// <param name="schedulerUIResponsiveness">Provides the UI a chance to process windows messages.</param>
        /// <param name="userWarningCallback">Allows the engine to report warnings to the UI.</param>
        void SetFeedbackInterfaces(
            IOptimizationFeedBack optimizationFeedBack,
            IMessyOptimizationFeedBack messyOptimizationFeedBack,
            IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
            ISchedulerRunFeedBack schedulerRunFeedBack,
            ISchedulerUIResponsiveness schedulerUIResponsiveness,
            IUserWarningCallback userWarningCallback);
    }

    /// <summary>
    /// Numerical engine that drives one scheduler run at a time through a SchedulerEngineAdapter.
    /// It keeps the adapter alive after a run so the same run can later be resumed, and it holds
    /// the UI feedback interfaces and licenses that are handed to each new adapter.
    /// </summary>
    public class SchedulerNumericalEngine : NumericalEngineBase, ISchedulerNumericalEngine,
        ISchedulerUIInteraction, IEngineUseNotificationCallBack
    {
        /// <summary>
        /// Both licenses start as null and stay null until the Set...LicensingInfo methods are
        /// called. A run started before that passes null licenses to the adapter.
        /// </summary>
        public SchedulerNumericalEngine(IDomainDataSet domainDataSet, string numericalEngineTypeName)
               : base(domainDataSet, numericalEngineTypeName)
        {
            m_schedulerLicense = null;
            m_waterLicense = null;
        }

        #region IEngineUseNotificationCallBack Members

        /// <summary>
        /// Any use of the pressure engine clears the resumable run. After that, RunAbleToBeResumed
        /// returns null. The adapter itself is kept, but CanResume reports false from then on.
        /// </summary>
        public void OnPressureEngineUse()
        {
            // m_runAbleToBeResumed is static, so clearing it here affects every instance of this
            // engine.
            m_runAbleToBeResumed = null;
        }

        #endregion IEngineUseNotificationCallBack Members

        #region ISchedulerUIInteraction Implementation

        public void SetSchedulerLicensingInfo(License license)
        {
            m_schedulerLicense = license;
        }

        public void SetWaterLicensingInfo(License license)
        {
            m_waterLicense = license;
        }

        /// <summary>
        /// Only stores the references. They are read when RunSchedulerRun builds a new adapter, so
        /// a change made here does not reach an adapter that was already loaded.
        /// </summary>
        public void SetFeedbackInterfaces(
            IOptimizationFeedBack optimizationFeedBack,
            IMessyOptimizationFeedBack messyOptimizationFeedBack,
            IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
            ISchedulerRunFeedBack schedulerRunFeedBack,
            ISchedulerUIResponsiveness schedulerUIResponsiveness,
            IUserWarningCallback userWarningCallback)
        {
            m_optimizationFeedBack = optimizationFeedBack;
            m_messyOptimizationFeedBack = messyOptimizationFeedBack;
            m_fitnessEvaluationFeedBack = fitnessEvaluationFeedBack;
            m_schedulerRunFeedBack = schedulerRunFeedBack;
            m_schedulerUIResponsiveness = schedulerUIResponsiveness;
            m_userWarningCallback = userWarningCallback;
        }

        /// <summary>
        /// Drops every UI callback before disposing the adapter, so later runs get null feedback
        /// interfaces unless SetFeedbackInterfaces is called again.
        /// </summary>
        public void OnSchedulerApplicationClosed()
        {
            m_optimizationFeedBack = null;
            m_messyOptimizationFeedBack = null;
            m_fitnessEvaluationFeedBack = null;
            m_schedulerRunFeedBack = null;
            m_schedulerUIResponsiveness = null;
            m_userWarningCallback = null;

            DisposeSchedulerEngine();
        }

        #endregion ISchedulerUIInteraction Implementation

        #region ISchedulerNumericalEngine Implementation

        /// <summary>
        /// Optimizations start only through Run() with a run element. This entry point always
        /// throws.
        /// </summary>
        public void StartOptimization()
        {
            throw new NotSupportedException("Cannot start an optimization using this method. Instead call Run(), passing in an optimized run element.");
        }

        public void StopOptimization()
        {
            // Does nothing when no run has created an adapter yet.
            if (this.SchedulerEngineAdapter != null)
            {
                this.SchedulerEngineAdapter.StopOptimization();
            }
        }

        public void ResumeOptimization()
        {
            ResumeSchedulerRun();
        }

        public bool CanResume
        {
            get
            {
                // False until a run has created an adapter and while no run is resumable. After
                // that, the adapter decides.
                return this.SchedulerEngineAdapter != null && RunAbleToBeResumed != null && this.SchedulerEngineAdapter.CanResume;
            }
        }

        /// <summary>
        /// Manual evaluations also go only through Run(). This entry point always throws.
        /// </summary>
        public void ManualEvaluation()
        {
            throw new NotSupportedException("Cannot start a manual evaluation using this method. Instead call Run(), passing in a manual run element.");
        }

        #endregion ISchedulerNumericalEngine Implementation

        /// <summary>
        /// Handles exactly one scheduler run. An empty collection or one with more than one element
        /// returns silently, without raising the calculation started or finished events.
        /// </summary>
        protected override void RunImpl(ModelingElementCollection schedulerRuns)
        {
            if (schedulerRuns.Count == 0)
            {
                return;
            }

            if (schedulerRuns.Count >  1)
            {
                return;
            }

            // The started event is raised only after the count check, so every started event here
            // is paired with the finished event in the outer finally block.
            base.OnCalculationStarted(EventArgs.Empty);

            INumericalEngineInput engineInput = null;
            ArrayList allExceptionNotifies = new ArrayList();
            try
            {
                engineInput = new GenericNumericalEngineInput(DomainDataSet);
                engineInput.SetErrorSource("SchedulerEngineCalcError");

                // The count checks above mean this loop runs once. Fatal errors are collected
                // instead of thrown, so the scenario and calculation finished events still fire
                // before the combined exception is raised.
                for (int i = 0; i < schedulerRuns.Count; i++)
                {
                    IModelingElement schedulerRun = schedulerRuns[i];
                    // The run's parent study decides the scenario. A missing study value fails on
                    // the int cast, not through the user notification below.
                    int schedulerStudyId = (int)engineInput.GetSupportElementValue("SchedulerRun", "SchedulerRun_ParentStudyID", schedulerRun.Id);

                    // Validate the scenario to engine configuration
                    //
                    bool bValidEngineScenario = false;
                    int engineScenarioId = 0;
                    // A null value or an id that is not a valid scenario both produce the same
                    // "scenario not found" notification for the study.
                    object findScenario = engineInput.GetSupportElementValue("SchedulerStudy", "SchedulerStudy_SchedulerScenario", schedulerStudyId);
                    if (findScenario != null)
                    {
                        engineScenarioId = (int)findScenario;
                        if (engineInput.IsValidElementID(ModelingElementType.Scenario, engineScenarioId))
                        {
                            bValidEngineScenario = true;
                        }
                    }
                    if (!bValidEngineScenario)
                    {
                        // This is thrown before the inner try block, so it skips the notification
                        // collection. It leaves through the outer finally block with the
                        // calculation finished event but no scenario finished event.
                        throw new EngineFatalErrorException(
                             engineInput.CreateErrorUserNotification(schedulerStudyId, MessageKeys.SchedulerStudy_MessageKeys_SchedulerStudyScenarioNotFound,
                                                                                                               (int)MessageKeys.SchedulerStudy_MessageKeys_SchedulerStudyScenarioNotFound));
                    }

                    // The scenario must be active before the adapter reads the model through
                    // engineInput.
                    engineInput.SetActiveScenario(engineScenarioId);

                    base.OnScenarioCalculationStarted(EventArgs.Empty);

                    try
                    {
                        RunSchedulerRun(engineInput, schedulerRun, engineScenarioId);
                    }
                    catch (EngineFatalErrorException exception)
                    {
                        ArrayList notifies = new ArrayList();
                        // GetUpperBound(0) is inclusive, which is why the loop uses <=. For three
                        // notifications, it reads indexes 0 to 2.
                        for (int j = 0; j <= exception.UserNotifications.GetUpperBound(0); j++)
                        {
                            notifies.Add(exception.UserNotifications[j]);
                        }
                        allExceptionNotifies.AddRange(notifies);
                    }
                    finally
                    {
                        base.OnScenarioCalculationFinished(EventArgs.Empty);
                    }
                }
            }
            finally
            {
                // engineInput is disposed here even though the adapter kept it during
                // LoadProblemDefinition. Resume creates its own fresh input for this reason.
                engineInput.Dispose();
                engineInput = null;

                base.OnCalculationFinished(EventArgs.Empty);
            }

            // Notifications are rethrown together only after every finished event has fired.
            if (allExceptionNotifies.Count > 0)
            {
                throw new EngineFatalErrorException((IUserNotification[])allExceptionNotifies.ToArray(typeof(IUserNotification)));
            }
        }


        protected override IResultDataConnection NewResultDataConnection()
        {
            return new SchedulerResultDataConnection(this.DomainDataSet, this);
        }

        /// <summary>
        /// Replaces any previous adapter. Disposing it also clears the resumable run, so only the
        /// run started here can become resumable.
        /// </summary>
        private void RunSchedulerRun(INumericalEngineInput engineInput, IModelingElement schedulerRun, int scenarioId)
        {
            DisposeSchedulerEngine();

            m_schedulerEngineAdapter = new SchedulerEngineAdapter(this);

            try
            {
                this.SchedulerEngineAdapter.SetWaterLicensingInfo(WaterLicense);
                this.SchedulerEngineAdapter.SetSchedulerLicensingInfo(SchedulerLicense);
                string outputFileName = SchedulerResultDataConnection.OutputFileName(DomainDataSet, schedulerRun.Id);
                this.SchedulerEngineAdapter.LoadProblemDefinition(
                    DomainDataSet,
                    engineInput,
                    OptimizationFeedBack,
                    MessyOptimizationFeedBack,
                    FitnessEvaluationFeedBack,
                    SchedulerRunFeedBack,
                    SchedulerUIResponsiveness,
                    UserWarningCallback,
                    outputFileName, schedulerRun.Id, scenarioId);
            }
            catch(Exception)
            {
                DisposeSchedulerEngine();
                throw;
            }

            // This is outside the try block, so failures during the optimization are not disposed
            // here. They propagate to RunImpl's handlers.
            this.SchedulerEngineAdapter.StartOptimization();

            // A run is recorded for ResumeSchedulerRun only when the adapter reports that it can
            // resume.
            if (this.SchedulerEngineAdapter.CanResume)
            {
                m_runAbleToBeResumed = schedulerRun;
            }
        }

        /// <summary>
        /// Resumes the current adapter's optimization against a freshly read scenario, and mirrors
        /// RunImpl's event and notification handling.
        /// </summary>
        private void ResumeSchedulerRun()
        {
            // Returns without raising any events when no run can be resumed.
            if (!CanResume)
            {
                return;
            }

            base.OnCalculationStarted(EventArgs.Empty);
            base.OnScenarioCalculationStarted(EventArgs.Empty);

            ArrayList allExceptionNotifies = new ArrayList();
            INumericalEngineInput engineInput = null;

            try
            {
                engineInput = new GenericNumericalEngineInput(DomainDataSet);
                engineInput.SetErrorSource("SchedulerEngineCalcError");

                int schedulerStudyId = (int)engineInput.GetSupportElementValue("SchedulerRun", "SchedulerRun_ParentStudyID", RunAbleToBeResumed.Id);

                // Validate the scenario to engine configuration
                //
                bool bValidEngineScenario = false;
                int engineScenarioId = 0;
                object findScenario = engineInput.GetSupportElementValue("SchedulerStudy", "SchedulerStudy_SchedulerScenario", schedulerStudyId);
                if (findScenario != null)
                {
                    engineScenarioId = (int)findScenario;
                    if (engineInput.IsValidElementID(ModelingElementType.Scenario, engineScenarioId))
                    {
                        bValidEngineScenario = true;
                    }
                }
                if (!bValidEngineScenario)
                {
                    throw new EngineFatalErrorException(
                         engineInput.CreateErrorUserNotification(schedulerStudyId, MessageKeys.SchedulerStudy_MessageKeys_SchedulerStudyScenarioNotFound,
                                                                                                           (int)MessageKeys.SchedulerStudy_MessageKeys_SchedulerStudyScenarioNotFound));
                }

                engineInput.SetActiveScenario(engineScenarioId);

                // The existing problem definition is refreshed from the new engineInput before
                // resuming, because the earlier input was disposed at the end of RunImpl.
                this.SchedulerEngineAdapter.UpdateProblemDefinition(this.SchedulerEngineAdapter.SchedulerProblemDefinition, engineInput, RunAbleToBeResumed.Id);

                this.SchedulerEngineAdapter.ResumeOptimization();
            }
            catch (EngineFatalErrorException exception)
            {
                ArrayList notifies = new ArrayList();
                for (int i = 0; i <= exception.UserNotifications.GetUpperBound(0); i++)
                {
                    notifies.Add(exception.UserNotifications[i]);
                }
                allExceptionNotifies.AddRange(notifies);
            }
            finally
            {
                // When the constructor on the line after "try" throws, engineInput is still null
                // at this point.
                engineInput.Dispose();
                engineInput = null;

                base.OnScenarioCalculationFinished(EventArgs.Empty);
                base.OnCalculationFinished(EventArgs.Empty);
            }

            if (allExceptionNotifies.Count > 0)
            {
                throw new EngineFatalErrorException((IUserNotification[])allExceptionNotifies.ToArray(typeof(IUserNotification)));
            }
        }

        /// <summary>
        /// The adapter reference is not cleared after Dispose, so CanResume and StopOptimization
        /// still reach the disposed adapter.
        /// </summary>
        private void DisposeSchedulerEngine()
        {
            if (this.SchedulerEngineAdapter != null)
            {
                this.SchedulerEngineAdapter.Dispose();
                m_runAbleToBeResumed = null;
            }
        }


        /// <summary>
        /// This is static, so all engine instances share one resumable run.
        /// </summary>
        public static IModelingElement RunAbleToBeResumed
        {
            get { return m_runAbleToBeResumed; }
        }

        private License SchedulerLicense
        {
            get { return m_schedulerLicense; }
        }

        private License WaterLicense
        {
            get { return m_waterLicense; }
        }

        private IOptimizationFeedBack OptimizationFeedBack
        {
            get { return m_optimizationFeedBack; }
        }

        private IMessyOptimizationFeedBack MessyOptimizationFeedBack
        {
            get { return m_messyOptimizationFeedBack; }
        }

        private IFitnessEvaluationFeedBack FitnessEvaluationFeedBack
        {
            get { return m_fitnessEvaluationFeedBack; }
        }

        private ISchedulerRunFeedBack SchedulerRunFeedBack
        {
            get { return m_schedulerRunFeedBack; }
        }

        private ISchedulerUIResponsiveness SchedulerUIResponsiveness
        {
            get { return m_schedulerUIResponsiveness; }
        }

        private IUserWarningCallback UserWarningCallback
        {
            get { return m_userWarningCallback; }
        }

        private SchedulerEngineAdapter SchedulerEngineAdapter
        {
            get { return m_schedulerEngineAdapter; }
        }


        private License m_schedulerLicense;
        private License m_waterLicense;

        private IOptimizationFeedBack m_optimizationFeedBack;
        private IMessyOptimizationFeedBack m_messyOptimizationFeedBack;
        private IFitnessEvaluationFeedBack m_fitnessEvaluationFeedBack;
        private ISchedulerRunFeedBack m_schedulerRunFeedBack;
        private ISchedulerUIResponsiveness m_schedulerUIResponsiveness;
        private IUserWarningCallback m_userWarningCallback;

        private SchedulerEngineAdapter m_schedulerEngineAdapter;
        /// <summary>
        /// This is shared across instances. See OnPressureEngineUse and DisposeSchedulerEngine for
        /// when it is cleared.
        /// </summary>
        private static IModelingElement m_runAbleToBeResumed;
    }
}
