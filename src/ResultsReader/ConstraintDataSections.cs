/*
 * Parses the constraint entries of one solution from a BinaryReader positioned on them. Each
 * entry's base constructor reads the shared id and label first, then the derived constructor reads
 * its own fixed fields. The pressure, velocity and tank level entries end with a
 * ConstraintTimeDataSection that holds three doubles per hydraulic time. Every constructor
 * consumes exactly the bytes of its entry and leaves the reader on the next one, so the order of
 * the Read calls is the file layout: reordering or dropping one misaligns every later value.
 * Values are read once into readonly fields and exposed through getters.
 */
using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader
{
    /// <summary>
    /// The id and label that every element of a solution's lists starts with.
    /// </summary>
    public abstract class ElementDataSection
    {
        #region Constructors

        /// <summary>
        /// Runs before any derived constructor body, so the id and label are always the first bytes
        /// of an entry: an Int32, then a length-prefixed string as BinaryReader.ReadString expects.
        /// </summary>
        protected ElementDataSection(BinaryReader reader)
        {
            m_elementID = reader.ReadInt32();
            m_elementLabel = reader.ReadString();
        }

        #endregion Constructors

        #region Properties

        public string ElementLabel
        {
            get { return m_elementLabel; }
        }

        /// <summary>
        /// Protected: each subclass exposes it again under its own name, such as NodeID, LinkID or
        /// TankID.
        /// </summary>
        protected int ElementID
        {
            get { return m_elementID; }
        }

        #endregion Properties

        #region Fields

        private readonly int m_elementID;
        private readonly string m_elementLabel;

        #endregion Fields
    }

    /// <summary>
    /// A constraint's time, simulated value and violation at each hydraulic time.
    /// </summary>
    public class ConstraintTimeDataSection
    {
        #region Constructors

        /// <summary>
        /// The series is interleaved, not stored as three blocks. For 3 hydraulic times it reads 9
        /// doubles (time, value and violation for index 0, then index 1, then index 2), which is 72
        /// bytes. A count of 0 reads nothing and leaves empty arrays; a negative count makes the
        /// array allocation throw.
        /// </summary>
        internal ConstraintTimeDataSection(BinaryReader reader, int numberOfHydraulicTimes)
        {
            m_times = new double[numberOfHydraulicTimes];
            m_actualValues = new double[numberOfHydraulicTimes];
            m_violations = new double[numberOfHydraulicTimes];
            for (int i = 0; i < numberOfHydraulicTimes; i++)
            {
                m_times[i] = reader.ReadDouble();
                m_actualValues[i] = reader.ReadDouble();
                m_violations[i] = reader.ReadDouble();
            }
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The index runs from 0 to the constructor's count minus one, and any other index throws
        /// IndexOutOfRangeException. The same index reads the same time step in all three getters.
        /// </summary>
        public double TimeAt(int index)
        {
            return m_times[index];
        }

        public double ActualValueAt(int index)
        {
            return m_actualValues[index];
        }

        public double ViolationAt(int index)
        {
            return m_violations[index];
        }

        #endregion Public Methods

        #region Fields

        private readonly double[] m_times;
        private readonly double[] m_actualValues;
        private readonly double[] m_violations;

        #endregion Fields
    }

    public class PressureConstraintDataSection : ElementDataSection
    {
        #region Constructors

        /// <summary>
        /// Reads the minimum, maximum and penalty before the time series, in that order. The
        /// hydraulic time count comes from the enclosing solution, not from this entry.
        /// </summary>
        internal PressureConstraintDataSection(BinaryReader reader, int numberOfHydraulicTimes) : base(reader)
        {
            m_minimumPressure = reader.ReadDouble();
            m_maximumPressure = reader.ReadDouble();
            m_pressurePenalty = reader.ReadDouble();
            m_timeDataSection = new ConstraintTimeDataSection(reader, numberOfHydraulicTimes);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The element id read by the base constructor, exposed under the node's name.
        /// </summary>
        public int NodeID
        {
            get { return ElementID; }
        }

        public double MinimumPressure
        {
            get { return m_minimumPressure; }
        }

        public double MaximumPressure
        {
            get { return m_maximumPressure; }
        }

        public double PressurePenalty
        {
            get { return m_pressurePenalty; }
        }

        public ConstraintTimeDataSection TimeDataSection
        {
            get { return m_timeDataSection; }
        }

        #endregion Properties

        #region Fields

        private readonly double m_minimumPressure;
        private readonly double m_maximumPressure;
        private readonly double m_pressurePenalty;
        private readonly ConstraintTimeDataSection m_timeDataSection;

        #endregion Fields
    }

    public class VelocityConstraintDataSection : ElementDataSection
    {
        #region Constructors

        /// <summary>
        /// A velocity entry has only a maximum, so it reads two doubles before the time series
        /// where a pressure entry reads three.
        /// </summary>
        internal VelocityConstraintDataSection(BinaryReader reader, int numberOfHydraulicTimes) : base(reader)
        {
            m_maximumVelocity = reader.ReadDouble();
            m_velocityPenalty = reader.ReadDouble();
            m_timeDataSection = new ConstraintTimeDataSection(reader, numberOfHydraulicTimes);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The pipe's id.
        /// </summary>
        public int LinkID
        {
            get { return ElementID; }
        }

        public double MaximumVelocity
        {
            get { return m_maximumVelocity; }
        }

        public double VelocityPenalty
        {
            get { return m_velocityPenalty; }
        }

        public ConstraintTimeDataSection TimeDataSection
        {
            get { return m_timeDataSection; }
        }

        #endregion Properties

        #region Fields

        private readonly double m_maximumVelocity;
        private readonly double m_velocityPenalty;
        private readonly ConstraintTimeDataSection m_timeDataSection;

        #endregion Fields
    }

    public class PumpConstraintDataSection : ElementDataSection
    {
        #region Constructors

        /// <summary>
        /// The only constraint entry without a time series: two Int32 counts then two doubles, 24
        /// bytes after the id and label.
        /// </summary>
        internal PumpConstraintDataSection(BinaryReader reader) : base(reader)
        {
            m_maximumPumpStarts = reader.ReadInt32();
            m_actualPumpStarts = reader.ReadInt32();
            m_penalty = reader.ReadDouble();
            m_violation = reader.ReadDouble();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The pump's id.
        /// </summary>
        public int LinkID
        {
            get { return ElementID; }
        }

        public int MaximumPumpStarts
        {
            get { return m_maximumPumpStarts; }
        }

        public int ActualPumpStarts
        {
            get { return m_actualPumpStarts; }
        }

        public double Penalty
        {
            get { return m_penalty; }
        }

        /// <summary>
        /// The starts above the maximum.
        /// </summary>
        public double Violation
        {
            get { return m_violation; }
        }

        #endregion Properties

        #region Fields

        private readonly int m_maximumPumpStarts;
        private readonly int m_actualPumpStarts;
        private readonly double m_penalty;
        private readonly double m_violation;

        #endregion Fields
    }

    /// <summary>
    /// A tank's allowed level range and its simulated level over time.
    /// </summary>
    public class TankConstraintDataSection : ElementDataSection
    {
        #region Constructors

        /// <summary>
        /// Same layout as a pressure entry: three doubles then the time series, here the minimum
        /// level, maximum level and level penalty.
        /// </summary>
        internal TankConstraintDataSection(BinaryReader reader, int numberOfHydraulicTimes) : base(reader)
        {
            m_minimumLevel = reader.ReadDouble();
            m_maximumLevel = reader.ReadDouble();
            m_levelPenalty = reader.ReadDouble();
            m_timeDataSection = new ConstraintTimeDataSection(reader, numberOfHydraulicTimes);
        }

        #endregion Constructors

        #region Properties

        public double MinimumLevel
        {
            get { return m_minimumLevel; }
        }

        public double MaximumLevel
        {
            get { return m_maximumLevel; }
        }

        public double LevelPenalty
        {
            get { return m_levelPenalty; }
        }

        public ConstraintTimeDataSection TimeDataSection
        {
            get { return m_timeDataSection; }
        }

        #endregion Properties

        #region Fields

        private readonly double m_minimumLevel;
        private readonly double m_maximumLevel;
        private readonly double m_levelPenalty;
        private readonly ConstraintTimeDataSection m_timeDataSection;

        #endregion Fields
    }

    /// <summary>
    /// A tank's required and simulated level at the end of the study.
    /// </summary>
    public class TankFinalLevelConstraintDataSection : ElementDataSection
    {
        #region Constructors

        /// <summary>
        /// No time series, only three doubles, so this entry needs no hydraulic time count and
        /// takes 24 bytes after the id and label.
        /// </summary>
        internal TankFinalLevelConstraintDataSection(BinaryReader reader) : base(reader)
        {
            m_minimumRequiredFinalLevel = reader.ReadDouble();
            m_actualFinalLevel = reader.ReadDouble();
            m_penalty = reader.ReadDouble();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The element id read by the base constructor, exposed under the tank's name.
        /// </summary>
        public int TankID
        {
            get { return ElementID; }
        }

        public double MinimumRequiredFinalLevel
        {
            get { return m_minimumRequiredFinalLevel; }
        }

        public double ActualFinalLevel
        {
            get { return m_actualFinalLevel; }
        }

        public double Penalty
        {
            get { return m_penalty; }
        }

        #endregion Properties

        #region Fields

        private readonly double m_minimumRequiredFinalLevel;
        private readonly double m_actualFinalLevel;
        private readonly double m_penalty;

        #endregion Fields
    }
}
