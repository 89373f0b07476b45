/*
 * Loads the case-file icon from the assembly's embedded resource on first access and returns that
 * same Icon afterwards.
 */
using System.Drawing;
using System.Reflection;

namespace BelneLia.ZALRONIX.Resources.Properties
{
    /// <summary>The module's images.</summary>
    public class Resources
    {
        private static Icon _aspenZALRONIX;

        /// <summary>The icon of a case file.</summary>
        public static Icon AspenZALRONIX
        {
            get { return _aspenZALRONIX ?? (_aspenZALRONIX = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("AspenZALRONIX.ico"))); }
        }
    }
}

namespace BelneLia.ZALRONIX.Resources
{
}
