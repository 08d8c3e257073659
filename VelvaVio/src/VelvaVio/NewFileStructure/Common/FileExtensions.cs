/*
 * File extension strings, each including its leading dot, for building file names.
 */
namespace VelvaVio.NewFileStructure.Common
{
    public static class FileExtensions
    {
        public static string CSV
        {
            get { return ".csv"; }
        }

        public static string EEP
        {
            get { return ".eep"; }
        }
    }
}
