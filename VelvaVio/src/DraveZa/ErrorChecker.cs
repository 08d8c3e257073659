using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using DraveZa.View;
using System.IO;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;
using DraveZa_Library;

namespace DraveZa
{

	public class ErrorChecker
	{
		private List<string[]> errorLog;								//List of all errors for writing to a log. 
		private Dictionary<int, Node> Nodes;				//For accessing nodes during the pre-write error checking.
		private ModbusList ListToCheck;

		/// <summary>
		/// Nodes and ListToCheck stay null with this constructor, so only addError, clrLog and
		/// CheckReport can be used. preWriteErrorCheck and TagNameCheck need the other constructor.
		/// </summary>
		public ErrorChecker()
		{
			errorLog = new List<string[]>();
		}

		/// <summary>
		/// Sets the list for the List to Check.
		/// </summary>
		/// <param name="nodestoCheck">nodes that need to be checked</param>
		public ErrorChecker(Dictionary<int, Node> nodestoCheck, ModbusList list)
		{
			errorLog = new List<string[]>();
			Nodes = nodestoCheck;
			ListToCheck = list;
		}


		/// <summary>
		/// Writes the message to the error Log.
		/// </summary>
		/// <param name="name">name of this particular error</param>
		/// <param name="message">description of the error.</param>
		public void addError(string name, string message)
		{
			string[] Errors = { name, message };
			errorLog.Add(Errors);
		}

		/// <summary>
		/// clears the error log. 
		/// </summary>
		public void clrLog()
		{
			// A new list is created instead of clearing the old one, so any list taken from this
			// object earlier stays unchanged.
			errorLog = new List<string[]>();
		}
		
		/// <summary>
		/// Checks for errors in the User Drawn File. 
		/// </summary>
		/// <param name="renumberBlocks">Whether or not to renumber blocks if they exceed the max possible used. </param>
		/// <param name="NMtoUse">Node Manager providing the currently loaded definition file. </param>
		/// <returns>1 if there are no errors, 0 if errors were found, 2 if a block number exceeded the maximum</returns>
		public int preWriteErrorCheck(bool renumberBlocks, NodeManager NMtoUse)
		{
			// Every failing check overwrites this value, so whichever check fails last decides the
			// result. For example, a min-max failure (0) followed by an oversized block (2)
			// returns 2.
			int foundError = 1;
			foreach (int thisKey in Nodes.Keys)
			{
				// When makenumberedBlockLists returns true this node counts as failed and none of
				// its pages are checked, so min-max, block number and tag errors for it are not
				// reported on this pass.
				if (Nodes[thisKey].blockNum.makenumberedBlockLists(Nodes[thisKey], NMtoUse.LoadedDef, this) == true)
				{
					foundError = 0;
				}
				else
				{
					foreach (int thisCanvas in Nodes[thisKey].NodePages.Keys)
					{
						// Page 0 of every node is never checked; only canvases with a non-zero key
						// are walked.
						if (thisCanvas != 0)
						{
							foreach (DesignerItem item in Nodes[thisKey].NodePages[thisCanvas].Children.OfType<DesignerItem>())
							{
								DesignerCanvas dc = Nodes[thisKey].NodePages[thisCanvas];
								if (item.itemType == "Block")		//check the block number to see if it's too big, min max's overboard or other crap. 
								{
									if (minMaxCheck(item, thisKey, thisCanvas) == false)
									{
										foundError = 0;
									}
									int blockResult = blockChecker(dc, item, Nodes[thisKey].blockNum, renumberBlocks, NMtoUse);
									if (blockResult != 1)
									{
										// blockChecker is called once, so its error text is logged
										// once and its result is kept in foundError.
										foundError = blockResult;
									}
								}
								else
								{
									if (item.itemType == "DataTagFlag")
									{
										if (TagNameCheck(item, dc) == false)
										{
											foundError = 0;
										}
									}
									if (item.itemType == "AlarmTagFlag")
									{
										if (TagNameCheck(item, dc) == false)
										{
											foundError = 0;
										}
									}
								}
							}
							
						}
					}
				}
			}
			return foundError;
		}

		

