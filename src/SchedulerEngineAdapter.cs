/*
 * Turns a scheduler run stored in the data set into a SchedulerProblemDefinition and wraps the
 * SchedulerOptimizer built from it. LoadProblemDefinition must come first: it keeps the data set
 * that ChildIDs searches, fills a new definition through UpdateProblemDefinition, and only then
 * creates the optimizer with the licences set beforehand. Start, stop and resume go to that
 * optimizer, and Dispose drops it. Every value is read through the engine input under a field name
 * built from an element type name and a suffix, and is then converted with Convert, so an unset
 * (null) value becomes 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.LicensingFacade;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    /// <summary>
    /// Joins SchedulerNumericalEngine to the optimizer: it builds the problem definition from the
    /// run's study and the model, creates the optimizer with it, and hands start, stop and resume on
    /// to that optimizer. The licences are kept and handed on unchecked.
    /// </summary>
    public class SchedulerEngineAdapter
    {
        public SchedulerEngineAdapter(SchedulerNumericalEngine schedulerNumericalEngine)
        {
        }

        #region Public Methods

        /// <summary>
        /// Only an optimizer created by a later LoadProblemDefinition gets this licence; one that
        /// already exists keeps the licence it was given.
        /// </summary>
        public void SetWaterLicensingInfo(License license)
        {
            m_waterLicense = license;
        }

        /// <summary>
        /// As with the water licence, this must be set before LoadProblemDefinition for the new
        /// optimizer to receive it.
        /// </summary>
        public void SetSchedulerLicensingInfo(License license)
        {
            m_schedulerLicense = license;
        }

        /// <summary>
        /// Makes a new problem definition for the run and creates the optimizer with it. Nothing
        /// runs until StartOptimization.
        /// </summary>
        public void LoadProblemDefinition(IDomainDataSet domainDataSet, INumericalEngineInput engineInput,
            IOptimizationFeedBack optimizationFeedBack, IMessyOptimizationFeedBack messyOptimizationFeedBack,
            IFitnessEvaluationFeedBack fitnessEvaluationFeedBack, ISchedulerRunFeedBack schedulerRunFeedBack,
            ISchedulerUIResponsiveness schedulerUIResponsiveness, IUserWarningCallback userWarningCallback,
            string outputFileName, int schedulerRunID, int scenarioID)
        {
            // This must be assigned before the definition is filled, because ChildIDs lists
            // element ids through this data set and would dereference null on a first load without
            // it.
            m_domainDataSet = domainDataSet;
            // Each load makes a fresh definition, so a definition a caller took earlier from
            // SchedulerProblemDefinition is not refilled by a later load.
            m_schedulerProblemDefinition = new SchedulerProblemDefinition();
            UpdateProblemDefinition(SchedulerProblemDefinition, engineInput, schedulerRunID);
            // The optimizer takes the definition object and whatever licences the fields hold at
            // this moment; engineInput is not kept after this call.
            m_schedulerOptimizer = new SchedulerOptimizer(SchedulerProblemDefinition, optimizationFeedBack,
                messyOptimizationFeedBack, fitnessEvaluationFeedBack, schedulerRunFeedBack, schedulerUIResponsiveness,
                userWarningCallback, outputFileName, SchedulerLicense, WaterLicense);
        }

        /// <summary>
        /// Fills the definition anew from the run's study, the study's decisions and constraints
        /// (in id order), and the model elements they name, all read through engineInput.
        /// </summary>
        public void UpdateProblemDefinition(SchedulerProblemDefinition definition, INumericalEngineInput engineInput, int schedulerRunID)
        {
            // Every study field and every child list below is keyed by this id. For example, the
            // run's field "SchedulerRun_ParentStudyID" gives the study id, and
            // "SchedulerStudy_Duration" is then read for that study.
            int studyID = Convert.ToInt32(SupportValue(engineInput, "SchedulerRun", "ParentStudyID", schedulerRunID));
            definition.SchedulerRunID = schedulerRunID;
            // Convert.ToBoolean of a null value gives false, so a run with no IsManual value is
            // treated as not manual.
            definition.IsManual = Convert.ToBoolean(SupportValue(engineInput, "SchedulerRun", "IsManual", schedulerRunID));
            definition.Duration = Number(SupportValue(engineInput, "SchedulerStudy", "Duration", studyID));
            definition.ControlInterval = Number(SupportValue(engineInput, "SchedulerStudy", "ControlInterval", studyID));
            definition.EnergyPrice = Number(SupportValue(engineInput, "SchedulerStudy", "EnergyPrice", studyID));
            definition.DemandCharge = Number(SupportValue(engineInput, "SchedulerStudy", "DemandCharge", studyID));
            // Convert.ToInt32 of a null value gives 0, so an unset TopSolutionCount or Generations
            // becomes 0.
            definition.TopSolutionCount = Convert.ToInt32(SupportValue(engineInput, "SchedulerStudy", "TopSolutionCount", studyID));
            definition.Generations = Convert.ToInt32(SupportValue(engineInput, "SchedulerStudy", "Generations", studyID));

            // One decision is made per SchedulerPumpDecision child of the study, in the order
            // ChildIDs returns the ids.
            definition.PumpDecisions = ChildIDs(engineInput, "SchedulerPumpDecision", studyID).Select(id =>
            {
                // Fields of the decision record are read with its own id; pump model fields,
                // including the label, are read with this pumpID.
                int pumpID = Convert.ToInt32(SupportValue(engineInput, "SchedulerPumpDecision", "PumpID", id));
                // UnitCount counts the pump itself plus its lag pumps: a LagPumpCount of 2 gives
                // 3, and an unset one gives 1. ManualSettings stays null unless the stored value
                // is a double[], because as gives null for any other type.
                return new SchedulerDecision
                {
                    ElementID = pumpID,
                    Label = Label(engineInput, "Pump", pumpID),
                    IsVariableSpeed = Convert.ToBoolean(SupportValue(engineInput, "SchedulerPumpDecision", "IsVariableSpeed", id)),
                    UnitCount = 1 + Convert.ToInt32(ModelValue(engineInput, "Pump", "LagPumpCount", pumpID)),
                    RatedFlow = Number(ModelValue(engineInput, "Pump", "RatedFlow", pumpID)),
                    RatedPower = Number(ModelValue(engineInput, "Pump", "RatedPower", pumpID)),
                    ManualSettings = SupportValue(engineInput, "SchedulerPumpDecision", "ManualSettings", id) as double[]
                };
            }).ToList();

            definition.PumpStationDecisions = ChildIDs(engineInput, "SchedulerPumpStationDecision", studyID).Select(id =>
            {
                int pumpStationID = Convert.ToInt32(SupportValue(engineInput, "SchedulerPumpStationDecision", "PumpStationID", id));
                // Unlike a single pump, a station's UnitCount is its PumpCount as read, with
                // nothing added, and PumpDefinitionID is filled in from the station model.
                return new SchedulerDecision
                {
                    ElementID = pumpStationID,
                    PumpDefinitionID = Convert.ToInt32(ModelValue(engineInput, "PumpStation", "PumpDefinitionID", pumpStationID)),
                    Label = Label(engineInput, "PumpStation", pumpStationID),
                    IsVariableSpeed = Convert.ToBoolean(SupportValue(engineInput, "SchedulerPumpStationDecision", "IsVariableSpeed", id)),
                    UnitCount = Convert.ToInt32(ModelValue(engineInput, "PumpStation", "PumpCount", pumpStationID)),
                    RatedFlow = Number(ModelValue(engineInput, "PumpStation", "RatedFlow", pumpStationID)),
                    RatedPower = Number(ModelValue(engineInput, "PumpStation", "RatedPower", pumpStationID)),
                    ManualSettings = SupportValue(engineInput, "SchedulerPumpStationDecision", "ManualSettings", id) as double[]
                };
            }).ToList();

            definition.PressureConstraints = ChildIDs(engineInput, "SchedulerPressureConstraint", studyID).Select(id =>
            {
                int nodeID = Convert.ToInt32(SupportValue(engineInput, "SchedulerPressureConstraint", "NodeID", id));
                // Only the node's elevation and label come from the model, read as a Junction. The
                // pressure limits come from the constraint record.
                return new SchedulerPressureConstraint
                {
                    NodeID = nodeID,
                    Label = Label(engineInput, "Junction", nodeID),
                    Elevation = Number(ModelValue(engineInput, "Junction", "Elevation", nodeID)),
                    MinimumPressure = Number(SupportValue(engineInput, "SchedulerPressureConstraint", "MinimumPressure", id)),
                    MaximumPressure = Number(SupportValue(engineInput, "SchedulerPressureConstraint", "MaximumPressure", id))
                };
            }).ToList();

            definition.VelocityConstraints = ChildIDs(engineInput, "SchedulerVelocityConstraint", studyID).Select(id =>
            {
                int pipeID = Convert.ToInt32(SupportValue(engineInput, "SchedulerVelocityConstraint", "PipeID", id));
                // The pipe diameter and label come from the model. The velocity limit comes from
                // the constraint record.
                return new SchedulerVelocityConstraint
                {
                    PipeID = pipeID,
                    Label = Label(engineInput, "Pipe", pipeID),
                    Diameter = Number(ModelValue(engineInput, "Pipe", "Diameter", pipeID)),
                    MaximumVelocity = Number(SupportValue(engineInput, "SchedulerVelocityConstraint", "MaximumVelocity", id))
                };
            }).ToList();

            definition.PumpConstraints = ChildIDs(engineInput, "SchedulerPumpConstraint", studyID).Select(id =>
            {
                int pumpID = Convert.ToInt32(SupportValue(engineInput, "SchedulerPumpConstraint", "PumpID", id));
                // Only the label comes from the model. An unset MaximumPumpStarts becomes 0.
                return new SchedulerPumpConstraint
                {
                    PumpID = pumpID,
                    Label = Label(engineInput, "Pump", pumpID),
                    MaximumPumpStarts = Convert.ToInt32(SupportValue(engineInput, "SchedulerPumpConstraint", "MaximumPumpStarts", id))
                };
            }).ToList();

            definition.TankConstraints = ChildIDs(engineInput, "SchedulerTankConstraint", studyID).Select(id =>
            {
                int tankID = Convert.ToInt32(SupportValue(engineInput, "SchedulerTankConstraint", "TankID", id));
                // Four tank properties (area, base elevation, initial level and outflow) come from
                // the Tank model. The three level limits come from the constraint record.
                return new SchedulerTankConstraint
                {
                    TankID = tankID,
                    Label = Label(engineInput, "Tank", tankID),
                    Area = Number(ModelValue(engineInput, "Tank", "Area", tankID)),
                    BaseElevation = Number(ModelValue(engineInput, "Tank", "BaseElevation", tankID)),
                    InitialLevel = Number(ModelValue(engineInput, "Tank", "InitialLevel", tankID)),
                    Outflow = Number(ModelValue(engineInput, "Tank", "Outflow", tankID)),
                    MinimumLevel = Number(SupportValue(engineInput, "SchedulerTankConstraint", "MinimumLevel", id)),
                    MaximumLevel = Number(SupportValue(engineInput, "SchedulerTankConstraint", "MaximumLevel", id)),
                    MinimumFinalLevel = Number(SupportValue(engineInput, "SchedulerTankConstraint", "MinimumFinalLevel", id))
                };
            }).ToList();
        }

        /// <summary>
        /// Runs the manual evaluation or the optimization that the loaded run asks for.
        /// </summary>
        public void StartOptimization()
        {
            // This needs a prior LoadProblemDefinition and no Dispose since; otherwise
            // SchedulerOptimizer is null and this call throws a NullReferenceException.
            SchedulerOptimizer.Start();
        }

        /// <summary>
        /// Does nothing once the adapter is disposed.
        /// </summary>
        public void StopOptimization()
        {
            // This check lets a stop request made before loading or after Dispose pass silently.
            if (SchedulerOptimizer != null)
            {
                SchedulerOptimizer.Stop();
            }
        }

        public void ResumeOptimization()
        {
            // Like StartOptimization, this has no null check. CanResume can be read first to see
            // whether a resume is possible.
            SchedulerOptimizer.Resume();
        }

        /// <summary>
        /// Drops the optimizer, so the adapter can no longer resume.
        /// </summary>
        public void Dispose()
        {
            // Only the optimizer is released. The problem definition and the data set stay
            // referenced until a new load replaces them.
            m_schedulerOptimizer = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The ids of the study's children of one support element type, in id order.
        /// </summary>
        private List<int> ChildIDs(INumericalEngineInput engineInput, string elementTypeName, int studyID)
        {
            // Every element of the type is scanned, and those whose ParentStudyID equals studyID
            // are kept. A child with no ParentStudyID reads as 0, so it would match only a study
            // with id 0.
            return DomainDataSet.SupportElementManager(elementTypeName).ElementIDs()
                .Where(id => Convert.ToInt32(SupportValue(engineInput, elementTypeName, "ParentStudyID", id)) == studyID)
                .ToList();
        }

        /// <summary>
        /// Reads the field named elementTypeName_fieldSuffix of a study element.
        /// </summary>
        private static object SupportValue(INumericalEngineInput engineInput, string elementTypeName, string fieldSuffix, int id)
        {
            // For example, elementTypeName "SchedulerTankConstraint" with fieldSuffix
            // "MinimumLevel" reads the field "SchedulerTankConstraint_MinimumLevel" of element id.
            return engineInput.GetSupportElementValue(elementTypeName, elementTypeName + "_" + fieldSuffix, id);
        }

        /// <summary>
        /// Reads the field named elementTypeName_fieldSuffix of a model element.
        /// </summary>
        private static object ModelValue(INumericalEngineInput engineInput, string elementTypeName, string fieldSuffix, int id)
        {
            // This uses the same naming as SupportValue, for example ("Pipe", "Diameter") gives
            // "Pipe_Diameter", but reads through GetDomainElementValue.
            return engineInput.GetDomainElementValue(elementTypeName, elementTypeName + "_" + fieldSuffix, id);
        }

        private static string Label(INumericalEngineInput engineInput, string elementTypeName, int id)
        {
            // Labels are converted with the invariant culture, so a label stored as a number is
            // written the same way on every machine.
            return Convert.ToString(ModelValue(engineInput, elementTypeName, "Label", id), CultureInfo.InvariantCulture);
        }

        private static double Number(object value)
        {
            // Any convertible value is accepted: the int 3 gives 3.0, and the string "2.5" gives
            // 2.5 whatever the machine's culture. A null value gives 0.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        #endregion Private Methods

        #region Properties

        /// <summary>
        /// False before a run is loaded and after Dispose; otherwise the optimizer decides.
        /// </summary>
        public bool CanResume
        {
            get { return SchedulerOptimizer != null && SchedulerOptimizer.CanResume; }
        }

        /// <summary>
        /// This is null until the first LoadProblemDefinition, and it is replaced by a new object
        /// on each load.
        /// </summary>
        public SchedulerProblemDefinition SchedulerProblemDefinition
        {
            get { return m_schedulerProblemDefinition; }
        }

        private IDomainDataSet DomainDataSet
        {
            get { return m_domainDataSet; }
        }

        private SchedulerOptimizer SchedulerOptimizer
        {
            get { return m_schedulerOptimizer; }
        }

        private License SchedulerLicense
        {
            get { return m_schedulerLicense; }
        }

        private License WaterLicense
        {
            get { return m_waterLicense; }
        }

        #endregion Properties

        #region Fields

        private License m_schedulerLicense;
        private License m_waterLicense;
        /// <summary>
        /// Set by LoadProblemDefinition and read by ChildIDs.
        /// </summary>
        private IDomainDataSet m_domainDataSet;
        private SchedulerProblemDefinition m_schedulerProblemDefinition;
        /// <summary>
        /// This is null before the first load and after Dispose. Only StopOptimization and
        /// CanResume guard against that.
        /// </summary>
        private SchedulerOptimizer m_schedulerOptimizer;

        #endregion Fields
    }
}
