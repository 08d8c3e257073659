/*
 * Writes tagspace.h into the application's temp directory, turning the memory sizing values of a
 * FirmwareSpecs into C macros grouped by analog, discrete, temporary and message storage. Discrete
 * and temporary analog counts are paired with preprocessor checks that stop the C build when a
 * count is not a multiple of 8. Nothing is checked on the C# side; the lines are joined with
 * newlines and written once, or a message box is shown if the directory is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DraveZa_Library;

namespace DraveZa
{
    public static class TagSpaceHGenerator
    {
        /// <summary>
        /// Each spec value is written through string concatenation, so its ToString text appears
        /// verbatim after the macro name.
        /// </summary>
        public static void generateHFile(FirmwareSpecs specs)
        {

            string directoryPath = App.Instance.TempDirectory;
            if (System.IO.Directory.Exists(directoryPath))
            {
                string filePath = directoryPath + "\\tagspace.h";

                string fileData = null;

                List<string> lines = new List<string>();

                lines.Add("#ifndef TAGSPACE_H_");
                lines.Add("#define TAGSPACE_H_");
                lines.Add("\n");

                lines.Add("#define TAGSPACE_VERSION " + specs.TAGSPACE_VERSION);

                lines.Add("\n");

                lines.Add("#define MAX_NUM_ANALOG_TAGS " + specs.MAX_NUM_ANALOG_TAGS);
                lines.Add("#define ANALOG_TAGS_MEMORY_SIZE_BYTES " + specs.ANALOG_TAGS_MEMORY_SIZE_BYTES);

                lines.Add("\n");

                lines.Add("#define MAX_NUM_ANALOG_SYS_TAGS " + specs.MAX_NUM_ANALOG_SYS_TAGS);
                lines.Add("#define ANALOG_SYS_TAGS_MEMORY_SIZE_BYTES " + specs.ANALOG_SYS_TAGS_MEMORY_SIZE_BYTES);

                lines.Add("\n");

                lines.Add("#define MAX_NUM_ANALOG_TEMP_TAGS " + specs.MAX_NUM_ANALOG_TEMP_TAGS);
                lines.Add("#define ANALOG_TEMP_TAGS_MEMORY_SIZE_BYTES " + specs.ANALOG_TEMP_TAGS_MEMORY_SIZE_BYTES);

                lines.Add("\n");

                lines.Add("#define MAX_NUM_DISCRETE_TAGS " + specs.MAX_NUM_DISCRETE_TAGS);
                lines.Add("#define DISCRETE_TAGS_MEMORY_SIZE_BYTES " + specs.DISCRETE_TAGS_MEMORY_SIZE_BYTES);
                // The emitted check fails the C build when the count leaves a remainder, e.g. 60 %
                // 8 = 4 stops compilation while 64 passes.
                lines.Add("#if MAX_NUM_DISCRETE_TAGS % 8");
                lines.Add("\t#error You can use a whole byte");
                lines.Add("#endif");

                lines.Add("\n");

                lines.Add("#define MAX_NUM_DISCRETE_SYS_TAGS " + specs.MAX_NUM_DISCRETE_SYS_TAGS);
                lines.Add("#define DISCRETE_SYS_TAGS_MEMORY_SIZE_BYTES " + specs.DISCRETE_SYS_TAGS_MEMORY_SIZE_BYTES);
                lines.Add("#if MAX_NUM_DISCRETE_SYS_TAGS % 8");
                lines.Add("\t#error You can use a whole byte");
                lines.Add("#endif");

                lines.Add("\n");

                lines.Add("\n");

                lines.Add("#define MAX_NUM_DISCRETE_TEMP_TAGS " + specs.MAX_NUM_DISCRETE_TEMP_TAGS);
                lines.Add("#define DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES " + specs.DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES);
                lines.Add("#if MAX_NUM_DISCRETE_TEMP_TAGS % 8");
                lines.Add("\t#error You can use a whole byte");
                lines.Add("#endif");

                lines.Add("\n");

                // Discrete temporary forced flags reuse the discrete temporary memory size rather
                // than getting their own value from specs.
                lines.Add("#define DISCRETE_TEMP_TAGS_FORCED_FLAGS_MEMORY_SIZE_BYTES DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES");
                // The macro is not parenthesized, so it expands as written. The check below
                // tests the tag count itself, which must be a multiple of 8. For
                // example, 64 passes, while 100 fails.
                lines.Add("#define ANALOG_TEMP_TAGS_FORCED_FLAGS_MEMORY_SIZE_BYTES MAX_NUM_ANALOG_TEMP_TAGS / 8");
                lines.Add("#if MAX_NUM_ANALOG_TEMP_TAGS % 8");
                lines.Add("    #error You can use a whole byte");
                lines.Add("#endif");


                lines.Add("\n");

                // Message sizes come straight from specs; the header does not tie
                // MESSAGE_MEMORY_SIZE_BYTES to the other two values.
                lines.Add("#define NUM_MESSAGES " + specs.NUM_MESSAGES);
                lines.Add("#define NUM_BYTES_IN_MESSAGE " + specs.NUM_BYTES_IN_MESSAGE);
                lines.Add("#define MESSAGE_MEMORY_SIZE_BYTES " + specs.MESSAGE_MEMORY_SIZE_BYTES);

                lines.Add("\n");

                lines.Add("#endif  /* TAGSPACE_H_ */");


                fileData += String.Join("\n", lines.ToArray());
                FileIO.WriteToTextFile(filePath, fileData);
            }
            else
            {
                // In this branch no file is written.
                MessageBox.Show("Temp Directory is missing or cannot be created",
                                   "Missing Temp Directory", MessageBoxButton.OK);
            }
        }
    }



}
