/*
 * Emits the C source that the firmware build uses for system tags. generateHeaderFile writes
 * system_tags.h with the tag ID enums, the definition structs, the array sizes and the hook
 * prototypes, while generateCFile and generateA5CFile write system_tags.c or system_tagsA5.c
 * holding the constant arrays of those structs. Each generator writes into
 * App.Instance.CrashDirectory, and when that folder is absent it shows a message box and writes
 * nothing. Every method splits the same tag list the same way, with tags whose valueType is not
 * "BIT" as analog and tags equal to "BIT" as discrete. Enum positions in the header therefore
 * match row positions in the arrays only when header and C file come from the same list in the
 * same order. Text is gathered line by line in a List<string> and joined with newlines before
 * FileIO.WriteToTextFile saves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveZa_Library;
using System.IO;
using System.Windows;

namespace VelvaVio
{
    public static class SystemTagCGenerator
    {
        /// <summary>
        /// Returns the member selector for a t32Union designated initializer, given a type name
        /// that already carries the "e" prefix; callers build it as "e" + internalType. The 8- and
        /// 16-bit types pick element [0] of their array member, while the 32-bit and float types
        /// name the member directly. For example, internalType "UINT16" becomes "eUINT16" and maps
        /// to ".U16[0]", so a minimum of 0 is written as {.U16[0] = 0}. Any name not in the switch
        /// returns the empty string.
        /// </summary>
        private static string generateTypeString(string type)
        {
            string internalTypeString = "";
            switch (type)
            {
                case "eBIT":
                    internalTypeString = ".B[0]";
                    break;
                case "eUINT8":
                    internalTypeString = ".U8[0]";
                    break;
                case "eSINT8":
                    internalTypeString = ".S8[0]";
                    break;
                case "eUINT16":
                    internalTypeString = ".U16[0]";
                    break;
                case "eSINT16":
                    internalTypeString = ".S16[0]";
                    break;
                case "eUINT32":
                    internalTypeString = ".U32";
                    break;
                case "eSINT32":
                    internalTypeString = ".S32";
                    break;
                case "eFLOAT":
                    internalTypeString = ".F32";
                    break;
            }
            return internalTypeString;
        }

        /// <summary>
        /// Builds system_tags.h from systemTags. The two counters are incremented while the enum
        /// members are emitted, and they are then written as NUM_ANALOG_SYSTEM_TAGS and
        /// NUM_DISCRETE_SYSTEM_TAGS, which size the arrays defined by either C generator.
        /// </summary>
        public static void generateHeaderFile(List<Tag> systemTags, string layoutID)
        {
            Common thisCommon = new Common();
            string destination = App.Instance.CrashDirectory;
            string filename = null;
            if (System.IO.Directory.Exists(destination))
            {
                filename = destination + @"\system_tags.h";

                UInt32 numAnalogSystemTags = 0;
                UInt32 numDiscreteSystemTags = 0;

                string systemTagsH = null;

                List<string> systemTagsHContents = new List<string>();

                systemTagsHContents.Add("#ifndef SYSTEMTAGS_H");
                systemTagsHContents.Add("#define SYSTEMTAGS_H");
                // Add("") yields one blank line after the join, while each Add("\n") below yields
                // two, because the element's own newline sits between two join separators.
                systemTagsHContents.Add("");

                //Standard system tags.h header
                systemTagsHContents.Add("#ifdef _WIN32");
                // On Windows builds the hook prototypes further down are marked for DLL export
                // with the cdecl convention; on other targets both macros expand to nothing.
                systemTagsHContents.Add("    #define WIN_DLL_EXPORT __declspec(dllexport)");
                systemTagsHContents.Add("    #define ADD_CALL __cdecl");
                systemTagsHContents.Add("#else");
                systemTagsHContents.Add("    #define WIN_DLL_EXPORT");
                systemTagsHContents.Add("    #define ADD_CALL");
                systemTagsHContents.Add("#endif");
                systemTagsHContents.Add("\n");


                // layoutID is pasted in verbatim, so it must already be valid C token text, such
                // as a number.
                systemTagsHContents.Add("#define SYSTEM_TAGS_LAYOUT_ID " + layoutID);
                systemTagsHContents.Add("\n");

                // With C's default numbering, eAnalog is 0 and eDiscrete is 1.
                systemTagsHContents.Add("typedef enum");
                systemTagsHContents.Add("{");
                systemTagsHContents.Add("    eAnalog,");
                systemTagsHContents.Add("    eDiscrete,");
                systemTagsHContents.Add("} teSystemTagTypes;");
                systemTagsHContents.Add("\n");

                systemTagsHContents.Add("typedef enum");
                systemTagsHContents.Add("{");
                // Analog IDs are the tags whose valueType is not exactly "BIT", in list order,
                // starting at 0. For example, a list Pressure (UINT16), Alarm (BIT), Speed (FLOAT)
                // gives ePressure = 0 and eSpeed = 1 here, and eAlarm = 0 in the discrete enum
                // below.
                foreach (Tag eachAnalogTag in systemTags)
                {
                    if (eachAnalogTag.valueType != "BIT")
                    {
                        // DisplayName becomes part of a C identifier unchanged, so it may hold
                        // only characters valid there, and two tags with the same name would
                        // declare the same enumerator twice.
                        systemTagsHContents.Add("    e" + eachAnalogTag.DisplayName + ",");
                        numAnalogSystemTags++;
                    }
                }
                systemTagsHContents.Add("} teAnalogSystemTagIDs;");
                systemTagsHContents.Add("\n");

                systemTagsHContents.Add("typedef enum");
                systemTagsHContents.Add("{");
                foreach (Tag eachDiscreteTag in systemTags)
                {
                    if (eachDiscreteTag.valueType == "BIT")
                    {
                        systemTagsHContents.Add("    e" + eachDiscreteTag.DisplayName + ",");
                        numDiscreteSystemTags++;
                    }
                }
                systemTagsHContents.Add("} teDiscreteSystemTagIDs;");
                systemTagsHContents.Add("\n");

                // tsConfig, t32Union, INT8U and the other types used from here on are not defined
                // in this header, so they must be declared before it is included, as system_tags.c
                // does with Types.h, Blockdef.h and password_levels.h.
                systemTagsHContents.Add("typedef INT8U(*SystemTagWriteHookFunc)(tsConfig*, t32Union*, INT8U*);");
                systemTagsHContents.Add("\n");

                //new analog system tag definition
                systemTagsHContents.Add("typedef struct");
                // Field order here is the order in which both row builders write each row's
                // values: ID, Min, Max, Default, CRC, ReadOnly, Name, a literal 0 for
                // NullTerminator, Type, PasswordLevel and the hook pointer. Reordering a field
                // here needs the same change in generateCFile and generateA5CFile.
                systemTagsHContents.Add("{");
                systemTagsHContents.Add("    teAnalogSystemTagIDs TagID;");
                systemTagsHContents.Add("    t32Union Min;");
                systemTagsHContents.Add("    t32Union Max;");
                systemTagsHContents.Add("    t32Union Default;");
                systemTagsHContents.Add("    INT16U CRC;");
                systemTagsHContents.Add("    INT8U ReadOnly;");
                systemTagsHContents.Add("    INT8U Name[32];");
                systemTagsHContents.Add("    INT8U NullTerminator;");
                systemTagsHContents.Add("    teDrawDataTypes Type;");
                systemTagsHContents.Add("    tePasswordLevels PasswordLevel;");
                systemTagsHContents.Add("    SystemTagWriteHookFunc WriteHookFunc;");
                systemTagsHContents.Add("} tsAnalogSystemTagDef;");
                systemTagsHContents.Add("\n");

                //new discrete system tag definition
                systemTagsHContents.Add("typedef struct");
                systemTagsHContents.Add("{");
                // Discrete definitions hold a single INT8U Default instead of the three unions;
                // the tab versus space indents only affect the emitted text.
                systemTagsHContents.Add("\tteDiscreteSystemTagIDs TagID;");
                systemTagsHContents.Add("\tINT8U Default;");
                systemTagsHContents.Add("\tINT16U CRC;");
                systemTagsHContents.Add("\tINT8U ReadOnly;");
                systemTagsHContents.Add("\tINT8U Name[32];");
                systemTagsHContents.Add("\tINT8U NullTerminator;");
                systemTagsHContents.Add("    teDrawDataTypes Type;");
                systemTagsHContents.Add("    tePasswordLevels PasswordLevel;");
                systemTagsHContents.Add("\tSystemTagWriteHookFunc WriteHookFunc;");
                systemTagsHContents.Add("} tsDiscreteSystemTagDef;");
                systemTagsHContents.Add("\n");

                // Both counts come from the enum loops above, so a list with no BIT tags gives
                // NUM_DISCRETE_SYSTEM_TAGS 0.
                systemTagsHContents.Add("#define NUM_DISCRETE_SYSTEM_TAGS " + numDiscreteSystemTags.ToString());
                systemTagsHContents.Add("extern const tsDiscreteSystemTagDef DiscreteSystemTagDefs[NUM_DISCRETE_SYSTEM_TAGS];");
                systemTagsHContents.Add("#define NUM_ANALOG_SYSTEM_TAGS " + numAnalogSystemTags.ToString());
                systemTagsHContents.Add("extern const tsAnalogSystemTagDef AnalogSystemTagDefs[NUM_ANALOG_SYSTEM_TAGS];");
                systemTagsHContents.Add("\n");

                // A prototype is emitted only when hookFunc is not the literal text "NULL". Analog
                // hooks come first, then discrete ones, and all share the SystemTagWriteHookFunc
                // signature so their addresses fit the struct field. A hook name used by two tags
                // is declared twice, which C accepts for identical prototypes.
                foreach (Tag eachAnalogTag in systemTags)
                {
                    if ((eachAnalogTag.hookFunc != "NULL") && (eachAnalogTag.valueType != "BIT"))
                    {
                        systemTagsHContents.Add("WIN_DLL_EXPORT INT8U ADD_CALL " + eachAnalogTag.hookFunc + "(tsConfig *Config, t32Union *NewValue, INT8U *Message);");
                    }
                }

                foreach (Tag eachDiscreteTag in systemTags)
                {
                    if ((eachDiscreteTag.hookFunc != "NULL") && (eachDiscreteTag.valueType == "BIT"))
                        systemTagsHContents.Add("WIN_DLL_EXPORT INT8U ADD_CALL " + eachDiscreteTag.hookFunc + "(tsConfig *Config, t32Union *NewValue, INT8U *Message);");
                }


                systemTagsHContents.Add("\n");
                systemTagsHContents.Add("#endif");

                // systemTagsH starts as null, and += treats null as empty, so the result is just
                // the joined text.
                systemTagsH += string.Join("\n", systemTagsHContents.ToArray());

                FileIO.WriteToTextFile(filename, systemTagsH);
            }
            else
            {
                // Reached when CrashDirectory does not exist; nothing is created or written, and
                // the caller gets no error back.
                System.Windows.MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Writes system_tags.c, which includes system_tags.h after the headers that define its
        /// types and fills the two arrays sized by the header's counts. It must be paired with a
        /// header generated from the same list.
        /// </summary>
        public static void generateCFile(List<Tag> systemTags)
        {
            Common thisCommon = new Common();
            string destination = App.Instance.CrashDirectory;
            string filename = null;
            if (System.IO.Directory.Exists(destination))
            {
                filename = destination + @"\system_tags.c";

                string systemTagsC = null;

                List<string> systemTagsCContents = new List<string>();

                systemTagsCContents.Add("#include \"Types.h\"");
                systemTagsCContents.Add("#include <limits.h>");
                systemTagsCContents.Add("#include \"Blockdef.h\"");
                systemTagsCContents.Add("#include \"password_levels.h\"");
                systemTagsCContents.Add("#include \"system_tags.h\"");
                systemTagsCContents.Add("#include <stddef.h>");
                systemTagsCContents.Add("\n");

                //new analog system tag definition
                systemTagsCContents.Add("const tsAnalogSystemTagDef AnalogSystemTagDefs[NUM_ANALOG_SYSTEM_TAGS] =");
                systemTagsCContents.Add("{");
                foreach (Tag eachAnalogTag in systemTags)
                {
                    // Same filter and order as the analog enum in the header, so row n holds the
                    // tag whose ID is n.
                    if (eachAnalogTag.valueType != "BIT")
                    {
                        string hookFunc = eachAnalogTag.hookFunc;
                        // A real hook is written as its address, so MyHook becomes &MyHook; the
                        // text "NULL" stays as is and names the null pointer macro from stddef.h.
                        if (hookFunc != "NULL")
                        {
                            hookFunc = "&" + eachAnalogTag.hookFunc;
                        }

                        // For a tag Speed with internalType UINT16, minValue 0, maxValue 100,
                        // Default 50 and no hook, the row reads {eSpeed, {.U16[0] = 0}, {.U16[0] =
                        // 100}, {.U16[0] = 50}, CRC, ReadOnly, "Speed", 0, eUINT16, passwordLevel,
                        // NULL},. Values are pasted as text, so each must already be a valid C
                        // constant for that member. The name goes between quotes without escaping,
                        // and the comma after the last row is allowed in a C initializer.
                        systemTagsCContents.Add("     {e" + eachAnalogTag.DisplayName + ", "
                                                    + "{" + generateTypeString("e" + eachAnalogTag.internalType) + " = " + eachAnalogTag.minValue + "}, "
                                                    + "{" + generateTypeString("e" + eachAnalogTag.internalType) + " = " + eachAnalogTag.maxValue + "}, "
                                                    + "{" + generateTypeString("e" + eachAnalogTag.internalType) + " = " + eachAnalogTag.Default + "}, "
                                                    + eachAnalogTag.CRC.ToString() + ", "
                                                    + eachAnalogTag.ReadOnly.ToString() + ", "
                                                    + "\"" + eachAnalogTag.DisplayName + "\"" + ", "
                                                    + "0, "
                                                    + "e" + eachAnalogTag.internalType + ", "
                                                    + eachAnalogTag.passwordLevel + ", "
                                                    + hookFunc
                                                    + "},"
                                                 );
                    }
                }
                systemTagsCContents.Add("};");
                systemTagsCContents.Add("\n");

                //new discrete system tag definition
                systemTagsCContents.Add("const tsDiscreteSystemTagDef DiscreteSystemTagDefs[NUM_DISCRETE_SYSTEM_TAGS] =");
                systemTagsCContents.Add("{");
                foreach (Tag eachDiscreteTag in systemTags)
                {
                    if (eachDiscreteTag.valueType == "BIT")
                    {
                        string hookFunc = eachDiscreteTag.hookFunc;
                        if (hookFunc != "NULL")
                        {
                            hookFunc = "&" + eachDiscreteTag.hookFunc;
                        }
                        // Discrete rows write Default directly, without a union, to match the
                        // single INT8U Default field.
                        systemTagsCContents.Add("     {e" + eachDiscreteTag.DisplayName + ", "
                                                    + eachDiscreteTag.Default + ", "
                                                    + eachDiscreteTag.CRC.ToString() + ", "
                                                    + eachDiscreteTag.ReadOnly.ToString() + ", "
                                                    + "\"" + eachDiscreteTag.DisplayName + "\"" + ", "
                                                    + "0, "
                                                    + "e" + eachDiscreteTag.internalType + ", "
                                                    + eachDiscreteTag.passwordLevel + ", "
                                                    + hookFunc
                                                    + "},"
                                                 );
                    }
                }
                systemTagsCContents.Add("};");

                systemTagsC += string.Join("\n", systemTagsCContents.ToArray());

                FileIO.WriteToTextFile(filename, systemTagsC);
            }
            else
            {
                System.Windows.MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Writes system_tagsA5.c with the same includes, array names and row layout as
        /// system_tags.c. Because it defines the same two arrays, a program can link this file or
        /// system_tags.c, but not both.
        /// </summary>
        public static void generateA5CFile(List<Tag> systemTags)
        {
            Common thisCommon = new Common();
            string destination = App.Instance.CrashDirectory;
            string filename = null;
            if (System.IO.Directory.Exists(destination))
            {
                filename = destination + @"\system_tagsA5.c";

                string systemTagsC = null;

                List<string> systemTagsCContents = new List<string>();

                systemTagsCContents.Add("#include \"Types.h\"");
                systemTagsCContents.Add("#include <limits.h>");
                systemTagsCContents.Add("#include \"Blockdef.h\"");
                systemTagsCContents.Add("#include \"password_levels.h\"");
                systemTagsCContents.Add("#include \"system_tags.h\"");
                systemTagsCContents.Add("#include <stddef.h>");
                systemTagsCContents.Add("\n");

                //new analog system tag definition
                systemTagsCContents.Add("const tsAnalogSystemTagDef AnalogSystemTagDefs[NUM_ANALOG_SYSTEM_TAGS] =");
                systemTagsCContents.Add("{");
                foreach (Tag eachAnalogTag in systemTags)
                {
                    if (eachAnalogTag.valueType != "BIT")
                    {

                        //A5 tags have no hook functions
                        string hookFunc = "NULL";

                        // Only a Default or maxValue whose text is exactly 4294967295 gets a U
                        // suffix, which makes the C literal unsigned. Text such as 4294967294, or
                        // the same digits with a space, is written unchanged, and minValue never
                        // gets a suffix.
                        string defaultValue = eachAnalogTag.Default;
                        if (eachAnalogTag.Default == "4294967295")
                        {
                            defaultValue += "U";
                        }

                        string maxValue = eachAnalogTag.maxValue;
                        if (eachAnalogTag.maxValue == "4294967295")
                        {
                            maxValue += "U";
                        }

                        systemTagsCContents.Add("     {e" + eachAnalogTag.DisplayName + ", "
                                                    + "{" + generateTypeString("e" + eachAnalogTag.internalType) + " = " + eachAnalogTag.minValue + "}, "
                                                    + "{" + generateTypeString("e" + eachAnalogTag.internalType) + " = " + maxValue + "}, "
                                                    + "{" + generateTypeString("e" + eachAnalogTag.internalType) + " = " + defaultValue + "}, "
                                                    + eachAnalogTag.CRC.ToString() + ", "
                                                    + eachAnalogTag.ReadOnly.ToString() + ", "
                                                    + "\"" + eachAnalogTag.DisplayName + "\"" + ", "
                                                    + "0, "
                                                    + "e" + eachAnalogTag.internalType + ", "
                                                    + eachAnalogTag.passwordLevel + ", "
                                                    + hookFunc
                                                    + "},"
                                                 );
                    }
                }
                systemTagsCContents.Add("};");
                systemTagsCContents.Add("\n");

                //new discrete system tag definition
                systemTagsCContents.Add("const tsDiscreteSystemTagDef DiscreteSystemTagDefs[NUM_DISCRETE_SYSTEM_TAGS] =");
                systemTagsCContents.Add("{");
                foreach (Tag eachDiscreteTag in systemTags)
                {
                    if (eachDiscreteTag.valueType == "BIT")
                    {
                        //A5 tags have no hook functions
                        string hookFunc = "NULL";

                        // Same discrete row layout as system_tags.c, except that NULL always fills
                        // the hook slot.
                        systemTagsCContents.Add("     {e" + eachDiscreteTag.DisplayName + ", "
                                                    + eachDiscreteTag.Default + ", "
                                                    + eachDiscreteTag.CRC.ToString() + ", "
                                                    + eachDiscreteTag.ReadOnly.ToString() + ", "
                                                    + "\"" + eachDiscreteTag.DisplayName + "\"" + ", "
                                                    + "0, "
                                                    + "e" + eachDiscreteTag.internalType + ", "
                                                    + eachDiscreteTag.passwordLevel + ", "
                                                    + hookFunc
                                                    + "},"
                                                 );
                    }
                }
                systemTagsCContents.Add("};");

                systemTagsC += string.Join("\n", systemTagsCContents.ToArray());

                FileIO.WriteToTextFile(filename, systemTagsC);
            }
            else
            {
                // No file is written and no error reaches the caller.
                System.Windows.MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
            }
        }
            
    }
}
