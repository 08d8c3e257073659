/*
 * Tracks which numbered channels of four I/O kinds are held by designer items, each kind in its
 * own dictionary keyed by channel number. checkInput registers a block's channel and moves it to
 * the lowest free number when the requested one is taken. removeInput frees a channel. The
 * findnextavailable methods scan from 1 up to the per-kind capacity and return -1 when every
 * channel is used.
 */
using System;
using System.Collections.Generic;
using DraveZa_Library;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.Resources
{
    public class ChannelList
    {
        /// <summary>
        /// Per-kind capacities that bound the free-channel scans: 24 discrete inputs, 10 relay
        /// outputs, 8 analog inputs and 3 analog outputs. Numbering starts at 1.
        /// </summary>
        private int totaldin = 24;
        private int totalrelayout = 10;
        private int totalain = 8;
        private int totalaOut420 = 3;

        /// <summary>
        /// Each key is a channel number and each value is the item that holds it. Because
        /// dictionary keys are unique, a channel has at most one owner.
        /// </summary>
        public Dictionary<int, DesignerItem> numberedAnalogInputs;
        public Dictionary<int, DesignerItem> numberedDiscreteInputs;
        public Dictionary<int, DesignerItem> numberedRelayOutputs;
        public Dictionary<int, DesignerItem> numberedAnalog420s;

        public ChannelList()
        {
            numberedAnalogInputs = new Dictionary<int, DesignerItem>();
            numberedDiscreteInputs = new Dictionary<int, DesignerItem>();
            numberedRelayOutputs = new Dictionary<int, DesignerItem>();
            numberedAnalog420s = new Dictionary<int, DesignerItem>();

        }


        /// <summary>
        /// The block's Name picks the dictionary, and its Value is parsed with Convert.ToInt16 to
        /// get the key. Unknown names are ignored, and removing a number that isn't present changes
        /// nothing.
        /// </summary>
        public void removeInput(BlockItem i)
        {
            switch (i.Name)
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
        /// A free number is registered exactly as given, with no check against the capacity. A
        /// taken number is replaced in the block's Value by the lowest free one, and when none is
        /// free the Value becomes "-1" and a message box is shown.
        /// </summary>
        public void checkInput(BlockItem i, DesignerItem newItem)
        {
            switch (i.Name)
            {
                case "bInChannelAI":
                    if (numberedAnalogInputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // For example, if analog inputs 1 and 2 are held and a new block asks for
                        // 1, Value becomes "3" and channel 3 is registered for the new item.
                        i.Value = findnextavailableAin().ToString();
                        // A result of -1 fails this test, so nothing is registered and the block
                        // keeps -1 as its channel.
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedAnalogInputs.Add(Convert.ToInt16(i.Value), newItem);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "You have already assigned used all the AIN channels for his PCCIV_Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", System.Windows.MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        numberedAnalogInputs.Add(Convert.ToInt16(i.Value), newItem);
                    }
                    break;
                case "bInChannelDI":
                    if (numberedDiscreteInputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // Same reassignment as for analog inputs, but the scan covers discrete
                        // inputs 1 to 24.
                        i.Value = findnextavailableDin().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedDiscreteInputs.Add(Convert.ToInt16(i.Value), newItem);

                        }
                        else
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "You have already assigned used all the DIN channels for his PCCIV_Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", System.Windows.MessageBoxButton.OK);

                        }
                    }
                    else
                    {
                        numberedDiscreteInputs.Add(Convert.ToInt16(i.Value), newItem);

                    }
                    break;
                case "bInChannelAO":
                    if (numberedAnalog420s.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // Analog outputs use the 4-20 dictionary, so only channels 1 to 3 are
                        // available before the block gets -1.
                        i.Value = findnextavailableAout().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedAnalog420s.Add(Convert.ToInt16(i.Value), newItem);

                        }
                        else
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "You have already assigned used all the AOut channels for his PCCIV_Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", System.Windows.MessageBoxButton.OK);

                        }
                    }
                    else
                    {
                        numberedAnalog420s.Add(Convert.ToInt16(i.Value), newItem);

                    }
                    break;
                case "bInChannelDO":
                    if (numberedRelayOutputs.ContainsKey(Convert.ToInt16(i.Value)))
                    {
                        // Discrete outputs map to the relay dictionary and its 10 channels.
                        i.Value = findnextavailableDout().ToString();
                        if (Convert.ToInt16(i.Value) > 0)
                        {
                            numberedRelayOutputs.Add(Convert.ToInt16(i.Value), newItem);

                        }
                        else
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "You have already assigned used all the DOut channels for his PCCIV_Node.  The Channel for this block will be set to -1.  Please make sure to free up a channel for this block or delete it.", "All Channels used", System.Windows.MessageBoxButton.OK);

                        }
                    }
                    else
                    {
                        numberedRelayOutputs.Add(Convert.ToInt16(i.Value), newItem);

                    }
                    break;
            }
        }



        /// <summary>
        /// Scans upward from 1 and returns the first analog-input number not in use. With channels
        /// {1,2,4} held it returns 3, and with all 8 held it returns -1.
        /// </summary>
        public int findnextavailableAin()
        {
            int ind = -1;

            for (int i = 1; i <= totalain; i++)
            {
                if (!this.numberedAnalogInputs.ContainsKey(i))
                {
                    ind = i;
                    break;
                }
            }

            return ind;
        }

        /// <summary>
        /// Same upward scan over discrete inputs 1 to 24.
        /// </summary>
        public int findnextavailableDin()
        {
            int ind = -1;

            for (int i = 1; i <= totaldin; i++)
            {
                if (!this.numberedDiscreteInputs.ContainsKey(i))
                {
                    ind = i;
                    break;
                }
            }

            return ind;
        }

        /// <summary>
        /// Same upward scan over analog outputs 1 to 3.
        /// </summary>
        public int findnextavailableAout()
        {
            int ind = -1;

            for (int i = 1; i <= totalaOut420; i++)
            {
                if (!this.numberedAnalog420s.ContainsKey(i))
                {
                    ind = i;
                    break;
                }
            }

            return ind;
        }

        /// <summary>
        /// Same upward scan over relay outputs 1 to 10.
        /// </summary>
        public int findnextavailableDout()
        {
            int ind = -1;

            for (int i = 1; i <= totalrelayout; i++)
            {
                if (!this.numberedRelayOutputs.ContainsKey(i))
                {
                    ind = i;
                    break;
                }
            }

            return ind;
        }
    }
}
