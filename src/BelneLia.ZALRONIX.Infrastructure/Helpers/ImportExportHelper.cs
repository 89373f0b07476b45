/*
 * Copies the open case's components (its events) to a worksheet named Events and reads such a
 * worksheet back into the case. Export writes a header row and then one row per component. Import
 * skips the header row, matches each row to a component by ID, and updates that component or adds
 * a new one. It then writes the case to its file as an unsaved change. Both methods read
 * DatabaseHelper.CurrentCaseObject, so a case must be open.
 */
using System;
using System.Linq;
using ClosedXML.Excel;
using Titan.Dal.Models;

namespace BelneLia.ZALRONIX.Infrastructure.Helpers
{
    /// <summary>Moves the open case's RAM data (its events, with their fields) to and from an Excel workbook.</summary>
    public static class ImportExportHelper
    {
        private const string SheetName = "Events";
        private const string WorkbookFilter = "Excel workbooks (*.xlsx)|*.xlsx";
        /// <summary>
        /// This order is the cell order both methods use, column 1 to column 6; import reads cells
        /// by position and never checks these header names.
        /// </summary>
        private static readonly string[] Columns = { "ComponentID", "CaseNumber", "Tag", "Mtbf", "Mttr", "SparePoolID" };

        public static void ExportToExcel()
        {
            var dialog = new System.Windows.Forms.SaveFileDialog { Filter = WorkbookFilter, DefaultExt = ".xlsx" };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                // A cancelled dialog writes no workbook.
                return;
            }
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add(SheetName);
                for (int column = 0; column < Columns.Length; column++)
                {
                    sheet.Cell(1, column + 1).Value = Columns[column];
                }
                // Row 1 holds the headers, so three components fill rows 2, 3 and 4.
                int row = 2;
                foreach (var component in DatabaseHelper.CurrentCaseObject.datComponents)
                {
                    sheet.Cell(row, 1).Value = component.ComponentID;
                    sheet.Cell(row, 2).Value = component.CaseNumber;
                    sheet.Cell(row, 3).Value = component.Tag;
                    sheet.Cell(row, 4).Value = component.Mtbf;
                    sheet.Cell(row, 5).Value = component.Mttr;
                    // A component without a spare pool leaves column 6 blank, which import turns
                    // back into null.
                    if (component.SparePoolID.HasValue)
                    {
                        sheet.Cell(row, 6).Value = component.SparePoolID.Value;
                    }
                    row++;
                }
                workbook.SaveAs(dialog.FileName);
            }
        }

        /// <summary>
        /// Reads a workbook written by <see cref="ExportToExcel"/> into the case: each row updates the event with
        /// its ID, or adds it. False when the user cancels.
        /// </summary>
        public static bool ImportToZALRONIX()
        {
            var dialog = new System.Windows.Forms.OpenFileDialog { Filter = WorkbookFilter };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            var caseObject = DatabaseHelper.CurrentCaseObject;
            using (var workbook = new XLWorkbook(dialog.FileName))
            {
                // Skip(1) drops the first used row, taken to be the header that export writes.
                foreach (var row in workbook.Worksheet(SheetName).RowsUsed().Skip(1))
                {
                    var id = row.Cell(1).GetValue<long>();
                    var component = caseObject.datComponents.FirstOrDefault(c => c.ComponentID == id);
                    // An ID the case lacks becomes a new component; an existing one is overwritten
                    // in place.
                    if (component == null)
                    {
                        caseObject.datComponents.Add(component = new component { ComponentID = id });
                        // Raising LastID keeps NewID, which returns ++LastID, from reusing an
                        // imported ID: with LastID 40 and an imported ID 57, LastID becomes 57 and
                        // the next NewID is 58.
                        caseObject.LastID = Math.Max(caseObject.LastID, id);
                    }
                    component.CaseNumber = row.Cell(2).GetValue<int>();
                    component.Tag = row.Cell(3).GetString();
                    component.Mtbf = row.Cell(4).GetValue<double>();
                    component.Mttr = row.Cell(5).GetValue<double>();
                    component.SparePoolID = row.Cell(6).IsEmpty() ? (long?)null : row.Cell(6).GetValue<long>();
                }
            }
            // With false, the file is written but HasChanges stays true, so closing can still put
            // back the last saved file.
            DatabaseHelper.SaveChanges(false);
            return true;
        }
    }
}
