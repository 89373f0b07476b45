using System;

using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Infrastructure.Interfaces;
using Unity;
using BelneLia.ZALRONIX.Interfaces;
using System.Windows;

namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    /// <summary>
    /// Manages the counter for holding the overall progress, especially in a multiple run environment.
    /// Also determines the total count of the lifecycles.
    /// The count is updated whenever a lifecycle is finished.
    /// </summary>
    public static class OverallInfo
    {
        #region private variables

        private static Object Lock = new Object();
        private static double mCompleted = 0;
        /// <summary>
        /// Starts at 1, so the percentage is defined before any Total is set.
        /// </summary>
        private static double mTotal = 1;
        #endregion

        #region public properties

        /// <summary>
        /// Returns the integer value of the number of lifecycles completed.
        /// </summary>
        public static int OverallPercent { get; set; }

        /// <summary>
        /// Stores the total number of parameters/lifecycles.
        /// </summary>
        public static double Total
        {
            get { return mTotal; }
            set
            {
                // Setting a new Total resets the completed count, which starts a new run.
                mCompleted = 0;
                mTotal = value;
            }
        }

        /// <summary>
        /// Returns the total number of lifecycles.
        /// </summary>
        public static double LCTotal
        {
            get { return mTotal; }
        }

        #endregion

        #region public functions
        /// <summary>
        /// Increments the lifecycle counter and keeps the completed count accurate.  Also obtains a lock to avoid concurrent updates.
        /// </summary>
        public static void CompletedLifecycle()
        {
            // Lifecycles may finish concurrently, so the increment and the percentage are computed
            // under one lock.
            lock (Lock)
            {
                var ZALRONIXDoc = ContainerHelper.s_unityContainer.Resolve<IAFRDocument>();
                mCompleted++;
                // Math.Round rounds halves to even. For example, 1 of 8 gives 12.5, which becomes
                // 12, and 3 of 8 gives 37.5, which becomes 38.
                OverallPercent = (int)Math.Round((mCompleted / mTotal) * 100);
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Running;
                ModGeneral.UpdateStatusMessage("  Simulation Running ... " + mCompleted + " lifecycles completed  ");
            }
        }

        #endregion
    }
}
