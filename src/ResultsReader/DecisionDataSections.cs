/*
 * Parses the pump and pump station schedules of a solution from a BinaryReader. A decision entry
 * reads its id and label through ElementDataSection, then a pump definition id for a station
 * entry, then the number of control times. It passes that count to a time section, which reads one
 * double time, one double setting and one Int32 pump count per control time. The two time section
 * subclasses differ only in the name under which they expose the pump count.
 */
using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader
{
    /// <summary>
    /// A decision's control time, setting and running pump count at each control time.
    /// </summary>
    public abstract class DecisionTimeDataSection
    {
        #region Constructors

        /// <summary>
        /// Each control time takes 20 bytes (two doubles then an Int32), interleaved rather than
        /// stored as three blocks, so 4 decisions read 80 bytes. A count of 0 gives empty arrays,
        /// and a negative count throws when the arrays are allocated.
        /// </summary>
        protected DecisionTimeDataSection(BinaryReader reader, int numberOfDecisions)
        {
            m_times = new double[numberOfDecisions];
            m_settings = new double[numberOfDecisions];
            m_runningPumpCounts = new int[numberOfDecisions];
            for (int i = 0; i < numberOfDecisions; i++)
            {
                m_times[i] = reader.ReadDouble();
                m_settings[i] = reader.ReadDouble();
                m_runningPumpCounts[i] = reader.ReadInt32();
            }
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Valid indexes run from 0 to the decision count minus one; others throw
        /// IndexOutOfRangeException.
        /// </summary>
        public double TimeAt(int index)
        {
            return m_times[index];
        }

        /// <summary>
        /// 1 (on) or 0 (off) for fixed speed, the relative speed for variable speed.
        /// </summary>
        public double SettingAt(int index)
        {
            return m_settings[index];
        }

        #endregion Public Methods

        #region Properties

        protected int[] RunningPumpCounts
        {
            get { return m_runningPumpCounts; }
        }

        #endregion Properties

        #region Fields

        private readonly double[] m_times;
        private readonly double[] m_settings;
        private readonly int[] m_runningPumpCounts;

        #endregion Fields
    }

    public class PumpDecisionTimeDataSection : DecisionTimeDataSection
    {
        internal PumpDecisionTimeDataSection(BinaryReader reader, int numberOfDecisions) : base(reader, numberOfDecisions)
        {
        }

        /// <summary>
        /// Returns the pump count stored for this control time, exposed as the number of lag pumps
        /// running.
        /// </summary>
        public int NumberOfRunningLagPumpsAt(int index)
        {
            return RunningPumpCounts[index];
        }
    }

    public class PumpGroupDecisionTimeDataSection : DecisionTimeDataSection
    {
        internal PumpGroupDecisionTimeDataSection(BinaryReader reader, int numberOfDecisions) : base(reader, numberOfDecisions)
        {
        }

        /// <summary>
        /// Returns the same stored count as the lag pump getter, exposed here as the station's
        /// running pumps.
        /// </summary>
        public int NumberOfRunningPumpsAt(int index)
        {
            return RunningPumpCounts[index];
        }
    }

    /// <summary>
    /// The schedule of one pump and its lag pumps.
    /// </summary>
    public class PumpDecisionDataSection : ElementDataSection
    {
        #region Constructors

        internal PumpDecisionDataSection(BinaryReader reader) : base(reader)
        {
            // The count is read before the time section, which then reads exactly that many
            // triples, so it must match what follows in the stream.
            m_numberOfDecisions = reader.ReadInt32();
            m_timeDataSection = new PumpDecisionTimeDataSection(reader, m_numberOfDecisions);
        }

        #endregion Constructors

        #region Properties

        public int PumpID
        {
            get { return ElementID; }
        }

        /// <summary>
        /// The number of control times.
        /// </summary>
        public int NumberOfDecisions
        {
            get { return m_numberOfDecisions; }
        }

        public PumpDecisionTimeDataSection TimeDataSection
        {
            get { return m_timeDataSection; }
        }

        #endregion Properties

        #region Fields

        private readonly int m_numberOfDecisions;
        private readonly PumpDecisionTimeDataSection m_timeDataSection;

        #endregion Fields
    }

    /// <summary>
    /// The schedule of the pumps of one pump station.
    /// </summary>
    public class PumpGroupDecisionDataSection : ElementDataSection
    {
        #region Constructors

        internal PumpGroupDecisionDataSection(BinaryReader reader) : base(reader)
        {
            // A station entry carries the pump definition id between the label and the decision
            // count; a single pump entry has no such field.
            m_pumpDefinitionID = reader.ReadInt32();
            m_numberOfDecisions = reader.ReadInt32();
            m_timeDataSection = new PumpGroupDecisionTimeDataSection(reader, m_numberOfDecisions);
        }

        #endregion Constructors

        #region Properties

        public int PumpStationID
        {
            get { return ElementID; }
        }

        public int PumpDefinitionID
        {
            get { return m_pumpDefinitionID; }
        }

        /// <summary>
        /// The number of control times.
        /// </summary>
        public int NumberOfDecisions
        {
            get { return m_numberOfDecisions; }
        }

        public PumpGroupDecisionTimeDataSection TimeDataSection
        {
            get { return m_timeDataSection; }
        }

        #endregion Properties

        #region Fields

        private readonly int m_pumpDefinitionID;
        private readonly int m_numberOfDecisions;
        private readonly PumpGroupDecisionTimeDataSection m_timeDataSection;

        #endregion Fields
    }
}
