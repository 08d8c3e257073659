using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;

namespace DraveZa
{
    public class ModbusList
    {
        /// <summary>
        /// Register table keyed by numeric address, which is 400000 plus the five-digit register
        /// number. Each value is a 13-field array. Field 0 is the canvas node and field 1 is
        /// localRemote. Field 2 is the block id text or a system or message name. Field 3 is the
        /// connector itemID or a CRC, field 4 the display name, field 5 the buffer position, and
        /// fields 6 to 12 the value formatting settings.
        /// </summary>
        public Dictionary<uint, String[]> modbusRegisters;
        /// <summary>
        /// Coil table keyed by the five-digit coil number; the leading "0" prefix disappears in the
        /// number, so "003005" becomes key 3005. The values use the same 13-field layout as
        /// modbusRegisters.
        /// </summary>
        public Dictionary<uint, String[]> modbusCoils;
        /// <summary>
        /// Manual register addresses mapped to the item holding each one. No code shown here clears
        /// it, so it survives destroyModbusLists and every rebuild.
        /// </summary>
        public Dictionary<Int32, DesignerItem> usedRegs;
        /// <summary>
        /// Manual coil addresses for data tags and alarm tags together, so the two kinds compete
        /// for the same numbers.
        /// </summary>
        public Dictionary<Int32, DesignerItem> usedCoils;
        /// <summary>
        /// Built by squashTheList: every manual entry plus each auto placement. A multi-tag appears
        /// once per tag, each time pointing to the same DesignerItem.
        /// </summary>
        public Dictionary<Int32, DesignerItem> AutoFilledRegList;
        public Dictionary<Int32, DesignerItem> AutoFilledCoilList;
        private List<DesignerCanvas> theseCanvas;
        public UInt16 NormalTagCRC;
        public List<DesignerItem> AllTags;
        /// <summary>
        /// F(x) list for non-BIT items. This and the other five lists are null until
        /// rebuildAutoLists runs.
        /// </summary>
        public List<DesignerItem> FofX;
        /// <summary>
        /// F(x) list for BIT items, which become coils; rebuildAutoLists puts only BIT items in the
        /// _Disc lists.
        /// </summary>
        public List<DesignerItem> FofX_Disc;
        public List<DesignerItem> History;
        public List<DesignerItem> History_Disc;
        public List<DesignerItem> Other;
        public List<DesignerItem> Other_Disc;
        /// <summary>
        /// Remembers which buffer position each block connector received, so later tags on the same
        /// connector reuse it. It is emptied by destroyModbusLists.
        /// </summary>
        private List<uidItemBuffPos> buffPositions;

        /// <summary>
        /// Copies the canvases into a list of its own, so later changes to the caller's list never
        /// reach this object; use addCanvas and removeCanvas instead. The auto lists and AutoFilled
        /// dictionaries stay null until squashTheList or rebuildAutoLists runs.
        /// </summary>
        public ModbusList(List<DesignerCanvas> dc)
        {
            modbusRegisters = new Dictionary<uint, string[]>();
            modbusCoils = new Dictionary<uint, string[]>();
            theseCanvas = new List<DesignerCanvas>();
            foreach (DesignerCanvas discan in dc)
            {
                theseCanvas.Add(discan);
            }
            usedRegs = new Dictionary<Int32, DesignerItem>();
            usedCoils = new Dictionary<Int32, DesignerItem>();
            buffPositions = new List<uidItemBuffPos>();
        }

        public void addCanvas(DesignerCanvas dc)
        {
            theseCanvas.Add(dc);
        }

        /// <summary>
        /// List.Remove drops the first matching canvas and does nothing when it is absent. Entries
        /// in usedRegs and usedCoils for items on that canvas stay.
        /// </summary>
        public void removeCanvas(DesignerCanvas dc)
        {
            theseCanvas.Remove(dc);
        }

        /// <summary>
        /// When nextAddress is held by another item, that item moves to the lowest free register
        /// and the requester takes nextAddress. The free slot is looked up while nextAddress is
        /// still present, so the lookup can never return nextAddress itself. When nextAddress is
        /// free, nothing is recorded. Only usedRegs changes here.
        /// </summary>
        public void handle32bitRequest(Int32 nextAddress, DesignerItem item)
        {
            if (usedRegs.ContainsKey(nextAddress))
            {
                DesignerItem swapThisItem = usedRegs[nextAddress];
                // Add comes before Remove on purpose: findnextavailableRegister must still see
                // nextAddress as taken.
                usedRegs.Add(findnextavailableRegister(), swapThisItem);
                usedRegs.Remove(nextAddress);
                usedRegs.Add(nextAddress, item);
            }
        }

        /// <summary>
        /// Gives every auto-mode tag an address. Manual addresses are kept. Each of the Other,
        /// History and F(x) lists is placed whole into the first gap between manual keys in [3000,
        /// 5000) that can hold it, trying Other first, then History, then F(x). A list that fits no
        /// gap goes after the last manual key in that range, or from 3000 when no manual key lies
        /// there. Coils and registers are numbered independently, each starting at 3000. The result
        /// is written straight into the tags' sourceAddress.
        /// </summary>
        public void squashTheList()
        {
            // Rebuilding first makes the lists reflect the current diagram and not an earlier
            // call; everything below reads them.
            rebuildAutoLists();
            //usedRegs and usedCoils Dictionaries are already sorted ascending
            //FofX,History,and Other are squeezed to next available spot

            //create a fresh new set of dictionaries for remembering autofilled addresses
            AutoFilledRegList = new Dictionary<int, DesignerItem>();
            AutoFilledCoilList = new Dictionary<int, DesignerItem>();

            //create temporary lists to store the keys so we can sort them
            List<int> coilKeys = usedCoils.Keys.ToList();
            // Copied in ascending key order, which the gap search below depends on: coilNum and
            // regNum only ever move forward past each key.
            List<int> registerKeys = usedRegs.Keys.ToList();
            coilKeys.Sort();
            registerKeys.Sort();

            //copy the manually used entries into the autofilled lists
            for (int i = 0; i < coilKeys.Count; i++)
            {
                int tempKey = coilKeys[i];
                AutoFilledCoilList.Add(tempKey, usedCoils[tempKey]);
            }
            for (int i = 0; i < registerKeys.Count; i++)
            {
                int tempKey = registerKeys[i];
                AutoFilledRegList.Add(tempKey, usedRegs[tempKey]);
            }

            // Both counters start at 3000 and advance on their own. Manual keys outside [3000,
            // 5000) stay in the AutoFilled dictionaries but do not split the free space. Those
            // dictionaries use Add, so every auto address must differ from the manual keys already
            // copied in, or ArgumentException is thrown.
            int regNum = 3000;
            int coilNum = 3000;
            // Each flag marks a list as placed, so a list is dumped only once and is never split
            // across gaps.
            bool Othercoiled = false;
            bool Historycoiled = false;
            bool FofXcoiled = false;
            bool Otherregd = false;
            bool Historyregd = false;
            bool FofXregd = false;
            // A multi-tag in an F(x) list takes one address per tag inside it, so the F(x) lists
            // are sized in addresses rather than items. Other and History only hold data and alarm
            // items and use Count directly.
            Int32 FofX_regCount = 0;
            Int32 FofX_coilCount = 0;
            
            // This count serves only the gap test, and it must match what the F(x) dump below
            // uses. Example: two data tags plus a multi-tag of three tags count as 5.
            foreach(DesignerItem curItem in FofX_Disc)
            {
                //the checking if datatag, alarmtag, or multitag counting them for later
                if (curItem.itemType == "DataTagFlag")
                { 
                
                    FofX_coilCount++;    
                }
                if (curItem.itemType == "AlarmTagFlag")
                {
                    FofX_coilCount++;  
                }
                if (curItem.itemType == "MultiTagFlag")
                {
                    foreach (Tag tempTag in curItem.MultiTag.ItemToTagList.Values)
                    {
                        FofX_coilCount++; 
                    }
                }
            }
            foreach (DesignerItem curItem in FofX)
            {
                //the checking if datatag, alarmtag, or multitag counting them for later
                if (curItem.itemType == "DataTagFlag")
                {
                    FofX_regCount++;
                }
                if (curItem.itemType == "AlarmTagFlag")
                {
                    FofX_regCount++;
                }
                if (curItem.itemType == "MultiTagFlag")
                {
                    foreach (Tag tempTag in curItem.MultiTag.ItemToTagList.Values)
                    {
                        FofX_regCount++;
                    }
                }
            }

            //IF THE REGTERS OR COILS ARE RESERVED UNDER 3000 THEN WE ARE OUT OF LUCK!!!!!
            for (int i = 0; i < coilKeys.Count; i++)
            {
                int tempKey = coilKeys[i];
                // Only manual keys in [3000, 5000) split the free space; keys below 3000 or at
                // 5000 and above are skipped here.
                if (tempKey >= 3000 && tempKey < 5000)
                {
                    // The free run before the manual key is tempKey - coilNum addresses, and a
                    // list is placed only when that is strictly larger than its size, so at least
                    // one free address always remains in front of the key. Example: coilNum 3000,
                    // key 3010, 5 items gives 10 > 5. The items take 3000..3004, coilNum becomes
                    // 3005, and History is then tested against 3010 - 3005 = 5.
                    if (Othercoiled == false && (tempKey - coilNum) > Other_Disc.Count)
                    {
                        //dump the entire contents of the list to here
                        foreach (DesignerItem curItem in Other_Disc)
                        {
                            if (curItem.itemType == "DataTagFlag") 
                            {
                                curItem.dt.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum,curItem);
                                coilNum++;
                                
                            }
                            if (curItem.itemType == "AlarmTagFlag")
                            {
                                 curItem.at.sourceAddress = coilNum.ToString();
                                 AutoFilledCoilList.Add(coilNum,curItem);
                                 coilNum++;
                            }
                        }
                        Othercoiled = true;
                    }
                    // This is tested against the coilNum left by Other, so when several lists fit
                    // the same gap they are packed one after another in it.
                    if (Historycoiled == false && (tempKey - coilNum) > History_Disc.Count)
                    {
                        //dump the entire contents of the list to here
                        foreach (DesignerItem curItem in History_Disc)
                        {
                            if (curItem.itemType == "DataTagFlag") 
                            {
                                curItem.dt.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum,curItem);
                                coilNum++;
                            }
                            if (curItem.itemType == "AlarmTagFlag") 
                            {
                                curItem.at.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum,curItem);
                                coilNum++;
                            }
                        }
                        Historycoiled = true;
                    }

