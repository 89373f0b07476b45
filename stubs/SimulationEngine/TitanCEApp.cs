// Stand-in for the Titan simulation engine and its VSTA script IDE, which cannot be had here: it loads the
// case file, simulates each lifecycle with exponential failures and repairs of the units' events, and writes
// the lifecycle's result and tracer files in the plain formats below; the script project is a folder of source
// files opened with the system's editor.
//
// Result file, one line a row (numbers in invariant culture):  U;unitID;availability;utilisedCapacity
//   P;pipeID;flow   T;tankID;drawDownHours   S;sparePoolID;used
// Tracer file:  time;componentID;FAIL|REPAIR
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Titan.Dal;
using Titan.Dal.Models;

namespace SimulationEngine
{
    public static class Globals
    {
        // Each runner thread drives its own engine.
        [ThreadStatic]
        private static TitanCEApp s_titanCeApp;

        public static TitanCEApp TitanCeApp
        {
            get { return s_titanCeApp; }
            set { s_titanCeApp = value; }
        }
    }

    public class OutputInfo
    {
        /// <summary>Per unit (row 0: the whole system): [i, 0] design capacity, [i, 1] utilised capacity in percent of it.</summary>
        public double[,] AverageUtilizedCapacity { get; set; }
    }

    public class SimDataInfo
    {
        public SimDataInfo()
        {
            Output = new OutputInfo { AverageUtilizedCapacity = new double[1, 2] };
        }

        public OutputInfo Output { get; private set; }
    }

    /// <summary>The script project of the key routines: a folder "Scripts" beside the user constants file.</summary>
    public class Runner
    {
        private static readonly object ProjectLock = new object();
        private bool _ideShown;