		/// <summary>
		/// Checks the After-Compile Error Report, which was returned as a List of 
		/// errors with a string[2] that specified the name and description of the error. 
		/// the name specific errors is currently : "Error" , "Exceeding Max Block Number", 
		/// "Error Checking Source Address", "Duplicate Source Address", "File Not Saved", 
		/// "Invalid Block Number" "Invalid Tag/Alarm Number",  
		/// </summary>
		/// <param name="caption">Caption of the window for displaying the error report.</param>
		/// <returns>False if there were errors with the project file and true if there were no errors in the project file.</returns>
		public bool CheckReport(string caption)
		{
			bool finished = true;
			// An empty log means the check passed and no window is shown. Any entry at all,
			// warnings included, makes the result false.
			if (errorLog.Count > 0)
			{
				finished = false;
				string message = "Error Report :";

				foreach (string[] errorLine in errorLog)
				{
					// Each entry is shown as "name : message" with a blank line between entries.
					message += "\n";
					message += String.Join (" : ", errorLine);
					message += "\n";
				}
				message += "\n\nWould you like to save this Error Report";
				ErrorScreen nsFileNotCompiled = new ErrorScreen(message, caption);
				nsFileNotCompiled.Show();
			} 
			return finished;
		}


		 
		/// <summary>
		/// Checks to see if any given block inputs are overboard, either maximum limit or
		/// minimum limit are exceeded. Usually happens if a constant was entered into 
		/// the compiler before finalizing it. 
		/// </summary>
		/// <param name="thisItem">Item to Check</param>
		/// <param name="thisNodeNum">Node number</param>
		/// <param name="thisCanvasNum">Page Number</param>
		/// <returns>True if Correct, false otherwize</returns>
		private bool minMaxCheck(DesignerItem thisItem, int thisNodeNum, int thisCanvasNum)
		{
			bool correct = true;
			BlockVM thisBlock = (BlockVM)thisItem.Content;
			foreach (BlockItem input in thisBlock.Inputs)
			{
				try
				{
					// Convert.ToInt64 throws on null, non-numeric or out-of-range text and on
					// fractional strings, so all of these end up in the catch below as an invalid
					// input rather than a range error.
					long inputVal = Convert.ToInt64(input.Value);
					long maxVal = Convert.ToInt64(input.Max);
					long minVal = Convert.ToInt64(input.Min);

					// Both bounds are inclusive. With Min 0 and Max 100, a value of 100 passes and
					// 101 fails.
					if (inputVal > maxVal)
					{
						addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName + " Block : "
														+ thisBlock.blockNumber + " of Node " + thisNodeNum + ", Page " + thisCanvasNum + " is outside of it's Min - Max range.");
						correct = false;
					}
					if (inputVal < minVal)
					{
						addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName + " Block : "
														+ thisBlock.blockNumber + " of Node " + thisNodeNum + ", Page " + thisCanvasNum + " is outside of it's Min - Max range.");
						correct = false;
					}
				}
				catch (Exception)
				{
					addError("Min-Max out of Range", "The value for the Input : " + input.DisplayName + " in " + thisBlock.DisplayName + " Block : " + thisBlock.blockNumber + 
																" of Node " + thisNodeNum + ", Page " + thisCanvasNum + " is invalid.");
					correct = false;
				}
			}
			return correct;
		}

		/// <summary>
		/// Returns 1 when the block number is within the limit and 2 when it exceeds
		/// MAX_NUM_BLOCKS, whether or not it was renumbered.
		/// </summary>
		private int blockChecker(DesignerCanvas dc, DesignerItem item, BlockNumberList bnumList, bool renumberBlocks, NodeManager NMtoUse)
		{
			int response = 1;
			if (item.itemType == "Block")
			{
				BlockVM thisBlock = item.Content as BlockVM;
				// A block whose number equals MAX_NUM_BLOCKS passes this check. Only numbers
				// strictly greater than it are flagged.
				if (thisBlock.blockNumber > NMtoUse.loadedSpecs.MAX_NUM_BLOCKS)
				{
					response = 2;
					addError("Exceeding Max Block Number", "Block Number " + thisBlock.blockNumber + " on Node " + dc.canVMod.Node + " exceeds the max block number " + NMtoUse.loadedSpecs.MAX_NUM_BLOCKS);
					if (renumberBlocks)
					{
						// Only free numbers from 0 to MAX_NUM_BLOCKS - 1 are tried. If every one
						// is in OccupiedBlocks, the block keeps its number and only the exceeding
						// error is logged.
						for (int i = 0; i < NMtoUse.loadedSpecs.MAX_NUM_BLOCKS; i++)
						{
							if (!bnumList.OccupiedBlocks.Contains(i))
							{
								int old = thisBlock.blockNumber;
								thisBlock.blockNumber = i;
								thisBlock.changeTextBlock();
								// OccupiedBlocks is updated straight away so that a later
								// oversized block in the same pass cannot be given the same free
								// number.
								bnumList.OccupiedBlocks.Add(i);
								bnumList.OccupiedBlocks.Remove(old);
								// item.Content is set again after the change so the designer item
								// holds the renumbered view model.
								item.Content = thisBlock;
								addError("Exceeding Max Block Number", "Changed Block Number " + old + " on Node " + dc.canVMod.Node + " to " + i);
								break;
							}
						}
					}


				}
			}
			return response;
		}


		

		/// <summary>
		/// Checks on a file to make sure there are no same-named tags 
		/// </summary>
		/// <param name="item">tag item to check</param>
		/// <param name="dc">canvas the tag is on</param>
		/// <returns>True if ok, false if no good.</returns>
		private bool TagNameCheck(DesignerItem item, DesignerCanvas dc)
		{
			bool response = true;

			if (item.itemType == "DataTagFlag")	
			{
				//Check to see if the tag is connected to anything, exlcuding itself. 
				List<Connector> connectors = new List<Connector>();
				dc.GetConnectors(item, connectors);
				int links = 0;
				foreach (Connector c in connectors)
				{
					links += c.conVMod.ConnectionsLt.Count;
				}
				// A single link counts as 1. More than one link across all of the tag's connectors
				// is rejected, and an unlinked tag gives 0 links and passes this test.
				if (links > 1)
				{
					// item.dt is read here before the null test below, so the null test only
					// guards the name comparisons that follow.
					addError("Tag has multiple links", "Tag " + item.dt.DisplayName + " can only be connected to one item at a time.");
					response = false;
				}
				if (item.dt != null)
				{
					// Every matching register and coil entry adds its own error line, so one name
					// used at three other addresses logs three lines.
					foreach (int key in ListToCheck.usedRegs.Keys)
					{
						// A name match counts as a duplicate only when the source address differs,
						// so the entry for this same tag in usedRegs or usedCoils is not flagged
						// against itself.
						if ((ListToCheck.usedRegs[key].dt != null) && (ListToCheck.usedRegs[key].dt.DisplayName == item.dt.DisplayName) 
							&& ListToCheck.usedRegs[key].dt.sourceAddress != item.dt.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used more than once.");
							response = false;
						}
						// A data tag whose name matches an alarm tag at a different address is
						// reported as a data/alarm clash instead of a plain duplicate.
						if ((ListToCheck.usedRegs[key].at != null) &&(ListToCheck.usedRegs[key].at.DisplayName == item.dt.DisplayName) 
							&& ListToCheck.usedRegs[key].at.sourceAddress != item.dt.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used in both a data tag and an alarm tag.");
							response = false;
						}
					}
					foreach (int key in ListToCheck.usedCoils.Keys)
					{
						if ((ListToCheck.usedCoils[key].dt != null) && (ListToCheck.usedCoils[key].dt.DisplayName == item.dt.DisplayName)
							&& ListToCheck.usedCoils[key].dt.sourceAddress != item.dt.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used more than once.");
							response = false;
						}
						if ((ListToCheck.usedCoils[key].at != null) && (ListToCheck.usedCoils[key].at.DisplayName == item.dt.DisplayName) 
							&& ListToCheck.usedCoils[key].at.sourceAddress != item.dt.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used in both a data tag and an alarm tag.");
							response = false;
						}
					}
				}
				else
				{
					addError("Tag not connected to anything", "There is a tag on a canvas that isn't connected to anything. It must be removed before the error check can pass.");
					response = false;
				}
			}

			if (item.itemType == "AlarmTagFlag")
			{
				List<Connector> connectors = new List<Connector>();
				dc.GetConnectors(item, connectors);
				int links = 0;
				foreach (Connector c in connectors)
				{
					links += c.conVMod.ConnectionsLt.Count;
				}
				if (links > 1)
				{
					addError("Tag has multiple links", "Tag " + item.at.DisplayName + " can only be connected to one item at a time.");
					response = false;
				}
				if (item.at != null)
				{
					foreach (int key in ListToCheck.usedRegs.Keys)
					{
						if ((ListToCheck.usedRegs[key].dt != null) && (ListToCheck.usedRegs[key].dt.DisplayName == item.at.DisplayName)
							&& ListToCheck.usedRegs[key].dt.sourceAddress != item.at.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used in both a data tag and an alarm tag.");
							response = false;
						}
						if ((ListToCheck.usedRegs[key].at != null) && (ListToCheck.usedRegs[key].at.DisplayName == item.at.DisplayName)
							&& ListToCheck.usedRegs[key].at.sourceAddress != item.at.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used more than once.");
							response = false;
						}
					}
					foreach (int key in ListToCheck.usedCoils.Keys)
					{
						if ((ListToCheck.usedCoils[key].dt != null) && (ListToCheck.usedCoils[key].dt.DisplayName == item.at.DisplayName)
							&& ListToCheck.usedCoils[key].dt.sourceAddress != item.at.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used in both a data tag and an alarm tag.");
							response = false;
						}
						if ((ListToCheck.usedCoils[key].at != null) && (ListToCheck.usedCoils[key].at.DisplayName == item.at.DisplayName)
							&& ListToCheck.usedCoils[key].at.sourceAddress != item.at.sourceAddress)
						{
							addError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used more than once.");
							response = false;
						}
					}
				}
				else
				{
					addError("Tag not connected to anything", "There is a tag on a canvas that isn't connected to anything. It must be removed before the error check can pass.");
					response = false;
				}
			}

			return response;
		}
	}
}
