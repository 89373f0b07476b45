using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using BelneLia.ZALRONIX.Resources.Localization;
using Titan.Dal;
using Titan.Dal.Models;

namespace BelneLia.ZALRONIX.Infrastructure.Helpers
{
    /// <summary>
    /// The open case and its file. The file is the case's store: changes are written to it as they are made
    /// (<see cref="SaveChanges"/> without accepting them), and the file as last saved is kept so that the user
    /// can still leave the changes out when the case is closed.
    /// </summary>
    public static class DatabaseHelper
    {
        private static byte[] _savedFile;

        static DatabaseHelper()
        {
            MissingEntities = new List<string>();
        }

        public static datCase CurrentCaseObject { get; private set; }

        /// <summary>Path of the open case file.</summary>
        public static string FidPathShared { get; private set; }

        /// <summary>Whether the case has changes that the user has not saved.</summary>
        public static bool HasChanges { get; private set; }

        /// <summary>The case's working folder for its run and script files, ending in a path separator.</summary>
        public static string DBLocalTempDir
        {
            get { return CurrentCaseObject.WorkingFolder; }
        }

        public static bool RESET_SIMULATION { get; set; }

        /// <summary>Entities that the objective stack names and the case lacks, as <see cref="DoesEntityExist"/> found them.</summary>
        public static List<string> MissingEntities { get; private set; }

        public static void Open(string path)
        {
            _savedFile = File.ReadAllBytes(path);
            CurrentCaseObject = CaseFile.Read(_savedFile);
            FidPathShared = path;
            HasChanges = false;
            MissingEntities.Clear();
            Directory.CreateDirectory(DBLocalTempDir);
        }

        public static void Close()
        {
            CurrentCaseObject = null;
            FidPathShared = null;
            _savedFile = null;
            HasChanges = false;
        }

        /// <summary>Writes the case to its file; with <paramref name="acceptChanges"/> the changes count as saved.</summary>
        public static void SaveChanges(bool acceptChanges)
        {
            if (!acceptChanges && BackStageHelper.IsFileReadOnly(FidPathShared))
            {
                // a read-only file keeps the changes in the case until they are saved elsewhere
                HasChanges = true;
                return;
            }
            var content = CaseFile.Write(CurrentCaseObject);
            File.WriteAllBytes(FidPathShared, content);
            if (acceptChanges)
            {
                _savedFile = content;
            }
            HasChanges = !acceptChanges;
        }

        /// <summary>Puts the case file back as it was last saved.</summary>
        public static void DiscardChanges()
        {
            if (!BackStageHelper.IsFileReadOnly(FidPathShared))
            {
                File.WriteAllBytes(FidPathShared, _savedFile);
            }
            HasChanges = false;
        }

        /// <summary>Saves the case to a new file, leaving the old one as it was last saved.</summary>
        public static void SaveAs(string path)
        {
            // a new file that cannot be written leaves the old one and its changes as they are
            File.WriteAllBytes(path, CaseFile.Write(CurrentCaseObject));
            if (HasChanges)
            {
                DiscardChanges();
            }
            FidPathShared = path;
            SaveChanges(true);
        }

        public static IEnumerable<datUnit> GetUnits()
        {
            return CurrentCaseObject.datUnits;
        }

        /// <summary>The tanks, manifolds included.</summary>
        public static IEnumerable<datTank> GetTanks()
        {
            return CurrentCaseObject.datTanks;
        }

        public static IEnumerable<datTank> GetTanksWithOutManifolds()
        {
            return CurrentCaseObject.datTanks.Where(t => !t.IsManifold);
        }

        /// <summary>The tracer rows of the open case's last run.</summary>
        public static IEnumerable<outTracer> GetTracerByCaseID()
        {
            return CurrentCaseObject == null ? Enumerable.Empty<outTracer>() : CurrentCaseObject.datTracers;
        }

        public static component GetComponentByID(long id)
        {
            return CurrentCaseObject.datComponents.FirstOrDefault(c => c.ComponentID == id);
        }

        /// <summary>Whether the case's key routines are a VSTA (C#) project rather than a Visual Basic one.</summary>
        public static bool GetVSTAProjectType()
        {
            return CurrentCaseObject.datSystem.CodeLanguage == 1;
        }

