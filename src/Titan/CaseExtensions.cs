using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Titan.Dal.Models;

namespace Titan.Domain.Extensions
{
    public static class CaseExtensions
    {
        /// <summary>
        /// Writes the case's user constants (one per event, named by its tag) for its key routines, in C# for a
        /// VSTA project and in Visual Basic otherwise, and returns the file's path.
        /// </summary>
        public static string GetUserConstants(this datCase caseObject, bool isVsta)
        {
            var code = new StringBuilder();
            code.AppendLine(isVsta ? "public static class UserConstants\n{" : "Public Module UserConstants");
            // Visual Basic names ignore letter case; a name already taken gets the event's ID
            var names = new HashSet<string>(isVsta ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            // Only components whose case number is 0 get a constant.
            foreach (var c in caseObject.datComponents.Where(c => c.CaseNumber == 0))
            {
                // Each character that is not a letter or digit becomes an underscore, so "Pump-1
                // A" gives "Pump_1_A". Different tags can therefore give the same name.
                var name = new string(c.Tag.Select(ch => char.IsLetterOrDigit(ch) ? ch : '_').ToArray());
                if (!names.Add(name))
                {
                    // For example, a second "Pump_1" with ID 42 becomes "Pump_1_42".
                    name += "_" + c.ComponentID;
                    names.Add(name);
                }
                // The "Event_" prefix makes each name start with a letter, even when the tag
                // starts with a digit.
                code.AppendLine(string.Format(isVsta ? "    public const long {0} = {1};" : "    Public Const {0} As Long = {1}", "Event_" + name, c.ComponentID));
            }
            code.AppendLine(isVsta ? "}" : "End Module");
            // The working folder is created if it is absent, and any earlier file of the same name
            // is overwritten.
            Directory.CreateDirectory(caseObject.WorkingFolder);
            var path = Path.Combine(caseObject.WorkingFolder, isVsta ? "UserConstants.cs" : "UserConstants.vb");
            File.WriteAllText(path, code.ToString());
            return path;
        }
    }
}