                    // The F(x) test uses the counted address total rather than FofX_Disc.Count,
                    // because a multi-tag needs one address per tag.
                    if (FofXcoiled == false && (tempKey - coilNum) > (FofX_coilCount))
                    {
                        //dump the entire contents of the list to here
                        foreach (DesignerItem curItem in FofX_Disc)
                        {
                            if (curItem.itemType == "DataTagFlag")
                            {
                                curItem.dt.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum, curItem);
                                coilNum++;

                            }
                            if (curItem.itemType == "AlarmTagFlag")
                            {
                                curItem.at.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum, curItem);
                                coilNum++;
                            }
                            if (curItem.itemType == "MultiTagFlag")
                            {
                                foreach (Tag tempTag in curItem.MultiTag.ItemToTagList.Values)
                                {
                                    tempTag.sourceAddress = coilNum.ToString();
                                    // Each tag in the multi-tag gets its own consecutive address,
                                    // all recorded against the same DesignerItem.
                                    AutoFilledCoilList.Add(coilNum, curItem);
                                    coilNum++;
                                }
                            }
                        }
                        FofXcoiled = true;
                    }
                    // Moves past the manual key whether or not anything was placed, so the next
                    // gap starts right after it. Example: key 3010 moves coilNum to 3011.
                    coilNum = (tempKey + 1);
                }
            }
            // Lists that fit no gap are placed here, after the last manual key in range. The BIT
            // filter here selects the same items the gap step placed, since only BIT items are in
            // the _Disc lists.
            if (Othercoiled == false)
            {
                    //dump the entire contents of the list to here
                    foreach (DesignerItem curItem in Other_Disc)
                    {
                        if (curItem.valType == "BIT")
                        {
                            if (curItem.itemType == "DataTagFlag")
                            {
                                curItem.dt.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum, curItem);
                                coilNum++;

                            }
                            if (curItem.itemType == "AlarmTagFlag")
                            {
                                curItem.at.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum, curItem);
                                coilNum++;
                            }
                        }
                    }
                }
            if (Historycoiled == false)
            {
                //dump the entire contents of the list to here
                foreach (DesignerItem curItem in History_Disc)
                {
                    if (curItem.valType == "BIT")
                    {
                        if (curItem.itemType == "DataTagFlag")
                        {
                            curItem.dt.sourceAddress = coilNum.ToString();
                            AutoFilledCoilList.Add(coilNum, curItem);
                            coilNum++;
                        }
                        if (curItem.itemType == "AlarmTagFlag")
                        {
                            curItem.at.sourceAddress = coilNum.ToString();
                            AutoFilledCoilList.Add(coilNum, curItem);
                            coilNum++;
                        }
                    }
                }
            }
            // The F(x) tail must assign one address per tag, exactly as the gap step does, so that
            // FofX_coilCount stays equal to what is placed.
            if (FofXcoiled == false)
            {
                //dump the entire contents of the list to here
                foreach (DesignerItem curItem in FofX_Disc)
                {
                    if (curItem.valType == "BIT")
                    {
                        if (curItem.itemType == "DataTagFlag")
                        {
                            curItem.dt.sourceAddress = coilNum.ToString();
                            AutoFilledCoilList.Add(coilNum, curItem);
                            coilNum++;

                        }
                        if (curItem.itemType == "AlarmTagFlag")
                        {
                            curItem.at.sourceAddress = coilNum.ToString();
                            AutoFilledCoilList.Add(coilNum, curItem);
                            coilNum++;
                        }
                        if (curItem.itemType == "MultiTagFlag")
                        {
                            foreach (Tag tempTag in curItem.MultiTag.ItemToTagList.Values)
                            {
                                tempTag.sourceAddress = coilNum.ToString();
                                AutoFilledCoilList.Add(coilNum, curItem);
                                coilNum++;
                            }
                        }
                    }
                }
            }
            
            // Registers repeat the same placement with their own counter and lists; coil
            // placements never shift register numbers.
            for (int i = 0; i < registerKeys.Count; i++)
            {
                int tempKey = registerKeys[i];
                if (tempKey >= 3000 && tempKey < 5000)
                {
                    // Same fit rule as for coils: the gap must be strictly larger than the list.
                    // Example: regNum 3000, key 3002 and 2 items gives 2 > 2, which fails, so
                    // Other waits for a later gap or the tail.
                    if (Otherregd == false && (tempKey - regNum) > Other.Count)
                    {
                        //dump the entire contents of the list to here
                        foreach (DesignerItem curItem in Other)
                        {
                            if (curItem.itemType == "DataTagFlag")
                            {
                                curItem.dt.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum,curItem);
                                regNum++;
                            }
                            if (curItem.itemType == "AlarmTagFlag")
                            {
                                curItem.at.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum, curItem);
                                regNum++;
                            }
                        }
                        Otherregd = true;
                    }
                    if (Historyregd == false && (tempKey - regNum) > History.Count)
                    {
                        //dump the entire contents of the list to here
                        foreach (DesignerItem curItem in History)
                        {
                            if (curItem.itemType == "DataTagFlag")
                            {
                                curItem.dt.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum,curItem);
                                regNum++;
                            }
                            if (curItem.itemType == "AlarmTagFlag")
                            {
                                curItem.at.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum, curItem);
                                regNum++;
                            }
                        }
                        Historyregd = true;
                    }
                    // F(x) registers are sized by FofX_regCount for the same reason as the coils:
                    // one address per multi-tag tag.
                    if (FofXregd == false && (tempKey - regNum) > FofX_regCount)
                    {
                        //dump the entire contents of the list to here
                        foreach (DesignerItem curItem in FofX)
                        {
                            if (curItem.itemType == "DataTagFlag")
                            {
                                curItem.dt.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum, curItem);
                                regNum++;
                            }
                            if (curItem.itemType == "AlarmTagFlag")
                            {
                                curItem.at.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum, curItem);
                                regNum++;
                            }
                            if (curItem.itemType == "MultiTagFlag")
                            {
                                foreach (Tag tempTag in curItem.MultiTag.ItemToTagList.Values)
                                {
                                    tempTag.sourceAddress = regNum.ToString();
                                    AutoFilledRegList.Add(regNum, curItem);
                                    regNum++;
                                }
                            }
                        }
                        FofXregd = true;
                    }
                    // Resumes just past the manual register key, whether or not a list was placed
                    // before it.
                    regNum = (tempKey + 1);
                }
            }
            // The != BIT filter selects the items that rebuildAutoLists put in Other, History and
            // FofX, so the tail places the same items the gap step would.
            if (Otherregd == false)
            {
                //dump the entire contents of the list to here
                foreach (DesignerItem curItem in Other)
                {
                    if (curItem.valType != "BIT")
                    {
                        if (curItem.itemType == "DataTagFlag")
                        {
                            curItem.dt.sourceAddress = regNum.ToString();
                            AutoFilledRegList.Add(regNum, curItem);
                            regNum++;
                        }
                        if (curItem.itemType == "AlarmTagFlag")
                        {
                            curItem.at.sourceAddress = regNum.ToString();
                            AutoFilledRegList.Add(regNum, curItem);
                            regNum++;
                        }
                    }
                }
            }
            if (Historyregd == false)
            {
                //dump the entire contents of the list to here
                foreach (DesignerItem curItem in History)
                {
                    if (curItem.valType != "BIT")
                    {
                        if (curItem.itemType == "DataTagFlag")
                        {
                            curItem.dt.sourceAddress = regNum.ToString();
                            AutoFilledRegList.Add(regNum, curItem);
                            regNum++;
                        }
                        if (curItem.itemType == "AlarmTagFlag")
                        {
                            curItem.at.sourceAddress = regNum.ToString();
                            AutoFilledRegList.Add(regNum, curItem);
                            regNum++;
                        }
                    }
                }
            }
            if (FofXregd == false)
            {
                //dump the entire contents of the list to here
                foreach (DesignerItem curItem in FofX)
                {
                    if (curItem.valType != "BIT")
                    {
                        if (curItem.itemType == "DataTagFlag")
                        {
                            curItem.dt.sourceAddress = regNum.ToString();
                            AutoFilledRegList.Add(regNum, curItem);
                            regNum++;
                        }
                        if (curItem.itemType == "AlarmTagFlag")
                        {
                            curItem.at.sourceAddress = regNum.ToString();
                            AutoFilledRegList.Add(regNum, curItem);
                            regNum++;
                        }
                        if (curItem.itemType == "MultiTagFlag")
                        {
                            foreach (Tag tempTag in curItem.MultiTag.ItemToTagList.Values)
                            {
                                tempTag.sourceAddress = regNum.ToString();
                                AutoFilledRegList.Add(regNum, curItem);
                                regNum++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the lowest address from 1 up that is not in usedRegs, so 0 is never returned.
        /// Checking 1..Count+1 is enough, because Count keys cannot fill Count+1 slots. Examples:
        /// {1,2,4} gives 3, {1,2,3} gives 4, empty gives 1. Only manual keys are considered, so the
        /// result may lie below 3000.
        /// </summary>
        public Int32 findnextavailableRegister()
        {
            int retV = 1;
            if (usedRegs.Count == 0)
            {
                retV = 1;
            }
            else 
            {
                for (int i = 1; i <= (usedRegs.Count + 1); i++)
                {
                    if (!usedRegs.ContainsKey(i))
                    {
                        retV = i;
                        break;
                    }
                }
            }
            return retV;
            
        }

        /// <summary>
        /// Same search over usedCoils: the lowest free coil from 1, at most Count+1. Example: {1,3}
        /// gives 2.
        /// </summary>
        public Int32 findnextavailableCoil()
        {
            int retV = 1;
            if (usedCoils.Count == 0)
            {
                retV = 1;
            }
            else
            {
                for (int i = 1; i <= (usedCoils.Count + 1); i++)
                {
                    if (!usedCoils.ContainsKey(i))
                    {
                        retV = i;
                        break;
                    }
                }
            }
            return retV;
        }

        /// <summary>
        /// Empties the output tables and buffPositions so the next build numbers buffer positions
        /// from 0 again. usedRegs, usedCoils and the auto lists are kept.
        /// </summary>
        public void destroyModbusLists()
        {
            modbusRegisters = new Dictionary<uint, string[]>();
            modbusCoils = new Dictionary<uint, string[]>();
            buffPositions = new List<uidItemBuffPos>();
        }

        /// <summary>
        /// Adds each system tag under its own sourceAddress: BIT tags go to the coil table and all
        /// others to the register table, using the same prefix formatting as createModbuslists. For
        /// a duplicate address the first tag stays, and each later one is reported in a message box
        /// and skipped. This must run after createModbuslists, which clears both tables.
        /// </summary>
        public void addSystemTags(List<Tag> systemTags)
        {
            foreach(Tag systemTag in systemTags)
            {
                string modifiedAddress = systemTag.sourceAddress;
                if (systemTag.valueType == "BIT")
                {
                    // Addresses keep at most their last five digits. Example: "1234567" keeps
                    // "34567" and becomes "034567", so the coil key is 34567.
                    if (modifiedAddress.Length > 5)
                    {
                        modifiedAddress = "0" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                    }
                    else if (modifiedAddress.Length == 5)
                    {
                        modifiedAddress = "0" + modifiedAddress;
                    }
                    else if (modifiedAddress.Length < 5)
                    {
                        // Pads to five digits before the prefix. Example: "12" becomes "00012",
                        // then "000012", so coil key 12.
                        do
                        {
                            modifiedAddress = "0" + modifiedAddress;

                        } while (modifiedAddress.Length < 5);

                        modifiedAddress = "0" + modifiedAddress;
                    }
                }
                else
                {
                    if (modifiedAddress.Length > 5)
                    {
                        // Registers get prefix 4. Example: "1234567" becomes "434567"; "12"
                        // becomes "400012".
                        modifiedAddress = "4" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                    }
                    else if (modifiedAddress.Length == 5)
                    {
                        modifiedAddress = "4" + modifiedAddress;
                    }
                    else if (modifiedAddress.Length < 5)
                    {
                        do
                        {
                            modifiedAddress = "0" + modifiedAddress;

                        } while (modifiedAddress.Length < 5);

                        modifiedAddress = "4" + modifiedAddress;
                    }
                }
                // Convert.ToUInt32 throws FormatException on anything but digits; a null
                // sourceAddress already throws at Length above. The value can be at most 499999,
                // so it always fits.
                uint t_modAddress = System.Convert.ToUInt32(modifiedAddress);

                //now for the long series of identifiers to put into the array
                String[] arrToadd = new String[13];
                // System entries carry "0" in fields 0 and 1 where block entries carry the canvas
                // node and localRemote.
                arrToadd[0] = "0";
                arrToadd[1] = "0";
                string correctCastingButNamingToSpecific;
                if (systemTag.valueType == "BIT")
                {
                    // The name is built from the kind and the buffer position only, so two system
                    // tags of the same kind with the same position get the same field 2.
                    correctCastingButNamingToSpecific = "SystemTagD" + systemTag.bufferPosition;
                } else
                {
                    correctCastingButNamingToSpecific = "SystemTagA" + systemTag.bufferPosition;
                }
                arrToadd[2] = correctCastingButNamingToSpecific;

                //the CRC value
                arrToadd[3] = systemTag.CRC.ToString();

                //the displayname
                arrToadd[4] = systemTag.DisplayName;

                //the buffer position
                arrToadd[5] = systemTag.bufferPosition.ToString();

                //the Valuetype ENUM
                arrToadd[6] = systemTag.valType;

                //the amount to divide by and how many digits after the decimal
                arrToadd[7] = systemTag.digitsafterDP;

                //the wordOrder num
                arrToadd[8] = systemTag.wordOrder.ToString();

                //the type conversion
                arrToadd[9] = systemTag.internalType;

                //the decimal point location
                arrToadd[10] = systemTag.internalDecPt.ToString();

                //read and write modifiers
                arrToadd[11] = systemTag.tagReadDivisor.ToString();
                // Every field is set from the tag. A null property leaves null in the array, and
                // the checksum step in createModbuslists cannot take a null register field.
                arrToadd[12] = systemTag.tagWriteMultiplier.ToString();

                if (systemTag.valueType == "BIT")
                {
                    if (!(this.modbusCoils.ContainsKey(t_modAddress)))
                    {
                        this.modbusCoils.Add(t_modAddress, arrToadd);
                    }
                    else
                    {
                        // The message box is modal and owned by the main window, so this loop
                        // blocks until it is dismissed. It needs a running WPF Application with a
                        // MainWindow.
                        MessageBox.Show(Application.Current.MainWindow, "Coil Address " + t_modAddress + " is already in use." + "\n" + arrToadd[4] + " will not be added.", "Address used more than once", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                    }
                }
                else
                {
                    if (!(this.modbusRegisters.ContainsKey(t_modAddress)))
                    {
                        this.modbusRegisters.Add(t_modAddress, arrToadd);
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Register Address " + t_modAddress + " is already in use." + "\n" + arrToadd[4] + " will not be added.", "Address used more than once", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Adds two runs of count registers each. The A5 run starts at startAddress, with buffer
        /// positions from specialRegisterBufferStart upward. The message run starts at startAddress
        /// + A5count, with buffer positions from 0. Dictionary.Add is used without a check, so any
        /// address already in the table, including an overlap of the two runs, throws
        /// ArgumentException and keeps the entries added before it. A count of 0 or less adds
        /// nothing.
        /// </summary>
        public void addMessageRegisters(int startAddress, int count, int A5count, int specialRegisterBufferStart)
        {
            for (int i = startAddress; i < (startAddress + count); i++)
            {
                string modifiedAddress = i.ToString();

                // Same register formatting as elsewhere: at most the last five digits, prefix 4.
                // Example: i = 100 becomes "400100".
                if (modifiedAddress.Length > 5)
                {
                    modifiedAddress = "4" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                }
                else if (modifiedAddress.Length == 5)
                {
                    modifiedAddress = "4" + modifiedAddress;
                }
                else if (modifiedAddress.Length < 5)
                {
                    do
                    {
                        modifiedAddress = "0" + modifiedAddress;

                    } while (modifiedAddress.Length < 5);

                    modifiedAddress = "4" + modifiedAddress;
                }
                uint t_modAddress = System.Convert.ToUInt32(modifiedAddress);

                //now for the long series of identifiers to put into the array
                String[] arrToadd = new String[13];
                arrToadd[0] = "0";
                arrToadd[1] = "0";
                string correctCastingButNamingToSpecific;
               
                // The name uses the raw loop value i, not the formatted address.
                correctCastingButNamingToSpecific = "A5MessageTag" + i.ToString();
                
                arrToadd[2] = correctCastingButNamingToSpecific;

                //the CRC value
                arrToadd[3] = 0.ToString();

                //the displayname
                arrToadd[4] = "A5Message Tag:" + i.ToString();

                //the buffer position
                arrToadd[5] = (specialRegisterBufferStart).ToString();

                //the Valuetype ENUM
                arrToadd[6] = "";

                //the amount to divide by and how many digits after the decimal
                arrToadd[7] = "";

                //the wordOrder num
                arrToadd[8] = "";

                //the type conversion
                arrToadd[9] = "";

                //the decimal point location
                arrToadd[10] = "";

                //read and write modifiers
                arrToadd[11] = "";
                arrToadd[12] = "";
                // specialRegisterBufferStart is a by-value parameter, so advancing it never
                // changes the caller's value.
                specialRegisterBufferStart++;

                this.modbusRegisters.Add(t_modAddress, arrToadd);

            }

            // The second run's buffer positions restart at 0, no matter what the caller passed.
            specialRegisterBufferStart = 0;
            
                // Example: startAddress 100, count 3 and A5count 10 put A5 tags at 400100..400102
                // and message tags at 400110..400112. If A5count is smaller than count, the runs
                // overlap.
                for (int i = startAddress + A5count; i < (startAddress + count + A5count); i++)
                {
                    string modifiedAddress = i.ToString();

                    if (modifiedAddress.Length > 5)
                    {
                        modifiedAddress = "4" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                    }
                    else if (modifiedAddress.Length == 5)
                    {
                        modifiedAddress = "4" + modifiedAddress;
                    }
                    else if (modifiedAddress.Length < 5)
                    {
                        do
                        {
                            modifiedAddress = "0" + modifiedAddress;

                        } while (modifiedAddress.Length < 5);

                        modifiedAddress = "4" + modifiedAddress;
                    }
                    uint t_modAddress = System.Convert.ToUInt32(modifiedAddress);

                    //now for the long series of identifiers to put into the array
                    String[] arrToadd = new String[13];
                    arrToadd[0] = "0";
                    arrToadd[1] = "0";
                    string correctCastingButNamingToSpecific;
                    correctCastingButNamingToSpecific = "MessageTag" + i.ToString();
                    arrToadd[2] = correctCastingButNamingToSpecific;

                    //the CRC value
                    arrToadd[3] = 0.ToString();

                    //the displayname
                    arrToadd[4] = "Message Tag:" + i.ToString();

                    //the buffer position
                    arrToadd[5] = (specialRegisterBufferStart).ToString();

                    //the Valuetype ENUM
                    arrToadd[6] = "";

                    //the amount to divide by and how many digits after the decimal
                    arrToadd[7] = "";

                    //the wordOrder num
                    arrToadd[8] = "";

                    //the type conversion
                    arrToadd[9] = "";

                    //the decimal point location
                    arrToadd[10] = "";

                    //read and write modifiers
                    arrToadd[11] = "";
                    arrToadd[12] = "";
                    specialRegisterBufferStart++;

                    this.modbusRegisters.Add(t_modAddress, arrToadd);
                }
        }

        /// <summary>
        /// Checks only Manual-mode data and alarm tags. The first item met at an address keeps it.
        /// A later, different item is moved to the lowest free address and its sourceAddress is
        /// rewritten. Canvas order, then child order, decides who keeps a contested address.
        /// Because usedRegs and usedCoils persist, an item already recorded is not moved again: the
        /// ReferenceEquals check lets this run repeatedly.
        /// </summary>
        public void checkForDuplicates() 
        {
            foreach (DesignerCanvas Canvas in theseCanvas)
            {
                foreach (DesignerItem curItem in Canvas.Children.OfType<DesignerItem>())
                {
                    

                    //DATA TAG
                    if (curItem.itemType == "DataTagFlag" && curItem.dt != null && curItem.dt.addressMode == "Manual")
                    {
                        //gets the datatag we are working with on this designer item
                        Tag curTag = curItem.dt;
                        // The raw number is used here, before any prefix formatting. Register and
                        // coil numbers live in separate dictionaries, so 3005 as a register and
                        // 3005 as a coil do not clash. Convert.ToInt32 throws FormatException on
                        // non-digits.
                        int address = Convert.ToInt32(curTag.sourceAddress);
                        // Data tags with valueType "register" are checked against registers; every
                        // other valueType is treated as a coil.
                        if (curTag.valueType == "register")
                        {
                            if (!usedRegs.ContainsKey(address))
                            {
                                usedRegs.Add(address, curItem);
                            }
                            else if (!Object.ReferenceEquals(usedRegs[address], curItem))
                            {
                                // The new address is at least 1 and may be far from the one the
                                // user typed; it is written back to the tag so later steps see it.
                                address = findnextavailableRegister();
                                curItem.dt.sourceAddress = address.ToString();
                                usedRegs.Add(address, curItem);
                            }
                        }
                        else
                        {
                            if (!usedCoils.ContainsKey(address))
                            {
                                usedCoils.Add(address, curItem);
                            }
                            else if (!Object.ReferenceEquals(usedCoils[address], curItem))
                            {
                                address = findnextavailableCoil();
                                curItem.dt.sourceAddress = address.ToString();
                                usedCoils.Add(address, curItem);
                            }
                        }
                    }
                    //ALARM TAG
                    if (curItem.itemType == "AlarmTagFlag" && curItem.at != null && curItem.at.addressMode == "Manual")
                    {
                        //gets the alarmtag we are working with on this designer item
                        Tag curTag = curItem.at;
                        // Alarm tags are always checked against the coils, regardless of their
                        // valueType.
                        int address = Convert.ToInt32(curTag.sourceAddress);

                        if (!usedCoils.ContainsKey(address))
                        {
                            usedCoils.Add(address, curItem);
                        }
                        else if (!Object.ReferenceEquals(usedCoils[address], curItem))
                        {
                            address = findnextavailableCoil();
                            curItem.at.sourceAddress = address.ToString();
                            usedCoils.Add(address, curItem);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// builds the skeletal version of the lists fills them as it goes
        /// </summary>
        public void rebuildAutoLists()
        {
            //creates the lists to rebuild
            FofX = new List<DesignerItem>();
            History = new List<DesignerItem>();
            Other = new List<DesignerItem>();
            FofX_Disc = new List<DesignerItem>();
            History_Disc = new List<DesignerItem>();
            Other_Disc = new List<DesignerItem>();


            // Sorts tags into six lists by the item's valType (BIT gives coils) and the tag's
            // addressMode. Modes other than Other, History and F(x), such as Manual, fall into
            // default and are left out, so those tags keep their own address. Data and alarm items
            // must have dt or at set, because addressMode is read without a null check.
            foreach (DesignerCanvas Canvas in this.theseCanvas)
            {
                //now handles this for 1 specific canvas
                foreach (DesignerItem curItem in Canvas.Children.OfType<DesignerItem>())
                {
                    //DATA TAG
                    if (curItem.itemType == "DataTagFlag")
                    {
                        // The coil or register split goes by the DesignerItem's valType, while
                        // checkForDuplicates splits by the Tag's valueType; the two must agree for
                        // a tag to be handled the same way in both.
                        if (curItem.valType == "BIT")
                        {
                            switch (curItem.dt.addressMode)
                            {
                                case "Other":
                                    //adds the item to the OTHER_DEC list for Bit/Descrete/Coil registers
                                    this.Other_Disc.Add(curItem);
                                    break;
                                case "History":
                                    //adds the item to the HISTORY_DEC list for Bit/Descrete/Coil registers
                                    this.History_Disc.Add(curItem);
                                    break;
                                case "F(x)":
                                    //adds the item to the F(x)_DEC list for Bit/Descrete/Coil registers
                                    this.FofX_Disc.Add(curItem);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            switch (curItem.dt.addressMode)
                            {
                                case "Other":
                                    //adds the item to the Other list for Analog/Register/Holding Register/Input Register
                                    this.Other.Add(curItem);
                                    break;
                                case "History":
                                    //adds the item to the History list for Analog/Register/Holding Register/Input Register
                                    this.History.Add(curItem);
                                    break;
                                case "F(x)":
                                    //adds the item to the F(x) list for Analog/Register/Holding Register/Input Register
                                    this.FofX.Add(curItem);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    //ALARM TAG
                    if (curItem.itemType == "AlarmTagFlag")
                    {
                        if (curItem.valType == "BIT")
                        {
                            switch (curItem.at.addressMode)
                            {
                                case "Other":
                                    //adds the item to the OTHER_DEC list for Bit/Descrete/Coil registers
                                    this.Other_Disc.Add(curItem);
                                    break;
                                case "History":
                                    //adds the item to the HISTORY_DEC list for Bit/Descrete/Coil registers
                                    this.History_Disc.Add(curItem);
                                    break;
                                case "F(x)":
                                    //adds the item to the F(x)_DEC list for Bit/Descrete/Coil registers
                                    this.FofX_Disc.Add(curItem);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            switch (curItem.at.addressMode)
                            {
                                case "Other":
                                    //adds the item to the Other list for Analog/Register/Holding Register/Input Register
                                    this.Other.Add(curItem);
                                    break;
                                case "History":
                                    //adds the item to the History list for Analog/Register/Holding Register/Input Register
                                    this.History.Add(curItem);
                                    break;
                                case "F(x)":
                                    //adds the item to the F(x) list for Analog/Register/Holding Register/Input Register
                                    this.FofX.Add(curItem);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    //MULTI TAG
                    if (curItem.itemType == "MultiTagFlag")
                    {
                        if (curItem.valType == "BIT")
                        {
                            // Only F(x) multi-tags are auto-addressed, and the first tag's mode
                            // stands for all of them. First() throws InvalidOperationException on
                            // an empty ItemToTagList.
                            string tempAddressMode = curItem.MultiTag.ItemToTagList.First().Value.addressMode;
                            if (tempAddressMode == "F(x)")
                            {
                                this.FofX_Disc.Add(curItem);
                            }
                        }
                        else
                        {
                            string tempAddressMode = curItem.MultiTag.ItemToTagList.First().Value.addressMode;
                            if (tempAddressMode == "F(x)")
                            {
                                this.FofX.Add(curItem);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds both address tables from nothing and returns a checksum over them. The order of
        /// steps matters. The tables and buffPositions are emptied first. squashTheList then
        /// rewrites the sourceAddress of every Other, History and F(x) tag. Only after that are the
        /// canvases walked, so every key worked out below comes from the freshly assigned
        /// addresses. Entries put in by addSystemTags or addMessageRegisters before this call are
        /// discarded. Entries put in after it are not part of the returned checksum. usedRegs and
        /// usedCoils are not cleared.
        /// </summary>
        public ushort createModbuslists()
        {
            //release any memory held by the current lists
            destroyModbusLists();

            //register buffer number holder
            ushort modbusRegisterBufferNum = 0;
            //coil buffer number holder
            ushort modbusCoilBufferNum = 0;

            //sort the bins
            squashTheList();

            //now it is time to iterate through the lists and do stuff
            foreach (DesignerCanvas Canvas in this.theseCanvas)
            {

                // Buffer positions follow canvas order, then child order, so reordering either
                // renumbers them. Coils and registers each have their own counter from 0. A
                // counter advances only when a new address enters its table; a repeated address
                // hands its stored position to the connector instead. The counters are ushort, so
                // past 65535 they wrap to 0 in the default unchecked context.
                foreach (DesignerItem curItem in Canvas.Children.OfType<DesignerItem>())
                {
                    //START MULTITAG
                    if (curItem.itemType == "MultiTagFlag" && curItem.MultiTag.ItemToTagList != null)
                    {
                        //build the connections list of 15 feeding points into this tag
                        Dictionary<int, Connection> tempConnLt = new Dictionary<int, Connection>();

                        //get a list of connectors for item
                        List<Connector> connectorList = new List<Connector>();
                        // The connections of this multi-tag item are keyed below by the itemID of
                        // the input connector. They are matched against the keys of ItemToTagList,
                        // so both must use the same numbering.
                        Canvas.GetConnectors(curItem, connectorList);
                        //STEP 1 COLLECT ALL CONNECTIONS
                        //collect the incomming connections
                        foreach (Connector tempConnctr in connectorList)
                        {
                            foreach (Connection tempConns in tempConnctr.conVMod.ConnectionsLt)
                            {
                                //sources and sinks from item
                                if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                {
                                    //AdjoinerDot is our toString - Source - index.
                                    Connection branchedConn = tempConns.connVMod.SourceCt.conVMod.branchConnection;
                                    // A source with no parent item is a junction, and the chain is
                                    // followed back to a connection whose source sits on an item.
                                    // The if keeps the do-while from stepping once when the first
                                    // branch already reaches one.
                                    if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                    {
                                        do
                                        {
                                            branchedConn = branchedConn.connVMod.SourceCt.conVMod.branchConnection;
                                        } while (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null);
                                    }
                                    // The first connection found for an itemID is kept; later ones
                                    // for the same slot are ignored.
                                    if (!tempConnLt.ContainsKey(branchedConn.connVMod.InputBi.itemID))
                                    {
                                        //each source BlockVM gets populated with only 1 buffer position
                                        tempConnLt.Add(branchedConn.connVMod.InputBi.itemID, branchedConn);
                                    }
                                }
                                else if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI == curItem)
                                {
                                    // A connection that starts on this item feeds the slot named
                                    // by its input connector directly.
                                    if (!tempConnLt.ContainsKey(tempConns.connVMod.InputBi.itemID))
                                    {
                                        //use the corresponding index
                                        tempConnLt.Add(tempConns.connVMod.InputBi.itemID, tempConns);
                                    }
                                }
                            }
                        }

                        //give every source connector on this block a buffer address
                        //and submit to blockVM and tag
                        //these are stored for later reference when loading xml

                        //sort these bad boys, COME ON!
                        List<int> tempSet = curItem.MultiTag.ItemToTagList.Keys.ToList<int>();
                        // Sorting gives buffer positions to tags in ascending key order, whatever
                        // order the dictionary enumerates in. It also makes tempSet.First() the
                        // lowest key.
                        tempSet.Sort();

                        //loop through and handle each tag from low id up to high id
                        foreach (int tempTagLoc in tempSet)
                        {
                            //check and make sure that is not null
                            if (tempConnLt.ContainsKey(tempTagLoc) && tempConnLt[tempTagLoc] != null)
                            {
                                // A tag with no feeding connection gets no table entry and no
                                // buffer position.
                                Tag tempTg = curItem.MultiTag.ItemToTagList[tempTagLoc];

                                if (tempTg != null)
                                {
                                    string tempAddress = tempTg.sourceAddress;

                                    // The prefix comes from the tag's valueType, but the table
                                    // below is chosen by the item's valType, so the two must agree
                                    // for the key to belong to its table.
                                    if (tempTg.valueType == "register")
                                    {
                                        // Example: "12" becomes "400012"; "1234567" keeps its last
                                        // five digits and becomes "434567".
                                        if (tempAddress.Length > 5)
                                        {
                                            tempAddress = "4" + tempAddress.Remove(0, tempAddress.Length - 5);
                                        }
                                        else if (tempAddress.Length == 5)
                                        {
                                            tempAddress = "4" + tempAddress;
                                        }
                                        else if (tempAddress.Length < 5)
                                        {
                                            do
                                            {
                                                tempAddress = "0" + tempAddress;

                                            } while (tempAddress.Length < 5);

                                            tempAddress = "4" + tempAddress;
                                        }
                                    }
                                    else
                                    {
                                        // Coil prefix "0" disappears in the number: "12" becomes
                                        // "000012", which is key 12.
                                        if (tempAddress.Length > 5)
                                        {
                                            tempAddress = "0" + tempAddress.Remove(0, tempAddress.Length - 5);
                                        }
                                        else if (tempAddress.Length == 5)
                                        {
                                            tempAddress = "0" + tempAddress;
                                        }
                                        else if (tempAddress.Length < 5)
                                        {
                                            do
                                            {
                                                tempAddress = "0" + tempAddress;

                                            } while (tempAddress.Length < 5);

                                            tempAddress = "0" + tempAddress;
                                        }
                                    }
                                    //now we have to convert this modifiedAddress to a uint
                                    uint t_modAddress = System.Convert.ToUInt32(tempAddress);

                                    // The sink of the stored connection is taken as the block: its
                                    // Content must be a BlockVM and its Parent a DesignerCanvas,
                                    // or the casts throw InvalidCastException.
                                    BlockVM tcBlock = (BlockVM)tempConnLt[tempTagLoc].connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                    DesignerCanvas tcCanvas = (DesignerCanvas)tempConnLt[tempTagLoc].connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;

                                    //now for the long series of identifiers we have to carry around with us
                                    string[] arrToadd = new String[13];
                                    // Field 0 is the node of the canvas holding the block, which
                                    // is not necessarily the canvas being walked.
                                    arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                    arrToadd[1] = tempTg.localRemote;
                                    // Guid.ToByteArray stores the first three fields
                                    // little-endian, so this text, 16 decimal values joined by 15
                                    // colons, does not follow the byte order of Guid.ToString().
                                    byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                    string StrUID = "";
                                    for (int i = 0; i < B_UID.Length; i++)
                                    {
                                        StrUID += B_UID[i].ToString();
                                        if (i < (B_UID.Length - 1))
                                        {
                                            StrUID += ":";
                                        }
                                    }
                                    arrToadd[2] = StrUID;

                                    //the itemID of the connector on the block
                                    arrToadd[3] = tempTagLoc.ToString();

                                    //the displayname
                                    //every thing but the first one match the number that it is referring so we gotta sub that
                                    if (tempTagLoc == tempSet.First())
                                    {
                                        // The lowest-key tag is listed under the multi-tag's own
                                        // Name; every other tag keeps its DisplayName.
                                        arrToadd[4] = curItem.MultiTag.Name;
                                    }
                                    else
                                    {
                                        arrToadd[4] = tempTg.DisplayName;
                                    }

                                    //the Valuetype ENUM
                                    arrToadd[6] = tempTg.valType;

                                    //the amount to divide by and how many digits after the decimal
                                    arrToadd[7] = tempTg.digitsafterDP;

                                    //the wordOrder num
                                    arrToadd[8] = tempTg.wordOrder.ToString();

                                    //the type conversion
                                    arrToadd[9] = tempTg.internalType;

                                    //the decimal point location
                                    arrToadd[10] = tempTg.internalDecPt.ToString();

                                    //read and write modifiers
                                    arrToadd[11] = tempTg.tagReadDivisor.ToString();
                                    arrToadd[12] = tempTg.tagWriteMultiplier.ToString();

                                    //set the Edit/displaying bool for the tag on the connector
                                    tempConnLt[tempTagLoc].connVMod.InputBi.IsTagged = 1;

                                    //Commit the information to the correct reg/coil
                                    //The available bufferposition can increase each time a new item is added and committed
                                    if (curItem.valType == "BIT")
                                    {
                                        //the buffer position
                                        arrToadd[5] = (modbusCoilBufferNum).ToString();
                                        //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                        if (!this.modbusCoils.ContainsKey(t_modAddress))
                                        {
                                            // A new coil address takes the current counter value,
                                            // which then advances; arrToadd[5] already holds the
                                            // same number. The multi-tag path never reads or
                                            // writes buffPositions.
                                            tempConnLt[tempTagLoc].connVMod.InputBi.TagBufferPosition = modbusCoilBufferNum;
                                            modbusCoilBufferNum++;
                                            this.modbusCoils.Add(t_modAddress, arrToadd);
                                        }
                                        else
                                        {
                                            //it uses the buffer position of the Table value
                                            tempConnLt[tempTagLoc].connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);                                           
                                        }
                                    }
                                    else
                                    {
                                        //the buffer position
                                        arrToadd[5] = (modbusRegisterBufferNum).ToString();
                                        if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                        {
                                            // Same rule for registers, using the register counter,
                                            // which is separate from the coil counter.
                                            tempConnLt[tempTagLoc].connVMod.InputBi.TagBufferPosition = modbusRegisterBufferNum;
                                            modbusRegisterBufferNum++;
                                            this.modbusRegisters.Add(t_modAddress, arrToadd);
                                        }
                                        else
                                        {
                                            //it uses the buffer position of the Table value
                                            tempConnLt[tempTagLoc].connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);    
                                        }
                                    }                                   
                                }
                            }
                        }
                    }
                    //END MULTITAG

                    //START DATATAG
                    if (curItem.itemType == "DataTagFlag" && curItem.dt != null)
                    {
                        //gets the datatag we are working with on this designer item
                        Tag curTag = curItem.dt;
                        // sourceAddress is whatever squashTheList or checkForDuplicates last
                        // wrote. A null value throws at Length below.
                        string modifiedAddress = curTag.sourceAddress;

                        // The prefix goes by the tag's valueType ("register" gives 4, anything
                        // else 0), while the table goes by the item's valType. They must agree for
                        // the entry to land under a key of its own kind.
                        if (curTag.valueType == "register")
                        {
                            if (modifiedAddress.Length > 5)
                            {
                                modifiedAddress = "4" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                            }
                            else if (modifiedAddress.Length == 5)
                            {
                                modifiedAddress = "4" + modifiedAddress;
                            }
                            else if (modifiedAddress.Length < 5)
                            {
                                do
                                {
                                    modifiedAddress = "0" + modifiedAddress;

                                } while (modifiedAddress.Length < 5);

                                modifiedAddress = "4" + modifiedAddress;
                            }
                        }
                        else
                        {
                            if (modifiedAddress.Length > 5)
                            {
                                modifiedAddress = "0" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                            }
                            else if (modifiedAddress.Length == 5)
                            {
                                modifiedAddress = "0" + modifiedAddress;
                            }
                            else if (modifiedAddress.Length < 5)
                            {
                                do
                                {
                                    modifiedAddress = "0" + modifiedAddress;

                                } while (modifiedAddress.Length < 5);

                                modifiedAddress = "0" + modifiedAddress;
                            }
                        }
                        //now we have to convert this modifiedAddress to a uint
                        uint t_modAddress = System.Convert.ToUInt32(modifiedAddress);

                        //STEP 1 COLLECT ALL CONNECTIONS
                        //these are the connections that our designer item has in and out
                        List<Connector> connectorList = new List<Connector>();
                        // Four wiring shapes are handled. Each ends with one block connector
                        // tagged and given a buffer position. Connections that do not reach a
                        // Block add nothing.
                        Canvas.GetConnectors(curItem, connectorList);
                        //ones that go to/from blocks to SCADAconnectors

                        //use cases: 1) outgoing from the tag
                        //2) incoming to the tag
                        //3) outgoing from some other tag heading towards here
                        //4) incomming to some other tag heading away from here
                        foreach (Connector tempConnctr in connectorList)
                        {
                            // The same block connector can be reached through more than one
                            // connection. The buffPositions lookup and the ContainsKey checks keep
                            // this from adding a second entry.
                            foreach (Connection tempConns in tempConnctr.conVMod.ConnectionsLt)
                            {

                                //3
                                //condition 3) coming from the tag to something
                                if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                {
                                    //AdjoinerDot is our toString - Source - index.
                                    Connection branchedConn = tempConns.connVMod.SourceCt.conVMod.branchConnection;
                                    // The source here is a junction (no parent item, or an
                                    // AdjoinerDot). The branchConnection links are followed back
                                    // to the first connection whose source sits on a real item
                                    // that is not a dot. The if stops the do-while from stepping
                                    // once when the first branch already qualifies. Every junction
                                    // chain must end at such an item, because a null link throws.
                                    if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                    {
                                        do
                                        {
                                            branchedConn = branchedConn.connVMod.SourceCt.conVMod.branchConnection;
                                        } while (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot");
                                    }
                                    //3.1
                                    //CASE 3) THE INCOMING IS FROM A BLOCK and it isnt this one
                                    if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != curItem && branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && branchedConn.connVMod.OutputBi != null)
                                    {
                                        //the input item will get a buffer position of itself, no need to propagate
                                        //the source item will get the buffer position appropriate for the tag in question

                                        //Grab the stuff at the other end

                                        BlockVM tcBlock = (BlockVM)branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                        // Case 3.1: the chain leads back to another block, so its
                                        // output connector is the one tagged. Its Content must be
                                        // a BlockVM and its Parent a DesignerCanvas.
                                        DesignerCanvas tcCanvas = (DesignerCanvas)branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;

                                        //now for the long series of identifiers we have to carry around with us
                                        string[] arrToadd = new String[13];
                                        arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                        arrToadd[1] = curTag.localRemote;
                                        byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                        string StrUID = "";
                                        for (int i = 0; i < B_UID.Length; i++)
                                        {
                                            StrUID += B_UID[i].ToString();
                                            if (i < (B_UID.Length - 1))
                                            {
                                                StrUID += ":";
                                            }
                                        }
                                        arrToadd[2] = StrUID;

                                        //the itemID of the connector on the block
                                        int itemNum = branchedConn.connVMod.OutputBi.itemID;
                                        // The block's UniqueID together with this connector itemID
                                        // is the identity kept in buffPositions.
                                        arrToadd[3] = itemNum.ToString();

                                        //the displayname
                                        arrToadd[4] = curTag.DisplayName;
                                        arrToadd[6] = curTag.valType;

                                        //the amount to divide by and how many digits after the decimal
                                        arrToadd[7] = curTag.digitsafterDP;

                                        //the wordOrder num
                                        arrToadd[8] = curTag.wordOrder.ToString();

                                        //the type conversion
                                        arrToadd[9] = curTag.internalType;

                                        //the decimal point location
                                        arrToadd[10] = curTag.internalDecPt.ToString();

                                        //read and write modifiers
                                        arrToadd[11] = curTag.tagReadDivisor.ToString();
                                        arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                        //set the Edit/displaying bool for the tag on the connector
                                        branchedConn.connVMod.OutputBi.IsTagged = 1;
                                        // buffPositions lets several tags wired to the same block
                                        // connector share one buffer position. It is keyed only by
                                        // block UniqueID and connector itemID and does not record
                                        // whether the number came from the coil or the register
                                        // counter. The lookup therefore does not distinguish
                                        // between the two.
                                        bool isAlreadyInlist = false;

                                        //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                        //listing tags from the same block
                                        for (int i = 0; i < buffPositions.Count(); i++)
                                        {
                                            // The first match wins; setting i to Count further
                                            // down ends the loop.
                                            if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                            {
                                                //this block/item is already bound to a buffer position
                                                isAlreadyInlist = true;
                                                //set it to that buffer position
                                                if (curItem.valType == "BIT")
                                                {
                                                    // A known connector reuses its stored position
                                                    // without advancing the counter. If the address is
                                                    // already in the table, the table's position is used
                                                    // instead and the new entry is dropped.
                                                    arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                    if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                    {
                                                        branchedConn.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                        this.modbusCoils.Add(t_modAddress, arrToadd);
                                                    }
                                                    else
                                                    {
                                                        //it uses the buffer position of the Table value
                                                        branchedConn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    }
                                                }
                                                else
                                                {
                                                    arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                    if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                                    {
                                                        branchedConn.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                        this.modbusRegisters.Add(t_modAddress, arrToadd);
                                                    }
                                                    else
                                                    {
                                                        //it uses the buffer position of the Table value
                                                        branchedConn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                    }
                                                }
                                                //a.k.a. break
                                                i = Convert.ToInt32(buffPositions.Count());
                                            }
                                        }
                                        // First time this block connector is seen: it takes the
                                        // next counter value and is remembered, so later tags
                                        // wired to it share the number.
                                        if (!isAlreadyInlist)
                                        {
                                            //set up an itemBuffpos struct
                                            uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                            //the input item will get a buffer position of itself, no need to propagate
                                            //the source item will get the buffer position appropriate for the tag in question
                                            branchedConn.connVMod.OutputBi.IsTagged = 1;
                                            // The table and counter are picked by the item's
                                            // valType, and BIT means coil.
                                            if (curItem.valType == "BIT")
                                            {
                                                //the buffer position
                                                arrToadd[5] = (modbusCoilBufferNum).ToString();
                                                //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    branchedConn.connVMod.OutputBi.TagBufferPosition = modbusCoilBufferNum;
                                                    uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                    modbusCoilBufferNum++;
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    branchedConn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            else
                                            {
                                                //the buffer position
                                                arrToadd[5] = (modbusRegisterBufferNum).ToString();
                                                if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                                {
                                                    branchedConn.connVMod.OutputBi.TagBufferPosition = modbusRegisterBufferNum;
                                                    uidBuiltFromScratch.buffPos = modbusRegisterBufferNum;
                                                    modbusRegisterBufferNum++;
                                                    this.modbusRegisters.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    branchedConn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                    uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                }
                                            }
                                            //finalize the creation of itemBuffPos struct
                                            uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                            uidBuiltFromScratch.itemnum = itemNum;

                                            //add to list
                                            buffPositions.Add(uidBuiltFromScratch);
                                        }

                                    }
                                        //3.2
                                        //CONDITION 4)THE INCOMING IS FROM this tag
                                    else if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == curItem && tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && tempConns.connVMod.InputBi != null)
                                    {
                                        //Grab the stuff at the other end
                                        BlockVM tcBlock = (BlockVM)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                        // Case 3.2: the chain leads back to this tag. The block
                                        // tagged is the one on the sink side of this local
                                        // connection, not of branchedConn, and it is tagged
                                        // through its input connector.
                                        DesignerCanvas tcCanvas = (DesignerCanvas)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;

                                        //now for the long series of identifiers we have to carry around with us
                                        string[] arrToadd = new String[13];
                                        // Field 0 is the node of the canvas holding the receiving
                                        // block.
                                        arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                        arrToadd[1] = curTag.localRemote;
                                        byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                        string StrUID = "";
                                        for (int i = 0; i < B_UID.Length; i++)
                                        {
                                            StrUID += B_UID[i].ToString();
                                            if (i < (B_UID.Length - 1))
                                            {
                                                StrUID += ":";
                                            }
                                        }
                                        arrToadd[2] = StrUID;

                                        //the itemID of the connector on the block
                                        Int32 itemNum = tempConns.connVMod.InputBi.itemID;
                                        arrToadd[3] = itemNum.ToString();

                                        //the displayname
                                        arrToadd[4] = curTag.DisplayName;

                                        arrToadd[6] = curTag.valType;

                                        //the amount to divide by and how many digits after the decimal
                                        arrToadd[7] = curTag.digitsafterDP;

                                        //the wordOrder num
                                        arrToadd[8] = curTag.wordOrder.ToString();

                                        //the type conversion
                                        arrToadd[9] = curTag.internalType;

                                        //the decimal point location
                                        arrToadd[10] = curTag.internalDecPt.ToString();

                                        //read and write modifiers
                                        arrToadd[11] = curTag.tagReadDivisor.ToString();
                                        arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                        //set the Edit/displaying bool for the tag on the connector
                                        tempConns.connVMod.InputBi.IsTagged = 1;
                                        // As in case 3.1, a block input already known in
                                        // buffPositions shares its earlier position.
                                        bool isAlreadyInlist = false;

                                        //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                        //listing tags from the same block
                                        for (int i = 0; i < buffPositions.Count(); i++)
                                        {
                                            if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                            {
                                                //this block/item is already bound to a buffer position
                                                isAlreadyInlist = true;
                                                //set it to that buffer position
                                                if (curItem.valType == "BIT")
                                                {
                                                    arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                    if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                    {
                                                        tempConns.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                        this.modbusCoils.Add(t_modAddress, arrToadd);
                                                    }
                                                    else
                                                    {
                                                        //it uses the buffer position of the Table value
                                                        tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    }
                                                }
                                                else
                                                {
                                                    arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                    if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                                    {
                                                        tempConns.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                        this.modbusRegisters.Add(t_modAddress, arrToadd);
                                                    }
                                                    else
                                                    {
                                                        //it uses the buffer position of the Table value
                                                        tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                    }
                                                }
                                                //a.k.a. break
                                                i = Convert.ToInt32(buffPositions.Count());
                                            }
                                        }
                                        // New block input: it takes the next position from the
                                        // counter that matches the item's valType and is
                                        // remembered.
                                        if (!isAlreadyInlist)
                                        {
                                            //set up an itemBuffpos struct
                                            uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                            //the input item will get a buffer position of itself, no need to propagate
                                            //the source item will get the buffer position appropriate for the tag in question
                                            tempConns.connVMod.InputBi.IsTagged = 1;

                                            //set it to that buffer position
                                            if (curItem.valType == "BIT")
                                            {
                                                //the buffer position
                                                arrToadd[5] = (modbusCoilBufferNum).ToString();
                                                //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.InputBi.TagBufferPosition = modbusCoilBufferNum;
                                                    uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                    modbusCoilBufferNum++;
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            else
                                            {
                                                //the buffer position
                                                arrToadd[5] = (modbusRegisterBufferNum).ToString();
                                                if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.InputBi.TagBufferPosition = modbusRegisterBufferNum;
                                                    uidBuiltFromScratch.buffPos = modbusRegisterBufferNum;
                                                    modbusRegisterBufferNum++;
                                                    this.modbusRegisters.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                    uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                }
                                            }
                                            //finalize the creation of itemBuffPos struct
                                            uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                            uidBuiltFromScratch.itemnum = itemNum;

                                            //add to list
                                            buffPositions.Add(uidBuiltFromScratch);
                                        }
                                    }


                                }

                                //2
                                //CASE 1)THE OUTGOUNG IS TO A BLOCK 
                                else if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI != curItem && tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && tempConns.connVMod.OutputBi != null)
                                {
                                    //the input item will get a buffer position of itself, no need to propagate
                                    //the source item will get the buffer position appropriate for the tag in question

                                    //Grab the stuff at the other end

                                    BlockVM tcBlock = (BlockVM)tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                    // Case 1: a direct connection whose source is another block.
                                    // That block's output connector is tagged.
                                    DesignerCanvas tcCanvas = (DesignerCanvas)tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;

                                    //now for the long series of identifiers we have to carry around with us
                                    string[] arrToadd = new String[13];
                                    arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                    arrToadd[1] = curTag.localRemote;
                                    byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                    string StrUID = "";
                                    for (int i = 0; i < B_UID.Length; i++)
                                    {
                                        StrUID += B_UID[i].ToString();
                                        if (i < (B_UID.Length - 1))
                                        {
                                            StrUID += ":";
                                        }
                                    }
                                    arrToadd[2] = StrUID;

                                    //the itemID of the connector on the block
                                    int itemNum = -1;
                                    itemNum = tempConns.connVMod.OutputBi.itemID;
                                    arrToadd[3] = itemNum.ToString();

                                    //the displayname
                                    arrToadd[4] = curTag.DisplayName;
                                    arrToadd[6] = curTag.valType;

                                    //the amount to divide by and how many digits after the decimal
                                    arrToadd[7] = curTag.digitsafterDP;

                                    //the wordOrder num
                                    arrToadd[8] = curTag.wordOrder.ToString();

                                    //the type conversion
                                    arrToadd[9] = curTag.internalType;

                                    //the decimal point location
                                    arrToadd[10] = curTag.internalDecPt.ToString();

                                    //read and write modifiers
                                    arrToadd[11] = curTag.tagReadDivisor.ToString();
                                    arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                    //set the Edit/displaying bool for the tag on the connector
                                    tempConns.connVMod.OutputBi.IsTagged = 1;
                                    // A block output already bound in buffPositions passes its
                                    // number on, which keeps several tags on one output in the
                                    // same buffer slot.
                                    bool isAlreadyInlist = false;


                                    //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                    //listing tags from the same block
                                    for (int i = 0; i < buffPositions.Count(); i++)
                                    {
                                        if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                        {
                                            //this block/item is already bound to a buffer position
                                            isAlreadyInlist = true;
                                            //set it to that buffer position
                                            if (curItem.valType == "BIT")
                                            {
                                                arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            else
                                            {
                                                arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                    this.modbusRegisters.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                }
                                            }
                                            //a.k.a. break
                                            i = Convert.ToInt32(buffPositions.Count());
                                        }
                                    }
                                    // New block output: it takes the next position and is
                                    // remembered for later tags on it.
                                    if (!isAlreadyInlist)
                                    {
                                        //set up an itemBuffpos struct
                                        uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                        //the input item will get a buffer position of itself, no need to propagate
                                        //the source item will get the buffer position appropriate for the tag in question
                                        tempConns.connVMod.OutputBi.IsTagged = 1;
                                        if (curItem.valType == "BIT")
                                        {
                                            //the buffer position
                                            arrToadd[5] = (modbusCoilBufferNum).ToString();
                                            //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                            if (!this.modbusCoils.ContainsKey(t_modAddress))
                                            {
                                                tempConns.connVMod.OutputBi.TagBufferPosition = modbusCoilBufferNum;
                                                uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                modbusCoilBufferNum++;
                                                this.modbusCoils.Add(t_modAddress, arrToadd);
                                            }
                                            else
                                            {
                                                //it uses the buffer position of the Table value
                                                tempConns.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                            }
                                        }
                                        else
                                        {
                                            //the buffer position
                                            arrToadd[5] = (modbusRegisterBufferNum).ToString();
                                            if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                            {
                                                tempConns.connVMod.OutputBi.TagBufferPosition = modbusRegisterBufferNum;
                                                uidBuiltFromScratch.buffPos = modbusRegisterBufferNum;
                                                modbusRegisterBufferNum++;
                                                this.modbusRegisters.Add(t_modAddress, arrToadd);
                                            }
                                            else
                                            {
                                                //it uses the buffer position of the Table value
                                                tempConns.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                            }
                                        }
                                        //finalize the creation of itemBuffPos struct
                                        uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                        uidBuiltFromScratch.itemnum = itemNum;

                                        //add to list
                                        buffPositions.Add(uidBuiltFromScratch);
                                    }
                                }
                                //CONDITON 2) THE OUTGOING LEAVES THIS Tag and goes TO A Block
                                else if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI == curItem && tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null && tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && tempConns.connVMod.InputBi != null)
                                {
                                    //the input item will get a buffer position of itself, no need to propagate
                                    //the source item will get the buffer position appropriate for the tag in question

                                    //Grab the stuff at the other end
                                    BlockVM tcBlock = (BlockVM)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                    // Case 2: a direct connection from this tag into a block's
                                    // input connector.
                                    DesignerCanvas tcCanvas = (DesignerCanvas)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;

                                    //now for the long series of identifiers we have to carry around with us
                                    string[] arrToadd = new String[13];
                                    arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                    arrToadd[1] = curTag.localRemote;
                                    byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                    string StrUID = "";
                                    for (int i = 0; i < B_UID.Length; i++)
                                    {
                                        StrUID += B_UID[i].ToString();
                                        if (i < (B_UID.Length - 1))
                                        {
                                            StrUID += ":";
                                        }
                                    }
                                    arrToadd[2] = StrUID;

                                    //the itemID of the connector on the block
                                    int itemNum = -1;
                                    itemNum = tempConns.connVMod.InputBi.itemID;
                                    arrToadd[3] = itemNum.ToString();

                                    //the displayname
                                    arrToadd[4] = curTag.DisplayName;

                                    arrToadd[6] = curTag.valType;

                                    //the amount to divide by and how many digits after the decimal
                                    arrToadd[7] = curTag.digitsafterDP;

                                    //the wordOrder num
                                    arrToadd[8] = curTag.wordOrder.ToString();

                                    //the type conversion
                                    arrToadd[9] = curTag.internalType;

                                    //the decimal point location
                                    arrToadd[10] = curTag.internalDecPt.ToString();

                                    //read and write modifiers
                                    arrToadd[11] = curTag.tagReadDivisor.ToString();
                                    arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                    //set the Edit/displaying bool for the tag on the connector
                                    tempConns.connVMod.InputBi.IsTagged = 1;
                                    // Reuse of a known block input follows the same rule as in the
                                    // other cases.
                                    bool isAlreadyInlist = false;


                                    //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                    //listing tags from the same block
                                    for (int i = 0; i < buffPositions.Count(); i++)
                                    {
                                        if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                        {
                                            //this block/item is already bound to a buffer position
                                            isAlreadyInlist = true;
                                            //set it to that buffer position
                                            if (curItem.valType == "BIT")
                                            {
                                                //the buffer position
                                                arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            else
                                            {
                                                arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                    this.modbusRegisters.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                }
                                            }
                                            //a.k.a. break
                                            i = Convert.ToInt32(buffPositions.Count());
                                        }
                                    }
                                    // New block input from this tag: it takes the next position
                                    // from the counter that matches the item's valType.
                                    if (!isAlreadyInlist)
                                    {
                                        //set up an itemBuffpos struct
                                        uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                        //the input item will get a buffer position of itself, no need to propagate
                                        //the source item will get the buffer position appropriate for the tag in question
                                        tempConns.connVMod.InputBi.IsTagged = 1;

                                        //set it to that buffer position
                                        if (curItem.valType == "BIT")
                                        {
                                            //the buffer position
                                            arrToadd[5] = (modbusCoilBufferNum).ToString();
                                            //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                            if (!this.modbusCoils.ContainsKey(t_modAddress))
                                            {
                                                tempConns.connVMod.InputBi.TagBufferPosition = modbusCoilBufferNum;
                                                uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                modbusCoilBufferNum++;
                                                this.modbusCoils.Add(t_modAddress, arrToadd);
                                            }
                                            else
                                            {
                                                //it uses the buffer position of the Table value
                                                tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                            }
                                        }
                                        else
                                        {
                                            //the buffer position
                                            arrToadd[5] = (modbusRegisterBufferNum).ToString();
                                            if (!this.modbusRegisters.ContainsKey(t_modAddress))
                                            {
                                                tempConns.connVMod.InputBi.TagBufferPosition = modbusRegisterBufferNum;
                                                uidBuiltFromScratch.buffPos = modbusRegisterBufferNum;
                                                modbusRegisterBufferNum++;
                                                this.modbusRegisters.Add(t_modAddress, arrToadd);
                                            }
                                            else
                                            {
                                                //it uses the buffer position of the Table value
                                                tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                                uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusRegisters[t_modAddress][5]);
                                            }
                                        }
                                        //finalize the creation of itemBuffPos struct
                                        uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                        uidBuiltFromScratch.itemnum = itemNum;

                                        //add to list
                                        buffPositions.Add(uidBuiltFromScratch);
                                    }
                                }
                            }
                        }
                    }


                    //START ALARMTAG
                    if (curItem.itemType == "AlarmTagFlag" && curItem.at != null)
                    {
                        //gets the alarmtag we are working with on this designer item
                        Tag curTag = curItem.at;
                        // Alarm addresses always get prefix 0 and go to the coil table, whatever
                        // the tag's valueType. Example: "42" becomes "000042", which is key 42.
                        string modifiedAddress = curTag.sourceAddress;

                        if (modifiedAddress.Length > 5)
                        {
                            modifiedAddress = "0" + modifiedAddress.Remove(0, modifiedAddress.Length - 5);
                        }
                        else if (modifiedAddress.Length == 5)
                        {
                            modifiedAddress = "0" + modifiedAddress;
                        }
                        else if (modifiedAddress.Length < 5)
                        {
                            do
                            {
                                modifiedAddress = "0" + modifiedAddress;

                            } while (modifiedAddress.Length < 5);

                            modifiedAddress = "0" + modifiedAddress;
                        }

                        //now we have to convert this modifiedAddress to a uint
                        uint t_modAddress = System.Convert.ToUInt32(modifiedAddress);

                        //STEP 1 COLLECT ALL CONNECTIONS
                        //these are the connections that our designer item has in and out
                        //checks to see if there are any connections to this item

                        //these are the connections that our designer item has in and out
                        List<Connector> connectorList = new List<Connector>();
                        // The same four wiring shapes as for data tags, with every entry going to
                        // the coil table.
                        Canvas.GetConnectors(curItem, connectorList);
                        //ones that go to/from blocks to SCADA StuffCit

                        //use cases: 1) outgoing from the tag
                        //2) incoming to the tag
                        //3) outgoing from some other tag heading towards here
                        //4) incomming to some other tag heading away from here
                        foreach (Connector tempConnctr in connectorList)
                        {
                            foreach (Connection tempConns in tempConnctr.conVMod.ConnectionsLt)
                            {
                                //condition 3)and 4 are coming from the tag to something
                                if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                {
                                    //AdjoinerDot is our toString - Source - index.
                                    Connection branchedConn = tempConns.connVMod.SourceCt.conVMod.branchConnection;
                                    // Same junction walk as for data tags: stop at the first
                                    // source on a real item that is not an AdjoinerDot. A null
                                    // branchConnection on the way throws.
                                    if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                    {
                                        do
                                        {
                                            branchedConn = branchedConn.connVMod.SourceCt.conVMod.branchConnection;
                                        } while (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot");
                                    }
                                    //3.1
                                    //CASE 3) THE INCOMING IS FROM A BLOCK and it isnt this one
                                    if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != curItem && branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && branchedConn.connVMod.OutputBi != null)
                                    {
                                        //the input item will get a buffer position of itself, no need to propagate
                                        //the source item will get the buffer position appropriate for the tag in question

                                        //Grab the stuff at the other end

                                        BlockVM tcBlock = (BlockVM)branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                        // Case 3.1 for alarms: the output connector of another
                                        // block feeding this tag through junctions.
                                        DesignerCanvas tcCanvas = (DesignerCanvas)branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;

                                        //now for the long series of identifiers we have to carry around with us
                                        string[] arrToadd = new String[13];
                                        arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                        arrToadd[1] = curTag.localRemote;
                                        byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                        string StrUID = "";
                                        for (int i = 0; i < B_UID.Length; i++)
                                        {
                                            StrUID += B_UID[i].ToString();
                                            if (i < (B_UID.Length - 1))
                                            {
                                                StrUID += ":";
                                            }
                                        }
                                        arrToadd[2] = StrUID;

                                        //the itemID of the connector on the block
                                        int itemNum = branchedConn.connVMod.OutputBi.itemID;
                                        arrToadd[3] = itemNum.ToString();

                                        //the displayname
                                        arrToadd[4] = curTag.DisplayName;

                                        //the buffer position
                                        arrToadd[5] = modbusCoilBufferNum.ToString();

                                        //the Valuetype ENUM
                                        arrToadd[6] = curTag.valType;

                                        //the amount to divide by and how many digits after the decimal
                                        arrToadd[7] = curTag.digitsafterDP;

                                        //the wordOrder num
                                        arrToadd[8] = curTag.wordOrder.ToString();

                                        //the type conversion
                                        arrToadd[9] = curTag.internalType;

                                        //the decimal point location
                                        arrToadd[10] = curTag.internalDecPt.ToString();

                                        //read and write modifiers
                                        arrToadd[11] = curTag.tagReadDivisor.ToString();
                                        arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                        //set the Edit/displaying bool for the tag on the connector
                                        branchedConn.connVMod.OutputBi.IsTagged = 1;
                                        // arrToadd[5] was preset from the coil counter. The
                                        // branches below set it to the final number right before
                                        // the entry is added.
                                        bool isAlreadyInlist = false;

                                        //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                        //listing tags from the same block
                                        for (int i = 0; i < buffPositions.Count(); i++)
                                        {
                                            if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                            {
                                                //this block/item is already bound to a buffer position
                                                isAlreadyInlist = true;
                                                //set it to that buffer position
                                                if (curItem.valType == "BIT")
                                                {
                                                    // Alarm entries are only written when the item's
                                                    // valType is BIT.
                                                    if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                    {
                                                        branchedConn.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                        arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                        this.modbusCoils.Add(t_modAddress, arrToadd);
                                                    }
                                                    else
                                                    {
                                                        //it uses the buffer position of the Table value
                                                        branchedConn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    }
                                                }
                                                //a.k.a. break
                                                i = Convert.ToInt32(buffPositions.Count());
                                            }
                                        }
                                        if (!isAlreadyInlist)
                                        {
                                            //set up an itemBuffpos struct
                                            uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                            //the input item will get a buffer position of itself, no need to propagate
                                            //the source item will get the buffer position appropriate for the tag in question
                                            branchedConn.connVMod.OutputBi.IsTagged = 1;
                                            // A new alarm connector takes the next coil position
                                            // only when its address is not in the coil table yet.
                                            if (curItem.valType == "BIT")
                                            {
                                                //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    branchedConn.connVMod.OutputBi.TagBufferPosition = modbusCoilBufferNum;
                                                    arrToadd[5] = (modbusCoilBufferNum).ToString();
                                                    uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                    modbusCoilBufferNum++;
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    branchedConn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            //finalize the creation of itemBuffPos struct
                                            uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                            uidBuiltFromScratch.itemnum = itemNum;

                                            //add to list
                                            buffPositions.Add(uidBuiltFromScratch);
                                        }

                                    }
                                        //3.2
                                        //CONDITION 4)THE INCOMING IS FROM this tag
                                    else if (branchedConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == curItem && tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && tempConns.connVMod.InputBi != null)
                                    {
                                        //Grab the stuff at the other end
                                        BlockVM tcBlock = (BlockVM)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                        // Case 3.2 for alarms: the block on the sink side of this
                                        // local connection is tagged through its input connector.
                                        DesignerCanvas tcCanvas = (DesignerCanvas)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;

                                        //now for the long series of identifiers we have to carry around with us
                                        string[] arrToadd = new String[13];
                                        arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                        arrToadd[1] = curTag.localRemote;
                                        byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                        string StrUID = "";
                                        for (int i = 0; i < B_UID.Length; i++)
                                        {
                                            StrUID += B_UID[i].ToString();
                                            if (i < (B_UID.Length - 1))
                                            {
                                                StrUID += ":";
                                            }
                                        }
                                        arrToadd[2] = StrUID;

                                        //the itemID of the connector on the block
                                        int itemNum = tempConns.connVMod.InputBi.itemID;
                                        arrToadd[3] = itemNum.ToString();

                                        //the displayname
                                        arrToadd[4] = curTag.DisplayName;

                                        //the buffer position
                                        arrToadd[5] = modbusCoilBufferNum.ToString();

                                        arrToadd[6] = curTag.valType;

                                        //the amount to divide by and how many digits after the decimal
                                        arrToadd[7] = curTag.digitsafterDP;

                                        //the wordOrder num
                                        arrToadd[8] = curTag.wordOrder.ToString();

                                        //the type conversion
                                        arrToadd[9] = curTag.internalType;

                                        //the decimal point location
                                        arrToadd[10] = curTag.internalDecPt.ToString();

                                        //read and write modifiers
                                        arrToadd[11] = curTag.tagReadDivisor.ToString();
                                        arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                        //set the Edit/displaying bool for the tag on the connector
                                        tempConns.connVMod.InputBi.IsTagged = 1;
                                        bool isAlreadyInlist = false;


                                        //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                        //listing tags from the same block
                                        for (int i = 0; i < buffPositions.Count(); i++)
                                        {
                                            if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                            {
                                                //this block/item is already bound to a buffer position
                                                isAlreadyInlist = true;
                                                //set it to that buffer position
                                                if (curItem.valType == "BIT")
                                                {
                                                    // A known block input reuses its stored coil
                                                    // position when the address is new to the table.
                                                    if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                    {
                                                        tempConns.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                        arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                        this.modbusCoils.Add(t_modAddress, arrToadd);
                                                    }
                                                    else
                                                    {
                                                        //it uses the buffer position of the Table value
                                                        tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    }
                                                }
                                                //a.k.a. break
                                                i = Convert.ToInt32(buffPositions.Count());
                                            }
                                        }
                                        if (!isAlreadyInlist)
                                        {
                                            //set up an itemBuffpos struct
                                            uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                            //the input item will get a buffer position of itself, no need to propagate
                                            //the source item will get the buffer position appropriate for the tag in question
                                            tempConns.connVMod.InputBi.IsTagged = 1;

                                            //set it to that buffer position
                                            if (curItem.valType == "BIT")
                                            {
                                                //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    // A new block input takes the next coil position and
                                                    // advances the coil counter only.
                                                    tempConns.connVMod.InputBi.TagBufferPosition = modbusCoilBufferNum;
                                                    arrToadd[5] = (modbusCoilBufferNum).ToString();
                                                    uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                    modbusCoilBufferNum++;
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                    uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            //finalize the creation of itemBuffPos struct
                                            uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                            uidBuiltFromScratch.itemnum = itemNum;

                                            //add to list
                                            buffPositions.Add(uidBuiltFromScratch);
                                        }
                                    }


                                }

                                //2

                                //CASE 1)THE OUTGOUNG IS TO A BLOCK 
                                else if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI != curItem && tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && tempConns.connVMod.OutputBi != null)
                                {
                                    //the input item will get a buffer position of itself, no need to propagate
                                    //the source item will get the buffer position appropriate for the tag in question

                                    //Grab the stuff at the other end

                                    BlockVM tcBlock = (BlockVM)tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                    // Case 1 for alarms: a direct connection from another block's
                                    // output into this tag.
                                    DesignerCanvas tcCanvas = (DesignerCanvas)tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;

                                    //now for the long series of identifiers we have to carry around with us
                                    string[] arrToadd = new String[13];
                                    arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                    arrToadd[1] = curTag.localRemote;
                                    byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                    string StrUID = "";
                                    for (int i = 0; i < B_UID.Length; i++)
                                    {
                                        StrUID += B_UID[i].ToString();
                                        if (i < (B_UID.Length - 1))
                                        {
                                            StrUID += ":";
                                        }
                                    }
                                    arrToadd[2] = StrUID;

                                    //the itemID of the connector on the block
                                    int itemNum = -1;
                                    itemNum = tempConns.connVMod.OutputBi.itemID;
                                    arrToadd[3] = itemNum.ToString();

                                    //the displayname
                                    arrToadd[4] = curTag.DisplayName;

                                    //the buffer position
                                    arrToadd[5] = modbusCoilBufferNum.ToString();

                                    arrToadd[6] = curTag.valType;

                                    //the amount to divide by and how many digits after the decimal
                                    arrToadd[7] = curTag.digitsafterDP;

                                    //the wordOrder num
                                    arrToadd[8] = curTag.wordOrder.ToString();

                                    //the type conversion
                                    arrToadd[9] = curTag.internalType;

                                    //the decimal point location
                                    arrToadd[10] = curTag.internalDecPt.ToString();

                                    //read and write modifiers
                                    arrToadd[11] = curTag.tagReadDivisor.ToString();
                                    arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                    //set the Edit/displaying bool for the tag on the connector
                                    tempConns.connVMod.OutputBi.IsTagged = 1;
                                    bool isAlreadyInlist = false;


                                    //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                    //listing tags from the same block
                                    for (int i = 0; i < buffPositions.Count(); i++)
                                    {
                                        if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                        {
                                            //this block/item is already bound to a buffer position
                                            isAlreadyInlist = true;
                                            //set it to that buffer position
                                            if (curItem.valType == "BIT")
                                            {
                                                // The stored position is used only when the address
                                                // is new; otherwise the table's existing position
                                                // wins.
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                    arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            //a.k.a. break
                                            i = Convert.ToInt32(buffPositions.Count());
                                        }
                                    }
                                    if (!isAlreadyInlist)
                                    {
                                        //set up an itemBuffpos struct
                                        uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                        //the input item will get a buffer position of itself, no need to propagate
                                        //the source item will get the buffer position appropriate for the tag in question
                                        tempConns.connVMod.OutputBi.IsTagged = 1;
                                        if (curItem.valType == "BIT")
                                        {
                                            //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                            if (!this.modbusCoils.ContainsKey(t_modAddress))
                                            {
                                                // A new block output takes the current coil
                                                // position, which then advances.
                                                tempConns.connVMod.OutputBi.TagBufferPosition = modbusCoilBufferNum;
                                                arrToadd[5] = (modbusCoilBufferNum).ToString();
                                                uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                modbusCoilBufferNum++;
                                                this.modbusCoils.Add(t_modAddress, arrToadd);
                                            }
                                            else
                                            {
                                                //it uses the buffer position of the Table value
                                                tempConns.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                            }
                                        }
                                        //finalize the creation of itemBuffPos struct
                                        uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                        uidBuiltFromScratch.itemnum = itemNum;

                                        //add to list
                                        buffPositions.Add(uidBuiltFromScratch);
                                    }
                                }
                                //CONDITON 2) THE OUTGOING LEAVES THIS TAG and goes TO A BLOCK
                                else if (tempConns.connVMod.SourceCt.conVMod.ParentDesignerItemDI == curItem && tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && tempConns.connVMod.InputBi != null)
                                {
                                    //the input item will get a buffer position of itself, no need to propagate
                                    //the source item will get the buffer position appropriate for the tag in question

                                    //Grab the stuff at the other end
                                    BlockVM tcBlock = (BlockVM)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                    // Case 2 for alarms: a direct connection from this tag into a
                                    // block's input connector.
                                    DesignerCanvas tcCanvas = (DesignerCanvas)tempConns.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;

                                    //now for the long series of identifiers we have to carry around with us
                                    string[] arrToadd = new String[13];
                                    arrToadd[0] = tcCanvas.canVMod.Node.ToString();
                                    arrToadd[1] = curTag.localRemote;
                                    byte[] B_UID = tcBlock.UniqueID.ToByteArray();
                                    string StrUID = "";
                                    for (int i = 0; i < B_UID.Length; i++)
                                    {
                                        StrUID += B_UID[i].ToString();
                                        if (i < (B_UID.Length - 1))
                                        {
                                            StrUID += ":";
                                        }
                                    }
                                    arrToadd[2] = StrUID;

                                    //the itemID of the connector on the block
                                    int itemNum = -1;
                                    itemNum = tempConns.connVMod.InputBi.itemID;
                                    arrToadd[3] = itemNum.ToString();

                                    //the displayname
                                    arrToadd[4] = curTag.DisplayName;

                                    arrToadd[6] = curTag.valType;

                                    //the amount to divide by and how many digits after the decimal
                                    arrToadd[7] = curTag.digitsafterDP;

                                    //the wordOrder num
                                    arrToadd[8] = curTag.wordOrder.ToString();

                                    //the type conversion
                                    arrToadd[9] = curTag.internalType;

                                    //the decimal point location
                                    arrToadd[10] = curTag.internalDecPt.ToString();

                                    //read and write modifiers
                                    arrToadd[11] = curTag.tagReadDivisor.ToString();
                                    arrToadd[12] = curTag.tagWriteMultiplier.ToString();

                                    //set the Edit/displaying bool for the tag on the connector
                                    tempConns.connVMod.InputBi.IsTagged = 1;
                                    bool isAlreadyInlist = false;


                                    //check to see if that buffer number has already been assigned. if it has, use the same number to keep things running smoothly for multiple
                                    //listing tags from the same block
                                    for (int i = 0; i < buffPositions.Count(); i++)
                                    {
                                        if (buffPositions[i].uid == tcBlock.UniqueID && buffPositions[i].itemnum == itemNum)
                                        {
                                            //this block/item is already bound to a buffer position
                                            isAlreadyInlist = true;

                                            //set it to that buffer position
                                            if (curItem.valType == "BIT")
                                            {
                                                // The stored position is reused for a known block
                                                // input when the coil address is new.
                                                if (!this.modbusCoils.ContainsKey(t_modAddress))
                                                {
                                                    tempConns.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                    arrToadd[5] = (buffPositions[i].buffPos).ToString();
                                                    this.modbusCoils.Add(t_modAddress, arrToadd);
                                                }
                                                else
                                                {
                                                    //it uses the buffer position of the Table value
                                                    tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                }
                                            }
                                            //a.k.a. break
                                            i = Convert.ToInt32(buffPositions.Count());
                                        }
                                    }
                                    if (!isAlreadyInlist)
                                    {
                                        //set up an itemBuffpos struct
                                        uidItemBuffPos uidBuiltFromScratch = new uidItemBuffPos();

                                        //the input item will get a buffer position of itself, no need to propagate
                                        //the source item will get the buffer position appropriate for the tag in question
                                        tempConns.connVMod.InputBi.IsTagged = 1;

                                        //set it to that buffer position
                                        if (curItem.valType == "BIT")
                                        {
                                            //if the address is not currently being used..  and the itemNum we are looking for is not conflicting
                                            if (!this.modbusCoils.ContainsKey(t_modAddress))
                                            {
                                                // A new block input gets the next coil position and
                                                // is remembered in buffPositions.
                                                tempConns.connVMod.InputBi.TagBufferPosition = modbusCoilBufferNum;
                                                arrToadd[5] = (modbusCoilBufferNum).ToString();
                                                uidBuiltFromScratch.buffPos = modbusCoilBufferNum;
                                                modbusCoilBufferNum++;
                                                this.modbusCoils.Add(t_modAddress, arrToadd);
                                            }
                                            else
                                            {
                                                //it uses the buffer position of the Table value
                                                tempConns.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                                uidBuiltFromScratch.buffPos = Convert.ToUInt16(modbusCoils[t_modAddress][5]);
                                            }
                                        }
                                        //finalize the creation of itemBuffPos struct
                                        uidBuiltFromScratch.uid = tcBlock.UniqueID;
                                        uidBuiltFromScratch.itemnum = itemNum;

                                        //add to list
                                        buffPositions.Add(uidBuiltFromScratch);
                                    }


                                }

                            }


                        }
                    }
                }

            }
            //THIS WILL NOT CHANGE ACROSS DIFFERENT XMLS
            //a cyclic redundancy check will checksum all used coils and registers in this program
            //this will tell us if the config file we have is the same one that we wrote this config file under
            CRC16 crcGen = new CRC16();
            // The checksum text is each register key followed by its 13 fields, then the same for
            // the coils, all joined with no separator, in each dictionary's enumeration order. The
            // result therefore changes with any address, buffer position, display name or
            // formatting field.
            string Crchash = "";
            foreach (uint key in modbusRegisters.Keys)
            {
                Crchash += key.ToString();
                for (uint i = 0; i < modbusRegisters[key].Length; i++)
                {
                    // A null register field throws NullReferenceException on ToString; the coil
                    // loop below skips null fields instead.
                    Crchash += modbusRegisters[key][i].ToString();
                }
            }
            foreach (uint key in modbusCoils.Keys)
            {
                Crchash += key.ToString();
                for (uint i = 0; i < modbusCoils[key].Length; i++)
                {
                    if (modbusCoils.ContainsKey(key))
                    {
                        // Null coil fields add nothing to the text.
                        if (modbusCoils[key][i] != null)
                        {
                            Crchash += modbusCoils[key][i].ToString();
                        }
                    }
                }
            }
            // ASCII turns every non-ASCII character into '?', so names that differ only in such
            // characters give the same checksum.
            byte[] messageBytes = Encoding.ASCII.GetBytes(Crchash);
            // Only the 16-bit result leaves this method; the text itself is not kept.
            return crcGen.CRCrev16(messageBytes);
        }

        //Struct for holding itemnums and uniqueIDs and their corresponding buffer positions for setting/filling buffer positions
        public struct uidItemBuffPos
        {
            /// <summary>
            /// The UniqueID of the block whose connector was tagged.
            /// </summary>
            public Guid uid;
            /// <summary>
            /// The itemID of that connector on the block; together with uid it identifies one
            /// connector.
            /// </summary>
            public int itemnum;
            /// <summary>
            /// The buffer position handed out, counted either in coils or in registers; a new
            /// struct starts at 0.
            /// </summary>
            public UInt16 buffPos;
        }
    }
}