        /// <summary>The key routines' project file: in the Scripts folder beside the case's user constants.</summary>
        public static string GetVstaPath(bool isVsta)
        {
            return Path.Combine(DBLocalTempDir, "Scripts", isVsta ? "TitanScripts.csproj" : "TitanScripts.vbproj");
        }

        /// <summary>Finds the entities that the enabled objectives name and that are neither a unit nor a tank of the case.</summary>
        public static void DoesEntityExist()
        {
            var names = new HashSet<string>(CurrentCaseObject.datUnits.Select(u => u.Name).Concat(CurrentCaseObject.datTanks.Select(t => t.Name)));
            MissingEntities.Clear();
            MissingEntities.AddRange(CurrentCaseObject.datObjectives.Where(o => o.Enabled && !names.Contains(o.Entity)).Select(o => o.Entity).Distinct());
        }
    }

    /// <summary>The backstage's file operations on case files.</summary>
    public static class BackStageHelper
    {
        public static bool IsFileOpen
        {
            get { return DatabaseHelper.CurrentCaseObject != null; }
        }

        public static bool HasWriteAccessToFolder(string folder)
        {
            try
            {
                var probe = Path.Combine(folder, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>The path itself when no file has it, else the first free "name (n).ext" beside it.</summary>
        public static string MakeUnique(string path)
        {
            var folder = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var unique = path;
            for (int i = 1; File.Exists(unique); i++)
            {
                unique = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
            }
            return unique;
        }

        /// <summary>Writes a new case, with default run parameters and the chosen code language, and opens it.</summary>
        public static bool FileNew(string path)
        {
            var caseObject = new datCase();
            caseObject.datSystem = new datSystem { R1 = DateTime.Today, R3 = 1, R4 = 10, LifeCycles = 10, MissionTime = 8760, Timeslices = 365, CodeLanguage = Math.Max(0, ModGeneral.languageSelection) };
            try
            {
                CaseFile.Save(caseObject, path);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, SystemEnvironment.ProductName, "BackStageHelper::FileNew", true);
                return false;
            }
            return FileOpen(path);
        }

        public static bool IsFileReadOnly(string path)
        {
            return File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
        }

        public static bool FileOpen(string path)
        {
            try
            {
                DatabaseHelper.Open(path);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, SystemEnvironment.ProductName, "BackStageHelper::FileOpen", true);
                return false;
            }
        }

        /// <summary>Saves the case to its file (a read-only one through Save As); false when it could not be saved.</summary>
        public static bool FileSave(bool showErrors)
        {
            if (IsFileReadOnly(DatabaseHelper.FidPathShared))
            {
                return FileSaveAs();
            }
            try
            {
                DatabaseHelper.SaveChanges(true);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, SystemEnvironment.ProductName, "BackStageHelper::FileSave", showErrors);
                return false;
            }
        }

        public static bool FileSaveAs()
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = BelneLia.ZALRONIX.Resources.Localization.Infrastructure.lbl_FileFilter,
                DefaultExt = ".zalronix",
                FileName = Path.GetFileName(DatabaseHelper.FidPathShared)
            })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                try
                {
                    DatabaseHelper.SaveAs(dialog.FileName);
                    return true;
                }
                catch (Exception ex)
                {
                    ExceptionHelper.Log(ex, SystemEnvironment.ProductName, "BackStageHelper::FileSaveAs", true);
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the case before <paramref name="nextFilePath"/> (if any) is opened, offering first to save its
        /// changes; false when the user cancels or the changes could not be saved, and the case stays open.
        /// </summary>
        public static bool FileClose(string nextFilePath)
        {
            if (DatabaseHelper.HasChanges)
            {
                var answer = MessageBox.Show(string.Format(ShellComponents.msg_SaveChanges, Path.GetFileName(DatabaseHelper.FidPathShared)), SystemEnvironment.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Cancel || (answer == MessageBoxResult.Yes && !FileSave(true)))
                {
                    return false;
                }
                if (answer == MessageBoxResult.No)
                {
                    DatabaseHelper.DiscardChanges();
                }
            }
            DatabaseHelper.Close();
            return true;
        }
    }
}
