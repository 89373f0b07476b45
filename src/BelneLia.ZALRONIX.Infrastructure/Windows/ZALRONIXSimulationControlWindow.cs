using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BelneLia.ZALRONIX.Infrastructure.Helpers;

namespace BelneLia.ZALRONIX.Infrastructure.Windows
{
    /// <summary>The simulation objectives of the open case: the entity each one is on, its function, and whether it runs.</summary>
    public class ZALRONIXSimulationControlWindow : UserControl
    {
        private readonly DataGrid _objectives;

        public ZALRONIXSimulationControlWindow()
        {
            _objectives = new DataGrid { ItemsSource = DatabaseHelper.CurrentCaseObject.datObjectives, CanUserAddRows = true };
            _objectives.RowEditEnding += (s, e) => Dispatcher.BeginInvoke(new System.Action(() => DatabaseHelper.SaveChanges(false)));
            Content = _objectives;
        }

        /// <summary>Disables, in the case too, the objectives on the given entities, so that a run leaves them out.</summary>
        public void DisableRows(List<string> entities)
        {
            foreach (var objective in DatabaseHelper.CurrentCaseObject.datObjectives.Where(o => entities.Contains(o.Entity)))
            {
                objective.Enabled = false;
            }
            DatabaseHelper.SaveChanges(false);
            _objectives.Items.Refresh();
        }
    }
}
