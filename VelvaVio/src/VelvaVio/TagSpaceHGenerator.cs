/*
 * Writes tagspace.h, a C header of size and count macros whose values are copied as text from a
 * FirmwareSpecs object, into App.Instance.CrashDirectory; when that folder is missing it shows a
 * message box and writes nothing. Besides the copied values, it emits preprocessor checks that
 * stop the C build when a discrete or analog temp tag count is not a multiple of 8.
 */
using System.Collections.Generic;
using System.Linq;
using DraveZa_Library;
using System.IO;
using System.Windows;

namespace VelvaVio
{
    public static class TagSpaceHGenerator
    {
        public static void generateHFile(FirmwareSpecs specs)
        {
            string destination = App.Instance.CrashDirectory;
            if (System.IO.Directory.Exists(destination))
            {
                string filename = destination + @"\tagspace.h";
                string tagspaceH = null;

                List<string> tagspaceHContents = new List<string>();
                tagspaceHContents.Add("#ifndef TAGSPACE_H_");
                tagspaceHContents.Add("#define TAGSPACE_H_");
                tagspaceHContents.Add("\n");

                // Each spec value is concatenated using its ToString text, so whatever it prints
                // lands in the header unchanged.
                tagspaceHContents.Add("#define TAGSPACE_VERSION " + specs.TAGSPACE_VERSION);
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#define MAX_NUM_ANALOG_TAGS " + specs.MAX_NUM_ANALOG_TAGS);
                tagspaceHContents.Add("#define ANALOG_TAGS_MEMORY_SIZE_BYTES " + specs.ANALOG_TAGS_MEMORY_SIZE_BYTES);
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#define MAX_NUM_ANALOG_SYS_TAGS " + specs.MAX_NUM_ANALOG_SYS_TAGS);
                tagspaceHContents.Add("#define ANALOG_SYS_TAGS_MEMORY_SIZE_BYTES " + specs.ANALOG_SYS_TAGS_MEMORY_SIZE_BYTES);
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#define MAX_NUM_ANALOG_TEMP_TAGS " + specs.MAX_NUM_ANALOG_TEMP_TAGS);
                tagspaceHContents.Add("#define ANALOG_TEMP_TAGS_MEMORY_SIZE_BYTES " + specs.ANALOG_TEMP_TAGS_MEMORY_SIZE_BYTES);
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#define MAX_NUM_DISCRETE_TAGS " + specs.MAX_NUM_DISCRETE_TAGS);
                tagspaceHContents.Add("#define DISCRETE_TAGS_MEMORY_SIZE_BYTES " + specs.DISCRETE_TAGS_MEMORY_SIZE_BYTES);
                // #if N % 8 is true for any remainder, so 100 triggers the #error (100 % 8 = 4)
                // while 96 passes. MAX_NUM_ANALOG_TAGS and MAX_NUM_ANALOG_SYS_TAGS get no such
                // check.
                tagspaceHContents.Add("#if MAX_NUM_DISCRETE_TAGS % 8");
                tagspaceHContents.Add("\t#error You can use a whole byte");
                tagspaceHContents.Add("#endif");             
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#define MAX_NUM_DISCRETE_SYS_TAGS " + specs.MAX_NUM_DISCRETE_SYS_TAGS);
                tagspaceHContents.Add("#define DISCRETE_SYS_TAGS_MEMORY_SIZE_BYTES " + specs.DISCRETE_SYS_TAGS_MEMORY_SIZE_BYTES);
                tagspaceHContents.Add("#if MAX_NUM_DISCRETE_SYS_TAGS % 8");
                tagspaceHContents.Add("\t#error You can use a whole byte");
                tagspaceHContents.Add("#endif");
                tagspaceHContents.Add("\n");
                // Two "\n" entries in a row leave four blank lines here once joined, compared with
                // two after the other blocks.
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#define MAX_NUM_DISCRETE_TEMP_TAGS " + specs.MAX_NUM_DISCRETE_TEMP_TAGS);
                tagspaceHContents.Add("#define DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES " + specs.DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES);
                tagspaceHContents.Add("#if MAX_NUM_DISCRETE_TEMP_TAGS % 8");
                tagspaceHContents.Add("\t#error You can use a whole byte");
                tagspaceHContents.Add("#endif");
                tagspaceHContents.Add("\n");

                // The discrete temp forced-flag size is defined as the discrete temp memory size
                // macro itself, so it follows that spec value.
                tagspaceHContents.Add("#define DISCRETE_TEMP_TAGS_FORCED_FLAGS_MEMORY_SIZE_BYTES DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES");
                // One flag bit per analog temp tag. The tag count is checked against % 8, so
                // 128 tags gives 16 bytes and 72 tags gives 9 bytes, and both pass.
                tagspaceHContents.Add("#define ANALOG_TEMP_TAGS_FORCED_FLAGS_MEMORY_SIZE_BYTES (MAX_NUM_ANALOG_TEMP_TAGS / 8)");
                tagspaceHContents.Add("#if MAX_NUM_ANALOG_TEMP_TAGS % 8");
                tagspaceHContents.Add("    #error You can use a whole byte");
                tagspaceHContents.Add("#endif");
                tagspaceHContents.Add("\n");


                tagspaceHContents.Add("#define NUM_MESSAGES " + specs.NUM_MESSAGES);
                tagspaceHContents.Add("#define NUM_BYTES_IN_MESSAGE " + specs.NUM_BYTES_IN_MESSAGE);
                tagspaceHContents.Add("#define MESSAGE_MEMORY_SIZE_BYTES " + specs.MESSAGE_MEMORY_SIZE_BYTES);
                tagspaceHContents.Add("\n");

                tagspaceHContents.Add("#endif  /* TAGSPACE_H_ */");

                // tagspaceH starts as null, and += with null yields just the joined text.
                tagspaceH += string.Join("\n", tagspaceHContents.ToArray());

                FileIO.WriteToTextFile(filename, tagspaceH);
            }
            else
            {
                // No file is written and no error reaches the caller.
                System.Windows.MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
            }
        }
    }
}
