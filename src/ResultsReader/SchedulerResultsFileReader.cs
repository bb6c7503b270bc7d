/*
 * Loads a results file into memory in one pass. Open reads a HeaderDataSection, then as many
 * SolutionDataSection entries as the header's top solution count, then a FooterDataSection. It
 * publishes them through the properties only after all three are read, and Close clears them. The
 * header's per-list counts are only stored, since each solution reads its own count before each
 * list. Callers call Open and check its result before reading the properties, which are null until
 * Open first succeeds and again after Close.
 */
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader
{
    /// <summary>
    /// Reads a Scheduler results file (.dsb) whole: the header, the top solutions in rank order
    /// and the footer. Every number is little-endian, as BinaryWriter writes it.
    /// </summary>
    public class SchedulerResultsFileReader
    {
        #region Constructors

        public SchedulerResultsFileReader(string fileName)
        {
            m_fileName = fileName;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Reads the whole file and closes it again. Returns false, keeping no sections, when the
        /// file is missing or ends before its footer.
        /// </summary>
        public bool Open()
        {
            // Only IOException is caught, which covers a missing file or directory and the
            // EndOfStreamException of a file cut short. Other exceptions, such as
            // UnauthorizedAccessException, propagate to the caller.
            try
            {
                // The using block disposes the reader and its stream on every path, so the file is
                // not held open after Open returns.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(FileName)))
                {
                    HeaderDataSection headerSection = new HeaderDataSection(reader);
                    List<SolutionDataSection> solutionSections = new List<SolutionDataSection>();
                    // The loop bound is read from the file itself; a count of 0 reads no solutions
                    // and goes straight to the footer.
                    for (int i = 0; i < headerSection.GetTopSolutionCount(); i++)
                    {
                        solutionSections.Add(new SolutionDataSection(reader));
                    }
                    // No field is assigned until the footer has been read, so a read that fails
                    // part way assigns none of the three fields.
                    m_footerSection = new FooterDataSection(reader);
                    m_headerSection = headerSection;
                    m_solutionSections = solutionSections;
                }
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops the sections that Open read.
        /// </summary>
        public void Close()
        {
            // After Close the three properties return null until Open succeeds again. The file
            // name is kept, so Open can be called again.
            m_headerSection = null;
            m_footerSection = null;
            m_solutionSections = null;
        }

        #endregion Public Methods

        #region Properties

        public HeaderDataSection HeaderSection
        {
            get { return m_headerSection; }
        }

        public FooterDataSection FooterSection
        {
            get { return m_footerSection; }
        }

        public List<SolutionDataSection> SolutionSections
        {
            get { return m_solutionSections; }
        }

        private string FileName
        {
            get { return m_fileName; }
        }

        #endregion Properties

        #region Fields

        private readonly string m_fileName;
        private HeaderDataSection m_headerSection;
        private FooterDataSection m_footerSection;
        private List<SolutionDataSection> m_solutionSections;

        #endregion Fields
    }

    /// <summary>
    /// The file's magic number, its top solution count and the length of every list that each
    /// solution section holds.
    /// </summary>
    public class HeaderDataSection
    {
        #region Constructors

        /// <summary>
        /// Thirteen Int32 values in fixed order, 52 bytes; the order of these reads is the header
        /// layout.
        /// </summary>
        internal HeaderDataSection(BinaryReader reader)
        {
            // Stored as read; nothing here compares it with the footer's value.
            m_magicNumber = reader.ReadInt32();
            // Sets how many solution entries Open reads after the header.
            m_topSolutionCount = reader.ReadInt32();
            m_pressureConstraintCount = reader.ReadInt32();
            m_velocityConstraintCount = reader.ReadInt32();
            m_pumpConstraintCount = reader.ReadInt32();
            m_tankConstraintCount = reader.ReadInt32();
            m_fixedSpeedPumpGroupDecisionCount = reader.ReadInt32();
            m_variableSpeedPumpGroupDecisionCount = reader.ReadInt32();
            m_fixedSpeedPumpDecisionCount = reader.ReadInt32();
            m_variableSpeedPumpDecisionCount = reader.ReadInt32();
            m_pumpObjectiveCount = reader.ReadInt32();
            m_pumpBatteryObjectiveCount = reader.ReadInt32();
            m_tankObjectiveCount = reader.ReadInt32();
        }

        #endregion Constructors

        #region Public Methods

        public int GetMagicNumber()
        {
            return m_magicNumber;
        }

        public int GetTopSolutionCount()
        {
            return m_topSolutionCount;
        }

        public int GetPressureConstraintCount()
        {
            return m_pressureConstraintCount;
        }

        public int GetVelocityConstraintCount()
        {
            return m_velocityConstraintCount;
        }

        public int GetPumpConstraintCount()
        {
            return m_pumpConstraintCount;
        }

        /// <summary>
        /// Both the tank level list and the tank final level list hold this many sections.
        /// </summary>
        public int GetTankConstraintCount()
        {
            return m_tankConstraintCount;
        }

        public int GetFixedSpeedPumpGroupDecisionCount()
        {
            return m_fixedSpeedPumpGroupDecisionCount;
        }

        public int GetVariableSpeedPumpGroupDecisionCount()
        {
            return m_variableSpeedPumpGroupDecisionCount;
        }

        public int GetFixedSpeedPumpDecisionCount()
        {
            return m_fixedSpeedPumpDecisionCount;
        }

        public int GetVariableSpeedPumpDecisionCount()
        {
            return m_variableSpeedPumpDecisionCount;
        }

        public int GetPumpObjectiveCount()
        {
            return m_pumpObjectiveCount;
        }

        public int GetPumpBatteryObjectiveCount()
        {
            return m_pumpBatteryObjectiveCount;
        }

        public int GetTankObjectiveCount()
        {
            return m_tankObjectiveCount;
        }

        #endregion Public Methods

        #region Fields

        private readonly int m_magicNumber;
        private readonly int m_topSolutionCount;
        private readonly int m_pressureConstraintCount;
        private readonly int m_velocityConstraintCount;
        private readonly int m_pumpConstraintCount;
        private readonly int m_tankConstraintCount;
        private readonly int m_fixedSpeedPumpGroupDecisionCount;
        private readonly int m_variableSpeedPumpGroupDecisionCount;
        private readonly int m_fixedSpeedPumpDecisionCount;
        private readonly int m_variableSpeedPumpDecisionCount;
        private readonly int m_pumpObjectiveCount;
        private readonly int m_pumpBatteryObjectiveCount;
        private readonly int m_tankObjectiveCount;

        #endregion Fields
    }

    /// <summary>
    /// The magic number that closes the file.
    /// </summary>
    public class FooterDataSection
    {
        #region Constructors

        /// <summary>
        /// One Int32 read after the last solution. If the file ends here, ReadInt32 throws
        /// EndOfStreamException and Open returns false.
        /// </summary>
        internal FooterDataSection(BinaryReader reader)
        {
            m_magicNumber = reader.ReadInt32();
        }

        #endregion Constructors

        #region Public Methods

        public int GetMagicNumber()
        {
            return m_magicNumber;
        }

        #endregion Public Methods

        #region Fields

        private readonly int m_magicNumber;

        #endregion Fields
    }
}
