// Stand-in for the optimization engine's problem definition (Syrofen.Water.Darwin.Scheduler.Engine):
// the study, its decisions and constraints, and the model values the plain optimizer needs.
using System.Collections.Generic;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public class SchedulerProblemDefinition
    {
        public int SchedulerRunID { get; set; }
        public bool IsManual { get; set; }
        /// <summary>Hours.</summary>
        public double Duration { get; set; }
        /// <summary>Hours between control times.</summary>
        public double ControlInterval { get; set; }
        /// <summary>Per kWh.</summary>
        public double EnergyPrice { get; set; }
        /// <summary>Per kW of peak power.</summary>
        public double DemandCharge { get; set; }
        public int TopSolutionCount { get; set; }
        public int Generations { get; set; }
        public List<SchedulerDecision> PumpDecisions { get; set; } = new List<SchedulerDecision>();
        public List<SchedulerDecision> PumpStationDecisions { get; set; } = new List<SchedulerDecision>();
        public List<SchedulerPressureConstraint> PressureConstraints { get; set; } = new List<SchedulerPressureConstraint>();
        public List<SchedulerVelocityConstraint> VelocityConstraints { get; set; } = new List<SchedulerVelocityConstraint>();
        public List<SchedulerPumpConstraint> PumpConstraints { get; set; } = new List<SchedulerPumpConstraint>();
        public List<SchedulerTankConstraint> TankConstraints { get; set; } = new List<SchedulerTankConstraint>();
    }

    /// <summary>
    /// A pump (1 + lag pumps units) or a pump station (its pump count units) whose identical units
    /// the optimizer switches; the rated values are per unit.
    /// </summary>
    public class SchedulerDecision
    {
        public int ElementID { get; set; }
        public int PumpDefinitionID { get; set; }
        public string Label { get; set; }
        public bool IsVariableSpeed { get; set; }
        public int UnitCount { get; set; }
        /// <summary>m3/h.</summary>
        public double RatedFlow { get; set; }
        /// <summary>kW.</summary>
        public double RatedPower { get; set; }
        /// <summary>Running units (fixed speed) or speed (variable speed), one per control time.</summary>
        public double[] ManualSettings { get; set; }
    }

    public class SchedulerPressureConstraint
    {
        public int NodeID { get; set; }
        public string Label { get; set; }
        public double Elevation { get; set; }
        public double MinimumPressure { get; set; }
        public double MaximumPressure { get; set; }
    }

    public class SchedulerVelocityConstraint
    {
        public int PipeID { get; set; }
        public string Label { get; set; }
        /// <summary>m.</summary>
        public double Diameter { get; set; }
        public double MaximumVelocity { get; set; }
    }

    public class SchedulerPumpConstraint
    {
        public int PumpID { get; set; }
        public string Label { get; set; }
        public int MaximumPumpStarts { get; set; }
    }

    public class SchedulerTankConstraint
    {
        public int TankID { get; set; }
        public string Label { get; set; }
        /// <summary>m2.</summary>
        public double Area { get; set; }
        public double BaseElevation { get; set; }
        public double InitialLevel { get; set; }
        /// <summary>m3/h.</summary>
        public double Outflow { get; set; }
        public double MinimumLevel { get; set; }
        public double MaximumLevel { get; set; }
        public double MinimumFinalLevel { get; set; }
    }

    public interface ISchedulerUIResponsiveness
    {
        void ProcessUIMessages();
    }

    public interface ISchedulerRunFeedBack
    {
    }
}
