/*
 * Gathers data and alarm tags from every node's designer pages, together with the node manager's
 * default system tags, and turns them into text tag-list exports and a CRC over that text. The
 * constructor splits DefaultTagList by Alarm1EventMode, then walks each present node and each page
 * with a non-zero layout ID. Designer items are added to dTList or aTList, and the system tags are
 * appended at the end. prepareDataTagList compiles every tag for a device and groups the rows into
 * bracketed CSV sections. constructTagCRC hashes that text and stores the result on the node
 * manager, and addTagCRC later reads it to append a CRC row, so constructTagCRC has to run first
 * for that row to be current. ExportDataTagList writes the full list and a shorter name/value
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraveZa_Library;
using System.Windows.Media;
using VelvaVio.View.DesignerCanvas;
using CRC16 = BelviLia.CRC16;

namespace VelvaVio
{
    public class TagList
    {
        /// <summary>
        /// dTList holds data tags and aTList alarm tags, both in the order the constructor builds.
        /// Entries can be null or repeated, and the export methods skip nulls but keep repeats.
        /// </summary>
        public List<Tag> dTList;
        public List<Tag> aTList;
        private PCCIV_NodeManager OurNodeManager;
        /// <summary>
        /// Section headers of the tag-list format; addTagCRC uses the first one as the header of
        /// its CRC section.
        /// </summary>
        private string[] defaultExistingTypes = new string[] { "[Numeric.1.0]",
            "[Flag.5.2]",
            "[String.8.1]",
            "[String.0.1]"
        };

        /// <summary>
        /// System tags from OurNodeManager.DefaultTagList, split in the constructor and appended
        /// after the page tags.
        /// </summary>
        public List<Tag> dataSystemTags;
        public List<Tag> alarmSystemTags;

        public TagList(PCCIV_NodeManager thisNodeManager)
        {
            OurNodeManager = thisNodeManager;
            dTList = new List<Tag>();
            aTList = new List<Tag>();
            dataSystemTags = new List<Tag>();
            alarmSystemTags = new List<Tag>();

            // A default tag counts as an alarm tag when Alarm1EventMode is set to anything other
            // than "Disabled"; null or "Disabled" makes it a data tag.
            foreach (Tag eachTag in OurNodeManager.DefaultTagList)
            {
                if (eachTag.Alarm1EventMode != null)
                {
                    if (eachTag.Alarm1EventMode != "Disabled")
                    {
                        alarmSystemTags.Add(eachTag);
                    }
                    else
                    {
                        dataSystemTags.Add(eachTag);
                    }
                }
                else
                {
                    dataSystemTags.Add(eachTag);
                }
            }



            // Node addresses run from 0 to MAX_NUM_NODES - 1, and only addresses present in Nodes
            // are read, so with nodes 0 and 2 the address 1 is just skipped. Pages keyed by layout
            // ID 0 are left out.
            for (int nodeAddress = 0; nodeAddress < thisNodeManager.loadedSpecs.MAX_NUM_NODES; nodeAddress++)
            {
                if (thisNodeManager.Nodes.ContainsKey(nodeAddress))
                {
                    foreach (int layoutID in thisNodeManager.Nodes[nodeAddress].NodePages.Keys)
                    {
                        if (layoutID != 0)
                        {
                            dTList = buildDatatagList(thisNodeManager.Nodes[nodeAddress].NodePages[layoutID], dTList, this.dataSystemTags);
                            // An empty list is passed, so buildAlarmtagList adds only the page's
                            // own alarm items here.
                            aTList = buildAlarmtagList(thisNodeManager.Nodes[nodeAddress].NodePages[layoutID], aTList, new List<Tag>());
                        }
                    }

                }
            }

            foreach (Tag eachTag in this.dataSystemTags)
            {
                dTList.Add(eachTag);
            }                       

            // Alarm system tags are added once, after the alarm tags of every page.
            foreach (Tag eachTag in this.alarmSystemTags)
            {
                aTList.Add(eachTag);
            }

        }

        /// <summary>
        /// Appends one page's data tags to temp and returns that same list. Tags with referencing
        /// false are added in canvas order, while tags with referencing true are held back and
        /// appended after the rest of that page.
        /// </summary>
        private static List<Tag> buildDatatagList(DesignerCanvas dc, List<Tag> temp, List<Tag> dataSystemTags)
        {

            List<Tag> updatedTags = new List<Tag>();
            foreach (DesignerItem tag in dc.Children.OfType<DesignerItem>())
            {
                if (tag.itemType == "DataTagFlag")
                {
                    // Items whose dt is null add nothing.
                    if (tag.dt != null)
                    {
                        if (tag.dt.referencing == false)
                        {
                            temp.Add(tag.dt);
                        }
                        else
                        {
                            updatedTags.Add(tag.dt);
                        }

                    }
                }
                else if (tag.itemType == "MultiTagFlag")
                {
                    // Only the tag under the first key of ItemToTagList is added, in the order its
                    // Keys enumerate; a multi-tag with an empty map adds nothing.
                    if (tag.MultiTag != null && tag.MultiTag.ItemToTagList.Count > 0)
                    {
                        List<int> keyList = tag.MultiTag.ItemToTagList.Keys.ToList<int>();
                        temp.Add(tag.MultiTag.ItemToTagList[keyList[0]]);
                    }
                }
            }

            foreach (Tag updatedTag in updatedTags)
            {
                temp.Add(updatedTag);
            }

            return temp;
        }

        /// <summary>
        /// Adds each AlarmTagFlag item's at, even when it is null, then the tags in
        /// alarmSystemTags; later loops skip null entries.
        /// </summary>
        private static List<Tag> buildAlarmtagList(DesignerCanvas dc, List<Tag> temp, List<Tag> alarmSystemTags)
        {
            foreach (DesignerItem tag in dc.Children.OfType<DesignerItem>())
            {
                if (tag.itemType == "AlarmTagFlag")
                {
                    temp.Add(tag.at);
                }
            }

            foreach (Tag eachTag in alarmSystemTags)
            {
                temp.Add(eachTag);
            }


            return temp;
        }

        /// <summary>
        /// Column line of the name section; each row built below gives fifteen fields in this
        /// order.
        /// </summary>
        private static string buildNameStringDef()
        {
            return "Name,Value,Extent,Length,Encode,Access,Sim,OnWrite,Label,Desc,Class,FormType,ColType,Color / Color,Sec / Access";
        }

        /// <summary>
        /// One row for DeviceName; for device PLC1 the Value field is [PLC1.408001]. Fields run
        /// Name, Value, Extent 0, Length 16, Encode None, Access Read and Write, a quoted Sim text,
        /// empty OnWrite, Label, empty Desc and Class, FormType General, then ColType, Color and
        /// Sec. NName starts as null, and += treats it as empty.
        /// </summary>
        private static string buildNameStringID(string DeviceName)
        {
            string NName = null;
            NName += "Blockware."  + "ID" 
                    + "," + "[" + DeviceName + "." + "408001" + "]" + "," + "0" + ","
                    + "16" + "," + "None" + "," + "Read and Write" + ","
                    + "\"Pump Set Controller\"" + "," + "" + "," + "Blockware ID" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            return NName;
        }

        /// <summary>
        /// Same field layout as the ID row, with its own name, address and label and Length 16.
        /// </summary>
        private static string buildNameStringVer(string DeviceName)
        {
            string NName = null;
            NName += "Blockware." + "Ver"
                    + "," + "[" + DeviceName + "." + "409017" + "]" + "," + "0" + ","
                      + "16" + "," + "None" + "," + "Read and Write" + ","
                    + "\"Pump Set Controller\"" + "," + "" + "," + "Blockware Revision" + "," + "" + ","
                     + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            return NName;
        }

        /// <summary>
        /// Same field layout, with Length 32.
        /// </summary>
        private static string buildNameStringDes(string DeviceName)
        {
            string NName = null;
            NName += "Blockware." + "Desc"
                    + "," + "[" + DeviceName + "." + "409033" + "]" + "," + "0" + ","
                     + "32" 
                    + "," + "None" + "," + "Read and Write" + ","
                    + "\"Pump Set Controller\"" + "," + "" + "," + "Blockware Description" + "," + "" + "," 
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            return NName;
        }

        /// <summary>
        /// Returns five rows in one string, separated by newlines with no trailing one, so adding
        /// it as a single list element still yields five lines once joined. Each row has Length 200
        /// and an address 200 above the row before.
        /// </summary>
        private static string buildMessageTags(string DeviceName)
        {
            string NName = null;
            NName += "Messages." + "M4StatusMessage"
                    + "," + "[" + DeviceName + "." + "409000" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                     + "\"M4 Status Message\"" + "," + "" + "," + "M4 Status Message" + "," + "" + ","
                     + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "Messages." + "ModbusWriteMessage"
                    + "," + "[" + DeviceName + "." + "409200" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"Modbus Write Message\"" + "," + "" + "," + "Modbus Write Message" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "Messages." + "ConfigWriteMessage"
                    + "," + "[" + DeviceName + "." + "409400" + "]" + "," + "0" + ","
                  + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"Config Write Message\"" + "," + "" + "," + "Config Write Message" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "Messages." + "UnusedMessage"
                    + "," + "[" + DeviceName + "." + "409600" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                  + "\"Unused Message\"" + "," + "" + "," + "Unused Message" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "Messages." + "AnotherUnusedMessage"
                    + "," + "[" + DeviceName + "." + "409800" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                     + "\"Another Unused Message\"" + "," + "" + "," + "Another Unused Message" + "," + "" + ","
                     + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";

            return NName;
        }

        //Added for A5
        private static string buildA5MessageTags(string DeviceName)
        {
            // Same five-row layout as buildMessageTags under the A5Messages prefix, but with an
            // empty Label column and addresses starting at 408000.
            string NName = null;
            NName += "A5Messages." + "A5StatusMessage"
                    + "," + "[" + DeviceName + "." + "408000" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"A5 Status Message\"" + "," + "" + "," + "" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "A5Messages." + "ModbusWriteMessage"
                    + "," + "[" + DeviceName + "." + "408200" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"A5Modbus Write Message\"" + "," + "" + "," + "" + "," + "" + ","
                      + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "A5Messages." + "ConfigWriteMessage"
                    + "," + "[" + DeviceName + "." + "408400" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"A5Config Write Message\"" + "," + "" + "," + "" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "A5Messages." + "UnusedMessage"
                    + "," + "[" + DeviceName + "." + "408600" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"A5Unused Message\"" + "," + "" + "," + "" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";
            NName += "\n";

            NName += "A5Messages." + "AnotherUnusedMessage"
                    + "," + "[" + DeviceName + "." + "408800" + "]" + "," + "0" + ","
                    + "200" + "," + "None" + "," + "Read and Write" + ","
                    + "\"A5Another Unused Message\"" + "," + "" + "," + "" + "," + "" + ","
                    + "" + "," + "General" + "," + "Fixed,White on Black,Default for Object";

            return NName;
        }

        /// <summary>
        /// Because it calls prepareDataTagList, this also sets sourceDevice and rebuilds every tag.
        /// Encoding.ASCII turns each non-ASCII character into ? before hashing, so names that
        /// differ only in such characters hash alike. The result is stored in
        /// OurNodeManager.CalculatedTagCRC, where addTagCRC reads it.
        /// </summary>
        public UInt16 constructTagCRC(string deviceName)
        {
            UInt16 retval = 0;
            string tagList = prepareDataTagList(deviceName);
            retval = CRC16.CRCrev16(Encoding.ASCII.GetBytes(tagList));
            OurNodeManager.CalculatedTagCRC = retval;

            return retval;
        }
        

        /// <summary>
        /// Writes one DisplayName,Value line per non-null tag, data tags first, then alarm tags. It
        /// reads CompiledTag["Value"] without compiling anything itself; ExportDataTagList runs
        /// prepareDataTagList, which calls CreateTag or CompileTag on each tag, before calling
        /// this.
        /// </summary>
        public string prepareSimpleTagList() //Ignores tags we don't need for simulation - Convenient for design purposes
        {
            string taglist = null;
            List<string> dataTagList = new List<string>();
            foreach (Tag eachTag in dTList)
            {
                if (eachTag != null)
                {
                    string thisTagString = null;
                    thisTagString += string.Join(",", eachTag.DisplayName, eachTag.CompiledTag["Value"]);
                    dataTagList.Add(thisTagString);
                }
            }

            // Joined with "\n", these two entries put five newlines, and so four blank lines,
            // between the last data line and the first alarm line.
            dataTagList.Add("\n");
            dataTagList.Add("\n");
            foreach (Tag eachTag in aTList)
            {
                if (eachTag != null)
                {
                    string thisTagString = null;
                    thisTagString += string.Join(",", eachTag.DisplayName, eachTag.CompiledTag["Value"]);
                    dataTagList.Add(thisTagString);
                }
            }

            if (dataTagList.Count > 1)
            {
                taglist += string.Join("\n", dataTagList.ToArray());

            }
            // The result always ends with two newlines, even with no tags.
            taglist += "\n";
            taglist += "\n";
            return taglist;
        }

        /// <summary>
        /// Each section list starts with its bracketed header plus "\n", so after the join the
        /// header is followed by a blank line. A section is written only if it holds more than its
        /// header, and two newlines follow its place either way. Output order is names
        /// [String.0.1], alarm strings [String.8.1], numeric [Numeric.1.0], flags [Flag.5.2], a
        /// second [Flag.5.2] list, then multi-state.
        /// </summary>
        public string prepareDataTagList(string deviceName)
        {
            string taglist = null;

            List<string> datatagList_Numeric = new List<string>();
            List<string> datatagList_Multi_State = new List<string>();

            List<string> alarmtagList_flag = new List<string>();
            List<string> AlarmList_String = new List<string>();
            List<string> NameList_String = new List<string>();
            List<string> SecurityName_Flag = new List<string>();

            bool firstNumeric = false;
            bool firstAlarmFlag = false;
            bool firstAlarmStr = false;
            bool firstNameStr = false;

            datatagList_Numeric.Add("[Numeric.1.0]\n");
            alarmtagList_flag.Add("[Flag.5.2]\n");
            AlarmList_String.Add("[String.8.1]\n");
            NameList_String.Add("[String.0.1]\n");
            SecurityName_Flag.Add("[Flag.5.2]\n");


            //We dynamically get tags and manage resource requirements

            foreach (Tag eachDataTag in dTList)
            {
                if (eachDataTag != null)
                {
                    // This overwrites sourceDevice on the shared Tag objects, so they keep the
                    // last device name passed in.
                    eachDataTag.sourceDevice = deviceName;
                    eachDataTag.CreateTag();
                    // A section's column line comes from the keys of the first tag placed in it,
                    // and each row from that tag's values. All tags in one section therefore need
                    // the same keys in the same order for rows to line up, and values are joined
                    // as they are, so a comma inside a value adds a field.
                    if (eachDataTag.CompiledTag["FormType"] == "Numeric") // Can't have Non-Window OIT Form Types
                    {
                        if (firstNumeric == false)
                        {
                            string prefixLine = null;
                            prefixLine += string.Join(",", eachDataTag.CompiledTag.Keys);
                            datatagList_Numeric.Add(prefixLine);
                            firstNumeric = true;
                        }
                        string dataTag = null;
                        dataTag += string.Join(",", eachDataTag.CompiledTag.Values);
                        datatagList_Numeric.Add(dataTag);
                    }
                    else if (eachDataTag.CompiledTag["FormType"] == "Multi-State")
                    {
                        // Each Multi-State tag gets its own [Numeric.6.0] header and column line,
                        // so three such tags produce three header blocks.
                        datatagList_Multi_State.Add("[Numeric.6.0]" + "\n");
                        string prefixLine = null;
                        prefixLine += string.Join(",", eachDataTag.CompiledTag.Keys);
                        datatagList_Multi_State.Add(prefixLine);
                        string dataTag = null;
                        dataTag += string.Join(",", eachDataTag.CompiledTag.Values);
                        datatagList_Multi_State.Add(dataTag);

                    }
                    else
                    {
                        // Data tags with any other FormType share the flag section with the alarm
                        // tags. Data tags are handled first, so one of them supplies the column
                        // line when present; firstAlarmStr guards that line across both loops.
                        if (firstAlarmStr == false)
                        {
                            string prefixLine = null;
                            prefixLine += string.Join(",", eachDataTag.CompiledTag.Keys);
                            alarmtagList_flag.Add(prefixLine);
                            firstAlarmStr = true;
                        }
                        string dataTag = null;
                        dataTag += string.Join(",", eachDataTag.CompiledTag.Values);
                        alarmtagList_flag.Add(dataTag);
                    }
                }
            }

            foreach (Tag eachAlarmTag in aTList)
            {
                if (eachAlarmTag != null)
                {
                    eachAlarmTag.sourceDevice = deviceName;
                    // Alarm tags are built with CompileTag, whereas data tags above use CreateTag.
                    eachAlarmTag.CompileTag();
                    if (firstAlarmStr == false)
                    {
                        string prefixLine = null;
                        prefixLine += string.Join(",", eachAlarmTag.CompiledTag.Keys);
                        alarmtagList_flag.Add(prefixLine);
                        firstAlarmStr = true;
                    }
                    string dataTag = null;
                    dataTag += string.Join(",", eachAlarmTag.CompiledTag.Values);
                    alarmtagList_flag.Add(dataTag);

                    // An alarm tag with a CompiledStringTag also adds a row to the [String.8.1]
                    // section, whose column line is guarded by firstAlarmFlag.
                    if (eachAlarmTag.CompiledStringTag != null)
                    {
                        if (firstAlarmFlag == false)
                        {
                            string prefixLine = null;
                            prefixLine += string.Join(",", eachAlarmTag.CompiledStringTag.Keys);
                            AlarmList_String.Add(prefixLine);
                            firstAlarmFlag = true;
                        }
                        string alarmLines = null;
                        alarmLines += string.Join(",", eachAlarmTag.CompiledStringTag.Values);
                        AlarmList_String.Add(alarmLines);
                    }
                }
            }

            // The name section always receives its column line, the three Blockware rows, the A5
            // message block and the message block, so it is always written.
            if (firstNameStr == false)
            {
                NameList_String.Add(buildNameStringDef());
                firstNameStr = true;
            }
            NameList_String.Add(buildNameStringID(deviceName));
            NameList_String.Add(buildNameStringVer(deviceName));
            NameList_String.Add(buildNameStringDes(deviceName));
            NameList_String.Add(buildA5MessageTags(deviceName));
            NameList_String.Add(buildMessageTags(deviceName));
           

            if (NameList_String.Count > 1)
            {
                taglist += string.Join("\n", NameList_String.ToArray());

            }
            taglist += "\n";
            taglist += "\n";
            if (AlarmList_String.Count > 1)
            {
                taglist += string.Join("\n", AlarmList_String.ToArray());

            }
            taglist += "\n";
            taglist += "\n";
            if (datatagList_Numeric.Count > 1)
            {
                taglist += string.Join("\n", datatagList_Numeric.ToArray());

            }
            taglist += "\n";
            taglist += "\n";
            if (alarmtagList_flag.Count > 1)
            {
                taglist += string.Join("\n", alarmtagList_flag.ToArray());

            }
            taglist += "\n";
            taglist += "\n";
            if (SecurityName_Flag.Count > 1)
            {
                taglist += string.Join("\n", SecurityName_Flag.ToArray());

            }
            taglist += "\n";
            taglist += "\n";
            if (datatagList_Multi_State.Count > 1)
            {
                taglist += string.Join("\n", datatagList_Multi_State.ToArray());

            }
            taglist += "\n";
            taglist += "\n";

            return taglist;
        }

        /// <summary>
        /// Returns tags followed by a [Numeric.1.0] section with one row holding the CRC. The value
        /// is OurNodeManager.CalculatedTagCRC as last stored, so the row reflects the current tags
        /// only if constructTagCRC ran on them first.
        /// </summary>
        public string addTagCRC(string tags)
        {
            string fileOut = tags;
            List<string> crcTag = new List<string>();
            crcTag.Add("\n");
            crcTag.Add(defaultExistingTypes[0] + "\n");
            crcTag.Add("Name,Value,Extent,Manipulate,TreatAs,Access,RdMode,ScaleTo,DataMin,DataMax,DispMin,DispMax,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,LimitMin,LimitMax,LimitType,Format / Radix,Format / Signed,Format / Before,Format / After,Format / Leading,Format / Group,Format / Prefix,Format / Units,ColType,Event1 / Mode,Event1 / Label,Event1 / Value,Event1 / Enable,Event1 / Trigger,Event1 / Delay,Event1 / Accept,Event1 / Priority,Event1 / Siren,Event1 / OnActive,Event1 / OnClear,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,QuickPlot / Mode,Sec / Access");

            //Make one last minute modification to tag 
            string crcHexStr = OurNodeManager.CalculatedTagCRC.ToString("X");
            // ToString("X") gives uppercase hex without leading zeros, so a CRC of 0x0A3F is
            // written 0xA3F and 5 is written 0x5. The row's fields must match the column line one
            // for one. Some commas sit inside literals, such as the one before OIT, and some
            // fields join two literals with no comma, such as the Configuration Tag label, so
            // fields must be counted in the produced text rather than by + signs.
            crcTag.Add("OIT.CRC.InternalTagCRC" + "," + "0x" + crcHexStr + "," + "" + "," + "None" + "," + "" 
                + "," + "" + "," + "" + "," + "" + "," + "" + "," + "" + "," + "" + "," + ""
                + "," + "" + "," + "" + "," + "No" + "," + "" + " Configuration Tag " + " CRC (Internal)" + "," + "" + "," + "" + "," + "Numeric" + "," + ""
                + "," + "" + "," + "Automatic" + "," + "Hexadecimal" + "," + "" + "," + "4" + "," + "" + "," + ""
                + "," + "No" + "," + "" + "," + "" + "," + "General" + "," + "Data Mismatch" + ", OIT vs PCC4"
                + " Tag Mismatch" 
                + "," + "FSC.System.Config.TagCRC"
                + "," + "" + "," + "Level Triggered Alarm" + "," + "1000" + "," + "Automatic" + "," + "1" + "," + "No" + "," + "" + "," + ""
                + "," + "Disabled" + "," + "Disabled" + "," + "Disabled" + "," + "Disabled" + "," + "Default for Object");

            // The leading "\n" entry plus the join separator put two newlines between tags and the
            // section header.
            return (fileOut + string.Join("\n", crcTag.ToArray()));
        }

        public void ExportDataTagList(string filename, string deviceName)
        {
            // A null filename writes nothing.
            if (filename != null)
            {
                string taglist = prepareDataTagList(deviceName);
                DraveZa_Library.FileIO.WriteToTextFile(filename, taglist);
                // prepareDataTagList has just set sourceDevice and rebuilt each tag, so the simple
                // list shows values for the same device.
                string simpletaglist = prepareSimpleTagList();
                // The simple list goes beside the full one, with "_Simple" added before the
                // extension.
                DraveZa_Library.FileIO.WriteToTextFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename) ?? "", System.IO.Path.GetFileNameWithoutExtension(filename) + "_Simple" + System.IO.Path.GetExtension(filename)), simpletaglist);
            }
        }
    }
}
