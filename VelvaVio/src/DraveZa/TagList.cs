/*
 * Collects the tags placed on every node's designer pages, plus the system tags, and turns them
 * into a sectioned, comma-separated tag list. The constructor fills dTList and aTList once.
 * prepareDataTagList then compiles each tag and groups rows under bracketed section markers, each
 * with a single column-header row. constructTagCRC computes a CRC of that text and stores it on
 * the NodeManager, and addTagCRC later reads that stored value into an extra CRC tag row. For that
 * reason constructTagCRC must run before addTagCRC.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DraveZa.View.DesignerCanvas;

namespace DraveZa
{
    /// <summary>
    /// Holds the tag lists built from one NodeManager at construction time; later changes to the
    /// pages are not picked up until a new instance is built.
    /// </summary>
    public class TagList
    {
        /// <summary>
        /// Data tags from the pages in node and page order, followed by the data system tags.
        /// </summary>
        public List<Tag> dTList;
        public List<Tag> aTList;
        /// <summary>
        /// The two system-tag lists split NodeManager.DefaultTagList by alarm mode; each default
        /// tag lands in exactly one of them.
        /// </summary>
        public List<Tag> dataSystemTags;
        public List<Tag> alarmSystemTags;
        /// <summary>
        /// These are the same four section markers that prepareDataTagList writes literally.
        /// </summary>
        string[] defaultExistingTypes = { "[Numeric.1.0]", "[Flag.5.2]", "[String.8.1]", "[String.0.1]" };
        NodeManager OurNodeManager;
        
        /// <summary>
        /// Reads DefaultTagList, Nodes and loadedSpecs.MAX_NUM_NODES from the given manager and
        /// keeps the manager for the CRC methods.
        /// </summary>
        public TagList(NodeManager thisNodeManager)
        {
            OurNodeManager = thisNodeManager;
            dTList = new List<Tag>();
            aTList = new List<Tag>();

            dataSystemTags = new List<Tag>();
            alarmSystemTags = new List<Tag>();

            foreach (Tag itm in OurNodeManager.DefaultTagList)
            {
                // A null Alarm1EventMode or the exact text "Disabled" makes a tag a data tag; any
                // other value, including an empty string, makes it an alarm tag.
                if (itm.Alarm1EventMode != null)
                {
                    if (itm.Alarm1EventMode != "Disabled")
                    {
                        alarmSystemTags.Add(itm);
                    }
                    else
                    {
                        dataSystemTags.Add(itm);
                    }

                }
                else
                {
                    dataSystemTags.Add(itm);
                }
            }

            // Only node keys 0 to MAX_NUM_NODES - 1 are visited; missing keys are skipped, and
            // keys outside that range are never read.
            for (int i = 0; i < thisNodeManager.loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (thisNodeManager.Nodes.ContainsKey(i))
                {
                    foreach (int eachPage in thisNodeManager.Nodes[i].NodePages.Keys)
                    {
                        // Page key 0 is skipped; every other page is scanned in the dictionary's
                        // key enumeration order.
                        if (eachPage != 0)
                        {
                            // System tags are added once after all pages, so no system tags are
                            // passed to buildAlarmtagList here. buildDatatagList adds no system tags.
                            dTList = buildDatatagList(thisNodeManager.Nodes[i].NodePages[eachPage], dTList, dataSystemTags);
                            aTList = buildAlarmtagList(thisNodeManager.Nodes[i].NodePages[eachPage], aTList, new List<Tag>());
                        }

                    }

                }
            }

            // Data system tags are appended once, so they always sit after every page tag in
            // dTList.
            foreach (Tag itm in dataSystemTags)
            {
                dTList.Add(itm);
            }

            // Alarm system tags are likewise added once, after the tags of every page.
            foreach (Tag itm in alarmSystemTags)
            {
                aTList.Add(itm);
            }





        }

        /// <summary>
        /// Appends to temp in place and returns the same list. Tags with referencing set are held
        /// back and appended after all other tags found on this page.
        /// </summary>
        private static List<Tag> buildDatatagList(DesignerCanvas dc, List<Tag> temp, List<Tag> dataSystemTags)
        {

            List<Tag> referenceTempTagList = new List<Tag>();

            foreach (DesignerItem item in dc.Children.OfType<DesignerItem>())
            {

                // Item kinds are matched by exact itemType text; items of other kinds contribute
                // nothing.
                if (item.itemType == "DataTagFlag")
                {

                    if (item.dt.referencing == false)
                    {
                        temp.Add(item.dt);
                    }
                    else
                    {
                        referenceTempTagList.Add(item.dt);
                    }

                }
                else if (item.itemType == "MultiTagFlag")
                {
                    // Only one tag per multi-tag item is listed: the one under the first key in
                    // the dictionary's key enumeration order. A null or empty map adds nothing.
                    if ((item.MultiTag != null) && (item.MultiTag.ItemToTagList.Count > 0))
                    {
                        List<int> keys = item.MultiTag.ItemToTagList.Keys.ToList();
                        temp.Add(item.MultiTag.ItemToTagList[keys[0]]);
                    }
                }
            }

            foreach (Tag itm in referenceTempTagList)
            {
                temp.Add(itm);
            }


            return temp;
        }

        /// <summary>
        /// Appends each AlarmTagFlag item's tag in canvas order, then whatever alarmSystemTags
        /// holds; temp is modified in place and returned.
        /// </summary>
        private static List<Tag> buildAlarmtagList(DesignerCanvas dc, List<Tag> temp, List<Tag> alarmSystemTags)
        {
            foreach (DesignerItem item in dc.Children.OfType<DesignerItem>())
            {

                if (item.itemType == "AlarmTagFlag")
                {
                    temp.Add(item.at);
                }
            }


            foreach (Tag itm in alarmSystemTags)
            {
                temp.Add(itm);
            }

            
            return temp;
        }

        /// <summary>
        /// Column header for the device-information rows; its 15 columns line up with the 15 fields
        /// of each fixed row below.
        /// </summary>
        private static string buildNameStringDef()
        {
            string temp = "Name,Value,Extent,Length,Encode,Access,Sim,OnWrite,Label,Desc,Class,FormType,ColType,Color / Color,Sec / Access";
            return temp;
        }

        /// <summary>
        /// Starting the chain with null makes every + a string concatenation, so numbers become
        /// text. For DeviceName "Dev1" the row starts "Blockware.ID,[Dev1.408001],0,16,None,Read
        /// and Write,...".
        /// </summary>
        private static string buildNameStringID(string DeviceName)
        {
            string nameID = 
                  null
                + "Blockware.ID" + ","
                + "[" + DeviceName + "." + 408001 + "]" + "," + "0" + ","
                + 16 + "," 
                + "None" + ","
                + "Read and Write" + ","
                + "\"Pump Set Controller\"" + "," + "" + "," 
                + "Blockware ID" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object";
            return nameID;
        }

        /// <summary>
        /// Same 15-column layout as the ID row, with its own address and label.
        /// </summary>
        private static string buildNameStringVer(string DeviceName)
        {
            string nameVer =
                  null
                + "Blockware.Ver" + ","
                + "[" + DeviceName + "." + 409017 + "]" + "," + "0" + ","
                + 16 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"Pump Set Controller\"" + "," + "" + ","
                + "Blockware Revision" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object";
            return nameVer;
        }

        /// <summary>
        /// Same layout again, but with a Length of 32 instead of 16.
        /// </summary>
        private static string buildNameStringDes(string DeviceName)
        {
            string nameDes = 
                  null
                + "Blockware.Desc" + ","
                + "[" + DeviceName + "." + 409033 + "]" + "," + "0" + ","
                + 32 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"Pump Set Controller\"" + "," + "" + ","
                + "Blockware Description" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object";
            return nameDes;
        }

        /// <summary>
        /// Returns five rows in one string, separated by "\n" and with no trailing newline, so the
        /// outer join places the next entry cleanly on its own line. Each row has a Length of 200.
        /// </summary>
        private static string buildMessageTags( string DeviceName)
        {
            string messageTags =
                  null
                + "Messages.M4StatusMessage" + ","
                + "[" + DeviceName + "." + 409000 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"M4 Status Message\"" + "," + "" + ","
                + "M4 Status Message" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "Messages.ModbusWriteMessage" + ","
                + "[" + DeviceName + "." + 409200 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"Modbus Write Message\"" + "," + "" + ","
                + "Modbus Write Message" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "Messages.ConfigWriteMessage" + ","
                + "[" + DeviceName + "." + 409400 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"Config Write Message\"" + "," + "" + ","
                + "Config Write Message" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "Messages.UnusedMessage" + ","
                + "[" + DeviceName + "." + 409600 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"Unused Message\"" + "," + "" + ","
                + "Unused Message" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "Messages.AnotherUnusedMessage" + ","
                + "[" + DeviceName + "." + 409800 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"Another Unused Message\"" + "," + "" + ","
                + "Another Unused Message" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object";
            return messageTags;
        }

        /// <summary>
        /// Same five-row layout as buildMessageTags, but under A5Messages names and addresses, and
        /// with the Label column left empty.
        /// </summary>
        private static string buildA5MessageTags(string DeviceName)
        {
            string messageTags =
                  null
                + "A5Messages.A5StatusMessage" + ","
                + "[" + DeviceName + "." + 408000 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"A5 Status Message\"" + "," + "" + ","
                + "" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "A5Messages.ModbusWriteMessage" + ","
                + "[" + DeviceName + "." + 408200 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"A5Modbus Write Message\"" + "," + "" + ","
                + "" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "A5Messages.ConfigWriteMessage" + ","
                + "[" + DeviceName + "." + 408400 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"A5Config Write Message\"" + "," + "" + ","
                + "" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "A5Messages.UnusedMessage" + ","
                + "[" + DeviceName + "." + 408600 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"A5Unused Message\"" + "," + "" + ","
                + "" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object"
                + "\n"
                + "A5Messages.AnotherUnusedMessage" + ","
                + "[" + DeviceName + "." + 408800 + "]" + "," + "0" + ","
                + 200 + ","
                + "None" + ","
                + "Read and Write" + ","
                + "\"A5Another Unused Message\"" + "," + "" + ","
                + "" + ","
                + "" + ","
                + "" + ","
                + "General" + ","
                + "Fixed" + ","
                + "White on Black" + ","
                + "Default for Object";
            return messageTags;
        }

        /// <summary>
        /// Hashes the full text that prepareDataTagList produces for deviceName, so the same tags
        /// and device name give the same CRC. As a side effect it recompiles every tag and stores
        /// the result in CalculatedTagCRC for addTagCRC.
        /// </summary>
        public UInt16 constructTagCRC(string deviceName)
        {
            UInt16 crcValue = 0;

            CRC16 requestCRC = new CRC16();

            string sData = prepareDataTagList(deviceName);

            // Encoding.ASCII turns any non-ASCII character into '?', so names that differ only in
            // such characters hash alike.
            byte[] thisdataPacket = System.Text.Encoding.ASCII.GetBytes(sData);

            crcValue = requestCRC.CRCrev16(thisdataPacket);

            OurNodeManager.CalculatedTagCRC = crcValue;

            return crcValue;
        }

        /// <summary>
        /// Output order is: device information and messages (String.0.1), alarm string tags
        /// (String.8.1), numeric tags (Numeric.1.0), flag and alarm tags (Flag.5.2), then one
        /// Numeric.6.0 block per multi-state tag. Every section is followed by two newlines.
        /// </summary>
        public string prepareDataTagList(string deviceName)
        {
            string ret = null;

            List<string> dT = new List<string>();
            List<string> mdT = new List<string>();
            List<string> at = new List<string>();
            List<string> atString = new List<string>();
            List<string> AnnM = new List<string>();
            List<string> otherTags = new List<string>();
            List<string> Flag5 = new List<string>();

            // The column-header row of a section is taken from the keys of the first tag that
            // lands there; later tags add only values, so every tag in a section must compile with
            // the same keys in the same order.
            bool numericTagsHeaderPrinted = false;
            bool flagTagsHeaderPrinted = false;
            bool stringTagsHeaderPrinted = false;
            bool bwNameDefPrinted = false;

            // The marker carries its own "\n", so after the join a blank line follows it.
            dT.Add("[Numeric.1.0]" + "\n");
            at.Add("[Flag.5.2]" + "\n");
            atString.Add("[String.8.1]" + "\n");
            AnnM.Add("[String.0.1]" + "\n");
            Flag5.Add("[Flag.5.2]" + "\n");

            foreach (Tag itm in dTList)
            {
                if (itm != null)
                {
                    // Setting sourceDevice changes the shared Tag objects in dTList, so each call
                    // overwrites the device name left by the previous one.
                    itm.sourceDevice = deviceName;
                    itm.createTag();

                    // FormType "Numeric" goes to Numeric.1.0 and "Multi-State" gets its own block;
                    // any other value, including a missing one if the indexer allows it, falls
                    // into Flag5 alongside the alarm tags.
                    if (itm.CompiledTag["FormType"] == "Numeric")
                    {
                        string temp;
                        if (!numericTagsHeaderPrinted)
                        {
                            temp = null;
                            temp += string.Join(",", itm.CompiledTag.Keys);
                            dT.Add(temp);
                            numericTagsHeaderPrinted = true;
                        }
                        temp = null;
                        temp += string.Join(",", itm.CompiledTag.Values);
                        dT.Add(temp);
                    }
                    else if (itm.CompiledTag["FormType"] == "Multi-State")
                    {
                        // Each multi-state tag repeats the marker and the header row, adding three
                        // entries per tag.
                        mdT.Add("[Numeric.6.0]" + "\n");
                        string temp = null;
                        temp += string.Join(",", itm.CompiledTag.Keys);
                        mdT.Add(temp);
                        temp = null;
                        temp += string.Join(",", itm.CompiledTag.Values);
                        mdT.Add(temp);
                    }
                    else
                    {
                        string temp;
                        if (!flagTagsHeaderPrinted)
                        {
                            temp = null;
                            temp += string.Join(",", itm.CompiledTag.Keys);
                            Flag5.Add(temp);
                            flagTagsHeaderPrinted = true;
                        }
                        temp = null;
                        temp += string.Join(",", itm.CompiledTag.Values);
                        Flag5.Add(temp);
                    }
                }

            }

            // Alarm tags use CompileTag rather than createTag. They share Flag5 with the
            // non-numeric data tags, so if one of those came first, its key order is the header
            // the alarm rows must match.
            foreach (Tag itm in aTList)
            {
                if (itm != null)
                {
                    itm.sourceDevice = deviceName;
                    itm.CompileTag();

                    string temp;
                    if (!flagTagsHeaderPrinted)
                    {
                        temp = null;
                        temp += string.Join(",", itm.CompiledTag.Keys);
                        Flag5.Add(temp);
                        flagTagsHeaderPrinted = true;
                    }
                    temp = null;
                    temp += string.Join(",", itm.CompiledTag.Values);
                    Flag5.Add(temp);

                    // A null CompiledStringTag adds no string row; the first non-null one supplies
                    // the String.8.1 header.
                    if (itm.CompiledStringTag != null)
                    {
                        if (!stringTagsHeaderPrinted)
                        {
                            temp = null;
                            temp += string.Join(",", itm.CompiledStringTag.Keys);
                            atString.Add(temp);
                            stringTagsHeaderPrinted = true;
                        }
                        temp = null;
                        temp += string.Join(",", itm.CompiledStringTag.Values);
                        atString.Add(temp);

                    }
                }
            }

            
            // The header row is always added here, followed by the ID, version and description
            // rows, then the A5 message rows before the standard ones.
            if (!bwNameDefPrinted)
            {
                AnnM.Add(buildNameStringDef()); bwNameDefPrinted = true;
            }    
            AnnM.Add(buildNameStringID(deviceName));
            AnnM.Add(buildNameStringVer(deviceName));
            AnnM.Add(buildNameStringDes(deviceName));
            AnnM.Add(buildA5MessageTags(deviceName));
            AnnM.Add(buildMessageTags(deviceName));
            // Count > 1 means rows exist beyond the marker; with the rows added just above, this
            // section is always written.
            if (AnnM.Count > 1)
            {
                ret += string.Join("\n", AnnM.ToArray());
            }
            // The separating newlines are added even when a section is skipped, so an empty
            // section still leaves blank lines in the text.
            ret += "\n";
            ret += "\n";


            if (atString.Count > 1)
            {
                ret += string.Join("\n", atString.ToArray());
            }
            ret += "\n";
            ret += "\n";

            if (dT.Count > 1)
            {
                ret += string.Join("\n", dT.ToArray());
            }
            ret += "\n";
            ret += "\n";

            if (Flag5.Count > 1)
            {
                ret += string.Join("\n", Flag5.ToArray());
            }
            ret += "\n";
            ret += "\n";

            if (otherTags.Count > 1)
            {
                ret += string.Join("\n", otherTags.ToArray());
            }
            ret += "\n";
            ret += "\n";

            // Multi-state blocks come last, each introduced by its own marker.
            if (mdT.Count > 1)
            {
                ret += string.Join("\n", mdT.ToArray());
            }
            ret += "\n";
            ret += "\n";

            return ret;
        }

        /// <summary>
        /// Appends to tags a Numeric.1.0 section with its column header and a single InternalTagCRC
        /// row. That row uses whatever CalculatedTagCRC holds, which is 0 or stale unless
        /// constructTagCRC ran for the same tags first.
        /// </summary>
        public string addTagCRC(string tags)
        {
            string ret = tags;
            List<string> Flag5 = new List<string>();

            Flag5.Add("\n");
            Flag5.Add("[Numeric.1.0]" + "\n");
            Flag5.Add("Name,Value,Extent,Manipulate,TreatAs,Access,RdMode,ScaleTo,DataMin,DataMax,DispMin,DispMax,Sim,OnWrite,HasSP," +
                "Label,Desc,Class,FormType,LimitMin,LimitMax,LimitType,Format / Radix,Format / Signed,Format / Before,Format / After,Format / Leading," +
                "Format / Group,Format / Prefix,Format / Units,ColType,Event1 / Mode,Event1 / Label,Event1 / Value,Event1 / Enable,Event1 / Trigger," +
                "Event1 / Delay,Event1 / Accept,Event1 / Priority,Event1 / Siren,Event1 / OnActive,Event1 / OnClear,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode," +
                "QuickPlot / Mode,Sec / Access");
            // "X" gives uppercase hex with no padding: a CRC of 0x0A3F becomes "A3F", and the
            // row's value is written as "0xA3F".
            string s = OurNodeManager.CalculatedTagCRC.ToString("X");
            Flag5.Add("OIT.CRC.InternalTagCRC,0x" + s + ",,None,,,,,,,,,,,No," + " Configuration Tag " + " CRC (Internal)" + ",,,Numeric,,,Automatic,Hexadecimal,,4,,,No,,,General,Data Mismatch," + 
                " OIT vs PCC4 Tag Mismatch" + ",FSC.System.Config.TagCRC,,Level Triggered Alarm,1000,Automatic,1,No,,,Disabled,Disabled,Disabled,Disabled,Default for Object");


            return ret + string.Join("\n", Flag5.ToArray());
        }

        /// <summary>
        /// Writes the prepared list without the CRC section; a null filename writes nothing, yet
        /// deviceName still must match the one used for the CRC to describe the same text.
        /// </summary>
        public void ExportDataTagList(string filename, string deviceName)
        {
            if (filename != null)
            {
                string tags = prepareDataTagList(deviceName);
                DraveZa_Library.FileIO.WriteToTextFile(filename, tags);
            }


        }
        
        
    }

}
