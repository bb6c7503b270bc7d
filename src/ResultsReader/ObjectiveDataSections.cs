using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine.ResultsReader
{
    /// <summary>
    /// The energy use and cost of one pump, or of one pump station (pump battery).
    /// </summary>
    public class PumpObjectiveDataSection : ElementDataSection
    {
        #region Constructors

        internal PumpObjectiveDataSection(BinaryReader reader) : base(reader)
        {
            m_totalEnergy = reader.ReadDouble();
            m_totalEnergyCost = reader.ReadDouble();
            m_peakDemandCharge = reader.ReadDouble();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The pump's id, or the pump station's for a pump battery.
        /// </summary>
        public int PumpID
        {
            get { return ElementID; }
        }

        /// <summary>
        /// kWh.
        /// </summary>
        public double TotalEnergy
        {
            get { return m_totalEnergy; }
        }

        public double TotalEnergyCost
        {
            get { return m_totalEnergyCost; }
        }

        public double PeakDemandCharge
        {
            get { return m_peakDemandCharge; }
        }

        #endregion Properties

        #region Fields

        private readonly double m_totalEnergy;
        private readonly double m_totalEnergyCost;
        private readonly double m_peakDemandCharge;

        #endregion Fields
    }

    /// <summary>
    /// A tank's start and end state and the energy stored in it or drawn from it.
    /// </summary>
    public class TankObjectiveDataSection : ElementDataSection
    {
        #region Constructors

        internal TankObjectiveDataSection(BinaryReader reader) : base(reader)
        {
            m_startHGL = reader.ReadDouble();
            m_endHGL = reader.ReadDouble();
            m_startVolume = reader.ReadDouble();
            m_endVolume = reader.ReadDouble();
            m_totalEnergyCreditOrDeficit = reader.ReadDouble();
            m_totalEnergyCostCreditOrDeficit = reader.ReadDouble();
            m_peakDemandCharge = reader.ReadDouble();
        }

        #endregion Constructors

        #region Properties

        public int TankID
        {
            get { return ElementID; }
        }

        public double StartHGL
        {
            get { return m_startHGL; }
        }

        public double EndHGL
        {
            get { return m_endHGL; }
        }

        public double StartVolume
        {
            get { return m_startVolume; }
        }

        public double EndVolume
        {
            get { return m_endVolume; }
        }

        /// <summary>
        /// kWh, positive when the tank ends with more stored energy than it started with.
        /// </summary>
        public double TotalEnergyCreditOrDeficit
        {
            get { return m_totalEnergyCreditOrDeficit; }
        }

        public double TotalEnergyCostCreditOrDeficit
        {
            get { return m_totalEnergyCostCreditOrDeficit; }
        }

        public double PeakDemandCharge
        {
            get { return m_peakDemandCharge; }
        }

        #endregion Properties

        #region Fields

        private readonly double m_startHGL;
        private readonly double m_endHGL;
        private readonly double m_startVolume;
        private readonly double m_endVolume;
        private readonly double m_totalEnergyCreditOrDeficit;
        private readonly double m_totalEnergyCostCreditOrDeficit;
        private readonly double m_peakDemandCharge;

        #endregion Fields
    }
}
