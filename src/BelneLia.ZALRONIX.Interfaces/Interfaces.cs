using System.Collections;

namespace BelneLia.ZALRONIX.Interfaces
{
    /// <summary>The application's document: the view-model behind the ribbon and backstage commands.</summary>
    public interface IAFRDocument
    {
    }

    /// <summary>A results chart.</summary>
    public interface IAFRChart
    {
        /// <summary>The rows that the chart draws.</summary>
        IEnumerable Rows { get; }
    }
}
