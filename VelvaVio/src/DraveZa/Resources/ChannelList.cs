/*
 * Tracks which designer item owns each numbered channel, using four dictionaries keyed by channel
 * number, one per channel kind. checkInput registers a block item's requested channel. If another
 * item already holds that channel, it rewrites the item's value to the lowest free number from the
 * matching find method. removeInput releases a channel by the same number, so the channel becomes
 * available to a later checkInput. Each find method scans from 1 up to its fixed count, so channel
 * 0 is never handed out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DraveZa.View.DesignerCanvas;

namespace DraveZa.Resources
{
    public class ChannelList
    {
        /// <summary>
        /// Keys are ints, while callers pass Convert.ToInt16 results, which widen implicitly to
        /// int.
        /// </summary>
        public Dictionary<int, DesignerItem> numberedAnalogInputs, numberedDiscreteInputs, numberedRelayOutputs, numberedAnalog420s;

        /// <summary>
        /// Only the find methods read these counts, as the inclusive upper bound of their scans.
        /// </summary>
        int totaldin = 24; // Channel 0 means unassigned
        int totalrelayout = 10; // Channel 0 means unassigned
        int totalain = 8; // Channel 0 means unassigned
        int totalaOut420 = 3; // Channel 0 means unassigned

        /// <summary>
        /// Default class constructor
        /// </summary>
        public ChannelList()
        {
            //Initializes dictionary to unlimited size.  This is a dumb control if we don't set a limit.
            numberedAnalogInputs = new Dictionary<int, DesignerItem>();
            numberedDiscreteInputs = new Dictionary<int, DesignerItem>();
            numberedRelayOutputs = new Dictionary<int, DesignerItem>();
            numberedAnalog420s = new Dictionary<int, DesignerItem>();
        }

        /// <summary>
        /// Removes item from channel list
        /// </summary>
        /// <param name="i">The item to remove from the channel list</param>
        public void removeInput(DraveZa_Library.BlockItem i)
        {
            // The item must be a DingoItem, or the cast throws InvalidCastException. Names other
            // than the four channel kinds are ignored, and removing an unregistered number does
            // nothing because Dictionary.Remove just returns false.
            switch (((DraveZa_Library.DingoItem)i).Name)
            {
                case "bInChannelAI":
                    numberedAnalogInputs.Remove(Convert.ToInt16(i.Value));
                    break;
                case "bInChannelDI":
                    numberedDiscreteInputs.Remove(Convert.ToInt16(i.Value));
                    break;
                case "bInChannelAO":
                    numberedAnalog420s.Remove(Convert.ToInt16(i.Value));
                    break;
                case "bInChannelDO":
                    numberedRelayOutputs.Remove(Convert.ToInt16(i.Value));
                    break;
            }
        }

        /// <summary>
        /// Adds input to the channel list and then checks to verify the input
        /// </summary>
        public void checkInput(DraveZa_Library.BlockItem i, DesignerItem newItem)
        {
            // Example: with AI channels 1, 2 and 3 held, an item asking for 2 gets Value "4" and
            // is stored under 4, while the earlier owner keeps 2. A non-numeric Value makes
            // Convert.ToInt16 throw.
            switch (((DraveZa_Library.DingoItem)i).Name)
            {
                case "bInChannelAI":
                    if (numberedAnalogInputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // The find result is written into the item's Value before it is checked,
                        // so when no channel is free the item is left holding "-1".
                        i.Value = findnextavailableAin().ToString();
                        // A result above 0 is a real channel. The value -1 means every channel of
                        // this kind is taken, and the item is then not added.
                        if (Convert.ToInt16(i.Value) > 0)
                            numberedAnalogInputs.Add(Convert.ToInt16(i.Value), newItem);
                        else
                            MessageBox.Show(Application.Current.MainWindow, "You have already assigned used all the AIN channels for his Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK); 
                    }
                    else
                        numberedAnalogInputs.Add(Convert.ToInt16(i.Value), newItem);                    
                    break;
                case "bInChannelDI":
                    if (numberedDiscreteInputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // Discrete inputs draw from channels 1 to 24.
                        i.Value = findnextavailableDin().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                            numberedDiscreteInputs.Add(Convert.ToInt16(i.Value), newItem);
                        else
                            MessageBox.Show(Application.Current.MainWindow, "You have already assigned used all the DIN channels for his Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                    }
                    else
                        numberedDiscreteInputs.Add(Convert.ToInt16(i.Value), newItem);
                    break;
                case "bInChannelAO":
                    if (numberedAnalog420s.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // Analog outputs draw from only channels 1 to 3.
                        i.Value = findnextavailableAout().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                            numberedAnalog420s.Add(Convert.ToInt16(i.Value), newItem);
                        else
                            MessageBox.Show(Application.Current.MainWindow, "You have already assigned used all the AOut channels for his Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                    }
                    else
                        numberedAnalog420s.Add(Convert.ToInt16(i.Value), newItem);
                    break;
                case "bInChannelDO":
                    if (numberedRelayOutputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // Relay outputs draw from channels 1 to 10.
                        i.Value = findnextavailableDout().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                            numberedRelayOutputs.Add(Convert.ToInt16(i.Value), newItem);
                        else
                            MessageBox.Show(Application.Current.MainWindow, "You have already assigned used all the DOut channels for his Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", MessageBoxButton.OK);
                    }
                    else
                        numberedRelayOutputs.Add(Convert.ToInt16(i.Value), newItem);
                    break;
            }
        }

        /// <summary>
        /// Finds next available Analog channel
        /// </summary>
        /// <returns>The next available Analog channel</returns>
        public Int32 findnextavailableAin()
        {
            // Returns the lowest unused number in 1 to 8, or -1 when all are taken; with 1 and 3
            // held, it returns 2.
            int nextAvailable = -1;
            for (int i = 1; i <= totalain; i++)
            {
                if (!numberedAnalogInputs.ContainsKey(i))
                {
                    nextAvailable = i;
                    break;
                }
            }
            return nextAvailable;
        }

        /// <summary>
        /// Finds next available Discrete channel
        /// </summary>
        /// <returns>The next available Discrete channel</returns>
        public Int32 findnextavailableDin()
        {
            int nextAvailable = -1;
            for (int i = 1; i <= totaldin; i++)
            {
                if (!numberedDiscreteInputs.ContainsKey(i))
                {
                    nextAvailable = i;
                    break;
                }
            }
            return nextAvailable;
        }

        /// <summary>
        /// Finds next available Analog Output channel
        /// </summary>
        /// <returns>The next available Analog Output channel</returns>
        public Int32 findnextavailableAout()
        {
            int nextAvailable = -1;
            for (int i = 1; i <= totalaOut420; i++)
            {
                if (!numberedAnalog420s.ContainsKey(i))
                {
                    nextAvailable = i;
                    break;
                }
            }
            return nextAvailable;
        }

        /// <summary>
        /// Finds next available Discrete Output channel
        /// </summary>
        /// <returns>The next available Discrete Output channel</returns>
        public Int32 findnextavailableDout()
        {
            // A registered number outside 1 to 10, such as 0, does not use up any of the slots
            // scanned here.
            int nextAvailable = -1;
            for (int i = 1; i <= totalrelayout; i++)
            {
                if (!numberedRelayOutputs.ContainsKey(i))
                {
                    nextAvailable = i;
                    break;
                }
            }
            return nextAvailable;
        }
    }
}
