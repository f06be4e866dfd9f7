using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;

namespace AppsTool
{
    /// <summary>
    /// Resource and folder helpers shared by the main window and the Create dialog.
    /// </summary>
    public class Utils
    {
        private ResourceManager mResourceManager;

        /// <summary>
        /// Reads the resources embedded for the given form type, so the dialog can use Main's strings.
        /// </summary>
        public Utils(Type type)
        {
            mResourceManager = new ResourceManager(type);
        }

        /// <summary>
        /// Strings for the current UI culture; names it lacks come from the neutral resources.
        /// </summary>
        public ResourceSet GetTargetResourceSet()
        {
            return mResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
        }

        /// <summary>
        /// The templates and the default sedona folder lie under the folder the program is started in.
        /// </summary>
        public static string GetWorkingDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// The log file lies beside the program, wherever it is started from.
        /// </summary>
        public static string GetExeDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Names, not paths, of the folders directly under path, in name order. A missing path gives
        /// an empty list, since a new sedona folder has no apps yet.
        /// </summary>
        public static List<string> GetAppOrTemplateList(string path, string pattern)
        {
            List<string> result = new List<string>();
            if (Directory.Exists(path))
            {
                foreach (string dir in Directory.GetDirectories(path, pattern))
                {
                    result.Add(Path.GetFileName(dir));
                }
                result.Sort();
            }
            return result;
        }

        /// <summary>
        /// Copies every file and subfolder of source into the existing target. File.Copy keeps the
        /// run bit of the VM that the copied app starts.
        /// </summary>
        public static void CopyFolder(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                string subTarget = Path.Combine(target, Path.GetFileName(dir));
                Directory.CreateDirectory(subTarget);
                CopyFolder(dir, subTarget);
            }
        }
    }
}
