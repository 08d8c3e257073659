/*
 * Reads and writes controller configuration and tag-list files. LoadPFSCR parses a text file into
 * an FSCConfiguration. That file has "/Key/value" header lines, then colon-separated hex fields in
 * a fixed order. BuildEEP and SaveAsPFSCR write the same field order back out.
 * LoadRequiredFSCFiles fills the two static system-tag lists from text files next to the
 * executable, and they stay null until it runs. BuildOITTagList merges system tags, the node
 * manager's analog and discrete tags and phantom override tags into sectioned text, then appends a
 * CRC computed over that text. BuildSimpleOITTagList emits the same tags as plain name pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using BelviLia;
using LinqExtensions;
using VelvaVio.FSCBufferObjects;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;

namespace VelvaVio.NewFileStructure.Common
{
    public static class FileHandler
    {
        /// <summary>
        /// Set only by LoadRequiredFSCFiles, so this and FSCBSystemTags are null until that method
        /// has run; each call replaces the lists rather than adding to them.
        /// </summary>
        public static List<Tag> FSCSystemTags { get; private set; }
        public static List<Tag> FSCBSystemTags { get; private set; }

        /// <summary>
        /// FSC tags are loaded first; if reading the FSCB file throws, FSCSystemTags already holds
        /// the new list while FSCBSystemTags keeps its old value.
        /// </summary>
        public static void LoadRequiredFSCFiles(FSCNodeManager nodeManager)
        {
            FSCSystemTags = LoadFSCSystemTags(nodeManager);
            FSCBSystemTags = LoadFSCBSystemTags(nodeManager);
        }

        /// <summary>
        /// Everything before the first ':' is header text, and everything after is hex fields. A
        /// file with no colon makes IndexOf return -1, and Substring then throws. Fewer than
        /// fifteen non-empty fields make ElementAt throw.
        /// </summary>
        public static FSCConfiguration LoadPFSCR(string filePath)
        {
            string contents = Read(filePath);
            // If a marker line is absent, its version stays 0 and is passed on unchanged to the
            // item-definition lookups below.
            int blockwareMajor = default(int);
            int memoryMapVersion = default(int);
            int indexOfFirstColon = contents.IndexOf(':');
            // Header lines are split on '\n' only, so a CRLF file leaves a trailing '\r';
            // Convert.ToInt16 accepts trailing whitespace, so "/BWMaj/12\r" still parses as 12.
            string[] metadata = contents.Substring(0, indexOfFirstColon).Split('\n');
            foreach (string line in metadata)
            {
                // Remove(0, 7) drops exactly seven characters, the length of the marker, so the
                // marker must start the line: "/BWMaj/12" yields 12.
                if (line.Contains("/BWMaj/"))
                {
                    blockwareMajor = Convert.ToInt16(line.Remove(0, 7));
                }
                if (line.Contains("/MMVer/"))
                {
                    memoryMapVersion = Convert.ToInt16(line.Remove(0, 7));
                }
            }
            
            // The blockware major version selects the base item definition, and the memory map
            // version picks a map from the modifier. The two are combined into the memory-adjusted
            // definition handed to the configuration. getAvailableMaps is called before GetMemMap,
            // and that order is kept.
            var memMod = new BelviLia.FSCMemModifier(BelviLia.FSCItemDef.GetItemDef(blockwareMajor));
            memMod.getAvailableMaps();
            var memMap = memMod.GetMemMap(memoryMapVersion);
            var itemDef = BelviLia.FSCItemDef.GetMemAdjustedItemDef(blockwareMajor, memMap);
            // The substring starts at the first colon, so splitting yields an empty first element,
            // which the filter removes. For example, ":AA:BB" splits to "", "AA", "BB" and leaves
            // "AA", "BB". An empty field between two colons is dropped too, so positions count
            // only non-empty fields.
            IEnumerable<string> hexStrings = contents.Substring(indexOfFirstColon).Split(':').Where(element => element != string.Empty);

            // Field positions on disk run: name, config, sequence, analog retentive, discrete
            // retentive, then the two volatile sets, and so on. This is the same order BuildEEP
            // writes. hexStrings is a lazy query, so each ElementAt re-splits and re-filters the
            // contents.
            byte[] blockwareNameData = hexStrings.ElementAt(0).FromHexString();
            byte[] configData = hexStrings.ElementAt(1).FromHexString();
            byte[] blockwareSequenceData = hexStrings.ElementAt(2).FromHexString();
            byte[] analogRetentiveData = hexStrings.ElementAt(3).FromHexString();
            byte[] discreteRetentiveData = hexStrings.ElementAt(4).FromHexString();
            byte[] retentiveAnalogVolatileData = hexStrings.ElementAt(5).FromHexString();
            byte[] retentiveDiscreteVolatileData = hexStrings.ElementAt(6).FromHexString();
            byte[] remoteAnalogData = hexStrings.ElementAt(7).FromHexString();
            byte[] remoteDiscreteData = hexStrings.ElementAt(8).FromHexString();
            byte[] analogBroadcastData = hexStrings.ElementAt(9).FromHexString();
            byte[] discreteBroadcastData = hexStrings.ElementAt(10).FromHexString();
            byte[] systemParametersData = hexStrings.ElementAt(11).FromHexString();
            byte[] inputConnectionsData = hexStrings.ElementAt(12).FromHexString();
            byte[] modbusRegisterData = hexStrings.ElementAt(13).FromHexString();
            byte[] modbusCoilData = hexStrings.ElementAt(14).FromHexString();
            // The constructor takes these arrays in a different order than the file stores them.
            // Arguments are matched by position only, so any reordering here or in
            // FSCConfiguration must keep each array in its own slot.
            return new FSCConfiguration(
                configData,
                blockwareNameData,
                blockwareSequenceData,
                discreteRetentiveData,
                retentiveDiscreteVolatileData,
                analogRetentiveData,
                retentiveAnalogVolatileData,
                inputConnectionsData,
                modbusRegisterData,
                modbusCoilData,
                analogBroadcastData,
                discreteBroadcastData,
                remoteAnalogData,
                remoteDiscreteData,
                systemParametersData,
                itemDef);
        }

        /// <summary>
        /// The file is looked up in the executable's directory; a missing file makes
        /// File.ReadAllLines throw from LoadGenericFSCSystemTags.
        /// </summary>
        private static List<Tag> LoadFSCSystemTags(FSCNodeManager nodeManager)
        {
            return LoadGenericFSCSystemTags(Path.Combine(ApplicationResources.ExecutablePath, ApplicationResources.FSCSystemTagsFile), nodeManager);
        }

        /// <summary>
        /// Same parser as the FSC list, just pointed at the FSCB tag file in the executable's
        /// directory.
        /// </summary>
        private static List<Tag> LoadFSCBSystemTags(FSCNodeManager nodeManager)
        {
            return LoadGenericFSCSystemTags(Path.Combine(ApplicationResources.ExecutablePath, ApplicationResources.FSCBSystemTagsFile), nodeManager);
        }

        /// <summary>
        /// Blank lines are skipped. A "[...]" line starts a group, and the next non-blank line
        /// gives the comma-separated category names. Every later line is one tag, whose first field
        /// is its name. For example, "[G]", "a,b", "t1,5" gives tag "t1" in group "[G]" with
        /// categories a,b and values t1,5. Tags before any header get an empty group and no
        /// categories.
        /// </summary>
        private static List<Tag> LoadGenericFSCSystemTags(string filePath, FSCNodeManager nodeManager)
        {
            var systemTags = new List<Tag>();
            string currentGroup = string.Empty;
            List<string> currentCategories = new List<string>();
            bool gettingCategories = false;
            foreach (string line in File.ReadAllLines(filePath).Where(line => line != string.Empty))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The header is kept with its brackets, so group names compare directly with
                    // section names like "[Flag.5.2]".
                    currentGroup = line;
                    gettingCategories = true;
                    continue;
                }

                if (gettingCategories)
                {
                    // The category line replaces the previous group's list; each tag gets its own
                    // copy via ToArray.
                    currentCategories = line.Split(',').ToList();
                    gettingCategories = false;
                    continue;
                }

                string[] splitLine = line.Split(',');
                // Values keeps the whole split line, including the name already passed as the
                // first argument.
                var systemTag = new Tag(splitLine.First(), currentGroup, nodeManager)
                {
                    Categories = currentCategories.ToArray(),
                    Values = splitLine
                };
                systemTags.Add(systemTag);
            }

            return systemTags;
        }

        /// <summary>
        /// Builds the contents of a .oit file compatible with the PC-7000
        /// </summary>
        public static (string fileContent, ushort crc) BuildOITTagList(FSCNodeManager nodeManager, List<Tag> systemTags, bool usesOldStyleTags)
        {
            // Each section list starts with its own header line, so a Count above 1 means rows
            // were added after the header.
            string fileContents = string.Empty;
            List<string> multiStateTags = new List<string>();
            List<string> discreteTags = new List<string>
            {
                "[Flag.5.2]\n"
            };
            List<string> analogTags = new List<string>
            {
                "[String.8.1]\n"
            };
            List<string> stringTags = new List<string>
            {
                "[String.0.1]\n"
            };
            List<string> numericTags = new List<string>
            {
                "[Numeric.1.0]\n",
            };

            // Each flag records that the column-name row (the compiled tag's keys) is already
            // present. Only the first tag of a kind adds its keys, and later tags add only their
            // values.
            bool discreteTagsAdded = false;
            bool analogTagsAdded = false;
            bool stringTagsAdded = false;
            bool numericTagsAdded = false;

            // These are the sections this method lays out itself. System-tag groups with any other
            // name are written whole in a separate block after the discrete section.
            var knownSectionNames = new List<string>
            {
                "[Numeric.1.0]",
                "[Flag.5.2]",
                "[String.8.1]",
                "[String.0.1]",
            };

            var systemTagsOnOIT = new Dictionary<string, string>();
            // Groups system tags by valType, keeping file order inside each group; group order
            // follows first appearance.
            var systemTagCata = new Dictionary<string, List<Tag>>();

            foreach (var systemTag in systemTags)
            {
                if (!systemTagCata.ContainsKey(systemTag.valType))
                {
                    systemTagCata.Add(systemTag.valType, new List<Tag>());
                }

                systemTagCata[systemTag.valType].Add(systemTag);
            }

            foreach (string tagSet in systemTagCata.Keys)
            {
                string fullTagSet = string.Empty;
                // An unknown group's text begins with its name, a blank line and the first tag's
                // categories. A known group starts empty, because its header and categories are
                // added to the matching list later. Every tag row is prefixed with "\n". For
                // example, group "[X]" with categories a,b and tag t1,1 gives "[X]\n\na,b\nt1,1",
                // while a known group gives "\nt1,1".
                if (!knownSectionNames.Contains(tagSet))
                {
                    fullTagSet = tagSet + "\n\n" + string.Join(",", systemTagCata[tagSet][0].Categories);
                }

                foreach (var tag in systemTagCata[tagSet])
                {
                    fullTagSet += "\n" + string.Join(",", tag.Values);
                }

                systemTagsOnOIT.Add(tagSet, fullTagSet);
            }

            // Both lists may contain null entries, which every loop below skips.
            var tagLists = nodeManager.BuildTagLists();
            var analogTagList = tagLists.analogs;
            var discreteTagList = tagLists.discretes;

            foreach (var analogTag in analogTagList)
            {
                if (analogTag != null)
                {
                    // CreateTag fills CompiledTag, and its FormType picks the section. "Numeric"
                    // goes to the numeric list, and "Multi-State" gets its own section. Any other
                    // value goes to the Flag list, sharing the discrete key row.
                    analogTag.CreateTag();
                    if (analogTag.CompiledTag["FormType"] == "Numeric")
                    {
                        if (!numericTagsAdded)
                        {
                            numericTags.Add(string.Join(",", analogTag.CompiledTag.Keys));
                            numericTagsAdded = true;
                        }

                        numericTags.Add(string.Join(",", analogTag.CompiledTag.Values));
                    }
                    else if (analogTag.CompiledTag["FormType"] == "Multi-State")
                    {
                        // Each multi-state tag repeats the section header and its key row, so
                        // every such tag forms a separate one-row section.
                        multiStateTags.Add("[Numeric.6.0]\n");
                        multiStateTags.Add(string.Join(",", analogTag.CompiledTag.Keys));
                        multiStateTags.Add(string.Join(",", analogTag.CompiledTag.Values));
                    }
                    else
                    {
                        if (!discreteTagsAdded)
                        {
                            discreteTags.Add(string.Join(",", analogTag.CompiledTag.Keys));
                            discreteTagsAdded = true;
                        }

                        discreteTags.Add(string.Join(",", analogTag.CompiledTag.Values));
                    }
                }
            }

            // If analog numeric rows already sit under the header, a fresh header is added because
            // the system rows bring their own column row. With only the header present (Count 1),
            // that header is reused.
            if (systemTagsOnOIT.ContainsKey("[Numeric.1.0]"))
            {
                if (numericTags.Count > 1)
                {
                    numericTags.Add("[Numeric.1.0]\n");
                }

                // Categories of the first tag in the group serve as the column row for all of the
                // group's system tags.
                numericTags.Add(String.Join(",", systemTagCata["[Numeric.1.0]"][0].Categories));
                numericTags.Add(systemTagsOnOIT["[Numeric.1.0]"]);
            }

            foreach (var discreteTag in discreteTagList)
            {
                if (discreteTag != null)
                {
                    // The style flag is set before CompileTag, so compiling sees the value for
                    // this build.
                    discreteTag.isOldStyle = usesOldStyleTags;
                    discreteTag.CompileTag();
                    // discreteTagsAdded is shared with non-numeric analog tags, so if one of those
                    // already wrote its key row, discrete tags add values only, under that same
                    // row.
                    if (!discreteTagsAdded)
                    {
                        discreteTags.Add(string.Join(",", discreteTag.CompiledTag.Keys));
                        discreteTagsAdded = true;
                    }

                    discreteTags.Add(string.Join(",", discreteTag.CompiledTag.Values));
                    // Extra Data Space is how we currently add strings to the OIT TagList
                    if (discreteTag.CompiledStringTag != null)
                    {
                        if (!analogTagsAdded)
                        {
                            analogTags.Add(string.Join(",", discreteTag.CompiledStringTag.Keys));
                            analogTagsAdded = true;
                        }

                        analogTags.Add(string.Join(",", discreteTag.CompiledStringTag.Values));
                    }
                }
            }

            // Same header rule as the numeric system tags: a second "[Flag.5.2]" header is added
            // only when rows already follow the first one.
            if (systemTagsOnOIT.ContainsKey("[Flag.5.2]"))
            {
                if (discreteTags.Count > 1)
                {
                    discreteTags.Add("[Flag.5.2]\n");
                }

                discreteTags.Add(String.Join(",", systemTagCata["[Flag.5.2]"][0].Categories));
                discreteTags.Add(systemTagsOnOIT["[Flag.5.2]"]);
            }

            // Same header rule again, applied to system tags of the "[String.8.1]" group.
            if (systemTagsOnOIT.ContainsKey("[String.8.1]"))
            {
                if (analogTags.Count > 1)
                {
                    analogTags.Add("[String.8.1]\n");
                }

                analogTags.Add(String.Join(",", systemTagCata["[String.8.1]"][0].Categories));
                analogTags.Add(systemTagsOnOIT["[String.8.1]"]);
            }

            if (!stringTagsAdded)
            {
                stringTags.Add(
                    "Name,Value,Extent,Length,Encode,Access,Sim,OnWrite,Label,Desc,Class,FormType,ColType,Color / Color,Sec / Access");
            }

            // These three Blockware rows are added on every call, so the "[String.0.1]" section is
            // always written, whatever the node manager holds.
            stringTags.Add(
                "Blockware.ID,[FSC.409001],0,16,None,Read and Write,\"Pump Set Controller\",,Blockware ID,,,General,Fixed,White on Black,Default for Object");

            stringTags.Add(
                "Blockware.Ver,[FSC.409017],0,16,None,Read and Write,\"Pump Set Controller\",,Blockware Revision,,,General,Fixed,White on Black,Default for Object");

            stringTags.Add(
                "Blockware.Desc,[FSC.409033],0,32,None,Read and Write,\"Pump Set Controller\",,Blockware Description,,,General,Fixed,White on Black,Default for Object");

            // System rows of this group are appended without their category row, so they line up
            // under the fixed column header above.
            if (systemTagsOnOIT.ContainsKey("[String.0.1]"))
            {
                stringTags.Add(systemTagsOnOIT["[String.0.1]"]);
            }

            // Each unknown group's text gets two trailing newlines, separating the groups once
            // they are joined.
            List<string> unknownSystemTagSets = new List<string>();
            foreach (KeyValuePair<string, string> set in systemTagsOnOIT)
            {
                if (!knownSectionNames.Contains(set.Key))
                {
                    unknownSystemTagSets.Add(set.Value + "\n\n");
                }
            }

            // Output order is "[String.0.1]", "[String.8.1]", "[Numeric.1.0]", "[Flag.5.2]",
            // unknown system groups, multi-state, then overrides. Two newlines follow each slot
            // even when a section is skipped.
            if (stringTags.Count > 1)
            {
                fileContents += string.Join("\n", stringTags);
            }

            fileContents += "\n";
            fileContents += "\n";
            if (analogTags.Count > 1)
            {
                fileContents += string.Join("\n", analogTags.ToArray());
            }

            fileContents += "\n";
            fileContents += "\n";
            if (numericTags.Count > 1)
            {
                fileContents += string.Join("\n", numericTags.ToArray());
            }

            fileContents += "\n";
            fileContents += "\n";
            if (discreteTags.Count > 1)
            {
                fileContents += string.Join("\n", discreteTags.ToArray());
            }

            fileContents += "\n";
            fileContents += "\n";
            if (unknownSystemTagSets.Count > 0)
            {
                fileContents += string.Join("\n", unknownSystemTagSets.ToArray());
            }

            fileContents += "\n";
            fileContents += "\n";
            
            // One multi-state tag contributes three entries, so this test passes as soon as any
            // multi-state tag exists.
            if (multiStateTags.Count > 1)
            {
                fileContents += string.Join("\n", multiStateTags.ToArray());
            }
            
            fileContents += "\n";
            fileContents += "\n";

            // scanForOverrides must run before the Noded lists are read. Digital input and
            // relay-output override rows go under a Flag header, and analog input and output rows
            // go under a Numeric header. Each tag is built before its CommaSeperatedTagInfo is
            // read.
            var phantomTags = new PhantomTagCollection(systemTags);
            var drawOverrideTags = new List<string>
            {
                "[Flag.5.2]\n",
                "Name,Value,Extent,FlagTreatAs,TakeBit,Manipulate,Access,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,Format / On,Format / Off,ColType,Color / On,Color / Off,Event1 / Mode,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,Sec / Access"
            };

            phantomTags.scanForOverrides(nodeManager);
            foreach (var rack in phantomTags.NodedDins)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.CommaSeperatedTagInfo));
                }
            }

            foreach (var rack in phantomTags.NodedRouts)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.CommaSeperatedTagInfo));
                }
            }

            // The Numeric header is added even when no analog overrides exist, so this section
            // always has at least its header rows.
            drawOverrideTags.Add("[Numeric.1.0]\n");
            drawOverrideTags.Add(
                "Name,Value,Extent,Manipulate,TreatAs,Access,RdMode,ScaleTo,DataMin,DataMax,DispMin,DispMax,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,LimitMin,LimitMax,LimitType,Format / Radix,Format / Signed,Format / Before,Format / After,Format / Leading,Format / Group,Format / Prefix,Format / Units,ColType,Event1 / Mode,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,QuickPlot / Mode,Sec / Access");
            foreach (var rack in phantomTags.NodedAins)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.CommaSeperatedTagInfo));
                }
            }

            foreach (var rack in phantomTags.NodedAouts)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.CommaSeperatedTagInfo));
                }
            }

            // DO NOT check if the lists have more than the default table headers
            foreach (var list in new[] { drawOverrideTags })
            {
                // The list starts with two header entries, so this always passes and the override
                // headers are written with no override rows.
                if (list.Count > 0)
                {
                    fileContents += string.Join("\n", list);
                }
            }

            // The CRC covers only the text built so far; the CRC section appended after it is not
            // included. Encoding.ASCII turns any non-ASCII character into '?' before hashing.
            var crc = CRC16.CRCrev16(Encoding.ASCII.GetBytes(fileContents));

            // The CRC is written in uppercase hex with no padding, for example 0x1A2B, or 0xF for
            // 15. This last row ends in "\r\n", unlike the other rows.
            var crcOnOIT = new List<string>
            {
                "\n",
                "[Numeric.1.0]\n",
                "Name,Value,Extent,Manipulate,TreatAs,Access,RdMode,ScaleTo,DataMin,DataMax,DispMin,DispMax,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,LimitMin,LimitMax,LimitType,Format / Radix,Format / Signed,Format / Before,Format / After,Format / Leading,Format / Group,Format / Prefix,Format / Units,ColType,Event1 / Mode,Event1 / Label,Event1 / Value,Event1 / Enable,Event1 / Trigger,Event1 / Delay,Event1 / Accept,Event1 / Priority,Event1 / Siren,Event1 / OnActive,Event1 / OnClear,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,QuickPlot / Mode,Sec / Access",
                $"OIT.CRC.InternalTagCRC,0x{crc.ToString("X")},,None,,,,,,,,,,,No, Configuration Tag  CRC (Internal),,,Numeric,,,Automatic,Hexadecimal,,4,,,No,,,General,Data Mismatch, OIT vs FSC Tag Mismatch,FSC.System.Config.TagCRC,,Level Triggered Alarm,1000,Automatic,1,No,,,Disabled,Disabled,Disabled,Disabled,Default for Object\r\n"
            };
            fileContents += string.Join("\n", crcOnOIT);
            // The caller gets the same CRC that is embedded in the text.
            return (fileContents, crc);
        }

        /// <summary>
        /// Writes "DisplayName,Value" rows for analog then discrete tags. Value is read from
        /// CompiledTag without compiling here, so it reflects whatever each tag already holds.
        /// </summary>
        public static string BuildSimpleOITTagList(FSCNodeManager nodeManager, List<Tag> systemTags)
        {
            const string newLine = "\n";
            
            string fileContents = string.Empty;
            var simpleTagsOnOIT = new List<string>();

            var tagLists = nodeManager.BuildTagLists();
            var analogTagList = tagLists.analogs;
            var discreteTagList = tagLists.discretes;

            foreach (var analogTag in analogTagList)
            {
                if (analogTag != null)
                {
                    simpleTagsOnOIT.Add(string.Join(",", analogTag.DisplayName, analogTag.CompiledTag["Value"]));
                }
            }
            // These separators are joined with "\n" like the rows, giving blank lines between the
            // analog and discrete blocks.
            simpleTagsOnOIT.Add(newLine);
            simpleTagsOnOIT.Add(newLine);

            foreach (var discreteTag in discreteTagList)
            {
                if (discreteTag != null)
                {
                    simpleTagsOnOIT.Add(string.Join(",", discreteTag.DisplayName, discreteTag.CompiledTag["Value"]));
                }
            }


            // The two separator entries alone give a Count of 2, so this join runs even when there
            // are no tags.
            if (simpleTagsOnOIT.Count > 1)
            {
                fileContents += string.Join("\n", simpleTagsOnOIT);
            }

            fileContents += "\n";
            fileContents += "\n";
            
            // Format is Name,Address
            var phantomTags = new PhantomTagCollection(systemTags);
            // No section headers here; each override row is only Name,Address, in the same Din,
            // Rout, Ain, Aout order as the full list.
            var drawOverrideTags = new List<string>();

            phantomTags.scanForOverrides(nodeManager);
            foreach (var rack in phantomTags.NodedDins)
            {
                foreach (var virtualTag in rack)
                {
                    // buildTag runs before Name and Address are read, matching the full tag list.
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.Name, virtualTag.Address));
                }
            }

            foreach (var rack in phantomTags.NodedRouts)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.Name, virtualTag.Address));
                }
            }
            
            foreach (var rack in phantomTags.NodedAins)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.Name, virtualTag.Address));
                }
            }

            foreach (var rack in phantomTags.NodedAouts)
            {
                foreach (var virtualTag in rack)
                {
                    virtualTag.buildTag();
                    drawOverrideTags.Add(string.Join(",", virtualTag.Name, virtualTag.Address));
                }
            }

            // Skipped when no overrides were found, leaving the text ending in the two newlines
            // above.
            if (drawOverrideTags.Count > 0)
            {
                fileContents += string.Join("\n", drawOverrideTags);
            }

            return fileContents;
        }

        /// <summary>
        /// Each field is prefixed with ':', so the text starts with a colon, which LoadPFSCR uses
        /// to find the end of the header. The field order matches the read order there. An invalid
        /// CRC throws before anything is built.
        /// </summary>
        private static string BuildEEP(FSCConfiguration fscConfiguration)
        {
            string fileContents = string.Empty;
            if (fscConfiguration.IsCRCValid())
            {
                fileContents = fileContents + ":" + fscConfiguration.BlockwareName.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.ConfigData.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.BlockSequence.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.AnalogRetentive.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.DiscreteRetentive.Data.ToHexString();
                fileContents = fileContents + ":" +
                               fscConfiguration.AnalogRetentiveVolatile.Data.ToHexString();
                fileContents = fileContents + ":" +
                               fscConfiguration.DiscreteRetentiveVolatile.Data.ToHexString();
                fileContents = fileContents + ":" +
                               fscConfiguration.RemoteAnalogStartOffsets.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.RemoteDiscreteStartOffsets.Data
                                   .ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.AnalogBroadcastList.Data.ToHexString();
                fileContents = fileContents + ":" +
                               fscConfiguration.DiscreteBroadcastList.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.SystemParameters.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.InputConnections.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.ModbusRegisters.Data.ToHexString();
                fileContents = fileContents + ":" + fscConfiguration.ModbusCoils.Data.ToHexString();
            }
            else
            {
                // Thrown before either save method reaches WriteInternal, so a configuration
                // failing its CRC check never produces a file.
                throw new Exception("Invalid CRC");
            }

            return fileContents;
        }

        /// <summary>
        /// The file is named Config_ followed by the node number and extension, in the given
        /// directory. An existing file of that name is overwritten, and the full path is returned.
        /// </summary>
        public static string SaveEEP(string directoryPath, FSCConfiguration fscConfiguration)
        {
            string filePath = Path.Combine(directoryPath,
                $"Config_{fscConfiguration.ConfigurationInfo.NodeNumber}{FileExtensions.EEP}");
            string fileContent = BuildEEP(fscConfiguration);
            WriteInternal(filePath, fileContent);
            return filePath;
        }

        /// <summary>
        /// Each header line is "/Key/value\n", and LoadPFSCR reads back only BWMaj and MMVer. No
        /// header value may contain ':', since the first colon marks where the hex fields begin.
        /// Version fields come from itemDef, and node details come from the configuration.
        /// </summary>
        public static void SaveAsPFSCR(string filePath, BelviLia.FSCItemDef itemDef, FSCConfiguration fscConfiguration)
        {
            string fileContents = string.Empty;
            fileContents += $"/FWMaj/{itemDef.FIRMWARE_MAJOR_VERSION}\n";
            fileContents += $"/FWMin/{itemDef.FIRMWARE_MINOR_VERSION}\n";
            fileContents += $"/BWMaj/{itemDef.BLOCKWARE_MAJOR_VERSION}\n";
            fileContents += $"/BWMin/{itemDef.BLOCKWARE_MINOR_VERSION}\n";
            fileContents += $"/HWVer/{itemDef.HARDWARE_VERSION}\n";
            fileContents += $"/MMVer/{itemDef.MEMORY_MAP_VERSION}\n";
            fileContents += $"/ProCo/{fscConfiguration.ConfigurationInfo.ProductCode}\n";
            fileContents += $"/NumNo/{fscConfiguration.ConfigurationInfo.NodeNumber}\n";
            fileContents += $"/GloID/{fscConfiguration.ConfigurationInfo.GlobalID}\n";
            fileContents += $"/NoNum/{fscConfiguration.ConfigurationInfo.NodeNumber}\n";
            // The hex data is appended right after the last header line, and its leading ':'
            // separates the two parts.
            fileContents += BuildEEP(fscConfiguration);
            WriteInternal(filePath, fileContents);
        }

        public static void Write(string fileName, string fileContent)
        {
            // A public entry to the same write used by the save methods.
            WriteInternal(fileName, fileContent);
        }
        
        private static string Read(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        private static void WriteInternal(string fileName, string fileContent)
        {
            // File.WriteAllText creates the file or replaces its contents, writing UTF-8 without a
            // byte-order mark.
            File.WriteAllText(fileName, fileContent);
        }
        
        /// <summary>
        /// Opens the file read-only, moves to signatureOffset and reads signature.Length bytes. It
        /// returns true only when that many bytes were read and they all match. An offset past the
        /// end reads 0 bytes and gives false unless the signature is empty. An empty signature
        /// matches anywhere, and a missing file throws.
        /// </summary>
        public static bool HasFileSignature(string filePath, int signatureOffset, byte[] signature)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open,FileAccess.Read))
            {
                byte[] signatureMatch = new byte[signature.Length];
                fileStream.Seek(signatureOffset, SeekOrigin.Begin);
                int n = fileStream.Read(signatureMatch, 0, signatureMatch.Length);

                if (n == signature.Length)
                {
                    // SequenceEqual compares byte by byte in order, so both the length and every
                    // byte must agree.
                    return signatureMatch.SequenceEqual(signature);
                }
            }
            
            return false;
        }
    }
}
