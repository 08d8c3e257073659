/*
 * Writes the C sources that describe a firmware's system tags into the application's temp
 * directory. It produces a header with tag ID enums, definition structs and hook prototypes, plus
 * one of two matching definition tables. Tags whose valueType is "BIT" go to the discrete side and
 * all others to the analog side. Every pass walks systemTags in list order, so enum positions line
 * up with table rows only when the same list is passed to generateHeaderFile and to generateCFile
 * or generateA5CFile. Each method collects lines, joins them with newlines and writes its file
 * once; if the temp directory is absent it only shows a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DraveZa_Library;


namespace DraveZa
{
    /*****************************************************************************/
   
    public static class SystemTagCGenerator
    {

        /// <summary>
        /// Maps an e-prefixed type name to the designated-initializer suffix for a t32Union field.
        /// 8- and 16-bit types address element 0 of an array member, while the 32-bit types and the
        /// float name the member directly. For internalType "UINT16" the caller passes "eUINT16"
        /// and gets ".U16[0]", so a value of 100 becomes "{.U16[0] = 100}". Any name not listed
        /// returns an empty string, which leaves a bare "{ = 100}" in the row.
        /// </summary>
        private static string generateTypeString(string type)
        {
            string numString = "";
            switch (type)
            {
                case "eBIT":
                    numString = ".B[0]";
                    break;
                case "eUINT8":
                    numString = ".U8[0]";
                    break;
                case "eSINT8":
                    numString = ".S8[0]";
                    break;
                case "eUINT16":
                    numString = ".U16[0]";
                    break;
                case "eSINT16":
                    numString = ".S16[0]";
                    break;
                case "eUINT32":
                    numString = ".U32";
                    break;
                case "eSINT32":
                    numString = ".S32";
                    break;
                case "eFLOAT":
                    numString = ".F32";
                    break;
            }

            return numString;
        }
        /// <summary>
        /// Emits system_tags.h; layoutID is pasted verbatim after SYSTEM_TAGS_LAYOUT_ID, so it must
        /// already be valid C macro text.
        /// </summary>
        public static void generateHeaderFile(List<Tag> systemTags, string layoutID)
        {
            Common oCommon = new Common();
            string directoryPath = App.Instance.TempDirectory;
            if (System.IO.Directory.Exists(directoryPath))
            {
                // The path is built by plain concatenation with a backslash, giving a
                // Windows-style path.
                string filePath = directoryPath + "\\system_tags.h";
                uint numAnalogSystemTags = 0;
                uint numDiscreteSystemTags = 0;

                string fileData = null;

                List<string> lines = new List<string>();

                lines.Add("#ifndef SYSTEMTAGS_H");
                lines.Add("#define SYSTEMTAGS_H");
                lines.Add("");
                // On non-Windows builds both macros expand to nothing, so the same hook prototypes
                // compile there unchanged.
                lines.Add("#ifdef _WIN32");
                lines.Add("    #define WIN_DLL_EXPORT __declspec(dllexport)");
                lines.Add("    #define ADD_CALL __cdecl");
                lines.Add("#else");
                lines.Add("    #define WIN_DLL_EXPORT");
                lines.Add("    #define ADD_CALL");
                lines.Add("#endif");
                // After the join, a "\n" entry produces two blank lines, whereas an empty entry
                // produces one.
                lines.Add("\n");

                lines.Add("#define SYSTEM_TAGS_LAYOUT_ID " + layoutID);

                lines.Add("\n");

                lines.Add("typedef enum");
                lines.Add("{");
                lines.Add("    eAnalog,");
                lines.Add("    eDiscrete,");
                lines.Add("} teSystemTagTypes;");

                lines.Add("\n");

                lines.Add("typedef enum");
                lines.Add("{");

                // Enumerators start at 0 in list order, so each analog ID equals its row index in
                // AnalogSystemTagDefs. DisplayName is pasted into a C identifier unchanged, so it
                // must hold only identifier characters; two tags with the same name would give
                // duplicate enumerators.
                foreach (Tag itm in systemTags)
                {
                    if (itm.valueType != "BIT")
                    {
                        lines.Add("    e" + itm.DisplayName + ",");
                        numAnalogSystemTags++;
                    }

                }

                lines.Add("} teAnalogSystemTagIDs;");

                lines.Add("\n");

                lines.Add("typedef enum");
                lines.Add("{");

                // The discrete enum uses the same filter inverted and the same list order,
                // matching the row order of DiscreteSystemTagDefs.
                foreach (Tag itm in systemTags)
                {
                    if (itm.valueType == "BIT")
                    {
                        lines.Add("    e" + itm.DisplayName + ",");
                        numDiscreteSystemTags++;
                    }
                }


                lines.Add("} teDiscreteSystemTagIDs;");

                lines.Add("\n");

                // Hook pointers share this signature, which is the same one used by the prototypes
                // emitted further down.
                lines.Add("typedef INT8U(*SystemTagWriteHookFunc)(tsConfig*, t32Union*, INT8U*);");

                lines.Add("\n");

                lines.Add("typedef struct");
                lines.Add("{");

                lines.Add("    teAnalogSystemTagIDs TagID;");
                lines.Add("    t32Union Min;");
                lines.Add("    t32Union Max;");
                lines.Add("    t32Union Default;");
                lines.Add("    INT16U CRC;");
                lines.Add("    INT8U ReadOnly;");
                // Name holds up to 32 bytes; the table rows put the quoted DisplayName here and 0
                // into NullTerminator.
                lines.Add("    INT8U Name[32];");
                lines.Add("    INT8U NullTerminator;");
                lines.Add("    teDrawDataTypes Type;");
                lines.Add("    tePasswordLevels PasswordLevel;");
                lines.Add("    SystemTagWriteHookFunc WriteHookFunc;");

                lines.Add("} tsAnalogSystemTagDef;");

                lines.Add("\n");

                lines.Add("typedef struct");
                lines.Add("{");
                lines.Add("\tteDiscreteSystemTagIDs TagID;");
                lines.Add("\tINT8U Default;");
                lines.Add("\tINT16U CRC;");
                lines.Add("\tINT8U ReadOnly;");
                lines.Add("\tINT8U Name[32];");
                lines.Add("\tINT8U NullTerminator;");
                lines.Add("    teDrawDataTypes Type;");
                lines.Add("    tePasswordLevels PasswordLevel;");
                lines.Add("\tSystemTagWriteHookFunc WriteHookFunc;");

                lines.Add("} tsDiscreteSystemTagDef;");

                lines.Add("\n");

                // The counts gathered by the enum loops size the arrays; if no tag of a kind
                // exists, the macro is 0 and the array is declared with size 0.
                lines.Add("#define NUM_DISCRETE_SYSTEM_TAGS " + numDiscreteSystemTags);
                lines.Add("extern const tsDiscreteSystemTagDef DiscreteSystemTagDefs[NUM_DISCRETE_SYSTEM_TAGS];");

                lines.Add("#define NUM_ANALOG_SYSTEM_TAGS " + numAnalogSystemTags);
                lines.Add("extern const tsAnalogSystemTagDef AnalogSystemTagDefs[NUM_ANALOG_SYSTEM_TAGS];");


                lines.Add("\n");

                // Prototypes are emitted for tags whose hookFunc is anything but the literal text
                // "NULL", with all analog ones first and then all discrete ones. A function name
                // used by two tags is declared twice.
                foreach (Tag itm in systemTags)
                {
                    if (itm.hookFunc != "NULL")
                    {
                        if (itm.valueType != "BIT")
                        {
                            lines.Add("WIN_DLL_EXPORT INT8U ADD_CALL " + itm.hookFunc + "(tsConfig *Config, t32Union *NewValue, INT8U *Message);");
                        }
                    }
                }


                foreach (Tag itm in systemTags)
                {
                    if (itm.hookFunc != "NULL")
                    {
                        if (itm.valueType == "BIT")
                        {
                            lines.Add("WIN_DLL_EXPORT INT8U ADD_CALL " + itm.hookFunc + "(tsConfig *Config, t32Union *NewValue, INT8U *Message);");

                        }

                    }
                }

                lines.Add("\n");


                lines.Add("#endif");


        
                // Appending to the null fileData yields just the joined text.
                fileData += String.Join("\n", lines.ToArray());
                FileIO.WriteToTextFile(filePath, fileData);
            }
            else
            {
                // In this branch no file is written and generation continues for the caller.
                MessageBox.Show("Temp Directory is missing or cannot be created",
                                       "Missing Temp Directory", MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Emits system_tags.c with the analog table first, then the discrete one. Each row's
        /// fields follow the struct order declared in the header, and hooks are referenced by
        /// address.
        /// </summary>
        public static void generateCFile(List<Tag> systemTags)
        {
            Common oCommon = new Common();
            string directoryPath = App.Instance.TempDirectory;
            if (System.IO.Directory.Exists(directoryPath))
            {
                string filePath = directoryPath + "\\system_tags.c";

                string fileData = null;

                List<string> lines = new List<string>();

                lines.Add("#include \"Types.h\"");
                lines.Add("#include <limits.h>");
                lines.Add("#include \"Blockdef.h\"");
                lines.Add("#include \"password_levels.h\"");
                lines.Add("#include \"system_tags.h\"");
                lines.Add("#include <stddef.h>");
                lines.Add("\n");

                lines.Add("const tsAnalogSystemTagDef AnalogSystemTagDefs[NUM_ANALOG_SYSTEM_TAGS] =");
                lines.Add("{");
                
                // Each row holds, in order, the ID, Min, Max and Default unions, CRC, ReadOnly,
                // quoted name, the 0 terminator, the type enum, the password level and the hook.
                // All values are inserted as text without checking.
                foreach (Tag itm in systemTags)
                {
                    if (itm.valueType != "BIT")
                    {
                        String Hook = itm.hookFunc;
                        // The text "NULL" stays as a null pointer; any other name becomes an
                        // address, so "OnSpeedWrite" is written as "&OnSpeedWrite".
                        if (Hook != "NULL")
                        {
                            Hook = "&" + itm.hookFunc;
                        }

                     

                        // Example: DisplayName "Speed", internalType "UINT16", min 0, max 100
                        // gives "{eSpeed, {.U16[0] = 0}, {.U16[0] = 100}, ...". The same
                        // e-prefixed type name, here eUINT16, also fills the Type field.
                        lines.Add("     {e" + itm.DisplayName + ", " +
                            "{" + generateTypeString("e" + itm.internalType) + " = " +  itm.minValue + "}, " +
                            "{" + generateTypeString("e" + itm.internalType) + " = " + itm.maxValue + "}, " +
                            "{" + generateTypeString("e" + itm.internalType) + " = " + itm.Default + "}, " + 
                            itm.CRC + ", " +
                            itm.ReadOnly + ", \"" +
                            itm.DisplayName + "\", 0, " + "e" + itm.internalType + ", " +
                            itm.passwordLevel + ", " +
                            Hook + "},");

                    }

                }

                lines.Add("};");
                lines.Add("\n");


                lines.Add("const tsDiscreteSystemTagDef DiscreteSystemTagDefs[NUM_DISCRETE_SYSTEM_TAGS] =");
                lines.Add("{");


                // Discrete Default is written as a bare value because the struct field is an INT8U
                // rather than a union.
                foreach (Tag itm in systemTags)
                {
                    if (itm.valueType == "BIT")
                    {
           
                        String Hook = itm.hookFunc;
                        if (Hook != "NULL")
                        {
                            Hook = "&" + itm.hookFunc;
                        }

                        lines.Add("     {e" + itm.DisplayName + ", " +
                            itm.Default + ", " + itm.CRC + ", " +
                            itm.ReadOnly + ", \"" +
                            itm.DisplayName + "\", 0, " + "e" + itm.internalType + ", " + 
                            itm.passwordLevel + ", " + 
                            Hook + "},");

                    }

                }

                // The file ends at this closing brace, with no trailing newline.
                lines.Add("};");

                fileData += String.Join("\n", lines.ToArray());
                FileIO.WriteToTextFile(filePath, fileData);
            }
            else
            {
                MessageBox.Show("Temp Directory is missing or cannot be created",
                                       "Missing Temp Directory", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Writes system_tagsA5.c with the same table layout as generateCFile, with two
        /// differences: every hook is NULL, and the value 4294967295 in Default or maxValue gets a
        /// U suffix. minValue is copied unchanged.
        /// </summary>
        public static void generateA5CFile(List<Tag> systemTags)
        {
            Common oCommon = new Common();
            string directoryPath = App.Instance.TempDirectory;
            if (System.IO.Directory.Exists(directoryPath))
            {
                string filePath = directoryPath + "\\system_tagsA5.c";

                string fileData = null;

                List<string> lines = new List<string>();

                lines.Add("#include \"Types.h\"");
                lines.Add("#include <limits.h>");
                lines.Add("#include \"Blockdef.h\"");
                lines.Add("#include \"password_levels.h\"");
                lines.Add("#include \"system_tags.h\"");
                lines.Add("#include <stddef.h>");
                lines.Add("\n");

                lines.Add("const tsAnalogSystemTagDef AnalogSystemTagDefs[NUM_ANALOG_SYSTEM_TAGS] =");
                lines.Add("{");

                foreach (Tag itm in systemTags)
                {
                    if (itm.valueType != "BIT")
                    {
                        // Hook is fixed to "NULL" whatever hookFunc holds, so none of the header's
                        // hook prototypes are referenced from this table.
                        String Hook = "NULL";
                        string defaultValue = itm.Default;
                        // The comparison is on exact text: "4294967295" becomes "4294967295U", so
                        // the literal is unsigned in C, but "0xFFFFFFFF" or any other spelling is
                        // left as is.
                        if (itm.Default == "4294967295")
                        {
                            defaultValue += "U";
                        }

                        string maxValue = itm.maxValue;
                        if (itm.maxValue == "4294967295")
                        {
                            maxValue += "U";
                        }

                        lines.Add("     {e" + itm.DisplayName + ", " +
                            "{" + generateTypeString("e" + itm.internalType) + " = " + itm.minValue + "}, " +
                            "{" + generateTypeString("e" + itm.internalType) + " = " + maxValue+ "}, " +
                            "{" + generateTypeString("e" + itm.internalType) + " = " + defaultValue + "}, " +
                            itm.CRC + ", " +
                            itm.ReadOnly + ", \"" +
                            itm.DisplayName + "\", 0, " + "e" + itm.internalType + ", " +
                            itm.passwordLevel + ", " +
                            Hook + "},");

                    }

                }

                lines.Add("};");
                lines.Add("\n");


                lines.Add("const tsDiscreteSystemTagDef DiscreteSystemTagDefs[NUM_DISCRETE_SYSTEM_TAGS] =");
                lines.Add("{");


                foreach (Tag itm in systemTags)
                {
                    if (itm.valueType == "BIT")
                    {
                        // Discrete rows here also carry a NULL hook regardless of hookFunc.
                        String Hook = "NULL";
                     

                        lines.Add("     {e" + itm.DisplayName + ", " +
                            itm.Default + ", " + itm.CRC + ", " +
                            itm.ReadOnly + ", \"" +
                            itm.DisplayName + "\", 0, " + "e" + itm.internalType + ", " +
                            itm.passwordLevel + ", " +
                            Hook + "},");

                    }

                }

                lines.Add("};");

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
