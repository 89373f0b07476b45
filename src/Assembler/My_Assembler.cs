using System.Collections.Generic;
using System.Linq;

namespace Assembler
{
    /// <summary>A row of a lifecycle's result file: its kind (U unit, P pipe, T tank, S spare pool), entity and values.</summary>
    public class AssembledRow
    {
        public string Kind { get; set; }
        public long ID { get; set; }
        public int LifeCycle { get; set; }
        public double[] Values { get; set; }
    }

    /// <summary>
    /// Assembles the rows of the run's result files for the results step, which then writes them into the case.
    /// </summary>
    public static class My_Assembler
    {
        private static readonly List<AssembledRow> Rows = new List<AssembledRow>();

        /// <summary>Empties the assembler at the start of a run.</summary>
        public static void Clear()
        {
            lock (Rows)
            {
                Rows.Clear();
            }
        }

        public static void Add(AssembledRow row)
        {
            lock (Rows)
            {
                Rows.Add(row);
            }
        }

        public static List<AssembledRow> GetRows(string kind, long id)
        {
            lock (Rows)
            {
                return Rows.Where(r => r.Kind == kind && r.ID == id).OrderBy(r => r.LifeCycle).ToList();
            }
        }
    }
}
