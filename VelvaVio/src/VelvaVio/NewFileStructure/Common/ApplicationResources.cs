/*
 * Exposes product metadata read from the executing assembly's attributes, along with paths to
 * item-definition files. Each getter reads again on every access, and a missing attribute yields
 * an empty string rather than null.
 */
using System.Reflection;
using System.IO;

namespace VelvaVio.NewFileStructure.Common
{
    public static class ApplicationResources
    {
        public static string ProductName
        {
            get { return Assembly.GetExecutingAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty; }
        }

        public static string ProductVersion
        {
            get { return Assembly.GetExecutingAssembly()?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? string.Empty; }
        }

        public static string BuildType
        {
            get { return Assembly.GetExecutingAssembly()?.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? string.Empty; }
        }

        public static string CompanyName
        {
            get { return Assembly.GetExecutingAssembly()?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty; }
        }

        public static string ExecutablePath
        {
            // Uses the directory holding the assembly file, not the current working directory. It
            // falls back to an empty string when GetDirectoryName yields null.
            get
            {
                string assemblyLocation = Assembly.GetExecutingAssembly()?.Location;
                return Path.GetDirectoryName(assemblyLocation) ?? string.Empty;
            }
        }

        /// <summary>
        /// This is a relative path, so the file paths below resolve against the current working
        /// directory unless combined with ExecutablePath. For example, FSCSystemTagsFile gives
        /// ItemDefs\FSCSystemTags.csv.
        /// </summary>
        public static string ItemDefsFolder
        {
            get { return "ItemDefs"; }
        }

        public static string FSCSystemTagsFile
        {
            get { return Path.Combine(ItemDefsFolder, "FSCSystemTags" + FileExtensions.CSV); }
        }

        public static string FSCBSystemTagsFile
        {
            get { return Path.Combine(ItemDefsFolder, "FSCBSystemTags" + FileExtensions.CSV); }
        }
    }

}
