/*
 * Builds the Modbus tables that describe a set of designer canvases. Each tag item on the canvases
 * becomes a keyed row in a coil or register dictionary, plus a short FSC row that names the block
 * and pin it touches. checkForDuplicates records manual addresses in usedRegs and usedCoils.
 * createModbuslists then wipes the tables, calls squashTheList (which calls rebuildAutoLists) to
 * give automatic tags addresses around the manual ones, walks every connection to fill the tables,
 * and returns a CRC16 of the result. Block pins that already have a buffer position are remembered
 * in buffPositions so later tags reuse it. addSystemTags and addMessageRegisters add fixed rows
 * and must run after createModbuslists, because it wipes the tables first.
 */
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CRC16 = BelviLia.CRC16;

namespace VelvaVio
{
    // Use this class to process tag names and create modbus address listings
    public class ModbusList
    {
        /// <summary>
        /// Records the buffer position given to one pin of one block, so a second tag that reaches
        /// the same pin gets the same position instead of a new one. createModbuslists appends one
        /// entry for each pin it has not yet matched and searches the list in order by uid.
        /// </summary>
        public struct uidItemBuffPos
        {
            /// <summary>
            /// Guid of the block. It is compared with BlockVM.UniqueID during the search in
            /// createModbuslists.
            /// </summary>
            public Guid uid;
            /// <summary>
            /// itemID of the pin's bound item (an OutputBi or an InputBi). It is the second half of
            /// the match after uid.
            /// </summary>
            public int itemnum;
            /// <summary>
            /// Taken from the coil or register counter when the pin's key was new, or copied from
            /// field 5 of the row already at that key. For an alarm tag whose item valType is not
            /// BIT or Bit it keeps the default 0.
            /// </summary>
            public ushort buffPos;
        }
        /// <summary>
        /// Register rows, keyed by 400000 plus the last five digits of the address. For example,
        /// sourceAddress 123 becomes key 400123 and 1234567 becomes 434567. For block-linked rows
        /// the 13 fields are node, localRemote, block uid, item id, display name, buffer position,
        /// valType, digits after the point, word order, internal type, internal decimal point, read
        /// divisor and write multiplier.
        /// </summary>
        public Dictionary<uint, string[]> modbusRegisters;   // we want to limit these to only 5000 registers
        /// <summary>
        /// Coil rows in the same 13-field form. A coil key is built as 0 followed by five digits,
        /// so the number is just the last five digits: 123 stays 123 and 1234567 becomes 34567. A
        /// MultiTag member can also land here with a 4-prefixed key, because the dictionary is
        /// chosen by the item's valType.
        /// </summary>
        public Dictionary<uint, string[]> modbusCoils;   // we want to limit these to only 5000 coils less registers used
        /// <summary>
        /// Four-field rows that use the same keys as modbusRegisters: node, localRemote, block
        /// number and a zero-based pin index. The first row written for a key is kept, and later
        /// tags with that key leave it unchanged.
        /// </summary>
        public Dictionary<uint, string[]> FSCmodbusRegisters;   // FSC_IO buffers will reset at 0 so a whole different address scheme is needed
        /// <summary>
        /// Coil counterpart of FSCmodbusRegisters. Every alarm tag's FSC row goes here, whatever
        /// the item's valType.
        /// </summary>
        public Dictionary<uint, string[]> FSCmodbusCoils;   // FSC_IO buffers will reset at 0 so a whole different address scheme is needed
        /// <summary>
        /// Manual register addresses as typed in the tag, without the 4 prefix, mapped to the item
        /// that holds each one. checkForDuplicates fills it and handle32bitRequest edits it.
        /// destroyModbusLists does not clear it, so entries carry over from one build to the next.
        /// </summary>
        public Dictionary<int, View.DesignerCanvas.DesignerItem> usedRegs;  //keeps track of manually used registeres (key)
        /// <summary>
        /// Manual coil addresses: data tags whose valueType is not a register type, plus every
        /// manual alarm tag. It has the same lifetime as usedRegs.
        /// </summary>
        public Dictionary<int, View.DesignerCanvas.DesignerItem> usedCoils; //keeps track of manually used coils (key)
        /// <summary>
        /// Recreated by each squashTheList call. It starts as a copy of usedRegs, and every
        /// register handed to an automatic tag is added to it. A MultiTag is stored once for each
        /// member address it received.
        /// </summary>
        public Dictionary<int, View.DesignerCanvas.DesignerItem> AutoFilledRegList;
        /// <summary>
        /// Coil counterpart of AutoFilledRegList. The skip loops in squashTheList read it so that
        /// an automatic coil never lands on an address already taken.
        /// </summary>
        public Dictionary<int, View.DesignerCanvas.DesignerItem> AutoFilledCoilList;
        /// <summary>
        /// Canvases walked by rebuildAutoLists, checkForDuplicates and createModbuslists. The first
        /// one also supplies the TargetController, which sets the starting address for automatic
        /// tags.
        /// </summary>
        List<View.DesignerCanvas.DesignerCanvas> theseCanvas;
        public ushort NormalTagCRC;
        /// <summary>
        /// Pin-to-position memory for the current build. destroyModbusLists resets it at the start
        /// of createModbuslists, so positions are never carried between builds.
        /// </summary>
        private List<uidItemBuffPos> buffPositions;
        public List<View.DesignerCanvas.DesignerItem> AllTags; // used to hold a list of all tags for normal controllers
        /// <summary>
        /// rebuildAutoLists fills this with items whose valType is neither BIT nor Bit. An F(x)
        /// MultiTag enters as a single entry even though each of its members later needs its own
        /// address.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> FofX; // used to hold a list of all F(x) tags for normal controllers
        /// <summary>
        /// rebuildAutoLists picks these items by valType BIT or Bit. squashTheList counts every
        /// MultiTag member here when it sizes the gap this group needs.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> FofX_Disc; // used to hold a list of all discrete F(x) tags for normal controllers
        /// <summary>
        /// Non-bit data and alarm tags whose addressMode is exactly History. MultiTags never enter
        /// this list.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> History; // used to hold a list of all History tags for normal controllers
        /// <summary>
        /// Bit-valued History items. Its plain Count is the size used in the coil gap test.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> History_Disc; // used to hold a list of all discrete History tags for normal controllers
        /// <summary>
        /// Non-bit data and alarm tags whose addressMode is the string Other. MultiTags never enter
        /// this list.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> Other; // used to hold a list of all other tags for normal controllers
        /// <summary>
        /// Bit-valued Other items. Its plain Count is the size used in the coil gap test.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> Other_Disc; // used to hold a list of all discrete Other tags for normal controllers


        /// <summary>
        /// Copies the given canvases into a new list, so later changes to the caller's list do not
        /// change theseCanvas. AutoFilledRegList, AutoFilledCoilList and the group lists stay null
        /// until squashTheList or rebuildAutoLists first runs.
        /// </summary>
        public ModbusList(List<View.DesignerCanvas.DesignerCanvas> dc)
        {
            modbusRegisters = new Dictionary<uint, string[]>();
            modbusCoils = new Dictionary<uint, string[]>();
            FSCmodbusRegisters = new Dictionary<uint, string[]>();
            FSCmodbusCoils = new Dictionary<uint, string[]>();
            // theseCanvas is a new list that holds the same canvas objects, not copies of them.
            theseCanvas = new List<View.DesignerCanvas.DesignerCanvas>();
            foreach (View.DesignerCanvas.DesignerCanvas dcanvas in dc)
            {
                theseCanvas.Add(dcanvas);
            }
            usedRegs = new Dictionary<int, View.DesignerCanvas.DesignerItem>();
            usedCoils = new Dictionary<int, View.DesignerCanvas.DesignerItem>();
            buffPositions = new List<uidItemBuffPos>();
        }

        /// <summary>
        /// Adds a canvas only if the list does not already contain it. A duplicate would make every
        /// pass over theseCanvas visit that canvas's items twice and give them two sets of rows and
        /// addresses.
        /// </summary>
        public void addCanvas(View.DesignerCanvas.DesignerCanvas dc) // canvas has to be vetted by a user to see if it should be in this list
        {
            // make sure if this canvas exists in our list that we do not duplicate it
            if (!theseCanvas.Contains(dc))
            {
                theseCanvas.Add(dc);
            }
        }

        /// <summary>
        /// List.Remove drops the first matching entry and does nothing when the canvas is absent.
        /// Rows already built from that canvas stay in the tables until the next createModbuslists
        /// call.
        /// </summary>
        public void removeCanvas(View.DesignerCanvas.DesignerCanvas dc)
        {
            theseCanvas.Remove(dc);
        }

        /// <summary>
        /// Frees nextAddress for item when another item already holds it. The current holder moves
        /// to the lowest free register and item takes nextAddress. When nextAddress is not in
        /// usedRegs nothing happens, and item is not added. Only usedRegs changes; no tag's
        /// sourceAddress is rewritten here.
        /// </summary>
        public void handle32bitRequest(int nextAddress, View.DesignerCanvas.DesignerItem item)
        {//find the next open register, assign the old register to it, then update the new register with the new designeritem
            // An address that is not yet in use needs no move, so the method returns without
            // adding anything.
            if (usedRegs.ContainsKey(nextAddress))
            {
                View.DesignerCanvas.DesignerItem oldItem = usedRegs[nextAddress];
                
                    // findnextavailableRegister runs while nextAddress is still present, so it
                    // cannot return that same address. Example: keys 1, 2 and 5 with nextAddress 2
                    // move the old holder to 3, then item takes 2.
                    usedRegs.Add(findnextavailableRegister(), oldItem);

                // The old key is removed before item is added, because Dictionary.Add throws on a
                // key that is already present.
                usedRegs.Remove(nextAddress);
                usedRegs.Add(nextAddress, item);
            }
        }

