/*
 * Writes password_levels.h into App.Instance.CrashDirectory, with one enumerator per
 * PASSWORD_LEVEL_ENUMS entry in array order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DraveZa_Library;

namespace VelvaVio
{
    public static class PasswordLevelsHeaderGenerator
    {
        public static void generateHFile(FirmwareSpecs specs)
        {
            
            // If CrashDirectory does not exist, only the message box is shown and no file is
            // written.
            string directoryPath = App.Instance.CrashDirectory;
            if (System.IO.Directory.Exists(directoryPath))
            {
                string filePath = directoryPath + "\\password_levels.h";
            

                string fileData = null;

                List<string> lines = new List<string>();

                lines.Add("#ifndef PASSWORD_LEVELS_H_");
                lines.Add("#define PASSWORD_LEVELS_H_");

                lines.Add("\n");

                lines.Add("typedef enum");
                lines.Add("{");
                // Each entry gets an "e" prefix and its index as its value: {"Operator","Admin"}
                // gives eOperator = 0 and eAdmin = 1, and an empty array leaves the enum body
                // empty.
                for (int i = 0; i < specs.PASSWORD_LEVEL_ENUMS.Length; i++)
                {
                    lines.Add("    e" + specs.PASSWORD_LEVEL_ENUMS[i] + ",");
                }
                lines.Add("} tePasswordLevels;");

                lines.Add("\n");

                lines.Add("#endif  /* PASSWORD_LEVELS_H_ */");

                fileData += String.Join("\n", lines.ToArray());
                FileIO.WriteToTextFile(filePath, fileData);
            }
            else
            {
                MessageBox.Show("Temp Directory is missing or cannot be created",
                                   "Missing Temp Directory", MessageBoxButton.OK);
            }
        }

       

    }

}
