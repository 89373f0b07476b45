/*
 * Runs a simulation across several BackgroundWorker runners and shows their progress in the
 * monitor window. Each RunnerInfo loads the model, builds the VSTA project and simulates its own
 * range of lifecycles, checking the window's STOP_SIMULATION and the static RESET_SIMULATION flag
 * between steps. A runner reports 0 to reset its row, and 100 with the lifecycle's utilised
 * capacity when a lifecycle ends; that advances OverallInfo and adds a chart point. When the last
 * successful runner removes its row, a second worker writes the results, and its completion
 * updates status, unit diagram and licenses. The handlers touch WPF controls, so the workers must
 * be started from the UI thread, whose context BackgroundWorker uses to raise them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BelneLia.ZALRONIX.Infrastructure.Extensions;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Infrastructure.Interfaces;
using BelneLia.ZALRONIX.Infrastructure.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using SimulationEngine;
using Titan.Dal;
using System.Diagnostics;
using Titan.Domain;
using BelneLia.ZALRONIX.Interfaces;
using Infragistics.Windows.Ribbon;
using BelneLia.ZALRONIX.Infrastructure.Events;

namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    /// <summary>
    /// Manages the event types for the various reports.
    /// </summary>
    public class EventInfo
    {
        /// <summary>
        /// Identifies the lifecycle.
        /// </summary>
        public string EventID;
        /// <summary>
        /// Identifies the name of the event.
        /// </summary>
        public string EventName;

        /// <summary>
        /// Initializes the class with the identification and the name of the event.
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Name"></param>
        public EventInfo(string ID, string Name)
        {
            EventID = ID;
            EventName = Name;
        }
    }
    /// <summary>
    /// Shows the progress of a run: each runner's lifecycle, the lifecycles completed, the results step, and a chart
    /// of the utilised capacity after each lifecycle. The runners read its stop flag.
    /// </summary>
    public partial class ZALRONIXSimulationMonitorWindow : UserControl
    {
        /// <summary>
        /// Volatile because the runners read it on worker threads while the UI thread writes it.
        /// This keeps each read current instead of letting a loop reuse an older value.
        /// </summary>
        private volatile bool _stopSimulation;

        public ZALRONIXSimulationMonitorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checked by every runner before loading, before building the project and at the start of
        /// each lifecycle. A stop seen inside the lifecycle loop ends the runner without marking it
        /// cancelled.
        /// </summary>
        public bool STOP_SIMULATION
        {
            get { return _stopSimulation; }
            set { _stopSimulation = value; }
        }

        /// <summary>The reset flag that the runners read, <see cref="DatabaseHelper.RESET_SIMULATION"/>.</summary>
        public bool RESET_SIMULATION
        {
            // No backing field: setting it here changes the static flag for every reader, not only
            // for this window's runners.
            get { return DatabaseHelper.RESET_SIMULATION; }
            set { DatabaseHelper.RESET_SIMULATION = value; }
        }

        /// <summary>Whether the next chart point is the first of a run.</summary>
        public bool FIRST_DATA { get; set; }

        /// <summary>
        /// Empties the polyline and shrinks the canvas back to width 1, the same floor UpdateChart
        /// uses.
        /// </summary>
        public void ClearChart()
        {
            xamlChart.Points.Clear();
            xamlChartCanvas.Width = 1;
        }

        /// <summary>
        /// Adds one point per finished lifecycle. Its x is the point's index and its y is 100 minus
        /// the utilised capacity. For example, with FIRST_DATA set, a value of 80 clears the chart
        /// and adds (0, 20). A fifth value of 65 then adds (4, 35) and widens the canvas to 4.
        /// </summary>
        public void UpdateChart(double utilizedCapacity)
        {
            // Lets a new run start a fresh chart without the caller clearing it. The flag is reset
            // at once so that later points append.
            if (FIRST_DATA)
            {
                ClearChart();
                FIRST_DATA = false;
            }
            xamlChart.Points.Add(new Point(xamlChart.Points.Count, 100 - utilizedCapacity));
            // The width follows the last x so the canvas spans every point. Math.Max keeps it at 1
            // when a single point gives 0.
            xamlChartCanvas.Width = Math.Max(1, xamlChart.Points.Count - 1);
        }
    }
    /// <summary>
    /// Defines the type of progress items.
    /// </summary>
    public class RunnerItem
    {
        private String mRunnerID;
        private int mRunnerPercent;

        /// <summary>
        /// Identifies a particular runner.
        /// </summary>
        public String RunnerID
        {
            get { return mRunnerID; }
            set { mRunnerID = value; }
        }

        /// <summary>
        /// Shows the percent of the progress that has been made.
        /// </summary>
        public int RunnerPercent
        {
            get { return mRunnerPercent; }
            set { mRunnerPercent = value; }
        }

        /// <summary>
        /// Creates the instance of the progress item and initializes it.
        /// </summary>
        /// <param name="thisRunnerID"></param>
        /// <param name="thisRunnerPercent"></param>
        public RunnerItem(string thisRunnerID, int thisRunnerPercent)
        {
            mRunnerID = thisRunnerID;
            mRunnerPercent = thisRunnerPercent;
        }

    }
    /// <summary>
    /// Exposes all the information that is needed by a particular runner.  A runner has to operate 
    /// in isolation.
    /// </summary>
    public class RunnerInfo
    {
        private static readonly ConcurrentDictionary<int, SimulationEngine.TitanCEApp> TitanCeApps =
            new ConcurrentDictionary<int, SimulationEngine.TitanCEApp>();

        /// <summary>
        /// Passed by ref into CERunLC, so the engine receives this runner's own worker during each
        /// lifecycle.
        /// </summary>
        private BackgroundWorker mRunner;
        /// <summary>
        /// Shared by all runners of the run. A runner removes its own row only on success, and the
        /// results stage starts when the collection becomes empty.
        /// </summary>
        private readonly ObservableCollection<RunnerItem> mProgressItems;
        /// <summary>
        /// Found by position once, then located by reference in WorkerProgress. As a result, index
        /// shifts caused by other runners' removals do not matter.
        /// </summary>
        private RunnerItem mProgress;
        private ZALRONIXSimulationMonitorWindow mProgressWindow;
        private int mOverallPercent;
        private int mRunnerID;
        private String mFilePath;
        private int mStartLC;
        private int mEndLC;
        private bool mError;
        private String mUserConstants = string.Empty;
        /// <summary>
        /// The last lifecycle's average utilised capacity, sent with the 100 progress report.
        /// </summary>
        private double UC;
        private int LCCounter;

        /// <summary>
        /// Initializes the class with the runner identification and with the path of the local temporary directory.
        /// Also creates the background worker to start the simulation run.
        /// </summary>
        /// <param name="RunnerID"></param>
        /// <param name="FilePath"></param>
        /// <param name="UserConstants"></param>
        /// <param name="StartLC"></param>
        /// <param name="EndLC"></param>
        /// <param name="ProgressItems"></param>
        /// <param name="ProgressWindow"></param>
        public RunnerInfo(int RunnerID, string FilePath, String UserConstants, int StartLC, int EndLC,
                          ObservableCollection<RunnerItem> ProgressItems, ref ZALRONIXSimulationMonitorWindow ProgressWindow)
        {
            mFilePath = FilePath;
            mUserConstants = UserConstants;
            //Create and set up the runner.
            mRunner = new BackgroundWorker();
            // The handlers are attached in the constructor, before StartRunner can call
            // RunWorkerAsync, so no event is raised without them.
            mRunner.DoWork += WorkerDoWork;
            mRunner.ProgressChanged += WorkerProgress;
            mRunner.RunWorkerCompleted += WorkerComplete;
            // Required because ReportProgress throws InvalidOperationException when this is false,
            // and WorkerDoWork reports at least once in every lifecycle.
            mRunner.WorkerReportsProgress = true;
            // Required because WorkerDoWork calls CancelAsync on its own worker to turn stop,
            // reset and engine failures into CancellationPending. CancelAsync throws
            // InvalidOperationException otherwise.
            mRunner.WorkerSupportsCancellation = true;
            mRunnerID = RunnerID;
            mStartLC = StartLC;
            mEndLC = EndLC;
            //ProgressItems is the bindable collection used by the datagrid.
            mProgressItems = ProgressItems;
            // Runner IDs are 1-based, so runner 1 takes row 0. The collection must already hold a
            // row for each runner, or this indexer throws ArgumentOutOfRangeException.
            mProgress = mProgressItems[mRunnerID - 1];
            // The window is read for STOP_SIMULATION and written by the progress handlers. The ref
            // parameter serves only to take this reference.
            mProgressWindow = ProgressWindow;
        }

        /// <summary>
        /// Starts the simulation runner on the background thread.
        /// </summary>
        public void StartRunner()
        {
            // Returns at once. RunWorkerAsync throws InvalidOperationException while this worker
            // is busy, so each RunnerInfo can have only one run in progress at a time.
            mRunner.RunWorkerAsync();
        }

        /// <summary>
        /// The doWork function of the BackgroundWorker
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            
            try
            {
                // Each run creates an engine instance and stores it in the static
                // Globals.TitanCeApp. Every later step in this method, including the catch block,
                // goes through that field.
                Globals.TitanCeApp = new TitanCEApp();
                // Checks stop and reset before loading the file. CancelAsync only sets
                // CancellationPending, and the check that follows turns it into a cancelled
                // result.
                if ((mProgressWindow.STOP_SIMULATION) || (DatabaseHelper.RESET_SIMULATION))
                {
                    mRunner.CancelAsync();
                }
                if (mRunner.CancellationPending)
                {
                    // Setting e.Cancel makes WorkerComplete see Cancelled, which resets the
                    // status, releases licenses and deletes the result folders. The 0 report
                    // clears this runner's bar.
                    e.Cancel = true;
                    mRunner.ReportProgress(0);
                    Globals.TitanCeApp.ExitTitan();
                    return;
                }

                // Load ZALRONIX File to create TitanCase
                Globals.TitanCeApp.CELoadFid(mRunnerID, mFilePath);

                //Check if user has cancelled simulation from progress window
                if ((mProgressWindow.STOP_SIMULATION) || (DatabaseHelper.RESET_SIMULATION))
                {
                    mRunner.CancelAsync();
                }
                if (mRunner.CancellationPending == true)
                {
                    e.Cancel = true;
                    mRunner.ReportProgress(0);
                    Globals.TitanCeApp.ExitTitan();
                    return;
                }

                // Create project //
                var isVsta4 = DatabaseHelper.GetVSTAProjectType();
                var vstaPath = DatabaseHelper.GetVstaPath(isVsta4);
                // Builds the project from the path chosen by the project type, then loads the user
                // constants into it under SimEvent. Every exit after this point calls CloseProject
                // before ExitTitan.
                Globals.TitanCeApp.NewRunner.CreateProject(vstaPath, isVsta4);
                Globals.TitanCeApp.NewRunner.LoadProject(mUserConstants, "SimEvent", isVsta4);
                
                //Simulate each lifecycle
                for (int LC = mStartLC; LC <= mEndLC; LC++)
                {
                    // The lifecycle range is inclusive: StartLC 1 and EndLC 5 simulate lifecycles
                    // 1 to 5. A stop here returns without setting e.Cancel, so WorkerComplete
                    // treats this runner as finished normally and removes its row.
                    if (mProgressWindow.STOP_SIMULATION)
                    {
                        Globals.TitanCeApp.NewRunner.CloseProject();
                        Globals.TitanCeApp.ExitTitan();
                        return;
                    }
                    // A reset only requests cancellation here. The CancellationPending check after
                    // the progress report acts on it before the lifecycle runs.
                    if (DatabaseHelper.RESET_SIMULATION)
                    {
                        mRunner.CancelAsync();
                    }

                    // Per-lifecycle files in the local temp folder. The plain concatenation
                    // expects DBLocalTempDir to end with a separator; lifecycle 7, for example,
                    // writes Results\7-Result.txt and Animation\7-Tracer.txt under it.
                    // WorkerComplete deletes both folders when a runner is cancelled.
                    string ResultPath = DatabaseHelper.DBLocalTempDir + @"Results\" + LC + "-Result.txt";
                    string TracerPath = DatabaseHelper.DBLocalTempDir + @"Animation\" + LC + "-Tracer.txt";

                    // Resets this runner's bar to 0 as the lifecycle starts.
                    mRunner.ReportProgress(0);

                    if (mRunner.CancellationPending)
                    {
                        e.Cancel = true;
                        mRunner.ReportProgress(0);
                        Globals.TitanCeApp.NewRunner.CloseProject();
                        Globals.TitanCeApp.ExitTitan();
                        return;
                    }

                    // Counts the lifecycles this runner has started, including one that later
                    // fails.
                    LCCounter++;
                    // The two comparisons with the range bounds tell CERunLC whether this
                    // lifecycle is this runner's first or its last. A false return is turned into
                    // cancellation, so a failed lifecycle ends the runner as cancelled rather than
                    // with an error.
                    if (Globals.TitanCeApp.CERunLC(LC, mError, ResultPath, TracerPath, mUserConstants, ref mRunner, false,LC== mStartLC,LC==mEndLC,false,false,false) == false)
                    {
                        mRunner.CancelAsync();
                    }

                    if (mRunner.CancellationPending)
                    {
                        e.Cancel = true;
                        mRunner.ReportProgress(0);
                        Globals.TitanCeApp.NewRunner.CloseProject();
                        Globals.TitanCeApp.ExitTitan();
                        return;
                    }

                    // Reads the focus unit's average utilised capacity and sends it as UserState
                    // with 100. WorkerProgress takes that report as the signal that a lifecycle
                    // has ended.
                    UC = Globals.TitanCeApp.SimData.Output.AverageUtilizedCapacity[Globals.TitanCeApp.FocusUnit_Index, 1];
                    mRunner.ReportProgress(100, UC);
                }
                // Normal end of the range: the project and engine are released, and WorkerComplete
                // sees neither cancellation nor error.
                Globals.TitanCeApp.NewRunner.CloseProject();
                Globals.TitanCeApp.ExitTitan();
            }
            catch (Exception ex)
            {
                // On any exception the project and engine are closed and a message is shown. The
                // exception is then rethrown so BackgroundWorker passes it to WorkerComplete as
                // e.Error.
                Globals.TitanCeApp.NewRunner.CloseProject();
                Globals.TitanCeApp.ExitTitan();
                MessageBox.Show(string.Format("Failure in ZALRONIXDocument::WorkerDoWork: {0}", ex.Message));
                throw;
            }
        } //END WorkerDoWork

        /// <summary>
        /// The Complete event handler of the background worker
        /// </summary>
        private void WorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // The document is resolved from the Unity container, not held. It is cast to
            // ZALRONIXDocument below to set its running and writing flags.
            var ZALRONIXDoc = ContainerHelper.s_unityContainer.Resolve<IAFRDocument>();
            try
            {
                // Cancellation of any runner resets the status, releases the tier licenses and
                // deletes the Results and Animation folders that all runners write into.
                if (e.Cancelled == true)
                {
                    ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.ClosingAll;
                    ModGeneral.UpdateStatusMessage("  Simulation Reset  ");
                    LicenseHelper.ReleaseTierLicenses();
                    if (System.IO.Directory.Exists(DatabaseHelper.DBLocalTempDir + "Results"))
                    {
                        System.IO.Directory.Delete(DatabaseHelper.DBLocalTempDir + "Results", true);
                    }
                    if (System.IO.Directory.Exists(DatabaseHelper.DBLocalTempDir + "Animation"))
                    {
                        System.IO.Directory.Delete(DatabaseHelper.DBLocalTempDir + "Animation", true);
                    }
                }
                else
                {
                    if (e.Error == null)
                    {

                        // Only a successful runner leaves the shared list; a cancelled or failed
                        // one keeps its row.
                        mProgressItems.Remove(mProgress);

                        // The runner that empties the list is the last successful one. It alone
                        // decides whether results are written.
                        if (mProgressItems.Count == 0)
                        {
                            mProgressWindow.ProcessorDock.Visibility = System.Windows.Visibility.Collapsed;

                            

                            // A reset that arrives after the last lifecycle still skips result
                            // writing and only reports the reset.
                            if (DatabaseHelper.RESET_SIMULATION)
                            {
                                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.ClosingAll;
                                ModGeneral.UpdateStatusMessage("  Simulation Reset  ");
                            }
                            else
                            {                              
                                // Announces the start, marks the document as writing results and
                                // starts a second worker that processes the output for mFilePath.
                                // ResultsComplete clears that mark again.
                                var eventAggregator = ModGeneral._unityContainer.Resolve<IEventAggregator>();
                                eventAggregator.GetEvent<MessagePanelEvent>().Publish(new MessagePanelEventArgs()
                                {
                                    MessageToAdd = "Results Writing Started: " + System.DateTime.Now.ToString("G")
                                });
                                (ZALRONIXDoc as ZALRONIXDocument).IsWritingResults = true;
                                // Process all the results //
                                var backgroundWorker = new BackgroundWorker();
                                backgroundWorker.DoWork += ResultsDoWork;
                                backgroundWorker.ProgressChanged += ResultsProgress;
                                backgroundWorker.RunWorkerCompleted += ResultsComplete;
                                backgroundWorker.WorkerReportsProgress = true;
                                backgroundWorker.WorkerSupportsCancellation = true;
                                backgroundWorker.RunWorkerAsync();
                            }
                        }
                    }
                    else
                    {
                        // This is reached when WorkerDoWork rethrew an exception, which arrives
                        // here as e.Error.
                        ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Hazard;
                        ModGeneral.UpdateStatusMessage("  Simulation Failed  ");
                    }
                }
            }
            catch (Exception err)
            {
                // Errors in this handler are shown instead of thrown, so the finally block still
                // updates the running flag and commands.
                MessageBox.Show(err.Message);
            }
            finally
            {
                // the run goes on until its last runner has ended, unless it was reset or failed
                if (e.Cancelled || e.Error != null || mProgressItems.Count == 0)
                {
                    (ZALRONIXDoc as ZALRONIXDocument).IsSimulationRunning = false;
                }
                // Posted to the dispatcher so that WPF re-evaluates command availability after the
                // running flag may have changed.
                Application.Current.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
        } //END WorkerComplete

        /// <summary>
        /// The Progress event handler of the background worker
        /// </summary>
        private void WorkerProgress(object sender, ProgressChangedEventArgs e)
        {
            // Sets the percentage on the row object itself. Items.Refresh is needed because
            // RunnerItem raises no change notification for the grid.
            mProgressItems[mProgressItems.IndexOf(mProgress)].RunnerPercent = e.ProgressPercentage;
            mProgressWindow.xamlRunnerProgressList.Items.Refresh();

            // Only a 100 report carries UserState, so the cast to double is safe only here. Each
            // such report counts one lifecycle: 3 completed of a Total of 12 gives round(25.0) =
            // 25 percent, and one chart point is added.
            if (e.ProgressPercentage == 100)
            {
                OverallInfo.CompletedLifecycle();
                mProgressWindow.xamlOverallProgress.Value = OverallInfo.OverallPercent;
                mProgressWindow.UpdateChart((double)e.UserState);
            }
        } //END WorkerProgress

        #region Results Worker Methods

        /// <summary>
        /// Runs on the results worker's thread. ResultClass receives that worker so it can report
        /// progress to ResultsProgress.
        /// </summary>
        private void ResultsDoWork(object sender, DoWorkEventArgs e)
        {
            ResultClass ResultCls = new ResultClass();
            ResultCls.Results_DoWork(mFilePath, (BackgroundWorker)sender);
        }   //END ResultsDoWork

        private void ResultsProgress(object sender, ProgressChangedEventArgs e)
        {
            // A 0 report leaves the results bar at its last value instead of dropping it back.
            if (e.ProgressPercentage == 0)
            {
                return;
            }
            mProgressWindow.xamlResultsProgress.Value = e.ProgressPercentage;
        } //END ResultsProgress

        private void ResultsComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both bars are zeroed for the next run, whether writing failed or succeeded.
            mProgressWindow.xamlOverallProgress.Value = 0;
            mProgressWindow.xamlResultsProgress.Value = 0;
            var ZALRONIXDoc = ContainerHelper.s_unityContainer.Resolve<IAFRDocument>();
            // Elapsed time is measured from the document's RunTime to the end of result writing.
            TimeSpan tspan = DateTime.Now - (ZALRONIXDoc as ZALRONIXDocument).RunTime;
            var eventAggregator = ModGeneral._unityContainer.Resolve<IEventAggregator>();
            if (e.Error != null)
            {
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Hazard;
                ModGeneral.UpdateStatusMessage("  Results Writing Failed  ");
                eventAggregator.GetEvent<MessagePanelEvent>().Publish(new MessagePanelEventArgs()
                {
                    MessageToAdd = "Results Writing Failed: " + e.Error.Message
                });
            }
            else
            {
                // Hours come from TotalHours, so runs longer than a day keep counting: 26 h 5 min
                // 9 s shows as 26:05:09.
                string resultsAvailable = "Results Available. Total Simulation Time (HH:MM:SS) " + ((int)tspan.TotalHours).ToString("D2") + ":" +
                    tspan.Minutes.ToString("D2") + ":" + tspan.Seconds.ToString("D2");
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Ready;
                ModGeneral.UpdateStatusMessage("  " + resultsAvailable + "  ");
                // Recorded only when writing succeeded.
                DatabaseHelper.CurrentCaseObject.LastRunTime = "Simulation Run";
                eventAggregator.GetEvent<MessagePanelEvent>().Publish(new MessagePanelEventArgs()
                {
                    MessageToAdd = resultsAvailable
                });
            }
            (ZALRONIXDoc as ZALRONIXDocument).IsWritingResults = false;
            // The unit diagram view models are rebuilt and the diagram reloaded after every
            // writing outcome.
            AddFlowHelper.InitializeAddFlowVMs(AddFlowHelper.AddFlowVMType.UnitDiagram);
            AddFlowHelper.GetUnitDiagram(true);
            Application.Current.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            // Licenses are released on both outcomes of result writing. The cancelled path in
            // WorkerComplete releases them itself.
            LicenseHelper.ReleaseTierLicenses();

        } //END ResultsComplete

        #endregion
    }
}
