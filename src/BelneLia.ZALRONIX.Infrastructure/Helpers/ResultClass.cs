/*
 * Loads the engine's per-lifecycle output files into the open case, reporting progress through a
 * BackgroundWorker. Each result line is added to My_Assembler. Then each unit, pipe, tank and
 * spare pool has its output list replaced with the rows that GetRows returns for its kind letter
 * and ID. Tracer files then replace the case's tracer rows, and the case is written as an unsaved
 * change. Progress runs up to 50 over the result files, then up to 99 over the tracers, then 100.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Assembler;
using Titan.Dal.Models;

namespace BelneLia.ZALRONIX.Infrastructure.Helpers
{
    /// <summary>
    /// The results step of a run: reads the result and tracer files that the engine wrote for each lifecycle
    /// into the case's result and tracer rows, and saves the case.
    /// </summary>
    public class ResultClass
    {
        public void Results_DoWork(string filePath, BackgroundWorker worker)
        {
            if (!string.Equals(filePath, DatabaseHelper.FidPathShared, StringComparison.OrdinalIgnoreCase))
            {
                // Paths are compared ignoring case, so a path that differs only in letter case
                // still counts as the open case.
                return; // the run's case is no longer the open one
            }
            var caseObject = DatabaseHelper.CurrentCaseObject;
            // DBLocalTempDir ends in a separator, so plain concatenation gives its Results
            // subfolder.
            var resultFiles = Directory.GetFiles(DatabaseHelper.DBLocalTempDir + "Results", "*-Result.txt");
            for (int i = 0; i < resultFiles.Length; i++)
            {
                int lifeCycle = LifeCycleOf(resultFiles[i]);
                foreach (var fields in File.ReadAllLines(resultFiles[i]).Select(l => l.Split(';')))
                {
                    // Lines are "kind;ID;values…" in invariant culture, so "U;12;0.95;80" gives
                    // Kind U, ID 12 and Values [0.95, 80], whatever the user's locale.
                    My_Assembler.Add(new AssembledRow { Kind = fields[0], ID = long.Parse(fields[1], CultureInfo.InvariantCulture), LifeCycle = lifeCycle, Values = fields.Skip(2).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray() });
                }
                // Integer division: with 4 files the reports are 12, 25, 37 and 50. An empty
                // folder skips the loop, so nothing divides by zero.
                worker.ReportProgress((i + 1) * 50 / resultFiles.Length);
            }

            foreach (var unit in caseObject.datUnits)
            {
                unit.outUnitDatas = My_Assembler.GetRows("U", unit.ID).Select(r => new outUnitData { LifeCycle = r.LifeCycle, Availability = r.Values[0], UtilizedCapacity = r.Values[1] }).ToList();
            }
            foreach (var pipe in caseObject.datPipes)
            {
                pipe.outPipeDatas = My_Assembler.GetRows("P", pipe.ID).Select(r => new outPipeData { LifeCycle = r.LifeCycle, Flow = r.Values[0] }).ToList();
            }
            foreach (var tank in caseObject.datTanks)
            {
                tank.outTankEvents = My_Assembler.GetRows("T", tank.ID).Select(r => new outTankEvent { LifeCycle = r.LifeCycle, DrawDownHours = r.Values[0] }).ToList();
            }
            foreach (var pool in caseObject.datSparePools)
            {
                // The cast drops any fraction of the used count.
                pool.outSpareUsages = My_Assembler.GetRows("S", pool.ID).Select(r => new outSpareUsage { LifeCycle = r.LifeCycle, Used = (int)r.Values[0] }).ToList();
            }

            // Clearing first keeps tracer rows from an earlier run out of the new ones.
            caseObject.datTracers.Clear();
            var tracerFiles = Directory.GetFiles(DatabaseHelper.DBLocalTempDir + "Animation", "*-Tracer.txt");
            for (int i = 0; i < tracerFiles.Length; i++)
            {
                int lifeCycle = LifeCycleOf(tracerFiles[i]);
                caseObject.datTracers.AddRange(File.ReadAllLines(tracerFiles[i]).Select(l => l.Split(';')).Select(f => new outTracer { LifeCycle = lifeCycle, Time = double.Parse(f[0], CultureInfo.InvariantCulture), ComponentID = long.Parse(f[1], CultureInfo.InvariantCulture), Event = f[2] }));
                // With 3 tracer files the reports are 66, 82 and 99, leaving 100 for after the
                // save.
                worker.ReportProgress(50 + (i + 1) * 49 / tracerFiles.Length);
            }
            DatabaseHelper.SaveChanges(false);
            worker.ReportProgress(100);
        }

        private static int LifeCycleOf(string path)
        {
            // The lifecycle is the file name's text before its first hyphen: "7-Result.txt" gives
            // 7.
            return int.Parse(Path.GetFileName(path).Split('-')[0], CultureInfo.InvariantCulture);
        }
    }
}
