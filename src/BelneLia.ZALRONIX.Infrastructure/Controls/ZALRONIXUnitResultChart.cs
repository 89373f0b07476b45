/*
 * Builds per-unit summaries from result rows and draws them as a bar chart rendered straight to a
 * DrawingContext. Units without result rows are left out. The means are computed once in the
 * constructor, so the chart shows the data as it was when the chart was created. Rows exposes the
 * same summaries, and the white background keeps a copied picture of the chart opaque.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelneLia.ZALRONIX.Interfaces;
using Titan.Dal.Models;

namespace BelneLia.ZALRONIX.Infrastructure.Controls
{
    /// <summary>A unit's results over the last run's lifecycles.</summary>
    public class UnitResultRow
    {
        public string Unit { get; set; }
        public double MeanAvailability { get; set; }
        public double MeanUtilizedCapacity { get; set; }
    }

    /// <summary>The unit report's chart: a bar for each unit's mean availability over the last run's lifecycles.</summary>
    public class ZALRONIXUnitResultChart : FrameworkElement, IAFRChart
    {
        /// <summary>
        /// Space in device-independent pixels left free on each side of the plot; the labels go in
        /// the bottom margin.
        /// </summary>
        private const double PlotMargin = 30;
        private readonly List<UnitResultRow> _rows;

        public ZALRONIXUnitResultChart(IEnumerable<datUnit> units)
        {
            // Means are taken over all of a unit's result rows, e.g. availabilities 0.8 and 1.0
            // give 0.9. Leaving out units with no rows keeps Average from throwing on an empty
            // sequence.
            _rows = units.Where(u => u.outUnitDatas.Any()).Select(u => new UnitResultRow
            {
                Unit = u.Name,
                MeanAvailability = u.outUnitDatas.Average(d => d.Availability),
                MeanUtilizedCapacity = u.outUnitDatas.Average(d => d.UtilizedCapacity)
            }).ToList();
            // Keeps the plot area positive: at least 240 wide and 140 high once the margins are
            // removed.
            MinWidth = 300;
            MinHeight = 200;
        }

        public IEnumerable Rows
        {
            get { return _rows; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // a white ground, so that the copied picture is not transparent
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            // Availability is taken as a fraction of the plot height, e.g. ActualHeight 200 gives
            // a 140 plot, and 0.9 draws a 126-high bar up from the baseline at y 170.
            var height = ActualHeight - 2 * PlotMargin;
            // Max(1, ...) avoids dividing by zero when there are no rows; e.g. width 300 with four
            // units gives 60 per slot.
            var barWidth = (ActualWidth - 2 * PlotMargin) / System.Math.Max(1, _rows.Count);
            for (int i = 0; i < _rows.Count; i++)
            {
                var left = PlotMargin + i * barWidth;
                var barHeight = height * _rows[i].MeanAvailability;
                // The bar fills the middle 80% of its slot, with 10% on each side. Its top is the
                // baseline minus the bar height because y grows downward.
                drawingContext.DrawRectangle(Brushes.SteelBlue, null, new Rect(left + barWidth * 0.1, PlotMargin + height - barHeight, barWidth * 0.8, barHeight));
                // The label wraps at the slot width, sits 4 below the baseline, and uses the
                // element's PixelsPerDip so text is sized for the display's DPI.
                var label = new FormattedText(string.Format(CultureInfo.CurrentCulture, "{0} ({1:P1})", _rows[i].Unit, _rows[i].MeanAvailability), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip) { MaxTextWidth = barWidth };
                drawingContext.DrawText(label, new Point(left, PlotMargin + height + 4));
            }
        }
    }
}