        public void CreateProject(string projectPath, bool isVsta)
        {
            lock (ProjectLock)
            {
                Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(projectPath), "TitanEvents"));
                if (!File.Exists(projectPath))
                {
                    File.WriteAllText(projectPath, string.Format("<Project>\n  <ItemGroup>\n    <Compile Include=\"*.{0};TitanEvents\\*.{0}\" />\n  </ItemGroup>\n</Project>\n", isVsta ? "cs" : "vb"));
                }
            }
        }

        public void LoadProject(string constantsPath, string eventName, bool isVsta)
        {
            var projectFolder = Path.Combine(Path.GetDirectoryName(constantsPath), "Scripts");
            var eventPath = Path.Combine(projectFolder, "TitanEvents", eventName + (isVsta ? ".cs" : ".vb"));
            lock (ProjectLock)
            {
                Directory.CreateDirectory(Path.Combine(projectFolder, "TitanEvents"));
                File.Copy(constantsPath, Path.Combine(projectFolder, Path.GetFileName(constantsPath)), true);
                if (!File.Exists(eventPath))
                {
                    File.WriteAllText(eventPath, isVsta
                        ? string.Format("public static class {0}\n{{\n    public static void Run()\n    {{\n    }}\n}}\n", eventName)
                        : string.Format("Public Module {0}\n    Public Sub Run()\n    End Sub\nEnd Module\n", eventName));
                }
            }
            if (_ideShown)
            {
                Process.Start(eventPath);
            }
        }

        /// <summary>Closes the project: the routines loaded from now on are not opened for editing until <see cref="ShowIde"/>.</summary>
        public void CloseProject()
        {
            _ideShown = false;
        }

        /// <summary>Opens the routines that are loaded from now on for editing.</summary>
        public void ShowIde()
        {
            _ideShown = true;
        }
    }

    public class TitanCEApp
    {
        private datCase _case;

        public TitanCEApp()
        {
            NewRunner = new Runner();
            SimData = new SimDataInfo();
        }

        public Runner NewRunner { get; private set; }
        public SimDataInfo SimData { get; private set; }
        public int FocusUnit_Index { get; set; }

        public void CELoadFid(int runnerID, string fidPath)
        {
            _case = CaseFile.Load(fidPath);
            SimData.Output.AverageUtilizedCapacity = new double[_case.datUnits.Count + 1, 2];
            FocusUnit_Index = 0;
        }

        /// <summary>Simulates one lifecycle and writes its result and tracer files; false when no case is loaded.</summary>
        public bool CERunLC(int lifeCycle, bool error, string resultPath, string tracerPath, string userConstants, ref BackgroundWorker worker,
            bool animate, bool isFirstLifeCycle, bool isLastLifeCycle, bool debug, bool trace, bool pause)
        {
            if (_case == null)
            {
                return false;
            }
            var random = new Random(lifeCycle);
            var system = _case.datSystem;
            double mission = system.MissionTime ?? 8760;
            int slices = Math.Max(1, system.Timeslices ?? 100);
            var components = _case.datComponents.ToDictionary(c => c.ComponentID);
            var result = new List<string>();
            var tracer = new List<string>();
            var spareUse = new Dictionary<long, int>();
            var utilised = new Dictionary<long, double>();
            var availability = new Dictionary<long, double>();
            var units = _case.datUnits.ToList();
            for (int u = 0; u < units.Count; u++)
            {
                var unit = units[u];
                var down = new bool[slices];
                foreach (var node in unit.Nodes.Where(n => n.ComponentID.HasValue && n.Active && components.ContainsKey(n.ComponentID.Value) && components[n.ComponentID.Value].Mtbf > 0))
                {
                    var component = components[node.ComponentID.Value];
                    double factor = unit.Links.Where(l => l.ToID == node.ID)
                        .Select(l => unit.Nodes.FirstOrDefault(n => n.ID == l.FromID && !n.ComponentID.HasValue))
                        .Where(n => n != null).Aggregate(1.0, (f, n) => f * n.Factor);
                    double time = Exponential(random, component.Mtbf / factor);
                    while (time < mission)
                    {
                        double repaired = time + Exponential(random, component.Mttr);
                        tracer.Add(Line(time, component.ComponentID, "FAIL"));
                        tracer.Add(Line(Math.Min(repaired, mission), component.ComponentID, "REPAIR"));
                        if (component.SparePoolID.HasValue)
                        {
                            int used;
                            spareUse.TryGetValue(component.SparePoolID.Value, out used);
                            spareUse[component.SparePoolID.Value] = used + 1;
                        }
                        for (int s = (int)(time / mission * slices); s < slices && s < repaired / mission * slices; s++)
                        {
                            down[s] = true;
                        }
                        time = repaired + Exponential(random, component.Mtbf / factor);
                    }
                }
                availability[unit.ID] = down.Count(d => !d) / (double)slices;
                utilised[unit.ID] = unit.Capacity * availability[unit.ID];
                SimData.Output.AverageUtilizedCapacity[u + 1, 0] = unit.Capacity;
                SimData.Output.AverageUtilizedCapacity[u + 1, 1] = availability[unit.ID] * 100;
                result.Add(Line("U", unit.ID, availability[unit.ID], utilised[unit.ID]));
            }
            foreach (var pipe in _case.datPipes)
            {
                double flow;
                if (!utilised.TryGetValue(pipe.FromID, out flow))
                {
                    flow = _case.datPipes.Where(p => p.ToID == pipe.FromID && utilised.ContainsKey(p.FromID)).Sum(p => utilised[p.FromID]);
                }
                result.Add(Line("P", pipe.ID, flow));
            }
            foreach (var tank in _case.datTanks.Where(t => !t.IsManifold))
            {
                result.Add(Line("T", tank.ID, _case.datPipes.Where(p => p.ToID == tank.ID && availability.ContainsKey(p.FromID)).Sum(p => (1 - availability[p.FromID]) * mission)));
            }
            foreach (var pool in _case.datSparePools)
            {
                int used;
                spareUse.TryGetValue(pool.ID, out used);
                result.Add(Line("S", pool.ID, used));
            }
            double capacity = units.Sum(u => u.Capacity);
            SimData.Output.AverageUtilizedCapacity[0, 0] = capacity;
            SimData.Output.AverageUtilizedCapacity[0, 1] = capacity > 0 ? utilised.Values.Sum() / capacity * 100 : 0;
            File.WriteAllLines(resultPath, result);
            File.WriteAllLines(tracerPath, tracer);
            return true;
        }

        public void ExitTitan()
        {
            _case = null;
            NewRunner.CloseProject();
        }

        private static double Exponential(Random random, double mean)
        {
            return mean <= 0 ? 0 : -mean * Math.Log(1 - random.NextDouble());
        }

        private static string Line(params object[] values)
        {
            return string.Join(";", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }
    }
}
