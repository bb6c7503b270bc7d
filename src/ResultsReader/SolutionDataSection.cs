/*
 * Parses one ranked solution from a BinaryReader: a fixed block of totals and the hydraulic time
 * count, then its lists. ReadList reads each list's own Int32 count and calls the given factory
 * that many times. The factories for the pressure, velocity and tank level lists capture the
 * hydraulic time count, so every time series in one solution has the same length. The order of the
 * ReadList calls is the file layout, and each list is exposed through a getter once construction
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader
{
    /// <summary>
    /// One ranked solution: its totals, then twelve lists, each prefixed by its count, in the
    /// header's order with the tank level list before the tank final level list.
    /// </summary>
    public class SolutionDataSection
    {
        #region Constructors

        internal SolutionDataSection(BinaryReader reader)
        {
            // The fixed part is 44 bytes: two Int32 values and four doubles. The hydraulic time
            // count comes last because the lists that follow depend on it.
            m_solutionIndex = reader.ReadInt32();
            m_totalPrimaryFitness = reader.ReadDouble();
            m_totalViolation = reader.ReadDouble();
            m_totalEnergy = reader.ReadDouble();
            m_totalEnergyCost = reader.ReadDouble();
            // A value of 0 gives every constraint time series in this solution zero length.
            m_numberOfHydraulicTimes = reader.ReadInt32();

            // The lambdas below capture this local, and each time series section is built with
            // this same length.
            int numberOfHydraulicTimes = m_numberOfHydraulicTimes;
            // Each factory runs only inside ReadList, after that list's count has been read, so
            // the reader sits on the next entry every time the factory is called.
            m_pressureConstraintDataSections = ReadList(reader, () => new PressureConstraintDataSection(reader, numberOfHydraulicTimes));
            m_velocityConstraintDataSections = ReadList(reader, () => new VelocityConstraintDataSection(reader, numberOfHydraulicTimes));
            m_pumpConstraintDataSections = ReadList(reader, () => new PumpConstraintDataSection(reader));
            m_tankConstraintDataSections = ReadList(reader, () => new TankConstraintDataSection(reader, numberOfHydraulicTimes));
            m_tankFinalLevelConstraintDataSections = ReadList(reader, () => new TankFinalLevelConstraintDataSection(reader));
            // The fixed and variable speed station lists share one entry type and differ only by
            // their position in the stream. The same holds for the two pump decision lists and for
            // the pump and pump battery objective lists.
            m_fixedSpeedPumpGroupDecisionDataSections = ReadList(reader, () => new PumpGroupDecisionDataSection(reader));
            m_variableSpeedPumpGroupDecisionDataSections = ReadList(reader, () => new PumpGroupDecisionDataSection(reader));
            m_fixedSpeedPumpDecisionDataSections = ReadList(reader, () => new PumpDecisionDataSection(reader));
            m_variableSpeedPumpDecisionDataSections = ReadList(reader, () => new PumpDecisionDataSection(reader));
            m_pumpObjectiveDataSections = ReadList(reader, () => new PumpObjectiveDataSection(reader));
            m_pumpBatteryObjectiveDataSections = ReadList(reader, () => new PumpObjectiveDataSection(reader));
            m_tankObjectiveDataSections = ReadList(reader, () => new TankObjectiveDataSection(reader));
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Reads an Int32 count, then calls readSection that many times and keeps the results in
        /// read order. A count of 0 or below gives an empty list without calling readSection. For a
        /// count of 2 pump constraint entries, it reads 4 bytes and then two entries.
        /// </summary>
        private static List<T> ReadList<T>(BinaryReader reader, Func<T> readSection)
        {
            int count = reader.ReadInt32();
            List<T> sections = new List<T>();
            for (int i = 0; i < count; i++)
            {
                sections.Add(readSection());
            }
            return sections;
        }

        #endregion Private Methods

        #region Properties

        /// <summary>
        /// The solution's rank, from 0 for the best.
        /// </summary>
        public int SolutionIndex
        {
            get { return m_solutionIndex; }
        }

        /// <summary>
        /// Total energy cost plus every penalty; lower is better.
        /// </summary>
        public double TotalPrimaryFitness
        {
            get { return m_totalPrimaryFitness; }
        }

        public double TotalViolation
        {
            get { return m_totalViolation; }
        }

        public double TotalEnergy
        {
            get { return m_totalEnergy; }
        }

        public double TotalEnergyCost
        {
            get { return m_totalEnergyCost; }
        }

        /// <summary>
        /// The control times and the end of the study: the length of every constraint time series.
        /// </summary>
        public int NumberOfHydraulicTimes
        {
            get { return m_numberOfHydraulicTimes; }
        }

        public List<PressureConstraintDataSection> PressureConstraintDataSections
        {
            get { return m_pressureConstraintDataSections; }
        }

        public List<VelocityConstraintDataSection> VelocityConstraintDataSections
        {
            get { return m_velocityConstraintDataSections; }
        }

        public List<PumpConstraintDataSection> PumpConstraintDataSections
        {
            get { return m_pumpConstraintDataSections; }
        }

        public List<TankConstraintDataSection> TankConstraintDataSections
        {
            get { return m_tankConstraintDataSections; }
        }

        public List<TankFinalLevelConstraintDataSection> TankFinalLevelConstraintDataSections
        {
            get { return m_tankFinalLevelConstraintDataSections; }
        }

        public List<PumpGroupDecisionDataSection> FixedSpeedPumpGroupDecisionDataSections
        {
            get { return m_fixedSpeedPumpGroupDecisionDataSections; }
        }

        public List<PumpGroupDecisionDataSection> VariableSpeedPumpGroupDecisionDataSections
        {
            get { return m_variableSpeedPumpGroupDecisionDataSections; }
        }

        public List<PumpDecisionDataSection> FixedSpeedPumpDecisionDataSections
        {
            get { return m_fixedSpeedPumpDecisionDataSections; }
        }

        public List<PumpDecisionDataSection> VariableSpeedPumpDecisionDataSections
        {
            get { return m_variableSpeedPumpDecisionDataSections; }
        }

        public List<PumpObjectiveDataSection> PumpObjectiveDataSections
        {
            get { return m_pumpObjectiveDataSections; }
        }

        public List<PumpObjectiveDataSection> PumpBatteryObjectiveDataSections
        {
            get { return m_pumpBatteryObjectiveDataSections; }
        }

        public List<TankObjectiveDataSection> TankObjectiveDataSections
        {
            get { return m_tankObjectiveDataSections; }
        }

        #endregion Properties

        #region Fields

        private readonly int m_solutionIndex;
        private readonly double m_totalPrimaryFitness;
        private readonly double m_totalViolation;
        private readonly double m_totalEnergy;
        private readonly double m_totalEnergyCost;
        private readonly int m_numberOfHydraulicTimes;
        private readonly List<PressureConstraintDataSection> m_pressureConstraintDataSections;
        private readonly List<VelocityConstraintDataSection> m_velocityConstraintDataSections;
        private readonly List<PumpConstraintDataSection> m_pumpConstraintDataSections;
        private readonly List<TankConstraintDataSection> m_tankConstraintDataSections;
        private readonly List<TankFinalLevelConstraintDataSection> m_tankFinalLevelConstraintDataSections;
        private readonly List<PumpGroupDecisionDataSection> m_fixedSpeedPumpGroupDecisionDataSections;
        private readonly List<PumpGroupDecisionDataSection> m_variableSpeedPumpGroupDecisionDataSections;
        private readonly List<PumpDecisionDataSection> m_fixedSpeedPumpDecisionDataSections;
        private readonly List<PumpDecisionDataSection> m_variableSpeedPumpDecisionDataSections;
        private readonly List<PumpObjectiveDataSection> m_pumpObjectiveDataSections;
        private readonly List<PumpObjectiveDataSection> m_pumpBatteryObjectiveDataSections;
        private readonly List<TankObjectiveDataSection> m_tankObjectiveDataSections;

        #endregion Fields
    }
}
