/*
 * Turns an imported PCC3 configuration into a list of PCC4 BlockVM objects, and serializes Tag
 * objects into DataTag XML elements. The conversion is a fixed sequence of passes over one shared
 * list. It creates one view model per matching definition block, links each visible non-retentive
 * input to its source (rerouting around source blocks that produced no converted block), and
 * copies parameter values into retentive inputs. It then marks inputs and outputs for tags in this
 * order: PLINK targets, quick messages, Jump/Push blocks, block outputs. Later passes read flags
 * written by earlier ones, so the order of the passes matters, and problems are collected in an
 * ErrorChecker instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using DraveZa.ViewModel;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Data;
using System.Collections.Concurrent;
using DraveZa_Library;

namespace DraveZa
{
    public partial class NodeManager
    {
        /// <summary>
        /// Builds the converted block list from newDB.ImportedConfig and the definitions returned
        /// by LoadedDef.GetAllBlocks. PLINK_IA_Enabled comes back as 1 only when some function-124
        /// block holds its own block number in parameter 1, 3 or 5, and is 0 otherwise. newCheck
        /// receives a message for each input, parameter, PLINK target or reroute that could not be
        /// mapped, and the list is returned whether or not errors were added. Results are expressed
        /// through the AutoConvert* fields on inputs and outputs, which describe the offpage links
        /// and tags to create.
        /// </summary>
        List<BlockVM> ConvertPCC3BlocksToPCC4Blocks(AccessDBReader newDB, out int PLINK_IA_Enabled, out ErrorChecker newCheck)
        {
            List<BlockVM> newBlocks = new List<BlockVM>();
            // Running add number: converted blocks get 1, 2, 3 and so on in creation order, which
            // follows ImportedConfig order and then definition order within each PCC3 block.
            int newAddInt = 1;
            PLINK_IA_Enabled = 0;
            newCheck = new ErrorChecker();
            // Each PCC3 block is compared with every definition block. If more than one definition
            // matches, one view model is created per match, and all of them share the same
            // blockNumber.
            foreach (PCC3_Block PCC3B in newDB.ImportedConfig)
            {
                uint blockNum = PCC3B.FuncNum;

                // A block with function number 127 produces no converted block. An input whose
                // source is such a block therefore lands in the reroute branch below, and because
                // 127 is not one of the rerouted function numbers, it is reported as a missing
                // source.
                if (blockNum != 127)
                {
                    foreach (Block defBlock in LoadedDef.GetAllBlocks())
                    {
                        // Function 124 has no definition of its own and is built from definition
                        // 123. The PLINK pass further down still finds these blocks through their
                        // PCC3 function number 124 in ImportedConfig.
                        if (defBlock.FunctionNumber == blockNum || (defBlock.FunctionNumber == 123 && blockNum == 124))
                        {
                            Block deBlock = defBlock.Copy();
                            BlockVM block = new BlockVM(deBlock);
                            // UniqueID and blockNumber are taken from the PCC3 block. blockNumber
                            // is the key that every later pass uses to find a converted block
                            // again.
                            block.UniqueID = PCC3B.UniqueID;
                            block.blockNumber = (int)PCC3B.BlockNum;
                            block.addNum = newAddInt;
                            block.BorderThickness = new System.Windows.Thickness(2, 2, 2, 2);
                            block.Width = 64;
                            block.Height = 84;
                            newAddInt++;
                            newBlocks.Add(block);
                        }
                    }
                }
            }

            // State shared by the linking pass. blockName is only read right after
            // foundSourceBlock has been set to true, which also assigns it, so a value left over
            // from an earlier input is never used.
            bool foundSource = false;
            bool foundSourceBlock = false;
            int SourceBlockInt = 0;
            string blockName = "";
            foreach (BlockVM passBlock in newBlocks)
            {
                foreach (BlockItem input in passBlock.Inputs)
                {
                    // The offpage fields are cleared before any matching, so an input that ends up
                    // unlinked carries no leftover link data into the later steps.
                    input.AutoConvertCreateInputOffpage = false;
                    input.AutoConvertInputOffpageSourceBlockName = "";
                    input.AutoConvertInputOffpageSourceBlockNumber = 0;
                    input.AutoConvertInputOffpageSourceBlockOutputName = "";
                    // Only visible, non-retentive inputs are treated as wired inputs here.
                    // Retentive inputs hold parameters and are filled by the parameter pass below.
                    if (input.Hidden == false && input.Retentive == false)
                    {
                        foundSource = false;
                        foreach (PCC3_Block PCC3B in newDB.ImportedConfig)   //Find the inputs of the pcc3 block
                        {
                            if (PCC3B.BlockNum == passBlock.blockNumber)
                            {
                                foreach (PCC3_Input inputNum in PCC3B.InputList)
                                {
                                    // foundSource becomes true as soon as the PCC3 block with this
                                    // blockNumber lists an input whose number equals
                                    // LegacyInputID. This holds even when that source later turns
                                    // out to be unlinkable, so the missing-input message below
                                    // only covers inputs absent from the PCC3 input list.
                                    if (inputNum.inputNum == input.LegacyInputID)
                                    {
                                        foundSource = true;
                                        // The PCC3 source is text. A value that is not an integer
                                        // makes Convert.ToInt32 throw a FormatException, which
                                        // propagates out of this method.
                                        SourceBlockInt = Convert.ToInt32(inputNum.source);
                                        foundSourceBlock = false;
                                        // If several converted blocks share the source number, the
                                        // display name of the last one found is used.
                                        foreach (BlockVM sourceBlock in newBlocks)
                                        {
                                            if (sourceBlock.blockNumber == SourceBlockInt)
                                            {
                                                foundSourceBlock = true;
                                                // Parentheses and slashes are stripped before the
                                                // name is stored as the offpage source name; for
                                                // example a display name "A(B)/C" becomes "ABC".
                                                blockName = sourceBlock.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                            }
                                        }
                                        if (foundSourceBlock == true)
                                        {
                                            // Sources 0 and 2 leave the input unlinked without
                                            // adding an error, since foundSource is already true.
                                            // Any other number links the input to the output named
                                            // OUT on the converted source block.
                                            switch (SourceBlockInt)
                                            {
                                                case 0:
                                                    break;
                                                case 2:
                                                    break;
                                                default:
                                                    input.AutoConvertCreateInputOffpage = true;
                                                    input.AutoConvertInputOffpageSourceBlockName = blockName;
                                                    input.AutoConvertInputOffpageSourceBlockNumber = SourceBlockInt;
                                                    input.AutoConvertInputOffpageSourceBlockOutputName = "OUT";
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Reroute branch: no converted block has the source
                                            // number. For the function numbers handled below, the
                                            // value is taken instead from an output of the block
                                            // that feeds input 1 of that unconverted PCC3 block.
                                            bool blockDifference = false;
                                            string replacementShortName = "";
                                            int BlockNumParentForReroute = 0;
                                            int BlockNumFoundForReroute = 0;
                                            bool AddTagForThis = false;

                                            foreach (PCC3_Block pBlock in newDB.ImportedConfig)
                                            {
                                                if (pBlock.BlockNum == SourceBlockInt)
                                                {
                                                    // Each case names the output on the upstream block
                                                    // that stands in for the unconverted block. The same
                                                    // function-number-to-shortname table is repeated in
                                                    // the output tag pass at the end of this method, and
                                                    // the two must stay in step.
                                                    switch (pBlock.FuncNum)
                                                    {
                                                        case 95:  //CM
                                                            blockDifference = true;
                                                            replacementShortName = "SM";
                                                            break;
                                                        // For function 4 the output depends on parameter 1.
                                                        // For example a value of 2 selects TEMP, while 0 or
                                                        // any value outside 1 to 5 clears blockDifference
                                                        // and cancels the reroute.
                                                        case 4:  //FM
                                                            blockDifference = true;
                                                            foreach (PCC3_Param param in pBlock.ParamList)
                                                            {
                                                                if (param.paramNum == 1)
                                                                {
                                                                    switch (param.Value)
                                                                    {
                                                                        case 0:
                                                                            blockDifference = false;
                                                                            break;
                                                                        case 1:
                                                                            replacementShortName = "FGT";
                                                                            break;
                                                                        case 2:
                                                                            replacementShortName = "TEMP";
                                                                            break;
                                                                        case 3:
                                                                            replacementShortName = "OHMS";
                                                                            break;
                                                                        case 4:
                                                                            replacementShortName = "HRS";
                                                                            break;
                                                                        case 5:
                                                                            replacementShortName = "DIAG";
                                                                            break;
                                                                        default:
                                                                            blockDifference = false;
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        // Function 94 follows the same rule with parameter 1
                                                        // values 1 to 6. A value of 0, or any other value,
                                                        // cancels the reroute.
                                                        case 94:  //AFD
                                                            blockDifference = true;
                                                            foreach (PCC3_Param param in pBlock.ParamList)
                                                            {
                                                                if (param.paramNum == 1)
                                                                {
                                                                    switch (param.Value)
                                                                    {
                                                                        case 0:
                                                                            blockDifference = false;
                                                                            break;
                                                                        case 1:
                                                                            replacementShortName = "NORM";
                                                                            break;
                                                                        case 2:
                                                                            replacementShortName = "CAL";
                                                                            break;
                                                                        case 3:
                                                                            replacementShortName = "PASS";
                                                                            break;
                                                                        case 4:
                                                                            replacementShortName = "FAIL";
                                                                            break;
                                                                        case 5:
                                                                            replacementShortName = "LOGAS";
                                                                            break;
                                                                        case 6:
                                                                            replacementShortName = "HIGAS";
                                                                            break;
                                                                        default:
                                                                            blockDifference = false;
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            break;
                                                        case 84:  //TC
                                                            blockDifference = true;
                                                            replacementShortName = "TCODE";
                                                            break;
                                                        case 100:  //HLA
                                                            blockDifference = true;
                                                            replacementShortName = "TTRIP";
                                                            break;
                                                    }

                                                    // Only input 1 of the unconverted block is followed.
                                                    // Its source becomes the block to search, and the
                                                    // unconverted block's own number is kept so the
                                                    // output pass can give the replacement output that
                                                    // number as its tag address.
                                                    if (blockDifference == true)
                                                    {
                                                        foreach (PCC3_Input inputBlocks in pBlock.InputList)
                                                        {
                                                            if (inputBlocks.inputNum == 1)
                                                            {
                                                                // int.Parse throws if this source is not numeric,
                                                                // which propagates out of the method.
                                                                BlockNumFoundForReroute = int.Parse(inputBlocks.source);
                                                                BlockNumParentForReroute = (int)pBlock.BlockNum;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // A source of 0 on input 1 is treated as having no
                                            // reroute target and is reported the same way as an
                                            // unflagged reroute.
                                            if (blockDifference == true && BlockNumFoundForReroute != 0)
                                            {
                                                // Example: an input whose source is 30, where block
                                                // 30 is a function-4 block with parameter 1 = 2 and
                                                // its input 1 fed by block 12. The input is linked
                                                // to output TEMP of converted block 12, and both the
                                                // input and that output record 30 as the replaced
                                                // block number.
                                                foreach (BlockVM sourceBlock in newBlocks)
                                                {
                                                    if (sourceBlock.blockNumber == BlockNumFoundForReroute)
                                                    {
                                                        // Every output with a matching shortName is linked;
                                                        // if several match, the input keeps the values of
                                                        // the last one.
                                                        foreach (BlockItem Outputs in sourceBlock.Outputs)
                                                        {
                                                            if (Outputs.shortName == replacementShortName)
                                                            {
                                                                AddTagForThis = true;
                                                                input.AutoConvertCreateInputOffpage = true;
                                                                input.AutoConvertInputOffpageSourceBlockName = sourceBlock.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                                                input.AutoConvertInputOffpageSourceBlockNumber = sourceBlock.blockNumber;
                                                                input.AutoConvertInputOffpageSourceBlockOutputName = Outputs.shortName;
                                                                input.AutoConvertInputOffpageSourceReplacedBlockNumber = BlockNumParentForReroute;
                                                                Outputs.AutoConvertInputOffpageSourceReplacedBlockNumber = BlockNumParentForReroute;
                                                            }
                                                        }
                                                    }
                                                }

                                                // If no converted block with that number has an
                                                // output with the expected shortname, the input
                                                // stays unlinked and only this message is added.
                                                if (AddTagForThis == false)
                                                {
                                                    newCheck.addError("", "Can't find rerouted source, the item shortnamed: " + replacementShortName + "does not exist in the converted pcc4 blocks outputs.");
                                                }
                                            }
                                            else
                                            {
                                                newCheck.addError("", "Can't find source, Reroute was not flagged or no new source block number could be found.");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Added once per visible non-retentive input that has no entry in the
                        // matching PCC3 block's input list. This is independent of the link errors
                        // above.
                        if (foundSource == false)
                        {
                            newCheck.addError("", "Can't find block " + passBlock.Name + " input: " + input.Name + "in the pcc3 config.");
                        }
                    }
                }
            }

            // Parameter pass: each visible, retentive input takes its value from the PCC3
            // parameter whose number equals its LegacyParamID.
            bool foundPara = false;
            int paramValue = 0;
            foreach (BlockVM passBlock in newBlocks)
            {
                foreach (BlockItem Params in passBlock.Inputs)
                {
                    if (!Params.Hidden && Params.Retentive)
                    {
                        foundPara = false;
                        foreach (PCC3_Block PCC3B in newDB.ImportedConfig)
                        {
                            // Both the block number and the function number must agree between the
                            // PCC3 block and the converted block before its parameters are
                            // searched.
                            if (PCC3B.BlockNum == passBlock.blockNumber && PCC3B.FuncNum == passBlock.FunctionNum)
                            {
                                foreach (PCC3_Param params3 in PCC3B.ParamList)
                                {
                                    // If several parameters carry the same number, the value of
                                    // the last one is kept.
                                    if (params3.paramNum == Params.LegacyParamID)
                                    {
                                        foundPara = true;
                                        paramValue = params3.Value;
                                    }
                                }
                            }
                        }
                        if (foundPara == true)
                        {
                            // The integer is stored as its decimal string; for example 250 becomes
                            // "250".
                            Params.Value = paramValue.ToString();
                        }
                        else if(passBlock.DisplayName != "COMM") //don't report missing parameters for mod comm blocks since they are mapped completely differently and it will already be reporting issues for the input plinks anyway.
                        {
                            newCheck.addError("", "Can't find parameter. PCC3 config is missing the expected parameter : " + Params.Name + " in block : " + passBlock.Name);
                        }
                    }
                }
            }

            // PLINK pass: the parameter list of each function-124 block holds pairs of target
            // block and target parameter. Each pair that resolves to a converted retentive input
            // gets a tag address.
            foreach (PCC3_Block PCC3B in newDB.ImportedConfig)
            {
                if (PCC3B.FuncNum == 124)   // PLINK IA
                {
                    // start selects the first list index to read. When parameter 1, 3 or 5 holds
                    // the PLINK block's own number, the entries at indices 0 to 5 are skipped and
                    // PLINK_IA_Enabled is set.
                    uint start = 0;
                    foreach (PCC3_Param outputPlink in PCC3B.ParamList)
                    {
                        if (outputPlink.paramNum == 1 || outputPlink.paramNum == 3 || outputPlink.paramNum == 5)
                        {
                            if (outputPlink.Value == PCC3B.BlockNum)
                            {
                                start = 6;
                                PLINK_IA_Enabled = 1;
                            }
                        }
                    }

                    // Pairs are read by list position, not by paramNum: index i holds the block
                    // number and i + 1 the parameter number, for i = 0, 2, ..., 58. The list must
                    // therefore hold at least 60 entries, or the indexer throws. The tag address
                    // is 1001 + i / 2; for example i = 6 gives 1004 and i = 58 gives 1030.
                    for (uint i = start; i < 60; i += 2)
                    {
                        bool foundTarget = false;
                        int ptblock = PCC3B.ParamList[(int)i].Value;
                        int ptparam = PCC3B.ParamList[(int)i + 1].Value;

                        foreach (BlockVM passBlock in newBlocks)
                        {
                            if (passBlock.blockNumber == ptblock)
                            {
                                foreach (BlockItem Params in passBlock.Inputs)
                                {
                                    // A target must be a visible, retentive input whose
                                    // LegacyParamID equals the pair's parameter number. Every such
                                    // input on every converted block with that number is tagged.
                                    if (!Params.Hidden && Params.Retentive && Params.LegacyParamID == ptparam)
                                    {
                                        foundTarget = true;
                                        Params.AutoConvertCreateTag = true;
                                        Params.AutoConvertTagAddress = (int)(1001 + i / 2);
                                    }
                                }
                            }
                        }

                        if(foundTarget == false && ptblock > 3)  //no reason to report missing targets for the 3 modbus write connections
                        {
                            // A missing target that does exist as a parameter in the PCC3 config
                            // is reported as dropped for lack of an equivalent. foundTarget is
                            // reused here only to choose between the two messages.
                            foreach (PCC3_Block PCC3B2 in newDB.ImportedConfig)
                            {
                                if (PCC3B2.BlockNum == ptblock)
                                {
                                    foreach (PCC3_Param param2 in PCC3B2.ParamList)
                                    {
                                        if (param2.paramNum == ptparam)
                                        {
                                            // The message shows the address with a leading 4; for
                                            // example i = 6 is shown as 41004.
                                            newCheck.addError("", "Missing PLINK Target!Block: " + ptblock.ToString() + "(" + PCC3B2.Fname + ") Param: " + ptparam.ToString() + " Address: 4" + (1001 + i / 2).ToString() + "\n" + "Target removed during conversion due to not having an appropriate PCC-IV equivalent.");
                                            foundTarget = true;
                                        }
                                    }
                                }
                            }
                            // Reaching here means the pair points at no parameter anywhere in the
                            // PCC3 config.
                            if (foundTarget == false)
                            {
                                newCheck.addError("", "Missing PLINK Target!Block: " + ptblock.ToString() + " Param: " + ptparam.ToString() + " Address: 4" + (1001 + i / 2).ToString() + "\n" + "This plink was invalid in the pcc3 config, and has therefore been removed during conversion.  Modbus communication exceptions can occur \nif other devices on the network are writing to this address. To alleviate this, either correct the tag list on the other devices, or create a tag with the address and connect it to an acon block.");
                            }
                        }
                    }
                }
            }

            // Quick message pass: QMTCode counts the tags handed out, so addresses run 1300, 1301
            // and so on in row order across all rows.
            int QMTCode = 0;
            foreach (DataRow QMR in newDB.ImportedPCC3ConfigQuickMessages.Rows)
            {
                // Columns are read by position: 0 quick message number, 1 name, 2 target block, 3
                // target parameter. A column that does not parse as an integer makes int.Parse
                // throw.
                int quickmessagenum = int.Parse(QMR.ItemArray[0].ToString());
                string quickmessagename = QMR.ItemArray[1].ToString();
                int quickMessageBlock = int.Parse(QMR.ItemArray[2].ToString());
                int quickMessageParam = int.Parse(QMR.ItemArray[3].ToString());

                foreach (BlockVM passBlock in newBlocks)
                {
                    if (passBlock.blockNumber == quickMessageBlock)
                    {
                        foreach (BlockItem Params in passBlock.Inputs)
                        {
                            // Inputs already tagged, for example by the PLINK pass, are skipped
                            // and use up no address, so such an input keeps its PLINK address.
                            if (!Params.Hidden && Params.Retentive && Params.LegacyParamID == quickMessageParam && !Params.AutoConvertCreateTag)
                            {
                                Params.AutoConvertCreateTag = true;
                                Params.AutoConvertTagAddress = 1300 + QMTCode;
                                QMTCode++;
                            }
                        }
                    }
                }
            }

            // Jump/Push pass: the first ten function-42 blocks in list order each get a run of 24
            // addresses starting at 1041 + (n - 1) * 24, where n is the block's position among
            // them. n = 1 covers 1041 to 1064 and n = 10 covers 1257 to 1280.
            int JumpPushESRNum = 0;
            foreach (BlockVM passBlock in newBlocks)
            {
                if (passBlock.FunctionNum == 42)    //Jump/Push
                {
                    JumpPushESRNum++;
                    // Function-42 blocks after the tenth get no tags. Unlike the passes above,
                    // this pass does not check Hidden, Retentive or an existing tag, so it
                    // overwrites any address set earlier for these inputs.
                    if (JumpPushESRNum <= 10)
                    {
                        foreach (BlockItem Params in passBlock.Inputs)
                        {
                            // Parameters 1 and 24 go to the first and last slot of the run,
                            // offsets 0 and 23.
                            if (Params.LegacyParamID == 1)
                            {
                                Params.AutoConvertCreateTag = true;
                                Params.AutoConvertTagAddress = 1041 + ((JumpPushESRNum - 1) * 24) + (Params.LegacyParamID - 1);
                            }
                            else if (Params.LegacyParamID == 24)
                            {
                                Params.AutoConvertCreateTag = true;
                                Params.AutoConvertTagAddress = 1041 + ((JumpPushESRNum - 1) * 24) + (Params.LegacyParamID - 1);
                            }
                            else if (Params.LegacyParamID > 1 && Params.LegacyParamID < 24)
                            {
                                // Parameters 2 to 23 are interleaved: even IDs map to offsets 1 to
                                // 11 and odd IDs to offsets 12 to 22. For example with n = 1, ID 2
                                // gives 1042, ID 22 gives 1052, ID 3 gives 1053 and ID 23 gives
                                // 1063.
                                int HoldValue;
                                if (Params.LegacyParamID % 2 == 0)
                                {
                                    HoldValue = (Params.LegacyParamID / 2) - 1;
                                }
                                else
                                {
                                    // Integer division truncates, so for an odd ID this gives (ID
                                    // - 1) / 2 - 1; for example 5 / 2 - 1 = 1. Adding 11 then
                                    // places odd IDs after the eleven even ones, so ID 5 lands at
                                    // offset 13.
                                    HoldValue = (Params.LegacyParamID / 2) - 1;
                                    HoldValue += 11;
                                }
                                Params.AutoConvertCreateTag = true;
                                Params.AutoConvertTagAddress = 1041 + ((JumpPushESRNum - 1) * 24) + 1 + HoldValue;
                            }
                        }
                    }
                }
            }

            // Output pass: decides which outputs get a tag and at which address. It uses the block
            // number, or the replaced block number recorded during linking.
            foreach (BlockVM passBlock in newBlocks)
            {
                foreach (BlockItem Outputs in passBlock.Outputs)
                {
                    bool foundOutput = false;
                    int outNum = 0;

                    // An output whose display name is Output is tagged with its own block's
                    // number; for example block 57 gets address 57. A block number of 0 or below
                    // gives no tag.
                    if (Outputs.DisplayName == "Output")
                    {
                        if (passBlock.blockNumber > 0)
                        {
                            foundOutput = true;
                            outNum = passBlock.blockNumber;
                        }
                    }
                    else if (Outputs.AutoConvertInputOffpageSourceReplacedBlockNumber != 0)
                    {
                        // An output that stood in for an unconverted block during rerouting takes
                        // that block's number as its address.
                        foundOutput = true;
                        outNum = Outputs.AutoConvertInputOffpageSourceReplacedBlockNumber;
                    }
                    else
                    {
                        // Otherwise the output is tagged when some PCC3 block of function 95, 4,
                        // 94, 84 or 100 takes this block as the source of input 1 and the output's
                        // shortName is the one that function maps to. This uses the same table as
                        // the reroute step. The first match in ImportedConfig order wins, because
                        // foundOutput stops any further candidates.
                        foreach (PCC3_Block PCC3B in newDB.ImportedConfig)   //Find the inputs of the pcc3 block
                        {
                            if (foundOutput == false)
                            {
                                if (PCC3B.FuncNum == 95 || PCC3B.FuncNum == 4 || PCC3B.FuncNum == 94 || PCC3B.FuncNum == 84 || PCC3B.FuncNum == 100)
                                {
                                    foreach (PCC3_Input inputNum in PCC3B.InputList)
                                    {
                                        if (inputNum.inputNum == 1)
                                        {
                                            // int.Parse throws if the input-1 source of one of
                                            // these blocks is not numeric.
                                            int sourceblock = int.Parse(inputNum.source);
                                            if (sourceblock == passBlock.blockNumber)
                                            {
                                                // outNum is set before the shortname check but is
                                                // only used once foundOutput becomes true, so a
                                                // candidate that does not match has no effect.
                                                outNum = (int)PCC3B.BlockNum;

                                                switch (PCC3B.FuncNum)
                                                {
                                                    case 95:
                                                        if (Outputs.shortName == "SM")
                                                        {
                                                            foundOutput = true;
                                                        }
                                                        break;
                                                    case 4:
                                                        foreach (PCC3_Param param in PCC3B.ParamList)
                                                        {
                                                            if (param.paramNum == 1)
                                                            {
                                                                switch (param.Value)
                                                                {
                                                                    case 0:
                                                                        break;
                                                                    case 1:
                                                                        if (Outputs.shortName == "FGT")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 2:
                                                                        if (Outputs.shortName == "TEMP")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 3:
                                                                        if (Outputs.shortName == "OHMS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 4:
                                                                        if (Outputs.shortName == "HRS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 5:
                                                                        if (Outputs.shortName == "DIAG")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case 94:
                                                        foreach (PCC3_Param param in PCC3B.ParamList)
                                                        {
                                                            if (param.paramNum == 1)
                                                            {
                                                                switch (param.Value)
                                                                {
                                                                    case 0:
                                                                        break;
                                                                    case 1:
                                                                        if (Outputs.shortName == "NORM")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 2:
                                                                        if (Outputs.shortName == "CAL")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 3:
                                                                        if (Outputs.shortName == "PASS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 4:
                                                                        if (Outputs.shortName == "FAIL")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 5:
                                                                        if (Outputs.shortName == "LOGAS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                    case 6:
                                                                        if (Outputs.shortName == "HIGAS")
                                                                        {
                                                                            foundOutput = true;
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case 84:
                                                        if (Outputs.shortName == "TCODE")
                                                        {
                                                            foundOutput = true;
                                                        }
                                                        break;
                                                    case 100:
                                                        if (Outputs.shortName == "TTRIP")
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

                    // Outputs that match none of the three rules are left untouched by this pass.
                    if (foundOutput == true)
                    {
                        Outputs.AutoConvertCreateTag = true;
                        Outputs.AutoConvertTagAddress = outNum;
                    }
                }
            }

            return newBlocks;
        }
        /// <summary>
        /// Builds one detached DataTag element from a Tag. Child elements appear in the order they
        /// are added below, followed by one State element per multi-state entry and one Inherits
        /// element per inherited entry. offPageable is written as passed by the caller rather than
        /// read from dt.
        /// </summary>
        XElement SerializeTagData(Tag dt, bool offPageable)
        {
            XElement DataTag = new XElement("DataTag");
            // A null property value produces an empty element rather than an error, since XElement
            // ignores null content.
            XElement valueType = new XElement("valueType", dt.valueType);
            XElement valType = new XElement("valType", dt.valType);
            XElement Name = new XElement("Name", dt.DisplayName);
            XElement localRemote = new XElement("localRemote", dt.localRemote);
            XElement sourceDevice = new XElement("sourceDevice", dt.sourceDevice);
            XElement sourceAddress = new XElement("sourceAddress", dt.sourceAddress);
            XElement manipulation = new XElement("manipulation", dt.manipulation);
            XElement treatAs = new XElement("treatAs", dt.treatAs);
            // access is a fixed text; nothing from dt is used for it.
            XElement access = new XElement("access", "Read and Write");
            XElement scaling = new XElement("scaling", dt.scaling);
            XElement dataFrom = new XElement("dataFrom", dt.dataFrom);
            XElement dataTo = new XElement("dataTo", dt.dataTo);
            XElement displayFrom = new XElement("displayFrom", dt.displayFrom);
            XElement displayTo = new XElement("displayTo", dt.displayTo);
            XElement dataLabel = new XElement("dataLabel", dt.dataLabel);
            XElement dataDescription = new XElement("dataDescription", dt.dataDescription);
            XElement minValue = new XElement("minValue", dt.minValue);
            XElement maxValue = new XElement("maxValue", dt.maxValue);
            XElement signmode = new XElement("signmode", dt.signMode);
            XElement digitsbeforeDP = new XElement("digitsbeforeDP", dt.digitsbeforeDP);
            XElement digitsafterDP = new XElement("digitsafterDP", dt.digitsafterDP);
            XElement Units = new XElement("Units", dt.Units);
            XElement Alarm1EventName = new XElement("Alarm1EventName", dt.Alarm1EventName);
            XElement Alarm2EventName = new XElement("Alarm2EventName", dt.Alarm2EventName);
            XElement Onstate = new XElement("Onstate", dt.OnState);
            XElement offState = new XElement("offState", dt.OffState);
            XElement TagNode = new XElement("TagNode", dt.TagNode);
            // XElement renders the bool as the text "true" or "false".
            XElement OffPageable = new XElement("OffPageable", offPageable);
            XElement Referencing = new XElement("Referencing", dt.referencing);
            XElement FormatType = new XElement("FormatType", dt.FormatType);
            XElement ValueTypeIndex = new XElement("ValueTypeIndex", dt.valTypeIndex);
            XElement SignIndex = new XElement("SignIndex", dt.signIndex);
            XElement WordOrder = new XElement("WordOrder", dt.wordOrder);
            XElement Limit = new XElement("Limit", dt.Limit);
            XElement Multi_State_Default = new XElement("Multi_State_Default", dt.Multi_State_Default);
            XElement MatchType = new XElement("MatchType", dt.MatchType);

            DataTag.Add(valueType);
            DataTag.Add(valType);
            DataTag.Add(Name);
            DataTag.Add(localRemote);
            DataTag.Add(sourceDevice);
            DataTag.Add(sourceAddress);
            DataTag.Add(manipulation);
            DataTag.Add(treatAs);
            DataTag.Add(access);
            DataTag.Add(scaling);
            DataTag.Add(dataFrom);
            DataTag.Add(dataTo);
            DataTag.Add(displayFrom);
            DataTag.Add(displayTo);
            DataTag.Add(dataLabel);
            DataTag.Add(dataDescription);
            DataTag.Add(minValue);
            DataTag.Add(maxValue);
            DataTag.Add(signmode);
            DataTag.Add(digitsbeforeDP);
            DataTag.Add(digitsafterDP);
            DataTag.Add(Units);
            DataTag.Add(Alarm1EventName);
            DataTag.Add(Alarm2EventName);
            DataTag.Add(Onstate);
            DataTag.Add(offState);
            DataTag.Add(TagNode);
            DataTag.Add(OffPageable);
            DataTag.Add(Referencing);
            DataTag.Add(FormatType);
            DataTag.Add(ValueTypeIndex);
            DataTag.Add(SignIndex);
            DataTag.Add(WordOrder);
            DataTag.Add(Limit);
            DataTag.Add(Multi_State_Default);
            DataTag.Add(MatchType);

            // multiStates is optional. Each key yields a State element whose data and text come
            // from entries 0 and 1 of that key's value, in the order Keys returns them. The key
            // itself is not written.
            if (dt.multiStates != null)
            {
                foreach (int key in dt.multiStates.Keys)
                {
                    XElement StateBlock = new XElement("State");

                    XElement data = new XElement("data", dt.multiStates[key][0]);
                    XElement text = new XElement("text", dt.multiStates[key][1]);

                    StateBlock.Add(data);
                    StateBlock.Add(text);

                    DataTag.Add(StateBlock);
                }
            }

            // Each entry of thingsToInherit becomes an Inherits element whose text is the key and
            // whose From child holds the entry's value. A null or empty collection adds nothing.
            if (dt.thingsToInherit != null)
            {
                if (dt.thingsToInherit.Count > 0)
                {
                    foreach (string key in dt.thingsToInherit.Keys)
                    {
                        XElement inheritThingys = new XElement("Inherits", key);
                        XElement fromThingys = new XElement("From", dt.thingsToInherit[key]);
                        inheritThingys.Add(fromThingys);

                        DataTag.Add(inheritThingys);
                    }
                }
            }

            // The returned element has no parent; the caller decides where to attach it.
            return DataTag;
        }
    }
}
