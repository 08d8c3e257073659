/*
 * Converts a legacy PCC3 configuration read by AccessDBReader into a list of PCC4 BlockVM objects,
 * collecting conversion problems in a PCC4ErrorChecker, and separately turns a Tag into a DataTag
 * XML element. The conversion runs as a fixed series of passes over one list. It creates a block
 * per matching definition, wires visible non-retentive inputs to off-page sources, and copies
 * legacy parameter values into retentive inputs. It then marks inputs and outputs for tag creation
 * from PLINK targets, quick messages, compare-and-set blocks and legacy output numbers. Later
 * passes depend on blockNumber and on AutoConvertInputOffpageSourceReplacedBlockNumber set by
 * earlier ones, so their order matters.
 */
using DraveZa_Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using VelvaVio.ViewModel;
using System.Windows;
using System.IO;
using System.Xml.Linq;
using System.ComponentModel;

namespace VelvaVio
{
    public partial class PCCIV_NodeManager
    {
        /// <summary>
        /// Returns the converted blocks. PLINK_IA_Enabled comes out as 1 only when a function-124
        /// block lists its own number in parameter 1, 3 or 5, and 0 otherwise. newCheck collects
        /// each unresolved source, parameter or target as an error message, and the conversion
        /// carries on. Legacy input sources and quick-message cells go through int.Parse or
        /// Convert.ToInt32, so non-numeric text there throws out of this method instead of being
        /// recorded.
        /// </summary>
        List<BlockVM> ConvertPCC3BlocksToPCC4Blocks(AccessDBReader newDB, out int PLINK_IA_Enabled, out PCC4ErrorChecker newCheck)
        {
            List<BlockVM> convertedBlocks = new List<BlockVM>();
            // Creation counter stored on each new block as addNum, starting at 1; it advances once
            // per created BlockVM, so a legacy block that matches two definitions uses two
            // numbers.
            int addNum = 1;
            PLINK_IA_Enabled = 0;
            newCheck = new PCC4ErrorChecker();
            //add the ordinary blocks first.
            foreach (PCC3_Block block in newDB.ImportedConfig)
            {
                // Function-127 blocks get no BlockVM. An input wired from one therefore finds no
                // converted block, falls into the reroute branch of the input pass and is reported
                // there as an unfound source.
                if (block.FuncNum == 127) { continue; }
                // Every definition in LoadedDef is compared, not just the first hit, so each
                // matching definition yields its own BlockVM for the same legacy block.
                foreach (Block DB_Block in LoadedDef.GetAllBlocks())
                {

                    // Legacy function 124 also matches the function-123 definition. The legacy
                    // function-124 entry is still read later from newDB.ImportedConfig for its
                    // PLINK target list.
                    if (DB_Block.FunctionNumber == block.FuncNum || 
                        (block.FuncNum == 124 && DB_Block.FunctionNumber == 123))//Ended up needing to upgrade TTLI type comms blocks. 
                    {//if this is a valid PCC4 block
                        BlockVM blo = new BlockVM(DB_Block.Copy());
                        blo.UniqueID = block.UniqueID;
                        // blockNumber keeps the legacy block number, and every later pass joins
                        // converted blocks to legacy sources, parameters, PLINK targets and quick
                        // messages through this number.
                        blo.blockNumber = (int)block.BlockNum;//convert the block id from legacy
                        blo.addNum = addNum;
                        // The same border and 64 by 84 size are applied to every converted block,
                        // whatever its type.
                        blo.BorderThickness = new System.Windows.Thickness(2, 2, 2, 2);
                        blo.Width = 64;
                        blo.Height = 84;
                        addNum++;
                        convertedBlocks.Add(blo);
                    }
                }
            }

            //once we have them all, now we can fix their input issues.
            bool foundSource = false;
            // Second pass: it runs only after all blocks exist, because a source lookup must be
            // able to find any converted block, including ones that come later in list order.
            foreach (BlockVM block in convertedBlocks)
            {
                //choose block 

                //foreach thing in block.valueproperties.blocks....if it's a block and not a hidden thing....
                foreach (BlockItem item in block.Inputs)
                {
                    // The four off-page fields are cleared on every input, hidden and retentive
                    // ones included, so only inputs that reach a successful branch below end up
                    // with AutoConvertCreateInputOffpage true.
                    // AutoConvertInputOffpageSourceReplacedBlockNumber is not reset here.
                    item.AutoConvertCreateInputOffpage = false;
                    item.AutoConvertInputOffpageSourceBlockName = "";
                    item.AutoConvertInputOffpageSourceBlockNumber = 0;
                    item.AutoConvertInputOffpageSourceBlockOutputName = "";
                    // Only visible, non-retentive inputs are wired; retentive inputs hold
                    // parameter values and are filled in by the parameter pass.
                    if (item.Hidden == false && item.Retentive == false)//hidden
                    {
                        //NEW BETTER BACK DSOURCE finder
                        foundSource = false;

                        // Scans the whole legacy config for the entry with this block's number and
                        // an input whose inputNum equals LegacyInputID. foundSource records
                        // whether such an input exists at all, separately from whether its source
                        // can be resolved.
                        foreach (PCC3_Block configBlock in newDB.ImportedConfig)
                        {
                            if (configBlock.BlockNum == block.blockNumber)//find the corresponding block
                            {
                                foreach (PCC3_Input blockInput in configBlock.InputList)//there will be only one
                                {
                                    if (blockInput.inputNum == item.LegacyInputID)//find the corresponding input
                                    {
                                        //start by finding what source is orginally from. 
                                        foundSource = true;
                                        //get the output block
                                        //first we need the block number.  Then we need the block name.  then we need the output shortName.
                                        int sourceNum = Convert.ToInt32(blockInput.source);
                                        // The loop below takes the DisplayName of the converted
                                        // block whose number equals sourceNum and strips
                                        // parentheses and slashes, so "PID (A/B)" becomes "PID
                                        // AB". If several converted blocks share that number, the
                                        // last one wins.
                                        string sourceName = "";
                                        bool checkForIt = false;
                                        foreach (BlockVM bm in convertedBlocks)
                                        {
                                            if (bm.blockNumber == sourceNum)
                                            {
                                                checkForIt = true;
                                                sourceName = bm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                            }
                                        }

                                        if (checkForIt)
                                        {
                                            // Direct case: the source block survived conversion.
                                            // Source numbers 0 and 2 leave the input unconnected,
                                            // and any other number links the input off-page to
                                            // that block's "OUT" output.
                                            switch (sourceNum)
                                            {
                                                case 0:
                                                    //simulate
                                                    break;
                                                case 2:
                                                    //Off(L) 
                                                    break;
                                                default:
                                                    item.AutoConvertCreateInputOffpage = true;
                                                    item.AutoConvertInputOffpageSourceBlockName = sourceName;
                                                    item.AutoConvertInputOffpageSourceBlockNumber = sourceNum;
                                                    item.AutoConvertInputOffpageSourceBlockOutputName = "OUT";
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Reroute case: the source number has no converted
                                            // block. If the legacy block with that number is one
                                            // of the mode-selecting functions below, the input is
                                            // linked instead to the block feeding that legacy
                                            // block's input 1, using the output named after its
                                            // mode.
                                            bool foundbl = false;
                                            string outputName = "";
                                            int rBlockNum = 0;
                                            int origNum = 0;
                                            bool didfind = false;
                                            foreach (PCC3_Block pBlock in newDB.ImportedConfig)
                                            {
                                                if (pBlock.BlockNum == sourceNum)
                                                {
                                                    // Function 95 maps to SM, 84 to TCODE and 100 to
                                                    // TTRIP, while 4 and 94 choose the output from the
                                                    // value of their parameter 1. Any other function
                                                    // leaves foundbl false and ends in the "Can't find
                                                    // source" error.
                                                    switch (pBlock.FuncNum)
                                                    {
                                                        case 95:
                                                            foundbl = true;
                                                            outputName = "SM";
                                                            break;
                                                        // Parameter 1 values 1 to 5 select FGT, TEMP, OHMS,
                                                        // HRS or DIAG; 0 or anything above 5 clears foundbl.
                                                        // If the block has no parameter 1, foundbl stays
                                                        // true with an empty outputName, which then only
                                                        // matches an output whose shortName is empty.
                                                        case 4:
                                                            foundbl = true;
                                                            foreach (PCC3_Param pParam in pBlock.ParamList)
                                                            {
                                                                if (pParam.paramNum == 1)
                                                                {
                                                                    switch (pParam.Value)
                                                                    {
                                                                        case 0:
                                                                            foundbl = false; //temp,ohms,diag or float glass type select needs to input source 
                                                                            break;
                                                                        case 1:
                                                                            outputName = "FGT";
                                                                            break;
                                                                        case 2:
                                                                            outputName = "TEMP";
                                                                            break;
                                                                        case 3:
                                                                            outputName = "OHMS";
                                                                            break;
                                                                        case 4:
                                                                            outputName = "HRS";
                                                                            break;
                                                                        case 5:
                                                                            outputName = "DIAG";
                                                                            break;
                                                                        default:
                                                                            foundbl = false;//temp,ohms,diag or float glass type select needs to input source 
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        // Same scheme for function 94: parameter 1 values 1
                                                        // to 6 select NORM, CAL, PASS, FAIL, LOGAS or HIGAS,
                                                        // and 0 or any other value clears foundbl.
                                                        case 94:
                                                            foundbl = true;
                                                            foreach (PCC3_Param pParam in pBlock.ParamList)
                                                            {
                                                                if (pParam.paramNum == 1)
                                                                {
                                                                    switch (pParam.Value)
                                                                    {
                                                                        case 0:
                                                                            foundbl = false; //opts mode doesn't really matter that much - it changes between monitor and control.  
                                                                            break;
                                                                        case 1:
                                                                            outputName = "NORM";
                                                                            break;
                                                                        case 2:
                                                                            outputName = "CAL";
                                                                            break;
                                                                        case 3:
                                                                            outputName = "PASS";
                                                                            break;
                                                                        case 4:
                                                                            outputName = "FAIL";
                                                                            break;
                                                                        case 5:
                                                                            outputName = "LOGAS";
                                                                            break;
                                                                        case 6:
                                                                            outputName = "HIGAS";
                                                                            break;
                                                                        default:
                                                                            foundbl = false;//opts mode doesn't really matter that much - it changes between monitor and control.  
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        case 84:
                                                            foundbl = true;
                                                            outputName = "TCODE";
                                                            break;
                                                        case 100:
                                                            foundbl = true;
                                                            outputName = "TTRIP";
                                                            break;
                                                    }

                                                    // Records where the rerouting block's input 1 comes
                                                    // from (rBlockNum) and the rerouting block's own
                                                    // number (origNum). origNum later becomes the tag
                                                    // address of the output chosen for it.
                                                    if (foundbl)
                                                    {
                                                        foreach (PCC3_Input pInput in pBlock.InputList)
                                                        {
                                                            if (pInput.inputNum == 1)
                                                            {
                                                                // int.Parse throws on a non-numeric source, which
                                                                // stops the whole conversion instead of adding an
                                                                // error.
                                                                rBlockNum = int.Parse(pInput.source);
                                                                origNum = (int)pBlock.BlockNum;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // An rBlockNum of 0 means input 1 was missing or wired
                                            // to block 0; either way the reroute is reported by
                                            // the error below.
                                            if (foundbl && rBlockNum != 0)
                                            {
                                                //have to go looking for the id after converting. 

                                                //don't know why I have to redo this, ids have been changed.
                                                foreach (BlockVM cblock in convertedBlocks)
                                                {
                                                    // Example: the input reads legacy block 57, a
                                                    // function-4 block whose parameter 1 is 2 and whose
                                                    // input 1 comes from block 12. outputName is then
                                                    // "TEMP", rBlockNum 12 and origNum 57, and if
                                                    // converted block 12 has a TEMP output the input is
                                                    // linked off-page to it.
                                                    if (cblock.blockNumber == rBlockNum)
                                                    {
                                                        //it outputs it does it have the one I need ? 
                                                        foreach (BlockItem outp in cblock.Outputs)
                                                        {
                                                            if (outp.shortName == outputName)
                                                            {
                                                                didfind = true;
                                                                item.AutoConvertCreateInputOffpage = true;
                                                                item.AutoConvertInputOffpageSourceBlockName = cblock.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                                                item.AutoConvertInputOffpageSourceBlockNumber = cblock.blockNumber;
                                                                item.AutoConvertInputOffpageSourceBlockOutputName = outp.shortName;
                                                                // The replaced number is written onto both the input
                                                                // and the chosen output. The output pass at the end
                                                                // uses it as that output's tag address, so in the
                                                                // example TEMP of block 12 is tagged with 57.
                                                                item.AutoConvertInputOffpageSourceReplacedBlockNumber = origNum;//replaced block number, so the targets can be replaced later.  
                                                                outp.AutoConvertInputOffpageSourceReplacedBlockNumber = origNum;
                                                            }
                                                        }
                                                    }
                                                }

                                                // Both error paths leave the input without an
                                                // off-page link, and conversion continues with the
                                                // next input.
                                                if (!didfind)
                                                {
                                                    newCheck.AddError("", "Can't find rerouted source, the item shortnamed: " + outputName + "does not exist in the converted pcc4 blocks outputs.");
                                                }

                                            }
                                            else
                                            {
                                                newCheck.AddError("", "Can't find source, Reroute was not flagged or no new source block number could be found.");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Reported only when the legacy block has no input with this
                        // LegacyInputID; sources that exist but could not be resolved were
                        // reported above.
                        if (foundSource == false)
                        {
                            newCheck.AddError("", "Can't find block " + block.Name + " input: " + item.Name + "in the pcc3 config.");
                        }
                    }
                }
            }

            // Third pass: copies legacy parameter values into visible retentive inputs. gotValue
            // carries over between inputs but is read only when foundParam was set for the current
            // one.
            bool foundParam = false;
            int gotValue = 0;
            //Then take care of the params
            foreach (BlockVM vb in convertedBlocks)
            {
                //choose block

                //foreach thing in block.valueproperties.blocks....if it's a block and not a hidden thing....
                foreach (BlockItem item in vb.Inputs)
                {
                    //foreach retentives
                    if (item.Hidden == false && item.Retentive == true)
                    {
                        foundParam = false;

                        //need to match functionnum, don't just use blocknum (ugh) blocknum's have been updated. 
                        foreach (PCC3_Block configBlock in newDB.ImportedConfig)
                        {
                            // Both the legacy block number and the function number must match. The
                            // last parameter with a matching number wins, and its integer value is
                            // stored as a string, so 250 becomes "250".
                            if (configBlock.BlockNum == vb.blockNumber && configBlock.FuncNum == vb.FunctionNum)
                            {
                                foreach (PCC3_Param param in configBlock.ParamList)
                                {
                                    if (param.paramNum == item.LegacyParamID)
                                    {
                                        foundParam = true;
                                        gotValue = param.Value;
                                    }
                                }
                            }
                        }

                        if (foundParam)
                        {
                            item.Value = gotValue.ToString();
                        }
                        else
                        {
                            // Missing parameters on blocks displayed as COMM are not reported; for
                            // others an error is added and the input keeps its default value.
                            if (vb.DisplayName != "COMM")//passwords can be empty.  
                            {
                                newCheck.AddError("", "Can't find parameter. PCC3 config is missing the expected parameter : " + item.Name + " in block : " + vb.Name);
                            }
                        }
                    }
                }
            }

            // Fourth pass: PLINK targets are read from function-124 entries in the legacy config,
            // not from the converted list.
            foreach (PCC3_Block configBlock in newDB.ImportedConfig)//only use the imported pcc3 config for accurate validation - none of this will extebd beyond the pcc3 config.
            {
                if (configBlock.FuncNum == 124)
                {
                    //check if there are 30 plink targets in the config, or only 3.  ()

                    //different versions, may or may not have Data port setup information in the accessmanager.  Some targets will be empty and not used, and this needs to not throw errors
                    //when imported.
                    int startLoc = 0;
                    foreach (PCC3_Param pParam in configBlock.ParamList)
                    {
                        // When parameter 1, 3 or 5 holds this block's own number, the first three
                        // target pairs are skipped and PLINK_IA_Enabled is set; several such
                        // matches have the same effect as one.
                        if (pParam.paramNum == 1 || pParam.paramNum == 3 || pParam.paramNum == 5)//If data port setups exist, and pclink is enabled, presuming the data port comes online the plinks need to not start at the beginning.  
                        {
                            if (pParam.Value == configBlock.BlockNum)
                            {
                                startLoc = 6;//start looking for pclink targets at the 6th position in the param list.
                                PLINK_IA_Enabled = 1;
                            }
                        }
                    }

                    // Positions 0 to 59 hold 30 pairs of block number and parameter number, read
                    // by list position rather than paramNum, so ParamList needs at least 60
                    // entries or the indexing throws. Pair k at i = 2k gets address 1001 + k: i=0
                    // gives 1001, i=6 gives 1004, i=58 gives 1030.
                    for (int i = startLoc; i < 60; i = i + 2)
                    {
                        bool foundBlock = false;
                        //which means finding the block in the config, and getting the input that was going to get the result of the pclink target, then
                        //connect the pcc4 tag to it.
                        int lbl = configBlock.ParamList[i].Value;
                        int ins = configBlock.ParamList[i + 1].Value;

                        foreach (BlockVM block in convertedBlocks)
                        {
                            if (block.blockNumber == lbl)
                            {
                                foreach (BlockItem item in block.Inputs)
                                {
                                    if (item.Hidden == false && item.Retentive == true)
                                    {
                                        // Every converted block and visible retentive input that
                                        // matches the pair is tagged with the same address.
                                        if (item.LegacyParamID == ins)//which is just like the tcp conversions.  
                                        {
                                            foundBlock = true;
                                            item.AutoConvertCreateTag = true;
                                            item.AutoConvertTagAddress = 1001 + (i / 2); //to handle the missing links.
                                        }
                                    }
                                }
                            }
                        }

                        // Pairs naming block 3 or lower count as empty slots and are skipped
                        // without an error. For the rest, the messages separate a legacy parameter
                        // that exists but has no converted input from a pair that names no
                        // existing parameter. The address is printed with a leading 4, so i=6
                        // prints 41004.
                        if (!foundBlock && lbl > 3)//if it wasn't found...
                        {
                            foreach (PCC3_Block pblock in newDB.ImportedConfig)
                            {
                                if (pblock.BlockNum == lbl)
                                {
                                    foreach (PCC3_Param pParam in pblock.ParamList)
                                    {
                                        if (pParam.paramNum == ins)
                                        {
                                            newCheck.AddError("", "Missing PLINK Target!Block: " + lbl + "(" + pblock.Fname + ") Param: " + ins + " Address: 4" + (1001 + (i / 2)) + "\nTarget removed during conversion due to not having an appropriate PCC-IV equivalent.");
                                            foundBlock = true;
                                        }
                                    }
                                }
                            }
                            if (!foundBlock)
                            {
                                newCheck.AddError("", "Missing PLINK Target!Block: " + lbl + " Param: " + ins + " Address: 4" + (1001 + (i / 2)) + "\nThis plink was invalid in the pcc3 config, and has therefore been removed during conversion.  Modbus communication exceptions can occur \nif other devices on the network are writing to this address. To alleviate this, either correct the tag list on the other devices, or create a tag with the address and connect it to an acon block.");
                            }
                        }
                    }
                }
            }

            // Fifth pass: each quick-message row names a legacy block in column 2 and a parameter
            // in column 3. int.Parse throws on a non-numeric cell in columns 0, 2 or 3.
            int quickMessageTagCount = 0;
            foreach (System.Data.DataRow row in newDB.ImportedPCC3ConfigQuickMessages.Rows)
            {
                int id = int.Parse(row.ItemArray[0].ToString());
                string var = row.ItemArray[1].ToString();
                int whatBlock = int.Parse(row.ItemArray[2].ToString());
                int whatParam = int.Parse(row.ItemArray[3].ToString());
                foreach (BlockVM block in convertedBlocks)
                {
                    if (block.blockNumber == whatBlock)
                    {
                        foreach (BlockItem item in block.Inputs)
                        {
                            if (item.Hidden == false && item.Retentive == true)
                            {
                                // An input the PLINK pass already tagged keeps its address. quickMessageTagCount
                                // only advances when a tag is created, so addresses run 1300,
                                // 1301, 1302… with no gaps, and the third tagged input gets 1302.
                                if (item.LegacyParamID == whatParam && item.AutoConvertCreateTag == false)//don't stepon SET/MON pair
                                {
                                    item.AutoConvertCreateTag = true;
                                    item.AutoConvertTagAddress = 1300 + quickMessageTagCount;
                                    quickMessageTagCount++;
                                }
                            }
                        }
                    }
                }
            }

            //last iteration...
            int setcount = 0;
            //this will help corret the 'native' acon link output idfrom the acon file:
            foreach (BlockVM block in convertedBlocks)
            {
                // Sixth pass: blocks with function number 41 or 42 are counted in list order, and
                // only the first ten get tag addresses; the eleventh and later are left unchanged.
                if (block.FunctionNum == 42 || block.FunctionNum == 41)
                {
                    setcount++;
                    if (setcount <= 10)
                    {
                        //take the output and make a tag, set the address according to 
                        foreach (BlockItem item in block.Inputs)
                        {
                            // Each of these blocks owns a 24-address window starting at 1041 +
                            // (setcount - 1) * 24, so the first uses 1041 to 1064 and the second
                            // starts at 1065. Parameters 1 and 24 take offsets 0 and 23. These
                            // inputs are not filtered by Hidden or Retentive, and any address set
                            // by the PLINK or quick-message passes is replaced.
                            if (item.LegacyParamID == 1 || item.LegacyParamID == 24)
                            {
                                item.AutoConvertCreateTag = true;
                                item.AutoConvertTagAddress = 1041 + ((setcount - 1) * 24) + (item.LegacyParamID - 1); //default for compare and set block.
                            }
                            else if (item.LegacyParamID > 1 && item.LegacyParamID < 24)//any param that is not related to the numeric comparison
                            {//(24 is param for toggling on and off which functions like a status word output) 
                                // With integer division, even parameters 2 to 22 map to offsets 1
                                // to 11 and odd parameters 3 to 23 to offsets 12 to 22. For the
                                // first block, param 2 gives dig 0 and 1042, param 22 gives dig 10
                                // and 1052, param 3 gives 3/2 - 1 + 11 = 11 and 1053, and param 23
                                // gives 21 and 1063.
                                int dig;
                                if (item.LegacyParamID % 2 == 0)
                                {
                                    dig = item.LegacyParamID / 2 - 1;
                                }
                                else
                                {
                                    dig = item.LegacyParamID / 2 - 1;
                                    dig += 11;
                                }
                                item.AutoConvertCreateTag = true;
                                item.AutoConvertTagAddress = 1041 + ((setcount - 1) * 24) + 1 + dig; //default for compare and set block.
                            }
                        }
                    }
                }
            }


            // Last pass: tags outputs with the legacy block number whose value they now carry, so
            // each such output is addressable by the number it had in the PCC3 config.
            foreach (BlockVM block in convertedBlocks)
            {//this was the big shortfall of the last release system - was not correcting the originating outputs from the legacy file which make targets from TCP correct.
                foreach (BlockItem item in block.Outputs)
                {
                    bool foundOutput = false;
                    //need the block number 
                    int _sourceBlockNum = 0;
                    // An output displayed as "Output" takes its own block's number; a block number
                    // of 0 or below gives no tag.
                    if (item.DisplayName == "Output")
                    {
                        if (block.blockNumber > 0)
                        {
                            foundOutput = true;
                            _sourceBlockNum = block.blockNumber;
                        }
                    }
                    else if (item.AutoConvertInputOffpageSourceReplacedBlockNumber != 0)//magically set earlier...
                    {
                        // Set in the input pass when an input was rerouted through this output,
                        // and holding the number of the legacy rerouting block.
                        foundOutput = true;
                        _sourceBlockNum = item.AutoConvertInputOffpageSourceReplacedBlockNumber;
                    }
                    else
                    {
                        //check if a rerouting block takes its input from this block.
                        //if so take the output matching that block's mode, and use the rerouting block's number.
                        foreach (PCC3_Block _blk in newDB.ImportedConfig)
                        {
                            // Otherwise searches the legacy config for a rerouting block (function
                            // 95, 4, 94, 84 or 100) whose input 1 reads this block. The output is
                            // tagged only if its shortName matches that block's mode, using the
                            // same name table as the input pass, and once it matches, later config
                            // blocks are skipped.
                            if (foundOutput == false)
                            {
                                if (_blk.FuncNum == 95 || _blk.FuncNum == 4 || _blk.FuncNum == 94 || _blk.FuncNum == 84 || _blk.FuncNum == 100)
                                {
                                    foreach (PCC3_Input _input in _blk.InputList)
                                    {
                                        if (_input.inputNum == 1)
                                        {
                                            int inputSource = int.Parse(_input.source);
                                            if (inputSource == block.blockNumber)
                                            {
                                                // _sourceBlockNum changes for every rerouting block
                                                // reading this one, but it is used only when
                                                // foundOutput becomes true, and then it holds the
                                                // number of the block that produced the match.
                                                _sourceBlockNum = (int)_blk.BlockNum;
                                                switch (_blk.FuncNum)
                                                {
                                                    case 95://_sm
                                                        if (item.shortName == "SM")
                                                        {
                                                            foundOutput = true;
                                                        }
                                                        break;
                                                    // Example: converted block 12 has TEMP and OHMS
                                                    // outputs, and legacy block 57 (function 4,
                                                    // parameter 1 = 3) reads block 12, so only OHMS is
                                                    // tagged, with address 57. Parameter 1 value 0
                                                    // matches no output.
                                                    case 4://sensor
                                                        foreach (PCC3_Param param in _blk.ParamList)
                                                        {
                                                            if (param.paramNum == 1)
                                                            {
                                                                switch (param.Value)
                                                                {
                                                                    case 0:
                                                                        //simulate
                                                                        break;
                                                                    case 1:
                                                                        if (item.shortName == "FGT")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 2:
                                                                        if (item.shortName == "TEMP")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 3:
                                                                        if (item.shortName == "OHMS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 4:
                                                                        if (item.shortName == "HRS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 5:
                                                                        if (item.shortName == "DIAG")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case 94://_opts
                                                        foreach (PCC3_Param param in _blk.ParamList)
                                                        {
                                                            if (param.paramNum == 1)
                                                            {
                                                                switch (param.Value)
                                                                {
                                                                    case 0:
                                                                        //simulate
                                                                        break;
                                                                    case 1:
                                                                        if (item.shortName == "NORM")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 2:
                                                                        if (item.shortName == "CAL")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 3:
                                                                        if (item.shortName == "PASS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 4:
                                                                        if (item.shortName == "FAIL")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 5:
                                                                        if (item.shortName == "LOGAS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 6:
                                                                        if (item.shortName == "HIGAS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case 84://YTIMER
                                                        if (item.shortName == "TCODE")
                                                        {
                                                            foundOutput = true;
                                                        }
                                                        break;
                                                    case 100://YWIN
                                                        if (item.shortName == "TTRIP")//TTRIP rather than TOUTPUT for some reason
                                                        {
                                                            foundOutput = true;
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Outputs that fit none of the three cases stay untagged.
                    if (foundOutput == true)
                    {
                        //we need to take this output and make it tag enabled.
                        item.AutoConvertCreateTag = true;
                        item.AutoConvertTagAddress = _sourceBlockNum;
                    }
                }
            }

            return convertedBlocks;
        }

        /// <summary>
        /// Builds a DataTag element with one child per Tag property, in the order of the Add calls
        /// below, followed by any State and Inherits entries; offPageable becomes the OffPageable
        /// child and is false by default.
        /// </summary>
        XElement SerializeTagData(Tag dt, bool offPageable = false)
        {
            XElement tagdata = new XElement("DataTag");
            XElement valueType = new XElement("valueType", dt.valueType);
            XElement valType = new XElement("valType", dt.valType);
            XElement name = new XElement("Name", dt.DisplayName);
            XElement localRemote = new XElement("localRemote", dt.localRemote);
            XElement sourceDevice = new XElement("sourceDevice", dt.sourceDevice);
            XElement sourceAddress = new XElement("sourceAddress", dt.sourceAddress);
            XElement manip = new XElement("manipulation", dt.manipulation);
            XElement treatAs = new XElement("treatAs", dt.treatAs);
            // access is written as "Read and Write" for every tag, whatever the Tag holds.
            XElement access = new XElement("access", "Read and Write");
            XElement scaling = new XElement("scaling", dt.scaling);
            XElement dataFrom = new XElement("dataFrom", dt.dataFrom);
            XElement dataTo = new XElement("dataTo", dt.dataTo);
            XElement displayFrom = new XElement("displayFrom", dt.displayFrom);

            XElement displayTo = new XElement("displayTo", dt.displayTo);
            XElement dtLabel = new XElement("dataLabel", dt.dataLabel);
            XElement dtDesc = new XElement("dataDescription", dt.dataDescription);
            XElement minValue = new XElement("minValue", dt.minValue);
            XElement maxValue = new XElement("maxValue", dt.maxValue);
            // XML element names are case-sensitive, so a reader of this output must match these
            // exact spellings, including signmode, Onstate and offState.
            XElement signMode = new XElement("signmode", dt.signMode);
            XElement digitsbeforeDP = new XElement("digitsbeforeDP", dt.digitsbeforeDP);
            XElement digitsafterDP = new XElement("digitsafterDP", dt.digitsafterDP);
            XElement units = new XElement("Units", dt.Units);
            XElement a1EvtName = new XElement("Alarm1EventName", dt.Alarm1EventName);
            XElement a2EvtName = new XElement("Alarm2EventName", dt.Alarm2EventName);
            XElement onState = new XElement("Onstate", dt.OnState);
            XElement offState = new XElement("offState", dt.OffState);
            XElement tagNode = new XElement("TagNode", dt.TagNode);
            XElement offpage = new XElement("OffPageable", offPageable);
            XElement refType = new XElement("Referencing", dt.referencing);
            XElement formatType = new XElement("FormatType", dt.FormatType);

            XElement valTypeIndex = new XElement("ValueTypeIndex", dt.valTypeIndex);
            XElement signIndex = new XElement("SignIndex", dt.signIndex);
            XElement wordOrder = new XElement("WordOrder", dt.wordOrder);

            XElement limit = new XElement("Limit", dt.Limit);
            XElement multi = new XElement("Multi_State_Default", dt.Multi_State_Default);

            XElement matchType = new XElement("MatchType", dt.MatchType);
            tagdata.Add(valueType);
            tagdata.Add(valType);
            tagdata.Add(name);
            tagdata.Add(localRemote);
            tagdata.Add(sourceDevice);
            tagdata.Add(sourceAddress);
            tagdata.Add(manip);
            tagdata.Add(treatAs);

            tagdata.Add(access);
            tagdata.Add(scaling);
            tagdata.Add(dataFrom);
            tagdata.Add(dataTo);
            tagdata.Add(displayFrom);
            tagdata.Add(displayTo);
            tagdata.Add(dtLabel);
            tagdata.Add(dtDesc);
            tagdata.Add(minValue);
            tagdata.Add(maxValue);
            tagdata.Add(signMode);
            tagdata.Add(digitsbeforeDP);
            tagdata.Add(digitsafterDP);
            tagdata.Add(units);
            tagdata.Add(a1EvtName);
            tagdata.Add(a2EvtName);
            tagdata.Add(onState);
            tagdata.Add(offState);
            tagdata.Add(tagNode);
            tagdata.Add(offpage);
            tagdata.Add(refType);
            tagdata.Add(formatType);

            tagdata.Add(valTypeIndex);
            tagdata.Add(signIndex);
            tagdata.Add(wordOrder);

            tagdata.Add(limit);
            tagdata.Add(multi);

            tagdata.Add(matchType);

            // Each multiStates entry becomes a State element holding data from index 0 and text
            // from index 1 of the entry's value, so every value needs at least two elements. The
            // integer key is not written, and states appear in the dictionary's enumeration order.
            if (dt.multiStates != null)
            {
                foreach (int key in dt.multiStates.Keys)
                {
                    XElement state = new XElement("State");
                    XElement data = new XElement("data", dt.multiStates[key][0]);
                    XElement txt = new XElement("text", dt.multiStates[key][1]);
                    state.Add(data);
                    state.Add(txt);
                    tagdata.Add(state);
                }
            }

            // Each thingsToInherit entry becomes an Inherits element whose text is the key, with a
            // nested From child holding the value; a null or empty dictionary adds nothing.
            if (dt.thingsToInherit != null)
            {
                if (dt.thingsToInherit.Count > 0)
                {
                    foreach (string key in dt.thingsToInherit.Keys)
                    {
                        XElement inh = new XElement("Inherits", key);
                        XElement frm = new XElement("From", dt.thingsToInherit[key]);
                        inh.Add(frm);
                        tagdata.Add(inh);
                    }
                }
            }

            return tagdata;
        }

    }
}