        /// <summary>
        /// Gives automatic addresses to the Other, History and F(x) groups. Each group is placed as
        /// one run into the first gap between manual addresses that is large enough, or after the
        /// last manual address when no gap fits. Coils are done first and registers next, in the
        /// same steps. Each address is written back to the tag's sourceAddress as a decimal string,
        /// which createModbuslists later turns into a key.
        /// </summary>
        public void squashTheList(ControllerType thisController)
        {
            // Refreshes the six group lists from the canvases first, so the placement below always
            // works on the current items.
            rebuildAutoLists();
            // Both AutoFilled dictionaries are replaced on every call, so addresses from an
            // earlier call do not block this one.
            AutoFilledRegList = new Dictionary<int, View.DesignerCanvas.DesignerItem>();
            AutoFilledCoilList = new Dictionary<int, View.DesignerCanvas.DesignerItem>();
            // Sorted copies of the keys drive the gap search, which needs the manual addresses in
            // ascending order. The order of keys inside the dictionaries is not relied on.
            List<int> coilkeys = usedCoils.Keys.ToList();
            List<int> regkeys = usedRegs.Keys.ToList();
            coilkeys.Sort();
            regkeys.Sort(); 
            // The AutoFilled dictionaries start as copies of the manual ones, so the skip loops
            // below treat every manual address as taken.
            for (int i = 0; i < coilkeys.Count; i ++)
            {
                int addressToAdd = coilkeys[i];
                AutoFilledCoilList.Add(addressToAdd, usedCoils[addressToAdd]);
            }
            // The register copy follows the same rule. Both copies hold the manual addresses
            // exactly as typed, without prefixes.
            for (int i = 0; i < regkeys.Count; i ++)
            {
                int addressToAdd = regkeys[i];
                AutoFilledRegList.Add(addressToAdd, usedRegs[addressToAdd]);
            }
            
            // Fill in Addresses in the gaps between manual addresses
            // First we need to know where we should start filling
            int registerCounter;
            int coilCounter;
            // Every controller type starts at 3000 except FSC, which starts at 1. The gap search
            // still only stops at manual addresses from 3000 to 4999. So with FSC and a manual
            // coil at 3000, each group's size is tested against a gap of 2999 addresses below it.
            if (thisController == ControllerType.FlashPAC7)
            {
                registerCounter = 3000;
                coilCounter = 3000;
            }
            else if (thisController == ControllerType.PAC)
            {
                registerCounter = 3000;
                coilCounter = 3000;
            }
            else if (thisController == ControllerType.FSC)
            {
                // FSC is the only type that starts at 1. FlashPAC7, PAC and every other type share
                // the same 3000 start.
                registerCounter = 1;
                coilCounter = 1;
            }
            else
            {
                registerCounter = 3000;
                coilCounter = 3000;
            }
            // we need to iterate through the keys to look for difference between key value and only if that difference is greater than the corrosponding 
            // auto list count do we start adding
            // copy the list in to the auto filled list.  
            //determine whether we have enough addresses available before any manual addresses start being used
            bool placedOtherCoil = false;
            // One flag per group records whether the group was placed in a gap. A group placed in
            // a gap is skipped by the fallback loops after the search. The flags are reused for
            // the register pass.
            bool placedHistoryCoil = false;
            bool placedFXCoil = false;
            // The F(x) sizes count MultiTag members one by one, because each member takes its own
            // address. Other and History use the plain list Count. Items of other itemTypes in
            // these lists add nothing to the counts.
            int FXTagCount = 0;
            int FXDTagCount = 0;
            int RTagCount = 0;
            // Example: FofX_Disc holding one data tag, one alarm tag and a MultiTag with three
            // members gives FXDTagCount 5.
            foreach (View.DesignerCanvas.DesignerItem item in FofX_Disc)
            {
                if (item.itemType == "DataTagFlag")
                {
                    FXDTagCount += 1;
                }
                // An alarm tag takes one address, just like a data tag.
                if (item.itemType == "AlarmTagFlag")
                {
                    FXDTagCount += 1;
                }
                // A MultiTag adds one for each entry in ItemToTagList, whether or not that member
                // is connected.
                if (item.itemType == "MultiTagFlag")
                {
                    foreach (Tag tg in item.MultiTag.ItemToTagList.Values)
                    {
                        FXDTagCount += 1;
                    }
                }
            }
            // Same count for the non-bit F(x) list. Only the register pass uses it.
            foreach (View.DesignerCanvas.DesignerItem item in FofX)
            {
                if (item.itemType == "DataTagFlag")
                {
                    FXTagCount += 1;
                }
                if (item.itemType == "AlarmTagFlag")
                {
                    FXTagCount += 1;
                }
                if (item.itemType == "MultiTagFlag")
                {
                    foreach (Tag tg in item.MultiTag.ItemToTagList.Values)
                    {
                        FXTagCount += 1;
                    }
                }
            }
            // Iterate through the list until we find a gap
            for(int i = 0; i < coilkeys.Count; i++)
            {
                // Each manual coil from 3000 to 4999 marks the end of a gap that starts at
                // coilCounter. Manual addresses outside that range are skipped here, but the
                // ContainsKey loops still step over them.
                int manAdd = coilkeys[i];

                // Manual addresses below 3000 can sit inside the first gap without shrinking the
                // size test. The skip loop then steps over them, and this can push a run past
                // manAdd.
                if (manAdd >= 3000 && manAdd < 5000)
                {
                    // A group fits only when the gap is strictly larger than its size. Example:
                    // manual coils 3010 and 3100, counter 3000, sizes Other 5, History 20, F(x) 3.
                    // At 3010, Other takes 3000 to 3004. History fails because 3010 minus 3005 is
                    // 5. F(x) then takes 3005 to 3007.
                    if (!placedOtherCoil && manAdd - coilCounter > Other_Disc.Count)
                    {
                        foreach (View.DesignerCanvas.DesignerItem item in Other_Disc)
                        {// handle Data Tags and Alarm Tags seperately
                            if (item.itemType == "DataTagFlag")
                            {
                                // This step is what keeps Dictionary.Add below from throwing on an
                                // address a manual tag or an earlier group already holds.
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                // The coil number is written back to the tag as its address
                                // string. The dictionary stores the whole item, not the number.
                                item.dt.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                            // Items in Other_Disc that are neither data nor alarm tags are counted
                            // in the size test but get no address.
                            if (item.itemType == "AlarmTagFlag")
                            {
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                // Alarm tags keep their address on the at tag, not on dt.
                                item.at.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                        }
                        // The flag is set even when the group is empty, so an empty group counts
                        // as placed and the fallback skips it.
                        placedOtherCoil = true;
                    }
                    // Continuing the example: after 3010 the counter is 3011, so at 3100 the gap
                    // is 89 and History takes 3011 to 3030. The test uses the counter as moved by
                    // any group just placed at the same manual address.
                    if(!placedHistoryCoil && manAdd - coilCounter > History_Disc.Count)
                    {
                        foreach (View.DesignerCanvas.DesignerItem item in History_Disc)
                        {// handle Data Tags and Alarm Tags seperately
                            if (item.itemType == "DataTagFlag")
                            {
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                item.dt.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                item.at.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                        }
                        placedHistoryCoil = true;
                    }
                    // The F(x) test uses the member-expanded count, so a list holding only one
                    // MultiTag with four members needs a gap of at least five.
                    if(!placedFXCoil && manAdd - coilCounter > FXDTagCount)
                    {
                        // The gap path places every listed item by itemType without checking
                        // valType, unlike the fallback loops below.
                        foreach (View.DesignerCanvas.DesignerItem item in FofX_Disc)
                        {// handle Data Tags and Alarm Tags seperately
                            if (item.itemType == "DataTagFlag")
                            {
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                item.dt.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                item.at.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                            // Each MultiTag member gets its own consecutive coil and its own
                            // sourceAddress, while every one of those dictionary entries points at
                            // the containing item.
                            if (item.itemType == "MultiTagFlag")
                            {
                                foreach(Tag tg in item.MultiTag.ItemToTagList.Values)
                                {
                                    while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                    {
                                        coilCounter++;
                                    }
                                    // The address is written to the member Tag itself, so
                                    // createModbuslists later builds a separate key for each
                                    // member.
                                    tg.sourceAddress = coilCounter.ToString();
                                    AutoFilledCoilList.Add(coilCounter, item);
                                    coilCounter++;
                                }
                            }
                            
                        }
                        // Once placed, F(x) is not tried at any later manual address.
                        placedFXCoil = true;
                    }
                    // The next gap starts just after this manual address, whether or not anything
                    // was placed. Addresses skipped this way are not reused by the fallback below.
                    coilCounter = manAdd + 1;
                }
            }
            // Groups that found no gap are placed from wherever the counter stopped: just past the
            // last manual coil from 3000 to 4999, or still at the start value when there was none.
            // The three fallbacks run in the order Other, History, F(x), one after another.
            if(!placedOtherCoil)
            {
                foreach (View.DesignerCanvas.DesignerItem item in Other_Disc)
                {// handle Data Tags and Alarm Tags seperately
                    // rebuildAutoLists put items in the _Disc lists by the same valType test, so
                    // this check passes every item that is in the list.
                    if (item.valType == "BIT" || item.valType == "Bit")
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                            {
                                coilCounter++;
                            }
                            item.dt.sourceAddress = coilCounter.ToString();
                            AutoFilledCoilList.Add(coilCounter, item);
                            coilCounter++;
                        }
                        if (item.itemType == "AlarmTagFlag")
                        {
                            while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                            {
                                coilCounter++;
                            }
                            item.at.sourceAddress = coilCounter.ToString();
                            AutoFilledCoilList.Add(coilCounter, item);
                            coilCounter++;
                        }
                    }
                }
            }
            // History coils that found no gap follow straight after any Other coils placed by the
            // fallback.
            if (!placedHistoryCoil)
            {
                foreach (View.DesignerCanvas.DesignerItem item in History_Disc)
                {// handle Data Tags and Alarm Tags seperately
                    if (item.valType == "BIT" || item.valType == "Bit")
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                            {
                                coilCounter++;
                            }
                            item.dt.sourceAddress = coilCounter.ToString();
                            AutoFilledCoilList.Add(coilCounter, item);
                            coilCounter++;
                        }
                        if (item.itemType == "AlarmTagFlag")
                        {
                            while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                            {
                                coilCounter++;
                            }
                            item.at.sourceAddress = coilCounter.ToString();
                            AutoFilledCoilList.Add(coilCounter, item);
                            coilCounter++;
                        }
                    }
                }
            }
            // F(x) coils go last. Each MultiTag member takes the next free coil.
            if (!placedFXCoil)
            {
                foreach (View.DesignerCanvas.DesignerItem item in FofX_Disc)
                {// handle Data Tags and Alarm Tags seperately
                    if (item.valType == "BIT" || item.valType == "Bit")
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                            {
                                coilCounter++;
                            }
                            item.dt.sourceAddress = coilCounter.ToString();
                            AutoFilledCoilList.Add(coilCounter, item);
                            coilCounter++;
                        }
                        if (item.itemType == "AlarmTagFlag")
                        {
                            while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                            {
                                coilCounter++;
                            }
                            item.at.sourceAddress = coilCounter.ToString();
                            AutoFilledCoilList.Add(coilCounter, item);
                            coilCounter++;
                        }
                        // Example: a MultiTag with two members and the counter at 3101 gives its
                        // members 3101 and 3102, provided neither is already taken.
                        if (item.itemType == "MultiTagFlag")
                        {
                            foreach (Tag tg in item.MultiTag.ItemToTagList.Values)
                            {
                                while (AutoFilledCoilList.ContainsKey(coilCounter)) // make sure we're not kicking a manual address
                                {
                                    coilCounter++;
                                }
                                tg.sourceAddress = coilCounter.ToString();
                                AutoFilledCoilList.Add(coilCounter, item);
                                coilCounter++;
                            }
                        }
                    }
                }
            }

            // we need to do this again for the registers
            placedOtherCoil = false;
            // The flags are cleared because the register pass reuses them. It works on Other,
            // History and FofX with registerCounter instead.
            placedHistoryCoil = false;
            placedFXCoil = false;
            

