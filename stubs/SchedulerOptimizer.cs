// Stand-in for the optimization engine (Syrofen.Water.Darwin.Scheduler.Engine). It is no genetic
// algorithm and no hydraulic solver: a plain random search over the pump schedules, each evaluated
// with one pressure zone whose tanks share the pumped flow, writing the results file the domain
// layer reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Domain;
using Syrofen.LicensingFacade;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public class SchedulerOptimizer
    {
        private const int RandomCandidateCount = 10;
        private const int CopiedCandidateCount = 10;
        private const double PenaltyPerViolation = 1000;
        private const double Gravity = 9.81;
        private static readonly double[] Speeds = { 0, 0.6, 0.7, 0.8, 0.9, 1.0 };

        private readonly SchedulerProblemDefinition m_definition;
        private readonly IOptimizationFeedBack m_optimizationFeedBack;
        private readonly ISchedulerUIResponsiveness m_schedulerUIResponsiveness;
        private readonly string m_outputFileName;
        private readonly Random m_random;
        private List<SchedulerSolution> m_keptSolutions = new List<SchedulerSolution>();
        private int m_generation;
        private bool m_stopRequested;

        /// <summary>Nothing here checks the licences or uses the feedbacks that have no members.</summary>
        public SchedulerOptimizer(SchedulerProblemDefinition definition, IOptimizationFeedBack optimizationFeedBack,
            IMessyOptimizationFeedBack messyOptimizationFeedBack, IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
            ISchedulerRunFeedBack schedulerRunFeedBack, ISchedulerUIResponsiveness schedulerUIResponsiveness,
            IUserWarningCallback userWarningCallback, string outputFileName, License schedulerLicense, License waterLicense)
        {
            m_definition = definition;
            m_optimizationFeedBack = optimizationFeedBack;
            m_schedulerUIResponsiveness = schedulerUIResponsiveness;
            m_outputFileName = outputFileName;
            m_random = new Random(definition.SchedulerRunID);
        }

        /// <summary>True once an optimized run has written its results.</summary>
        public bool CanResume { get; private set; }

        /// <summary>A manual run evaluates the manual settings alone; an optimized run searches.</summary>
        public void Start()
        {
            if (m_definition.IsManual)
            {
                m_keptSolutions = new List<SchedulerSolution> { Evaluate(DecisionsInFileOrder().Select(decision => decision.ManualSettings).ToArray()) };
                SchedulerResultsFileWriter.Write(m_outputFileName, m_definition, m_keptSolutions);
                return;
            }
            RunGenerations();
        }

        public void Stop()
        {
            m_stopRequested = true;
        }

        public void Resume()
        {
            m_stopRequested = false;
            RunGenerations();
        }

        private void RunGenerations()
        {
            for (int i = 0; i < m_definition.Generations; i++)
            {
                m_generation++;
                List<SchedulerSolution> candidates = new List<SchedulerSolution>();
                for (int j = 0; j < RandomCandidateCount; j++)
                {
                    candidates.Add(Evaluate(RandomValues()));
                }
                for (int j = 0; j < CopiedCandidateCount; j++)
                {
                    candidates.Add(Evaluate(m_keptSolutions.Count == 0 ? RandomValues() : CopyWithOneValueChanged(m_keptSolutions[m_random.Next(m_keptSolutions.Count)].Values)));
                }
                m_keptSolutions = m_keptSolutions.Concat(candidates)
                    .GroupBy(solution => string.Join(" ", solution.Values.SelectMany(values => values)))
                    .Select(same => same.First())
                    .OrderBy(solution => solution.Fitness)
                    .Take(m_definition.TopSolutionCount)
                    .ToList();

                m_optimizationFeedBack?.UpdateOptimizationProgress(m_generation, m_keptSolutions[0].Fitness);
                m_schedulerUIResponsiveness?.ProcessUIMessages();
                if (m_stopRequested)
                {
                    break;
                }
            }
            SchedulerResultsFileWriter.Write(m_outputFileName, m_definition, m_keptSolutions);
            CanResume = true;
        }

        /// <summary>Fixed and variable speed station decisions, then fixed and variable speed pump decisions.</summary>
        private List<SchedulerDecision>[] DecisionGroups()
        {
            return new[]
            {
                m_definition.PumpStationDecisions.Where(decision => !decision.IsVariableSpeed).ToList(),
                m_definition.PumpStationDecisions.Where(decision => decision.IsVariableSpeed).ToList(),
                m_definition.PumpDecisions.Where(decision => !decision.IsVariableSpeed).ToList(),
                m_definition.PumpDecisions.Where(decision => decision.IsVariableSpeed).ToList()
            };
        }

        private List<SchedulerDecision> DecisionsInFileOrder() => DecisionGroups().SelectMany(group => group).ToList();

        private double[] ControlTimes()
        {
            List<double> controlTimes = new List<double>();
            for (int k = 0; k * m_definition.ControlInterval < m_definition.Duration; k++)
            {
                controlTimes.Add(k * m_definition.ControlInterval);
            }
            return controlTimes.ToArray();
        }

        private double RandomSetting(SchedulerDecision decision)
        {
            return decision.IsVariableSpeed ? Speeds[m_random.Next(Speeds.Length)] : m_random.Next(decision.UnitCount + 1);
        }

        private double[][] RandomValues()
        {
            int controlTimeCount = ControlTimes().Length;
            return DecisionsInFileOrder().Select(decision => Enumerable.Range(0, controlTimeCount).Select(j => RandomSetting(decision)).ToArray()).ToArray();
        }

        private double[][] CopyWithOneValueChanged(double[][] values)
        {
            double[][] copy = values.Select(decisionValues => (double[])decisionValues.Clone()).ToArray();
            int decisionIndex = m_random.Next(copy.Length);
            copy[decisionIndex][m_random.Next(copy[decisionIndex].Length)] = RandomSetting(DecisionsInFileOrder()[decisionIndex]);
            return copy;
        }

        /// <summary>
        /// Simulates one schedule (values per decision in file order, one per control time) and
        /// writes its twelve result lists, adding up violations, energy and cost on the way.
        /// </summary>
        private SchedulerSolution Evaluate(double[][] values)
        {
            List<SchedulerDecision>[] groups = DecisionGroups();
            List<SchedulerDecision> decisions = groups.SelectMany(group => group).ToList();
            int stationCount = groups[0].Count + groups[1].Count;
            double[] controlTimes = ControlTimes();
            int m = controlTimes.Length;
            double[] hydraulicTimes = controlTimes.Append(m_definition.Duration).ToArray();
            double[] intervalLengths = controlTimes.Select(time => Math.Min(m_definition.ControlInterval, m_definition.Duration - time)).ToArray();

            int[][] running = new int[decisions.Count][];
            double[][] power = new double[decisions.Count][];
            double[] flow = new double[m];
            for (int i = 0; i < decisions.Count; i++)
            {
                running[i] = new int[m];
                power[i] = new double[m];
                for (int j = 0; j < m; j++)
                {
                    double speed = decisions[i].IsVariableSpeed ? values[i][j] : 1;
                    running[i][j] = decisions[i].IsVariableSpeed ? (speed > 0 ? decisions[i].UnitCount : 0) : (int)values[i][j];
                    flow[j] += running[i][j] * speed * decisions[i].RatedFlow;
                    power[i][j] = running[i][j] * Math.Pow(speed, 3) * decisions[i].RatedPower;
                }
            }

            List<SchedulerTankConstraint> tanks = m_definition.TankConstraints;
            double totalArea = tanks.Sum(tank => tank.Area);
            double[][] levels = tanks.Select(tank =>
            {
                double[] level = new double[m + 1];
                level[0] = tank.InitialLevel;
                for (int j = 0; j < m; j++)
                {
                    level[j + 1] = level[j] + (flow[j] * tank.Area / totalArea - tank.Outflow) * intervalLengths[j] / tank.Area;
                }
                return level;
            }).ToArray();
            double[] zoneHGL = Enumerable.Range(0, m + 1).Select(k => tanks.Select((tank, t) => tank.BaseElevation + levels[t][k]).DefaultIfEmpty(0).Average()).ToArray();

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            double totalViolation = 0;

            writer.Write(m_definition.PressureConstraints.Count);
            foreach (SchedulerPressureConstraint constraint in m_definition.PressureConstraints)
            {
                writer.Write(constraint.NodeID);
                writer.Write(constraint.Label);
                writer.Write(constraint.MinimumPressure);
                writer.Write(constraint.MaximumPressure);
                double[] pressures = zoneHGL.Select(hgl => hgl - constraint.Elevation).ToArray();
                totalViolation += WritePenaltyAndSeries(writer, hydraulicTimes, pressures, constraint.MinimumPressure, constraint.MaximumPressure);
            }

            writer.Write(m_definition.VelocityConstraints.Count);
            foreach (SchedulerVelocityConstraint constraint in m_definition.VelocityConstraints)
            {
                writer.Write(constraint.PipeID);
                writer.Write(constraint.Label);
                writer.Write(constraint.MaximumVelocity);
                double area = Math.PI * constraint.Diameter * constraint.Diameter / 4;
                double[] velocities = Enumerable.Range(0, m + 1).Select(k => flow[Math.Min(k, m - 1)] / 3600 / area).ToArray();
                totalViolation += WritePenaltyAndSeries(writer, hydraulicTimes, velocities, double.NegativeInfinity, constraint.MaximumVelocity);
            }

            writer.Write(m_definition.PumpConstraints.Count);
            foreach (SchedulerPumpConstraint constraint in m_definition.PumpConstraints)
            {
                int i = decisions.FindIndex(stationCount, decision => decision.ElementID == constraint.PumpID);
                int starts = i < 0 ? 0 : Enumerable.Range(0, m).Count(j => running[i][j] > 0 && (j == 0 || running[i][j - 1] == 0));
                double violation = Math.Max(starts - constraint.MaximumPumpStarts, 0);
                writer.Write(constraint.PumpID);
                writer.Write(constraint.Label);
                writer.Write(constraint.MaximumPumpStarts);
                writer.Write(starts);
                writer.Write(PenaltyPerViolation * violation);
                writer.Write(violation);
                totalViolation += violation;
            }

            writer.Write(tanks.Count);
            for (int t = 0; t < tanks.Count; t++)
            {
                writer.Write(tanks[t].TankID);
                writer.Write(tanks[t].Label);
                writer.Write(tanks[t].MinimumLevel);
                writer.Write(tanks[t].MaximumLevel);
                totalViolation += WritePenaltyAndSeries(writer, hydraulicTimes, levels[t], tanks[t].MinimumLevel, tanks[t].MaximumLevel);
            }

            writer.Write(tanks.Count);
            for (int t = 0; t < tanks.Count; t++)
            {
                double violation = Math.Max(tanks[t].MinimumFinalLevel - levels[t][m], 0);
                writer.Write(tanks[t].TankID);
                writer.Write(tanks[t].Label);
                writer.Write(tanks[t].MinimumFinalLevel);
                writer.Write(levels[t][m]);
                writer.Write(PenaltyPerViolation * violation);
                totalViolation += violation;
            }

            int index = 0;
            for (int group = 0; group < groups.Length; group++)
            {
                bool isPumpStation = group < 2;
                writer.Write(groups[group].Count);
                foreach (SchedulerDecision decision in groups[group])
                {
                    writer.Write(decision.ElementID);
                    writer.Write(decision.Label);
                    if (isPumpStation)
                    {
                        writer.Write(decision.PumpDefinitionID);
                    }
                    writer.Write(m);
                    for (int j = 0; j < m; j++)
                    {
                        writer.Write(controlTimes[j]);
                        writer.Write(decision.IsVariableSpeed ? values[index][j] : running[index][j] > 0 ? 1.0 : 0.0);
                        writer.Write(isPumpStation ? running[index][j] : Math.Max(running[index][j] - 1, 0));
                    }
                    index++;
                }
            }

            double totalEnergy = 0;
            double totalEnergyCost = 0;
            foreach (IEnumerable<int> objectiveIndexes in new[] { Enumerable.Range(stationCount, decisions.Count - stationCount), Enumerable.Range(0, stationCount) })
            {
                writer.Write(objectiveIndexes.Count());
                foreach (int i in objectiveIndexes)
                {
                    double energy = Enumerable.Range(0, m).Sum(j => power[i][j] * intervalLengths[j]);
                    double peakDemandCharge = power[i].DefaultIfEmpty(0).Max() * m_definition.DemandCharge;
                    writer.Write(decisions[i].ElementID);
                    writer.Write(decisions[i].Label);
                    writer.Write(energy);
                    writer.Write(energy * m_definition.EnergyPrice);
                    writer.Write(peakDemandCharge);
                    totalEnergy += energy;
                    totalEnergyCost += energy * m_definition.EnergyPrice + peakDemandCharge;
                }
            }

            writer.Write(tanks.Count);
            for (int t = 0; t < tanks.Count; t++)
            {
                double startHGL = tanks[t].BaseElevation + levels[t][0];
                double endHGL = tanks[t].BaseElevation + levels[t][m];
                double startVolume = tanks[t].Area * levels[t][0];
                double endVolume = tanks[t].Area * levels[t][m];
                double energyCreditOrDeficit = Gravity * (endVolume * endHGL - startVolume * startHGL) / 3600;
                writer.Write(tanks[t].TankID);
                writer.Write(tanks[t].Label);
                writer.Write(startHGL);
                writer.Write(endHGL);
                writer.Write(startVolume);
                writer.Write(endVolume);
                writer.Write(energyCreditOrDeficit);
                writer.Write(energyCreditOrDeficit * m_definition.EnergyPrice);
                writer.Write(0.0);
            }

            return new SchedulerSolution
            {
                Values = values,
                Fitness = totalEnergyCost + PenaltyPerViolation * totalViolation,
                TotalViolation = totalViolation,
                TotalEnergy = totalEnergy,
                TotalEnergyCost = totalEnergyCost,
                NumberOfHydraulicTimes = m + 1,
                Sections = stream.ToArray()
            };
        }

        /// <summary>
        /// Writes the penalty, then time, value and violation per hydraulic time, where a value
        /// below the minimum or above the maximum is a violation; returns the summed violation.
        /// </summary>
        private static double WritePenaltyAndSeries(BinaryWriter writer, double[] times, double[] actualValues, double minimum, double maximum)
        {
            double[] violations = actualValues.Select(value => Math.Max(minimum - value, 0) + Math.Max(value - maximum, 0)).ToArray();
            double totalViolation = violations.Sum();
            writer.Write(PenaltyPerViolation * totalViolation);
            for (int k = 0; k < times.Length; k++)
            {
                writer.Write(times[k]);
                writer.Write(actualValues[k]);
                writer.Write(violations[k]);
            }
            return totalViolation;
        }
    }
}
