// Stand-in for the optimization engine's results file writer (Syrofen.Water.Darwin.Scheduler.Engine):
// writes the ranked solutions as the binary results file (.dsb) that the domain layer reads.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    /// <summary>One evaluated schedule; Sections holds its twelve lists as written to the file.</summary>
    public class SchedulerSolution
    {
        public double[][] Values { get; set; }
        public double Fitness { get; set; }
        public double TotalViolation { get; set; }
        public double TotalEnergy { get; set; }
        public double TotalEnergyCost { get; set; }
        public int NumberOfHydraulicTimes { get; set; }
        public byte[] Sections { get; set; }
    }

    public static class SchedulerResultsFileWriter
    {
        private const int MagicNumber = 47234787;

        /// <summary>Header, the solutions in rank order, footer.</summary>
        public static void Write(string fileName, SchedulerProblemDefinition definition, IList<SchedulerSolution> solutions)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(MagicNumber);
                writer.Write(solutions.Count);
                int[] counts =
                {
                    definition.PressureConstraints.Count, definition.VelocityConstraints.Count,
                    definition.PumpConstraints.Count, definition.TankConstraints.Count,
                    definition.PumpStationDecisions.Count(decision => !decision.IsVariableSpeed),
                    definition.PumpStationDecisions.Count(decision => decision.IsVariableSpeed),
                    definition.PumpDecisions.Count(decision => !decision.IsVariableSpeed),
                    definition.PumpDecisions.Count(decision => decision.IsVariableSpeed),
                    definition.PumpDecisions.Count, definition.PumpStationDecisions.Count, definition.TankConstraints.Count
                };
                foreach (int count in counts)
                {
                    writer.Write(count);
                }
                for (int rank = 0; rank < solutions.Count; rank++)
                {
                    writer.Write(rank);
                    writer.Write(solutions[rank].Fitness);
                    writer.Write(solutions[rank].TotalViolation);
                    writer.Write(solutions[rank].TotalEnergy);
                    writer.Write(solutions[rank].TotalEnergyCost);
                    writer.Write(solutions[rank].NumberOfHydraulicTimes);
                    writer.Write(solutions[rank].Sections);
                }
                writer.Write(MagicNumber);
            }
        }
    }
}