            // The same gap search over the sorted manual registers. Example: counter 3000, a
            // manual register at 3004 and Other holding 3 items give a gap of 4, which is more
            // than 3, so Other takes 3000 to 3002.
            for (int i = 0; i < regkeys.Count; i++)
            {
                int manAdd = regkeys[i];

                if (manAdd >= 3000 && manAdd < 5000)
                {
                    // The Other gap is compared with Other.Count, the number of non-bit Other
                    // items.
                    if (!placedOtherCoil && manAdd - registerCounter > Other.Count)
                    {
                        foreach (View.DesignerCanvas.DesignerItem item in Other)
                        {// handle Data Tags and Alarm Tags seperately
                            if (item.itemType == "DataTagFlag")
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                // A register address is written without any 4 prefix.
                                // createModbuslists adds the prefix when it builds the key.
                                item.dt.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                item.at.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                        }
                        placedOtherCoil = true;
                    }
                    // The History test sees the counter as moved by any Other items just placed at
                    // the same manual register.
                    if (!placedHistoryCoil && manAdd - registerCounter > History.Count)
                    {
                        foreach (View.DesignerCanvas.DesignerItem item in History)
                        {// handle Data Tags and Alarm Tags seperately
                            if (item.itemType == "DataTagFlag")
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                item.dt.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                item.at.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                        }
                        placedHistoryCoil = true;
                    }
                    // The F(x) register check uses FXTagCount, the member-expanded count of FofX.
                    if (!placedFXCoil && manAdd - registerCounter > FXTagCount)
                    {
                        foreach (View.DesignerCanvas.DesignerItem item in FofX)
                        {// handle Data Tags and Alarm Tags seperately
                            if (item.itemType == "DataTagFlag")
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                item.dt.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                item.at.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                            // Each MultiTag member takes its own consecutive register, and all of
                            // them map to the same containing item.
                            if (item.itemType == "MultiTagFlag")
                            {
                                foreach (Tag tg in item.MultiTag.ItemToTagList.Values)
                                {
                                    while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                    {
                                        registerCounter++;
                                    }
                                    // The member's sourceAddress now holds the plain register
                                    // number, for example 3005.
                                    tg.sourceAddress = registerCounter.ToString();
                                    AutoFilledRegList.Add(registerCounter, item);
                                    registerCounter++;
                                }
                            }
                        }
                        placedFXCoil = true;
                    }
                    // As with coils, the next register gap begins one past this manual address.
                    registerCounter = manAdd + 1;
                }
            }
            // The register fallback places only items whose valType is neither BIT nor Bit, the
            // mirror of the coil fallback.
            if (!placedOtherCoil)
            {
                foreach (View.DesignerCanvas.DesignerItem item in Other)
                {// handle Data Tags and Alarm Tags seperately
                    // FofX, History and Other were already filled with non-bit items, so this
                    // check passes each of them.
                    if (item.valType != "BIT" && item.valType != "Bit")
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                            {
                                registerCounter++;
                            }
                            item.dt.sourceAddress = registerCounter.ToString();
                            AutoFilledRegList.Add(registerCounter, item);
                            registerCounter++;
                        }
                        if (item.itemType == "AlarmTagFlag")
                        {
                            while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                            {
                                registerCounter++;
                            }
                            item.at.sourceAddress = registerCounter.ToString();
                            AutoFilledRegList.Add(registerCounter, item);
                            registerCounter++;
                        }
                    }
                }
            }
            // History registers follow any Other registers placed by the fallback.
            if (!placedHistoryCoil)
            {
                foreach (View.DesignerCanvas.DesignerItem item in History)
                {// handle Data Tags and Alarm Tags seperately
                    if (item.valType != "BIT" && item.valType != "Bit")
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                            {
                                registerCounter++;
                            }
                            item.dt.sourceAddress = registerCounter.ToString();
                            AutoFilledRegList.Add(registerCounter, item);
                            registerCounter++;
                        }
                        if (item.itemType == "AlarmTagFlag")
                        {
                            while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                            {
                                registerCounter++;
                            }
                            item.at.sourceAddress = registerCounter.ToString();
                            AutoFilledRegList.Add(registerCounter, item);
                            registerCounter++;
                        }
                    }
                }
            }
            // F(x) registers go last. MultiTag members are expanded one address each.
            if (!placedFXCoil)
            {
                foreach (View.DesignerCanvas.DesignerItem item in FofX)
                {// handle Data Tags and Alarm Tags seperately
                    if (item.valType != "BIT" && item.valType != "Bit")
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                            {
                                registerCounter++;
                            }
                            item.dt.sourceAddress = registerCounter.ToString();
                            AutoFilledRegList.Add(registerCounter, item);
                            registerCounter++;
                        }
                        if (item.itemType == "AlarmTagFlag")
                        {
                            while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                            {
                                registerCounter++;
                            }
                            item.at.sourceAddress = registerCounter.ToString();
                            AutoFilledRegList.Add(registerCounter, item);
                            registerCounter++;
                        }
                        // A member address already held, by a manual register or an earlier
                        // placement, is stepped over, so member addresses need not be contiguous.
                        if (item.itemType == "MultiTagFlag")
                        {
                            foreach (Tag tg in item.MultiTag.ItemToTagList.Values)
                            {
                                while (AutoFilledRegList.ContainsKey(registerCounter)) // make sure we're not kicking a manual address
                                {
                                    registerCounter++;
                                }
                                tg.sourceAddress = registerCounter.ToString();
                                AutoFilledRegList.Add(registerCounter, item);
                                registerCounter++;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// find the next open register
        /// </summary>
        public int findnextavailableRegister()
        {
            // Returns the lowest number from 1 upward that is absent from usedRegs. Only 1 to
            // Count+1 is scanned: Count keys can take at most Count of those Count+1 numbers, so
            // one is always free. Example: keys 1, 2 and 4 return 3; keys 3000 and 3001 return 1.
            // The scan uses ContainsKey, so key order plays no part.
            int usedReg = 1;
            // An empty dictionary gives 1, the same answer the scan would give.
            if (usedRegs.Count == 0)
                usedReg = 1;
            else
            {//assuming the registers in the list are sorted by key
                // Count+1 is the upper bound. With keys 1 to 3 the scan reaches 4 and returns it.
                for (int i = 1; i <= usedRegs.Count + 1; i++)
                {
                    if (!usedRegs.ContainsKey(i))
                    {
                        usedReg = i;
                        break;
                    }
                }
            }
            return usedReg;
        }


        /// <summary>
        /// Coil counterpart over usedCoils, with the same scan from 1 to Count+1. Example: keys 1
        /// and 3 return 2, and no keys return 1. The result does not start at 3000, so a reassigned
        /// manual tag can land far below the automatic range.
        /// </summary>
        public  int findnextavailableCoil()
        {
            int availableCoil = 1;
            if (usedCoils.Count == 0)
                availableCoil = 1;
            else
            {//assuming the registers in the list are sorted by key
                // With keys 1 and 2 the scan reaches 3, the Count+1 bound.
                for (int i = 1; i <= usedCoils.Count + 1 ; i++)
                {
                    if (!usedCoils.ContainsKey(i))
                    {
                        availableCoil = i;
                        break;
                    }
                }
            }
            return availableCoil;
        }

        /// <summary>
        /// Replaces the four output dictionaries and the buffer-position memory with new empty
        /// ones. usedRegs, usedCoils, the group lists and the AutoFilled dictionaries are left as
        /// they are.
        /// </summary>
        public void destroyModbusLists()
        {//totally clear the lisys
            modbusRegisters = new Dictionary<uint, string[]>();
            modbusCoils = new Dictionary<uint, string[]>();
            FSCmodbusRegisters = new Dictionary<uint, string[]>();
            FSCmodbusCoils = new Dictionary<uint, string[]>();
            // Clearing buffPositions makes every pin get a fresh position in the next build.
            buffPositions = new List<uidItemBuffPos>();
        }

        /// <summary>
        /// Adds one row per system tag: bit tags as coils and all others as registers.
        /// createModbuslists starts by wiping both dictionaries, so rows added before that call are
        /// lost, and rows added after it are not in the CRC it returned.
        /// </summary>
        public void addSystemTags(List<Tag> systemTags)
        {
            foreach (Tag tg in systemTags)
            {
                // The address keeps its last five digits and gets a one-character prefix, 0 for
                // coils and 4 for registers. Example: 57 pads to 00057, giving key 57 as a coil or
                // 400057 as a register. 1234567 keeps 34567.
                string adjustedAdd = tg.sourceAddress;
                // The choice uses the tag's valueType, spelled BIT or Bit. Any other value,
                // including lower-case bit, is treated as a register.
                if (tg.valueType == "BIT" || tg.valueType == "Bit")
                {
                    if (adjustedAdd.Length > 5)
                    {
                        // Remove drops the leading Length-5 characters, so only the last five
                        // stay.
                        adjustedAdd = "0" + adjustedAdd.Remove(0, (adjustedAdd.Length - 5));
                    }
                    else if (adjustedAdd.Length == 5)
                    {
                        adjustedAdd = "0" + adjustedAdd;
                    }
                    else if (adjustedAdd.Length < 5)
                    {
                        // Zeros are added one at a time until five characters remain, then the
                        // prefix is added in front.
                        do
                        {
                            adjustedAdd = "0" + adjustedAdd;
                        }
                        while (adjustedAdd.Length < 5);
                        adjustedAdd = "0" + adjustedAdd;
                    }
                }
                else
                {
                    // prefix this with a 4 so that registers are excluded - so the sourceAddress is 4 digits
                    if (adjustedAdd.Length > 5)
                    {
                        // A register address that is too long is cut to its last five digits, so
                        // addresses that end in the same five digits collide.
                        adjustedAdd = "4" + adjustedAdd.Remove(0, (adjustedAdd.Length - 5));
                    }
                    else if (adjustedAdd.Length == 5)
                    {
                        adjustedAdd = "4" + adjustedAdd;
                    }
                    else if (adjustedAdd.Length < 5)
                    {
                        do
                        {
                            adjustedAdd = "0" + adjustedAdd;
                        }
                        while (adjustedAdd.Length < 5);
                        adjustedAdd = "4" + adjustedAdd; //adding register ID at the front
                    }
                }
                // Convert.ToUInt32 throws FormatException if the address holds anything but
                // digits, and this method does not catch it.
                uint regKey = Convert.ToUInt32(adjustedAdd);
                // System rows put 0 in the node and localRemote fields, a generated name where
                // block rows hold the uid, and the tag's CRC where block rows hold an item id.
                string[] itemsToAdd = new string[13];
                itemsToAdd[0] = "0";
                itemsToAdd[1] = "0";
                // The generated name carries a D for bit tags and an A for all others.
                string sysTagName;
                if (tg.valueType == "BIT" || tg.valueType == "Bit")
                {
                    // Example: a bit tag at buffer position 7 is named SystemTagD7, and a register
                    // tag at position 7 SystemTagA7.
                    sysTagName = "SystemTagD" + tg.bufferPosition.ToString();
                }
                else
                {
                    sysTagName = "SystemTagA" + tg.bufferPosition.ToString();
                }
                itemsToAdd[2] = sysTagName;
                // Fields 3 to 12 are filled from the tag's own properties, and ToString is called
                // on several of them.
                itemsToAdd[3] = tg.CRC.ToString();
                itemsToAdd[4] = tg.DisplayName;
                itemsToAdd[5] = tg.bufferPosition.ToString();
                itemsToAdd[6] = tg.valType;
                itemsToAdd[7] = tg.digitsafterDP;
                itemsToAdd[8] = tg.wordOrder.ToString();
                itemsToAdd[9] = tg.internalType;
                itemsToAdd[10] = tg.internalDecPt.ToString();
                itemsToAdd[11] = tg.tagReadDivisor.ToString();
                itemsToAdd[12] = tg.tagWriteMultiplier.ToString();
                // A duplicate address is reported and skipped instead of thrown, so the first tag
                // at an address keeps it.
                if (tg.valueType == "BIT" || tg.valueType == "Bit")
                {
                    if (!modbusCoils.ContainsKey(regKey))
                    {
                        modbusCoils.Add(regKey, itemsToAdd);
                    }
                    else
                    {
                        // The dialog is owned by the main window and blocks until closed, once for
                        // each duplicate.
                        MessageBox.Show(Application.Current.MainWindow, "Coil Address " + regKey.ToString() + " is already in use.\n" + itemsToAdd[4] + " will not be added.", "Address used more than once");
                    }
                }
                else
                {
                    if (!modbusRegisters.ContainsKey(regKey))
                    {
                        modbusRegisters.Add(regKey, itemsToAdd);
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Register Address " + regKey.ToString() + " is already in use.\n" + itemsToAdd[4] + " will not be added.", "Address used more than once");
                    }
                }
            }
        }

        /// <summary>
        /// Adds two runs of message registers. The first run holds A5count A5 message rows from
        /// startAddress, with buffer positions counting up from specialRegisterBufferStart. The
        /// second holds count plain message rows from startAddress + A5count, with positions from
        /// 0. Example: start 100, count 3, A5count 3 gives keys 400100 to 400102 (A5) and 400103 to
        /// 400105 (plain, positions 0 to 2). Each run adds nothing when its count is 0 or less.
        /// </summary>
        public void addMessageRegisters(int startAddress, int count,int A5count,int specialRegisterBufferStart)
        {
            // The A5 run uses the address range directly. Buffer positions start at
            // specialRegisterBufferStart and rise by one per row.
            for(int i = startAddress; i < startAddress + A5count; i ++)
            {
                string temp = i.ToString();
                if (temp.Length > 5)
                {
                    temp = "4" + temp.Remove(0, (temp.Length - 5));
                }
                else if (temp.Length == 5)
                {
                    temp = "4" + temp;
                }
                else if (temp.Length < 5)
                {
                    do
                    {
                        temp = "0" + temp;
                    }
                    while (temp.Length < 5);
                    temp = "4" + temp; //adding register ID at the front
                }
                // The key comes from Convert.ToInt32 and a cast to uint. The largest key built
                // here is 499999.
                uint regKey = (uint)(Convert.ToInt32(temp));
                string[] mlregisters = new string[13];
                mlregisters[0] = "0";
                mlregisters[1] = "0";
                // Names and labels use the raw address i, not the key: address 100 gives
                // A5MessageTag100.
                string mlname = "A5MessageTag" + i.ToString();
                mlregisters[2] = mlname;
                int Message = 0;
                mlregisters[3] = Message.ToString();
                mlregisters[4] = "A5Message Tag:" + i.ToString();
                // Example: specialRegisterBufferStart 40 with A5count 2 gives positions 40 and 41.
                mlregisters[5] = specialRegisterBufferStart.ToString();
                mlregisters[6] = "";
                mlregisters[7] = "";
                mlregisters[8] = "";
                mlregisters[9] = "";
                mlregisters[10] = "";
                mlregisters[11] = "";
                mlregisters[12] = "";
                // The parameter itself is the running counter. Its value after this run is
                // discarded just below.
                specialRegisterBufferStart += 1;
                // Dictionary.Add throws ArgumentException on a key already present. That happens
                // when a system tag already uses the address.
                modbusRegisters.Add(regKey, mlregisters);
            }
            // The plain run restarts buffer positions at 0, independent of the A5 run.
            specialRegisterBufferStart = 0;
            // The plain run covers startAddress + A5count up to count rows later, so it follows
            // the A5 run with no gap.
            for (int i = startAddress + A5count; i < startAddress + count + A5count; i++)
            {
                string temp = i.ToString();
                if (temp.Length > 5)
                {
                    temp = "4" + temp.Remove(0, (temp.Length - 5));
                }
                else if (temp.Length == 5)
                {
                    temp = "4" + temp;
                }
                else if (temp.Length < 5)
                {
                    do
                    {
                        temp = "0" + temp;
                    }
                    while (temp.Length < 5);
                    temp = "4" + temp; //adding register ID at the front
                }
                uint regKey = (uint)(Convert.ToInt32(temp));
                string[] mlregisters = new string[13];
                mlregisters[0] = "0";
                mlregisters[1] = "0";
                string mlname = "MessageTag" + i.ToString();
                mlregisters[2] = mlname;
                int Message = 0;
                mlregisters[3] = Message.ToString();
                mlregisters[4] = "Message Tag:" + i.ToString();
                mlregisters[5] = specialRegisterBufferStart.ToString();
                mlregisters[6] = "";
                mlregisters[7] = "";
                mlregisters[8] = "";
                mlregisters[9] = "";
                mlregisters[10] = "";
                mlregisters[11] = "";
                mlregisters[12] = "";
                specialRegisterBufferStart += 1;
                // A key already present makes Add throw ArgumentException, just as in the A5 run.
                modbusRegisters.Add(regKey, mlregisters);
            }
        }

        /// <summary>
        /// Records every manually addressed data and alarm tag in usedRegs or usedCoils. When a
        /// different item already holds a tag's address, the tag moves to the lowest free number
        /// and its sourceAddress is rewritten, so the change shows in the design. Entries are never
        /// removed here, so an item met again at the same address is skipped.
        /// </summary>
        public void checkForDuplicates()
        {
            foreach (var thisCanvasMember in theseCanvas)
            {
                // Only DesignerItem children are checked. Other elements on the canvas are
                // ignored.
                foreach (View.DesignerCanvas.DesignerItem dc in thisCanvasMember.Children.OfType<View.DesignerCanvas.DesignerItem>())
                {
                    // Tag Name
                    if (dc.itemType == "DataTagFlag" && dc.dt != null && dc.dt.addressMode == "Manual")
                    {
                        Tag thisItem = dc.dt;
                        // Convert.ToInt32 throws on a non-numeric address, and this method does
                        // not catch it.
                        int addressToAdd = Convert.ToInt32(thisItem.sourceAddress);
                        // valueType decides register or coil: register, SINT16, SINT32, UINT16 and
                        // UINT32 go to registers, and any other value goes to coils.
                        if (thisItem.valueType == "register" || thisItem.valueType == "SINT16" || thisItem.valueType == "SINT32"
                            || thisItem.valueType == "UINT16" || thisItem.valueType == "UINT32")
                        {
                            if (!usedRegs.ContainsKey(addressToAdd))
                            {
                                usedRegs.Add(addressToAdd, dc);
                            }
                            else if (usedRegs[addressToAdd] != dc)
                            {
                                // Only a different item at the same address causes a move. The
                                // same item met again, as on a repeated call, is left alone.
                                // Example: two manual register tags at 40, with usedRegs holding
                                // only the first, move the second to 1.
                                addressToAdd = findnextavailableRegister();
                                dc.dt.sourceAddress = addressToAdd.ToString();
                                usedRegs.Add(addressToAdd, dc);
                            }

                        }
                        else
                        {
                            // Coil-side tags follow the same rule against usedCoils.
                            if (!usedCoils.ContainsKey(addressToAdd))
                                usedCoils.Add(addressToAdd, dc);
                            else if (usedCoils[addressToAdd] != dc)
                            {
                                // The new coil number replaces the tag's own address string.
                                addressToAdd = (findnextavailableCoil());
                                dc.dt.sourceAddress = addressToAdd.ToString();
                                usedCoils.Add(addressToAdd, dc);
                            }
                        }
                    }
                    // Alarm Tag Name
                    if (dc.itemType == "AlarmTagFlag" && dc.at != null && dc.at.addressMode == "Manual")
                    {
                        // Alarm tags ignore valueType and always go to the coils.
                        int addressToAdd = Convert.ToInt32(dc.at.sourceAddress);
                        if (!usedCoils.ContainsKey(addressToAdd))
                            usedCoils.Add(addressToAdd, dc);
                        else if (usedCoils[addressToAdd] != dc)
                        {
                            // A clashing alarm tag moves to the lowest free coil, which can be far
                            // below its original address.
                            addressToAdd = findnextavailableCoil();
                            dc.at.sourceAddress = addressToAdd.ToString();
                            usedCoils.Add(addressToAdd, dc);
                        }
                    }
                }

            }


        }

        /// <summary>
        /// Sorts every data, alarm and MultiTag item on all canvases into the six group lists.
        /// valType BIT or Bit picks a _Disc list, and addressMode Other, History or F(x) picks the
        /// group. Items with any other addressMode, such as Manual, go into no list. The lists are
        /// recreated first, so each call replaces earlier results.
        /// </summary>
        public void rebuildAutoLists()
        {
            FofX = new List<View.DesignerCanvas.DesignerItem>();
            History = new List<View.DesignerCanvas.DesignerItem>();
            Other = new List<View.DesignerCanvas.DesignerItem>();
            FofX_Disc = new List<View.DesignerCanvas.DesignerItem>();
            History_Disc = new List<View.DesignerCanvas.DesignerItem>();
            Other_Disc = new List<View.DesignerCanvas.DesignerItem>();
            // Items from every canvas in theseCanvas go into the same six lists.
            foreach (var thisCanvasMember in theseCanvas) // this needs to go through every canvas
            {
                foreach (View.DesignerCanvas.DesignerItem dc in thisCanvasMember.Children.OfType<View.DesignerCanvas.DesignerItem>())
                {
                    // A data item whose dt is null is skipped. Alarm items need a non-null at
                    // instead.
                    if (dc.itemType == "DataTagFlag" && dc.dt != null)
                    {
                        if (dc.valType == "BIT" || dc.valType == "Bit")
                        {
                            // Switch cases are exact string matches, so a mode spelled any other
                            // way falls through to no list.
                            switch (dc.dt.addressMode)
                            {
                                case "Other":
                                    Other_Disc.Add(dc);
                                    break;
                                case "History":
                                    History_Disc.Add(dc);
                                    break;
                                case "F(x)":
                                    FofX_Disc.Add(dc);
                                    break;
                            }
                        }
                        else
                        {
                            switch (dc.dt.addressMode)
                            {
                                case "Other":
                                    Other.Add(dc);
                                    break;
                                case "History":
                                    History.Add(dc);
                                    break;
                                case "F(x)":
                                    FofX.Add(dc);
                                    break;
                            }
                        }
                    }
                    // Alarm tags are sorted by the item's valType just like data tags, so a
                    // non-bit alarm goes to a register list.
                    if (dc.itemType == "AlarmTagFlag" && dc.at != null)
                    {
                        if (dc.valType == "BIT" || dc.valType == "Bit")
                        {
                            switch (dc.at.addressMode)
                            {
                                case "Other":
                                    Other_Disc.Add(dc);
                                    break;
                                case "History":
                                    History_Disc.Add(dc);
                                    break;
                                case "F(x)":
                                    FofX_Disc.Add(dc);
                                    break;
                            }
                        }
                        else
                        {
                            switch (dc.at.addressMode)
                            {
                                case "Other":
                                    Other.Add(dc);
                                    break;
                                case "History":
                                    History.Add(dc);
                                    break;
                                case "F(x)":
                                    FofX.Add(dc);
                                    break;
                            }

                        }
                    }
                    // A MultiTag is judged only by its first member's addressMode and can only
                    // join the F(x) lists. ElementAt(0) throws if ItemToTagList is empty.
                    if (dc.itemType == "MultiTagFlag" && dc.MultiTag != null)
                    {
                        if (dc.valType == "BIT" || dc.valType == "Bit")
                        {
                            // The first member is the first entry in dictionary order, not the
                            // lowest item id.
                            if (dc.MultiTag.ItemToTagList.ElementAt(0).Value.addressMode == "F(x)")
                            {
                                FofX_Disc.Add(dc);
                            }
                        }
                        else
                        {
                            if (dc.MultiTag.ItemToTagList.ElementAt(0).Value.addressMode == "F(x)")
                            {
                                FofX.Add(dc);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// creates a modbus database which will be exported as a seperate file and loaded in to the modbus master software
        /// </summary>
        /// <returns type="ushort">the CRC to be used in the file saving process</returns>
        public ushort createModbuslists()
        {
            // Every exception inside is caught. The caller sees a failure dialog and a return of
            // 0, and rows added before the exception stay in the dictionaries.
            try
            {
                // The tables and buffPositions are emptied first, so each call builds from
                // nothing.
                destroyModbusLists(); // we're inside a try catch
                // These counters are buffer positions, not Modbus addresses. Each rises by one
                // when a new key enters modbusRegisters or modbusCoils, so positions run 0, 1, 2
                // in order of first insertion, separately for registers and coils.
                ushort regCounter = 0;
                ushort coilCounter = 0;
                
                // With no canvases nothing is built and 0 is returned.
                if (theseCanvas.Count > 0)
                {
                    // Automatic addresses are settled first, because every key below is built from
                    // a tag's sourceAddress. The first canvas's TargetController sets the start
                    // for all canvases. squashTheList reads whatever manual addresses
                    // checkForDuplicates stored earlier.
                    squashTheList(theseCanvas.First().canVMod.TargetController);
                    
                    //1 run through the connection lists and assign addresses to the modbus list if they are not already assigned
                    foreach (var thisCanvasMember in theseCanvas)
                    {
                        foreach (View.DesignerCanvas.DesignerItem dc in thisCanvasMember.Children.OfType<View.DesignerCanvas.DesignerItem>())
                        {
                            // A MultiTag maps each member tag to the block input it feeds, matched
                            // by the input's itemID.
                            if (dc.itemType == "MultiTagFlag")
                            {
                                // A MultiTag with no member list produces no rows.
                                if(dc.MultiTag.ItemToTagList != null)
                                {
                                    // connList holds one connection per block-input itemID. The
                                    // first connection found for an itemID is kept.
                                    Dictionary<int, View.DesignerCanvas.Connection> connList = new Dictionary<int, View.DesignerCanvas.Connection>();
                                    List<View.DesignerCanvas.Connector> multicons = new List<View.DesignerCanvas.Connector>();
                                    // GetConnectors fills multicons with this MultiTag's
                                    // connectors, and their connections are scanned next.
                                    thisCanvasMember.GetConnectors(dc, multicons);
                                    foreach (View.DesignerCanvas.Connector c in multicons)
                                    {
                                        foreach (View.DesignerCanvas.Connection cn in c.conVMod.ConnectionsLt)
                                        {
                                            // A source connector with no parent item is a
                                            // junction, so the chain is followed back through
                                            // adjoiners.
                                            if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                            {

                                                // traceBackAdjoiner returns a connection, and that
                                                // connection's InputBi itemID is the key.
                                                View.DesignerCanvas.Connection TBE = cn.connVMod.traceBackAdjoiner();
                                                if (!connList.ContainsKey(TBE.connVMod.InputBi.itemID))
                                                {
                                                    connList.Add(TBE.connVMod.InputBi.itemID, TBE);
                                                }
                                            }
                                            else
                                            {
                                                // A direct connection counts only when it starts at
                                                // this MultiTag. It is keyed by the itemID of the
                                                // input it reaches.
                                                if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == dc)
                                                {
                                                    if (!connList.ContainsKey(cn.connVMod.InputBi.itemID))
                                                    {
                                                        connList.Add(cn.connVMod.InputBi.itemID, cn);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Members are walked in ascending itemID order, so the lowest
                                    // id gets the MultiTag's own name as its label.
                                    List<int> itemIDList = dc.MultiTag.ItemToTagList.Keys.ToList();
                                    itemIDList.Sort();
                                    foreach (int i in itemIDList)
                                    {
                                        // A member with no matching connection shows a message,
                                        // and break ends the member loop, so members after it get
                                        // no rows from this MultiTag.
                                        if (connList.ContainsKey(i))
                                        {
                                            // A null connection stored for an id is skipped
                                            // without any message.
                                            if (connList[i] != null)
                                            {
                                                Tag thisTag = dc.MultiTag.ItemToTagList[i];

                                                string sourceAdd;
                                                // A null member tag is passed over silently.
                                                if (thisTag != null)// we shouldn't even be worried about a MultiTag that has an undefined tag associate with it.
                                                {
                                                    sourceAdd = thisTag.sourceAddress;
                                                    // For MultiTag members the register valueTypes
                                                    // get the "4" prefix. Every other valueType is
                                                    // keyed in coil form here.
                                                    if (thisTag.valueType == "register" || thisTag.valueType == "SINT16" || thisTag.valueType == "SINT32"
                                                        || thisTag.valueType == "UINT16" || thisTag.valueType == "UINT32")
                                                    {
                                                        // Example: member address 12 of valueType UINT16
                                                        // pads to 00012 and becomes key 400012.
                                                        if (sourceAdd.Length > 5)
                                                        {
                                                            sourceAdd = "4" + sourceAdd.Remove(0, (sourceAdd.Length - 5));
                                                        }
                                                        else if (sourceAdd.Length == 5)
                                                        {
                                                            sourceAdd = "4" + sourceAdd;
                                                        }
                                                        else if (sourceAdd.Length < 5)
                                                        {
                                                            do
                                                            {
                                                                sourceAdd = "0" + sourceAdd;
                                                            }
                                                            while (sourceAdd.Length < 5);
                                                            sourceAdd = "4" + sourceAdd; //adding register ID at the front
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other valueType gets the coil form: member
                                                        // address 12 becomes 000012, key 12.
                                                        if (sourceAdd.Length > 5)
                                                        {
                                                            sourceAdd = "0" + sourceAdd.Remove(0, (sourceAdd.Length - 5));
                                                        }
                                                        else if (sourceAdd.Length == 5)
                                                        {
                                                            sourceAdd = "0" + sourceAdd;
                                                        }
                                                        else if (sourceAdd.Length < 5)
                                                        {
                                                            do
                                                            {
                                                                sourceAdd = "0" + sourceAdd;
                                                            }
                                                            while (sourceAdd.Length < 5);
                                                            sourceAdd = "0" + sourceAdd; //adding 0 at the front
                                                        }
                                                    }

                                                    // Keys built here are at most 499999, so the int
                                                    // conversion and the cast to uint keep the number
                                                    // unchanged.
                                                    uint regKey = (uint)Convert.ToInt32(sourceAdd);
                                                    // The block is taken from the sink end, the block
                                                    // input this member feeds.
                                                    BlockVM includedBlockVM = (BlockVM)connList[i].connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                                    // Field 0 records the node of the canvas that holds
                                                    // the block, not the node of the MultiTag's own
                                                    // canvas.
                                                    View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)connList[i].connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                                                    string[] multiregisters = new string[13];
                                                    // Field 9 starts as valType and is replaced by
                                                    // internalType below when that is non-empty.
                                                    multiregisters[9] = thisTag.valType;
                                                    multiregisters[0] = connectedParentCanvas.canVMod.Node.ToString();


                                                    // Field 1 copies the member's localRemote string
                                                    // unchanged.
                                                    multiregisters[1] = thisTag.localRemote;
                                                    string uidString = "";
                                                    // The block's Guid becomes its 16 bytes in decimal,
                                                    // joined by colons. For example, bytes 7, 0 and 255
                                                    // start the string as 7:0:255.
                                                    byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                    for (int k = 0; k < array.Length; k++)
                                                    {
                                                        uidString += array[k].ToString();
                                                        if (k < (array.Length - 1))
                                                        {
                                                            uidString = uidString + ":";
                                                        }
                                                    }
                                                    multiregisters[2] = uidString;
                                                    // Field 3 is the member's itemID, the same value as
                                                    // the block input it was matched on.
                                                    multiregisters[3] = i.ToString();
                                                    if (i == itemIDList.First()) // this should always be the first, but we put this here in case someone removes the tag name?
                                                    {
                                                        multiregisters[4] = dc.MultiTag.Name;
                                                    }
                                                    else
                                                    {
                                                        multiregisters[4] = thisTag.DisplayName;
                                                    }
                                                    
                                                    multiregisters[6] = thisTag.valType;
                                                    multiregisters[7] = thisTag.digitsafterDP;
                                                    multiregisters[8] = thisTag.wordOrder.ToString();
                                                    // Both an empty and a null internalType leave field
                                                    // 9 as valType.
                                                    if (thisTag.internalType != "" && thisTag.internalType != null)
                                                    {
                                                        multiregisters[9] = thisTag.internalType;
                                                    }
                                                    multiregisters[10] = thisTag.internalDecPt.ToString();
                                                    multiregisters[11] = thisTag.tagReadDivisor.ToString();
                                                    multiregisters[12] = thisTag.tagWriteMultiplier.ToString();
                                                    // The block input is marked tagged. Its buffer
                                                    // position is set below.
                                                    connList[i].connVMod.InputBi.IsTagged = Convert.ToByte(1);
                                                    // The dictionary is chosen by the MultiTag item's
                                                    // valType, while the key prefix came from the
                                                    // member's valueType.
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        multiregisters[5] = coilCounter.ToString();
                                                        // A new key takes the next counter value. A repeated
                                                        // key reuses the position in field 5 of the existing
                                                        // row, which is kept. Example: two members at coil
                                                        // 12 with coilCounter 0 both get position 0, and the
                                                        // counter moves only once.
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            connList[i].connVMod.InputBi.TagBufferPosition = (ushort)coilCounter;
                                                            coilCounter++;
                                                            modbusCoils.Add(regKey, multiregisters);
                                                        }
                                                        else
                                                        {
                                                            // The row already at this key supplies the position.
                                                            // The new row built above is dropped.
                                                            connList[i].connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Register-side members draw from regCounter, which
                                                        // is kept apart from coilCounter.
                                                        multiregisters[5] = regCounter.ToString();
                                                        if (!modbusRegisters.ContainsKey(regKey))
                                                        {
                                                            connList[i].connVMod.InputBi.TagBufferPosition = (ushort)regCounter;
                                                            regCounter++;
                                                            modbusRegisters.Add(regKey, multiregisters);
                                                        }
                                                        else
                                                        {
                                                            connList[i].connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Shown at most once per MultiTag, since the member
                                            // loop stops right after it.
                                            MessageBox.Show(dc.MultiTag.Name + " is missing a binding in it's connection.  Delete all connections connected to this tag and reconnect it", "Broken multitag");
                                            break;
                                        }
                                    }
                                }
                            }
                            // if we are a normal tag
                            if (dc.itemType == "DataTagFlag" && dc.dt != null)
                            {
                                // A data tag's key follows the same five-digit rule, with the 4
                                // prefix for register valueTypes.
                                Tag thisItem = dc.dt;
                                string sourceAdd = thisItem.sourceAddress;
                                // The prefix follows valueType, while the dictionary below follows
                                // the item's valType.
                                if (thisItem.valueType == "register" || thisItem.valueType == "SINT16" || thisItem.valueType == "SINT32" || thisItem.valueType == "UINT16"
                                    || thisItem.valueType == "UINT32")
                                {
                                    // Example: sourceAddress 3005 of valueType SINT32 pads to
                                    // 03005 and becomes key 403005. As BIT it would become key
                                    // 3005.
                                    if (sourceAdd.Length > 5)
                                    {
                                        sourceAdd = "4" + sourceAdd.Remove(0, (sourceAdd.Length - 5));
                                    }
                                    else if (sourceAdd.Length == 5)
                                    {
                                        sourceAdd = "4" + sourceAdd;
                                    }
                                    else if (sourceAdd.Length < 5)
                                    {
                                        do
                                        {
                                            sourceAdd = "0" + sourceAdd;
                                        }
                                        while (sourceAdd.Length < 5);
                                        sourceAdd = "4" + sourceAdd; //adding register ID at the front
                                    }
                                }
                                else
                                {

                                    // Every other valueType becomes a coil-form key.
                                    if (sourceAdd.Length > 5)
                                    {
                                        sourceAdd = "0" + sourceAdd.Remove(0, (sourceAdd.Length - 5));
                                    }
                                    else if (sourceAdd.Length == 5)
                                    {
                                        sourceAdd = "0" + sourceAdd;
                                    }
                                    else if (sourceAdd.Length < 5)
                                    {
                                        do
                                        {
                                            sourceAdd = "0" + sourceAdd;
                                        }
                                        while (sourceAdd.Length < 5);
                                        sourceAdd = "0" + sourceAdd; //adding 0 at the front
                                    }
                                }
                                // The key is built once per tag and shared by every connection
                                // that tag has.
                                uint regKey = (uint)Convert.ToInt32(sourceAdd);
                                // Each connection falls into one of four cases: a block output
                                // read through adjoiners, a block input fed through adjoiners, a
                                // block output wired straight to the tag, or the tag wired
                                // straight to a block input. Other connections add nothing.
                                List<View.DesignerCanvas.Connector> valconnectors = new List<View.DesignerCanvas.Connector>();
                                thisCanvasMember.GetConnectors(dc, valconnectors);
                                // A tag with several qualifying connections can write several
                                // rows, but only the first at its key is stored.
                                foreach (View.DesignerCanvas.Connector c in valconnectors)
                                {

                                    foreach (View.DesignerCanvas.Connection cn in c.conVMod.ConnectionsLt)
                                    {
                                        //  // if its an input terminal
                                        if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot") //this is a DataTag
                                        {//see if you can trace it back to a block
                                            // The source side is bare or an adjoiner dot, so the
                                            // connection is traced back to find what really drives
                                            // it.
                                            View.DesignerCanvas.Connection traceBackEnd = cn.connVMod.traceBackAdjoiner();
                                            // When the traced source is this tag itself, the tag
                                            // is the driver, and the else-if further down checks
                                            // whether cn ends at a block input.
                                            if (traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI != dc)// avoid connections coming from MultiTags
                                            {
                                                // A block output read by the tag: the row names the
                                                // block and the output's itemID.
                                                if (traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && traceBackEnd.connVMod.OutputBi != null)
                                                {
                                                    // The block's view model is the parent item's
                                                    // Content, and its Guid and block number fill the
                                                    // row.
                                                    BlockVM includedBlockVM = (BlockVM)traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                                    View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                                                    string[] registers = new string[13];
                                                    registers[9] = thisItem.valType;
                                                    // Field 0 is the node of the canvas that holds the
                                                    // source block.
                                                    registers[0] = connectedParentCanvas.canVMod.Node.ToString();


                                                    registers[1] = thisItem.localRemote;
                                                    string uidString = "";
                                                    byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                    for (int i = 0; i < array.Length; i++)
                                                    {
                                                        uidString += array[i].ToString();
                                                        if (i < (array.Length - 1))
                                                        {
                                                            uidString = uidString + ":";
                                                        }
                                                    }
                                                    registers[2] = uidString;
                                                    // ith, the pin's itemID, pairs with the block uid to
                                                    // find a position already given to this pin.
                                                    int ith = traceBackEnd.connVMod.OutputBi.itemID;

                                                    registers[3] = ith.ToString();
                                                    registers[4] = thisItem.DisplayName;
                                                    registers[6] = thisItem.valType;
                                                    registers[7] = thisItem.digitsafterDP;
                                                    registers[8] = thisItem.wordOrder.ToString();
                                                    if (thisItem.internalType != "" && thisItem.internalType != null)
                                                    {
                                                        registers[9] = thisItem.internalType;
                                                    }

                                                    registers[10] = thisItem.internalDecPt.ToString();
                                                    registers[11] = thisItem.tagReadDivisor.ToString();
                                                    registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                    // handling FSC system here as well since this block will be another FSC with it's own PLC_GROUP so the FSC GX work requires us to track every in and output to it and the
                                                    // output will be tracked on a block by block basis, not on a PLC_Group basis
                                                    string[] fscRegisters = new string[4];
                                                    // FSC rows hold node, localRemote, block number and
                                                    // a pin index. Outputs are numbered after the
                                                    // inputs: a block with 3 inputs and output 1 gets
                                                    // index 1 + 3 - 1 = 3.
                                                    fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                    fscRegisters[1] = thisItem.localRemote;
                                                    fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                    // The same formula appears in every output case, so
                                                    // an FSC reader sees inputs and outputs in one
                                                    // zero-based numbering.
                                                    int outputNumber = traceBackEnd.connVMod.OutputBi.outputNumber + includedBlockVM.Inputs.Count - 1;
                                                    fscRegisters[3] = outputNumber.ToString();
                                                    // Coil or register here follows the item's valType.
                                                    // Only the first FSC row for a key is kept.
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        if (!FSCmodbusCoils.ContainsKey(regKey))
                                                        {
                                                            FSCmodbusCoils.Add(regKey, fscRegisters);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!FSCmodbusRegisters.ContainsKey(regKey))
                                                        {
                                                            FSCmodbusRegisters.Add(regKey, fscRegisters);
                                                        }
                                                    }

                                                    // The output is marked tagged before its buffer
                                                    // position is settled.
                                                    traceBackEnd.connVMod.OutputBi.IsTagged = Convert.ToByte(1);
                                                    // The search stops at the first entry whose uid
                                                    // matches this block. It counts as found only if
                                                    // that entry's itemnum is ith. In every other case a
                                                    // new entry is appended below.
                                                    bool ModbusItemFound = false;

                                                    for (int i = 0; i < buffPositions.Count(); i ++)
                                                    {
                                                        // Entries are matched by uid and item id only, so a
                                                        // position found here may have come from a coil row
                                                        // or a register row.
                                                        if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                        {
                                                            // A different pin on the same block ends the search
                                                            // at this entry.
                                                            if (buffPositions[i].itemnum != ith)
                                                            {
                                                                break;
                                                            }

                                                            ModbusItemFound = true;
                                                            if (dc.valType == "BIT" || dc.valType == "Bit")
                                                            {
                                                                // A found position goes into the row, and the row is
                                                                // added only when the key is new.
                                                                registers[5] = buffPositions[i].buffPos.ToString();//this could be wrongly pulling an input on the same block
                                                                if (!modbusCoils.ContainsKey(regKey))
                                                                {
                                                                    traceBackEnd.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                    modbusCoils.Add(regKey, registers);
                                                                }
                                                                else
                                                                {
                                                                    // An existing row at this key wins, and its field 5
                                                                    // becomes the pin's position.
                                                                    traceBackEnd.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                registers[5] = buffPositions[i].buffPos.ToString();//this could be wrongly pulling an input on the same block
                                                                if (!modbusRegisters.ContainsKey(regKey))
                                                                {
                                                                    traceBackEnd.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                    modbusRegisters.Add(regKey, registers);
                                                                }
                                                                else
                                                                {
                                                                    traceBackEnd.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                                }
                                                            }
                                                            break;

                                                        }
                                                    }

                                                    // First time this pin is matched: it takes the next
                                                    // counter value if the key is new, otherwise the
                                                    // position of the row already there. The result is
                                                    // stored for later tags.
                                                    if (!ModbusItemFound)
                                                    {
                                                        uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                        thisItemBPos.uid = includedBlockVM.UniqueID;
                                                        thisItemBPos.itemnum = ith;

                                                        traceBackEnd.connVMod.OutputBi.IsTagged = Convert.ToByte(1);

                                                        //check if our item is already in the buffer positions list by checking UniqueID
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            // Example: coilCounter 4 and an unused key give the
                                                            // pin position 4 and field 5 the value 4, and the
                                                            // counter moves to 5.
                                                            registers[5] = coilCounter.ToString();
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                traceBackEnd.connVMod.OutputBi.TagBufferPosition = (ushort)coilCounter;
                                                                thisItemBPos.buffPos = (ushort)coilCounter;
                                                                coilCounter++;
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                // No counter moves when the key already exists.
                                                                traceBackEnd.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                                thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            registers[5] = regCounter.ToString();
                                                            if (!modbusRegisters.ContainsKey(regKey))
                                                            {
                                                                traceBackEnd.connVMod.OutputBi.TagBufferPosition = (ushort)regCounter;
                                                                thisItemBPos.buffPos = (ushort)regCounter;
                                                                regCounter++;
                                                                modbusRegisters.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                traceBackEnd.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                                thisItemBPos.buffPos = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            }
                                                        }
                                                        // Appended even when the position was copied from an
                                                        // existing row, so later tags on this pin get that
                                                        // value.
                                                        buffPositions.Add(thisItemBPos);

                                                    }

                                                }

                                            }
                                            else if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && cn.connVMod.InputBi != null)
                                            {// the tag itself feeds a block input through adjoiners
                                                // Here the tag drives a block input, so the row is
                                                // built from the sink end of cn.
                                                BlockVM includedBlockVM = (BlockVM)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                                View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                                                string[] registers = new string[13];
                                                registers[9] = thisItem.valType;
                                                registers[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                registers[1] = thisItem.localRemote;
                                                string uidString = "";
                                                byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                for (int i = 0; i < array.Length; i++)
                                                {
                                                    uidString += array[i].ToString();
                                                    if (i < (array.Length - 1))
                                                    {
                                                        uidString = uidString + ":";
                                                    }
                                                }
                                                registers[2] = uidString;
                                                // ith is the input's itemID, which is the same kind
                                                // of id a MultiTag member is matched on.
                                                int ith = cn.connVMod.InputBi.itemID;
                                                registers[3] = ith.ToString();
                                                registers[4] = thisItem.DisplayName;
                                                registers[6] = thisItem.valType;
                                                registers[7] = thisItem.digitsafterDP;
                                                registers[8] = thisItem.wordOrder.ToString();
                                                if (thisItem.internalType != "" && thisItem.internalType != null)
                                                {
                                                    registers[9] = thisItem.internalType;
                                                }
                                                registers[10] = thisItem.internalDecPt.ToString();
                                                registers[11] = thisItem.tagReadDivisor.ToString();
                                                registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                string[] fscRegisters = new string[4];
                                                fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                fscRegisters[1] = thisItem.localRemote;
                                                fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                // An input's FSC index is inputNumber - 1, so input
                                                // 2 becomes 1.
                                                int inputNumber = cn.connVMod.InputBi.inputNumber - 1;
                                                fscRegisters[3] = inputNumber.ToString();
                                                // The FSC side again follows the item's valType.
                                                if (dc.valType == "BIT" || dc.valType == "Bit")
                                                {
                                                    if (!FSCmodbusCoils.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusCoils.Add(regKey, fscRegisters);
                                                    }
                                                }
                                                else
                                                {
                                                    if (!FSCmodbusRegisters.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusRegisters.Add(regKey, fscRegisters);
                                                    }
                                                }
                                                cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);

                                                // The same memory lookup as in the output case,
                                                // keyed by block uid and the input's itemID.
                                                bool ModbusItemFound = false;

                                                for (int i = 0; i < buffPositions.Count(); i++)
                                                {
                                                    if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                    {
                                                        // The first entry for this block decides: another
                                                        // pin there ends the search as not found.
                                                        if (buffPositions[i].itemnum != ith)
                                                        {
                                                            break;
                                                        }

                                                        ModbusItemFound = true;
                                                        // The found position is written into the row before
                                                        // the key test, in both branches.
                                                        registers[5] = buffPositions[i].buffPos.ToString();
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (!modbusRegisters.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                modbusRegisters.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }

                                                // The pin is new here, so the counters and the key
                                                // test decide its position.
                                                if (!ModbusItemFound)
                                                {
                                                    uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                    thisItemBPos.uid = includedBlockVM.UniqueID;
                                                    thisItemBPos.itemnum = ith;
                                                    cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        // The row records the counter value even when the
                                                        // key is taken, but in that case the row is not
                                                        // stored.
                                                        registers[5] = coilCounter.ToString();
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = (ushort)coilCounter;
                                                            thisItemBPos.buffPos = (ushort)coilCounter;
                                                            coilCounter++;
                                                            modbusCoils.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        registers[5] = regCounter.ToString();
                                                        if (!modbusRegisters.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = (ushort)regCounter;
                                                            thisItemBPos.buffPos = (ushort)regCounter;
                                                            regCounter++;
                                                            modbusRegisters.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                        }
                                                    }
                                                    // One entry is added for each newly matched pin in
                                                    // this case.
                                                    buffPositions.Add(thisItemBPos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A block output wired straight to this tag, with no
                                            // adjoiner between them. The tag must not be the
                                            // source, so a connection the tag starts falls to the
                                            // next branch.
                                            if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != dc && cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && cn.connVMod.OutputBi != null)
                                            {
                                                BlockVM includedBlockVM = (BlockVM)cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                                View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                                                string[] registers = new string[13];
                                                registers[9] = thisItem.valType;
                                                registers[0] = connectedParentCanvas.canVMod.Node.ToString();


                                                registers[1] = thisItem.localRemote;
                                                string uidString = "";
                                                byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                for (int i = 0; i < array.Length; i++)
                                                {
                                                    uidString += array[i].ToString();
                                                    if (i < (array.Length - 1))
                                                    {
                                                        uidString = uidString + ":";
                                                    }
                                                }
                                                registers[2] = uidString;



                                                // ith comes from OutputBi here, so the memory entry
                                                // refers to the output pin.
                                                int ith = cn.connVMod.OutputBi.itemID;
                                                registers[3] = ith.ToString();
                                                registers[4] = thisItem.DisplayName;
                                                registers[6] = thisItem.valType;
                                                registers[7] = thisItem.digitsafterDP;
                                                registers[8] = thisItem.wordOrder.ToString();
                                                if (thisItem.internalType != "" && thisItem.internalType != null)
                                                {
                                                    registers[9] = thisItem.internalType;
                                                }
                                                registers[10] = thisItem.internalDecPt.ToString();
                                                registers[11] = thisItem.tagReadDivisor.ToString();
                                                registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                string[] fscRegisters = new string[4];
                                                fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                fscRegisters[1] = thisItem.localRemote;
                                                fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                // Same outputs-after-inputs index: with 2 inputs,
                                                // output 2 gives 3.
                                                int outputNumber = cn.connVMod.OutputBi.outputNumber + includedBlockVM.Inputs.Count - 1;
                                                fscRegisters[3] = outputNumber.ToString();
                                                // valType BIT or Bit sends the FSC row to the coil
                                                // side. Any other value sends it to the register
                                                // side.
                                                if (dc.valType == "BIT" || dc.valType == "Bit")
                                                {
                                                    if (!FSCmodbusCoils.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusCoils.Add(regKey, fscRegisters);
                                                    }
                                                }
                                                else
                                                {
                                                    if (!FSCmodbusRegisters.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusRegisters.Add(regKey, fscRegisters);
                                                    }
                                                }
                                                cn.connVMod.OutputBi.IsTagged = Convert.ToByte(1);

                                                bool ModbusItemFound = false;

                                                // Memory lookup for the direct output case.
                                                for (int i = 0; i < buffPositions.Count(); i++)
                                                {
                                                    if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                    {
                                                        if (buffPositions[i].itemnum != ith)
                                                        {
                                                            break;
                                                        }

                                                        ModbusItemFound = true;
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            registers[5] = buffPositions[i].buffPos.ToString();
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            registers[5] = buffPositions[i].buffPos.ToString();
                                                            if (!modbusRegisters.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                modbusRegisters.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }

                                                // The pin has not been matched before, so it takes a
                                                // new position or copies the one at the key.
                                                if (!ModbusItemFound)
                                                {
                                                    uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                    thisItemBPos.uid = includedBlockVM.UniqueID;
                                                    thisItemBPos.itemnum = ith;
                                                    cn.connVMod.OutputBi.IsTagged = Convert.ToByte(1);
                                                    //check if our item is already in the buffer positions list by checking UniqueID
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        // Field 5 is overwritten with the counter value only
                                                        // for the row about to be considered.
                                                        registers[5] = coilCounter.ToString();
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.OutputBi.TagBufferPosition = (ushort)coilCounter;
                                                            thisItemBPos.buffPos = (ushort)coilCounter;
                                                            coilCounter++;
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                                modbusCoils.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        registers[5] = regCounter.ToString();
                                                        if (!modbusRegisters.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.OutputBi.TagBufferPosition = (ushort)regCounter;
                                                            thisItemBPos.buffPos = (ushort)regCounter;
                                                            regCounter++;
                                                            if (!modbusRegisters.ContainsKey(regKey))
                                                                modbusRegisters.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                        }
                                                    }
                                                    // Stored so the same output met through another tag
                                                    // reuses the position.
                                                    buffPositions.Add(thisItemBPos);
                                                }

                                            }
                                            else if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == dc && cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && cn.connVMod.InputBi != null)
                                            {
                                                // The tag wired straight into a block input. The
                                                // block and canvas come from the sink end.
                                                BlockVM includedBlockVM = (BlockVM)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                                View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                                                string[] registers = new string[13];
                                                registers[9] = thisItem.valType;
                                                registers[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                registers[1] = thisItem.localRemote;
                                                string uidString = "";
                                                byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                for (int i = 0; i < array.Length; i++)
                                                {
                                                    uidString += array[i].ToString();
                                                    if (i < (array.Length - 1))
                                                    {
                                                        uidString = uidString + ":";
                                                    }
                                                }
                                                registers[2] = uidString;
                                                // The input's itemID keys both the row and the
                                                // memory entry.
                                                int ith = cn.connVMod.InputBi.itemID;
                                                registers[3] = ith.ToString();
                                                registers[4] = thisItem.DisplayName;
                                                registers[6] = thisItem.valType;
                                                registers[7] = thisItem.digitsafterDP;
                                                registers[8] = thisItem.wordOrder.ToString();
                                                if (thisItem.internalType != "" && thisItem.internalType != null)
                                                {
                                                    registers[9] = thisItem.internalType;
                                                }
                                                registers[10] = thisItem.internalDecPt.ToString();
                                                registers[11] = thisItem.tagReadDivisor.ToString();
                                                registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                string[] fscRegisters = new string[4];
                                                fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                fscRegisters[1] = thisItem.localRemote;
                                                fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                // The FSC index is inputNumber - 1, as in the
                                                // adjoiner case.
                                                int outputNumber = cn.connVMod.InputBi.inputNumber - 1;
                                                fscRegisters[3] = outputNumber.ToString();
                                                if (dc.valType == "BIT" || dc.valType == "Bit")
                                                {
                                                    if (!FSCmodbusCoils.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusCoils.Add(regKey, fscRegisters);
                                                    }
                                                }
                                                else
                                                {
                                                    if (!FSCmodbusRegisters.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusRegisters.Add(regKey, fscRegisters);
                                                    }
                                                }
                                                cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);

                                                
                                                // Memory lookup for the direct input case.
                                                bool ModbusItemFound = false;

                                                for (int i = 0; i < buffPositions.Count(); i++)
                                                {
                                                    if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                    {
                                                        if (buffPositions[i].itemnum != ith)
                                                        {
                                                            break;
                                                        }
                                                    
                                                        ModbusItemFound = true;
                                                        if (dc.valType == "BIT"|| dc.valType == "Bit")
                                                        {
                                                            registers[5] = buffPositions[i].buffPos.ToString();
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            registers[5] = buffPositions[i].buffPos.ToString();
                                                            if (!modbusRegisters.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                modbusRegisters.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }

                                                // First match of this input: the counter or the
                                                // existing row sets its position.
                                                if (!ModbusItemFound)
                                                {
                                                    uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                    thisItemBPos.uid = includedBlockVM.UniqueID;
                                                    thisItemBPos.itemnum = ith;
                                                    cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);
                                                    //check if our item is already in the buffer positions list by checking UniqueID
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        registers[5] = coilCounter.ToString();
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = (ushort)coilCounter;
                                                            thisItemBPos.buffPos = (ushort)coilCounter;
                                                            coilCounter++;
                                                            modbusCoils.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }
                                                    }
                                                    else 
                                                    {
                                                        registers[5] = regCounter.ToString();
                                                        if (!modbusRegisters.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = (ushort)regCounter;
                                                            thisItemBPos.buffPos = (ushort)regCounter;
                                                            regCounter++;
                                                            modbusRegisters.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusRegisters[regKey][5]);
                                                        }

                                                    }
                                                    // Entry recorded for later tags on this input.
                                                    buffPositions.Add(thisItemBPos);
                                                }


                                            }
                                        }
                                    }
                                }
                            }
                            // if we are an alarm tag
                            if (dc.itemType == "AlarmTagFlag" && dc.at != null)
                            {
                                // Alarm tags are keyed in coil form whatever their valueType:
                                // address 250 becomes 000250, key 250.
                                Tag thisItem = dc.at;
                                string sourceAdd = thisItem.sourceAddress;
                                if (sourceAdd.Length > 5)
                                {
                                    sourceAdd = "0" + sourceAdd.Remove(0, (sourceAdd.Length - 5));
                                }
                                else if (sourceAdd.Length == 5)
                                {
                                    sourceAdd = "0" + sourceAdd;
                                }
                                else if (sourceAdd.Length < 5)
                                {
                                    do
                                    {
                                        sourceAdd = "0" + sourceAdd;
                                    }
                                    while (sourceAdd.Length < 5);
                                    sourceAdd = "0" + sourceAdd; //adding 0 at the front
                                }
                                // A non-digit address makes Convert.ToUInt32 throw, and the outer
                                // catch ends the build with the failure message.
                                uint regKey = Convert.ToUInt32(sourceAdd);
                                List<View.DesignerCanvas.Connector> acconnectors = new List<View.DesignerCanvas.Connector>();
                                // The same four connection cases as for data tags follow, with
                                // every row and FSC entry going to the coil side.
                                thisCanvasMember.GetConnectors(dc, acconnectors);
                                foreach (View.DesignerCanvas.Connector c in acconnectors)
                                {
                                    foreach (View.DesignerCanvas.Connection cn in c.conVMod.ConnectionsLt)
                                    {
                                        // if its an input terminal
                                        if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot") //this is a DataTag
                                        {
                                            // Tracing back works just as it does for data tags.
                                            View.DesignerCanvas.Connection traceBackEnd = cn.connVMod.traceBackAdjoiner();
                                            // A traced source equal to this alarm tag sends
                                            // control to the input case below.
                                            if (traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI != dc)
                                            { 
                                                // A block output read by the alarm through
                                                // adjoiners.
                                                if (traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && traceBackEnd.connVMod.OutputBi != null)
                                                {
                                                    BlockVM includedBlockVM = (BlockVM)traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                                    View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)traceBackEnd.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                                                    string[] registers = new string[13];
                                                    // Field 9 is replaced by internalType below when
                                                    // that is set.
                                                    registers[9] = "BIT"; // alarm tags are always BOOL
                                                    registers[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                    registers[1] = thisItem.localRemote;
                                                    string uidString = "";
                                                    byte[] array = includedBlockVM.UniqueID.ToByteArray();
                                                    for (int i = 0; i < array.Length; i++)
                                                    {
                                                        uidString += array[i].ToString();
                                                        if (i < (array.Length - 1))
                                                        {
                                                            uidString = uidString + ":";
                                                        }
                                                    }
                                                    registers[2] = uidString;
                                                    int ith = traceBackEnd.connVMod.OutputBi.itemID;
                                                    registers[3] = ith.ToString();
                                                    registers[4] = thisItem.DisplayName;
                                                    // Field 5 starts as the current coilCounter and is
                                                    // replaced once the buffer position is settled.
                                                    registers[5] = coilCounter.ToString();
                                                    registers[6] = thisItem.valType;
                                                    registers[7] = thisItem.digitsafterDP;
                                                    registers[8] = thisItem.wordOrder.ToString();
                                                    if (thisItem.internalType != "" && thisItem.internalType != null)
                                                    {
                                                        registers[9] = thisItem.internalType;
                                                    }
                                                    registers[10] = thisItem.internalDecPt.ToString();
                                                    registers[11] = thisItem.tagReadDivisor.ToString();
                                                    registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                    // handling FSC system here as well since this block will be another FSC with it's own PLC_GROUP so the FSC GX work requires us to track every in and output to it and the
                                                    // output will be tracked on a block by block basis, not on a PLC_Group basis
                                                    string[] fscRegisters = new string[4];
                                                    fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                    fscRegisters[1] = thisItem.localRemote;
                                                    fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                    // Example: a block with 4 inputs and output 1 gives
                                                    // FSC index 4.
                                                    int outputNumber = traceBackEnd.connVMod.OutputBi.outputNumber + includedBlockVM.Inputs.Count - 1;
                                                    fscRegisters[3] = outputNumber.ToString();
                                                    // Alarm FSC rows always go to FSCmodbusCoils,
                                                    // without checking the item's valType.
                                                    if (!FSCmodbusCoils.ContainsKey(regKey))
                                                    {
                                                        FSCmodbusCoils.Add(regKey, fscRegisters);
                                                    }
                                                    traceBackEnd.connVMod.OutputBi.IsTagged = Convert.ToByte(1);

                                                    bool ModbusItemFound = false;

                                                    // The lookup writes a row only when the item's
                                                    // valType is BIT or Bit. Otherwise the pin is marked
                                                    // tagged but gets no coil row or position.
                                                    for (int i = 0; i < buffPositions.Count(); i++)
                                                    {
                                                        if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                        {
                                                            if (buffPositions[i].itemnum != ith)
                                                            {
                                                                break;
                                                            }

                                                            ModbusItemFound = true;
                                                            // In the found case a non-bit alarm item sets no
                                                            // TagBufferPosition.
                                                            if (dc.valType == "BIT" || dc.valType == "Bit")
                                                            {
                                                                if (!modbusCoils.ContainsKey(regKey))
                                                                {
                                                                    traceBackEnd.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                    registers[5] = buffPositions[i].buffPos.ToString();
                                                                    modbusCoils.Add(regKey, registers);
                                                                }
                                                                else
                                                                {
                                                                    traceBackEnd.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                                }
                                                            }
                                                            break;
                                                        }
                                                    }

                                                    // First match of this output for the alarm.
                                                    if (!ModbusItemFound)
                                                    {
                                                        uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                        thisItemBPos.uid = includedBlockVM.UniqueID;
                                                        thisItemBPos.itemnum = ith;
                                                        traceBackEnd.connVMod.OutputBi.IsTagged = Convert.ToByte(1);
                                                        //check if our item is already in the buffer positions list by checking UniqueID
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            registers[5] = coilCounter.ToString();
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                traceBackEnd.connVMod.OutputBi.TagBufferPosition = (ushort)coilCounter;
                                                                thisItemBPos.buffPos = (ushort)coilCounter;
                                                                coilCounter++;
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                traceBackEnd.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                                thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        // Appended in every case. When valType is not BIT or
                                                        // Bit, its buffPos stays at the default 0 and no
                                                        // coil row was written.
                                                        buffPositions.Add(thisItemBPos);
                                                    }

                                                }
                                            }
                                            else if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && cn.connVMod.InputBi != null)
                                            {// the tag itself feeds a block input through adjoiners
                                                // The alarm tag feeds a block input through
                                                // adjoiners. The row is built from the sink end of
                                                // cn.
                                                BlockVM includedBlockVM = (BlockVM)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                                View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                                                string[] registers = new string[13];
                                                registers[9] = "BIT";
                                                registers[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                registers[1] = thisItem.localRemote;
                                                string uidString = "";
                                                byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                for (int i = 0; i < array.Length; i++)
                                                {
                                                    uidString += array[i].ToString();
                                                    if (i < (array.Length - 1))
                                                    {
                                                        uidString = uidString + ":";
                                                    }
                                                }
                                                registers[2] = uidString;
                                                int ith = cn.connVMod.InputBi.itemID;
                                                registers[3] = ith.ToString();
                                                registers[4] = thisItem.DisplayName;
                                                // Field 5 holds the counter until the position is
                                                // settled.
                                                registers[5] = coilCounter.ToString();
                                                registers[6] = thisItem.valType;
                                                registers[7] = thisItem.digitsafterDP;
                                                registers[8] = thisItem.wordOrder.ToString();
                                                if (thisItem.internalType != "" && thisItem.internalType != null)
                                                {
                                                    registers[9] = thisItem.internalType;
                                                }
                                                registers[10] = thisItem.internalDecPt.ToString();
                                                registers[11] = thisItem.tagReadDivisor.ToString();
                                                registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                string[] fscRegisters = new string[4];
                                                fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                fscRegisters[1] = thisItem.localRemote;
                                                fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                // Input 1 becomes FSC index 0.
                                                int inputNumber = cn.connVMod.InputBi.inputNumber - 1;
                                                fscRegisters[3] = inputNumber.ToString();
                                                // The first alarm FSC row at a key is kept.
                                                if (!FSCmodbusCoils.ContainsKey(regKey))
                                                {
                                                    FSCmodbusCoils.Add(regKey, fscRegisters);
                                                }
                                                cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);

                                                // Memory lookup for the alarm-to-input case.
                                                bool ModbusItemFound = false;

                                                for (int i = 0; i < buffPositions.Count(); i++)
                                                {
                                                    if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                    {
                                                        if (buffPositions[i].itemnum != ith)
                                                        {
                                                            break;
                                                        }

                                                        ModbusItemFound = true;
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                registers[5] = buffPositions[i].buffPos.ToString();
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }

                                                // First match of this input for the alarm.
                                                if (!ModbusItemFound)
                                                {
                                                    uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                    thisItemBPos.uid = includedBlockVM.UniqueID;
                                                    thisItemBPos.itemnum = ith;
                                                    cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        registers[5] = coilCounter.ToString();
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = (ushort)coilCounter;
                                                            thisItemBPos.buffPos = (ushort)coilCounter;
                                                            coilCounter++;
                                                            modbusCoils.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }
                                                    }
                                                    // Appended even for a non-bit alarm item, with the
                                                    // default position 0.
                                                    buffPositions.Add(thisItemBPos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A block output wired straight to the alarm tag.
                                            if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != dc && cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && cn.connVMod.OutputBi != null)
                                            {
                                                BlockVM includedBlockVM = (BlockVM)cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                                View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                                                string[] registers = new string[13];
                                                registers[9] = "BIT";
                                                registers[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                registers[1] = thisItem.localRemote;
                                                string uidString = "";
                                                byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                for (int i = 0; i < array.Length; i++)
                                                {
                                                    uidString += array[i].ToString();
                                                    if (i < (array.Length - 1))
                                                    {
                                                        uidString = uidString + ":";
                                                    }
                                                }
                                                registers[2] = uidString;
                                                int ith = cn.connVMod.OutputBi.itemID;
                                                registers[3] = ith.ToString();
                                                registers[4] = thisItem.DisplayName;
                                                // Field 5 is provisional until the memory lookup
                                                // below.
                                                registers[5] = coilCounter.ToString();
                                                registers[6] = thisItem.valType;
                                                registers[7] = thisItem.digitsafterDP;
                                                registers[8] = thisItem.wordOrder.ToString();
                                                if (thisItem.internalType != "" && thisItem.internalType != null)
                                                {
                                                    registers[9] = thisItem.internalType;
                                                }
                                                registers[10] = thisItem.internalDecPt.ToString();
                                                registers[11] = thisItem.tagReadDivisor.ToString();
                                                registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                string[] fscRegisters = new string[4];
                                                fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                fscRegisters[1] = thisItem.localRemote;
                                                fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                // Example: 3 inputs and output 2 give index 4.
                                                int outputNumber = cn.connVMod.OutputBi.outputNumber + includedBlockVM.Inputs.Count - 1;
                                                fscRegisters[3] = outputNumber.ToString();
                                                // The first FSC coil row at a key wins.
                                                if (!FSCmodbusCoils.ContainsKey(regKey))
                                                {
                                                    FSCmodbusCoils.Add(regKey, fscRegisters);
                                                }
                                                cn.connVMod.OutputBi.IsTagged = Convert.ToByte(1);

                                                // Memory lookup for the direct output feeding the
                                                // alarm.
                                                bool ModbusItemFound = false;

                                                for (int i = 0; i < buffPositions.Count(); i++)
                                                {
                                                    if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                    {
                                                        if (buffPositions[i].itemnum != ith)
                                                        {
                                                            break;
                                                        }

                                                        ModbusItemFound = true;
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.OutputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                registers[5] = buffPositions[i].buffPos.ToString();
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }

                                                // First match of this output: new key takes
                                                // coilCounter, existing key lends its field 5.
                                                if (!ModbusItemFound)
                                                {
                                                    uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                    thisItemBPos.uid = includedBlockVM.UniqueID;
                                                    thisItemBPos.itemnum = ith;
                                                    cn.connVMod.OutputBi.IsTagged = Convert.ToByte(1);
                                                    //check if our item is already in the buffer positions list by checking UniqueID
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        registers[5] = coilCounter.ToString();
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.OutputBi.TagBufferPosition = (ushort)coilCounter;
                                                            thisItemBPos.buffPos = (ushort)coilCounter;
                                                            coilCounter++;
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                                modbusCoils.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.OutputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }
                                                    }
                                                    // Stored for later tags on this output.
                                                    buffPositions.Add(thisItemBPos);
                                                }

                                            }
                                            else if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == dc && cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block" && cn.connVMod.InputBi != null)
                                            {
                                                // The alarm tag wired straight to a block input.
                                                BlockVM includedBlockVM = (BlockVM)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content;
                                                View.DesignerCanvas.DesignerCanvas connectedParentCanvas = (View.DesignerCanvas.DesignerCanvas)cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                                                string[] registers = new string[13];
                                                registers[9] = "BIT";
                                                registers[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                registers[1] = thisItem.localRemote;
                                                string uidString = "";
                                                byte[] array = includedBlockVM.UniqueID.ToByteArray();

                                                for (int i = 0; i < array.Length; i++)
                                                {
                                                    uidString += array[i].ToString();
                                                    if (i < (array.Length - 1))
                                                    {
                                                        uidString = uidString + ":";
                                                    }
                                                }
                                                registers[2] = uidString;
                                                int ith = cn.connVMod.InputBi.itemID;
                                                registers[3] = ith.ToString();
                                                registers[4] = thisItem.DisplayName;
                                                registers[5] = coilCounter.ToString();
                                                registers[6] = thisItem.valType;
                                                registers[7] = thisItem.digitsafterDP;
                                                registers[8] = thisItem.wordOrder.ToString();
                                                if (thisItem.internalType != "" && thisItem.internalType != null)
                                                {
                                                    registers[9] = thisItem.internalType;
                                                }
                                                registers[10] = thisItem.internalDecPt.ToString();
                                                registers[11] = thisItem.tagReadDivisor.ToString();
                                                registers[12] = thisItem.tagWriteMultiplier.ToString();
                                                string[] fscRegisters = new string[4];
                                                fscRegisters[0] = connectedParentCanvas.canVMod.Node.ToString();
                                                fscRegisters[1] = thisItem.localRemote;
                                                fscRegisters[2] = includedBlockVM.blockNumber.ToString();
                                                // The input index is inputNumber - 1.
                                                int outputNumber = cn.connVMod.InputBi.inputNumber - 1;
                                                fscRegisters[3] = outputNumber.ToString();
                                                if (!FSCmodbusCoils.ContainsKey(regKey))
                                                {
                                                    FSCmodbusCoils.Add(regKey, fscRegisters);
                                                }
                                                cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);

                                                // Memory lookup for the direct alarm-to-input case.
                                                bool ModbusItemFound = false;

                                                for (int i = 0; i < buffPositions.Count(); i++)
                                                {
                                                    if (buffPositions[i].uid == includedBlockVM.UniqueID)
                                                    {
                                                        if (buffPositions[i].itemnum != ith)
                                                        {
                                                            break;
                                                        }

                                                        ModbusItemFound = true;
                                                        if (dc.valType == "BIT" || dc.valType == "Bit")
                                                        {
                                                            if (!modbusCoils.ContainsKey(regKey))
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = buffPositions[i].buffPos;
                                                                registers[5] = buffPositions[i].buffPos.ToString();
                                                                modbusCoils.Add(regKey, registers);
                                                            }
                                                            else
                                                            {
                                                                cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }

                                                // First match of this input for the alarm.
                                                if (!ModbusItemFound)
                                                {
                                                    uidItemBuffPos thisItemBPos = new uidItemBuffPos();
                                                    thisItemBPos.uid = includedBlockVM.UniqueID;
                                                    thisItemBPos.itemnum = ith;
                                                    cn.connVMod.InputBi.IsTagged = Convert.ToByte(1);
                                                    //check if our item is already in the buffer positions list by checking UniqueID
                                                    if (dc.valType == "BIT" || dc.valType == "Bit")
                                                    {
                                                        registers[5] = coilCounter.ToString();
                                                        if (!modbusCoils.ContainsKey(regKey))
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = (ushort)coilCounter;
                                                            thisItemBPos.buffPos = (ushort)coilCounter;
                                                            coilCounter++;
                                                            modbusCoils.Add(regKey, registers);
                                                        }
                                                        else
                                                        {
                                                            cn.connVMod.InputBi.TagBufferPosition = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                            thisItemBPos.buffPos = Convert.ToUInt16(modbusCoils[regKey][5]);
                                                        }
                                                    }
                                                    // Appended with position 0 when the item's valType
                                                    // is not BIT or Bit.
                                                    buffPositions.Add(thisItemBPos);
                                                }
                                            }


                                        }
                                    }
                                }
                            }
                        }
                    }

                    //quick and dirty crc check for the given lists
                    string checksumText = "";
                    // Register rows come first, then coil rows. Each key is written in decimal,
                    // followed by every field of its row, in the dictionaries' enumeration order.
                    // Example: key 400012 with a row whose first fields are 1 and 0 adds 40001210
                    // and so on.
                    foreach (uint d in modbusRegisters.Keys)
                    {
                        checksumText += d.ToString();
                        // Register fields are read without a null check, so a null field throws
                        // and the catch returns 0.
                        for (uint j = 0; j < modbusRegisters[d].Length; j++)
                        checksumText += modbusRegisters[d][j].ToString();
                    }
                    // Coil rows are added after all register rows.
                    foreach (uint d in modbusCoils.Keys)
                    {
                        checksumText += d.ToString();
                        // Null coil fields are skipped and add nothing to the text.
                        for (uint j = 0; j < modbusCoils[d].Length; j++)
                            if(modbusCoils.ContainsKey(d) && modbusCoils[d][j] != null)
                                checksumText += modbusCoils[d][j].ToString();
                    }
                    // ASCII encoding turns every non-ASCII character into '?', so two names that
                    // differ only in such characters give the same bytes. The result is
                    // CRC16.CRCrev16 of those bytes.
                    return  CRC16.CRCrev16(System.Text.Encoding.ASCII.GetBytes(checksumText));
                }
                // Reached only when there are no canvases.
                return 0;
            }
            catch (Exception)
            {

                // The same generic message is shown for every failure, and the exception itself is
                // not shown.
                MessageBox.Show("Failed to build Modbus list","", MessageBoxButton.OK);
                return 0;
            }
        }
    }
}
