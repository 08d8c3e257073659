/*
 * Polls live values from one controller node in the background and shows them as text on the
 * connection lines of the designer canvases. StartExaminer first builds a table that maps each
 * designer item's input and output names to a slot in one of six value arrays, keyed by number
 * types 0 to 5. It then starts a background loop, ReadFSCValues or ReadFSCBValues depending on
 * isFSC, that refreshes those arrays about once a second. At the same time a one-second
 * DispatcherTimer copies the arrays under _valuesLock and writes them into matching connections.
 * EndExaminer stops the timer and cancels the loop, whose finally block then clears every
 * connection's live text.
 */
using DraveZa_Library;
using BelviLia;
using LinqExtensions;
using VelvaVio.NewFileStructure.Communication.Protocols.FCP;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller;
using VelvaVio.View.DesignerCanvas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// All state is static, so one examination at a time shares these fields; StartExaminer throws
    /// while a previous run's timer is still enabled.
    /// </summary>
    public static class FSCExaminer
    {
        /// <summary>
        /// Non-null from StartExaminer until EndExaminer cancels, disposes and clears it; IsRunning
        /// reads it.
        /// </summary>
        private static System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Index into _nodeManager.Nodes of the node whose blocks are mapped.
        /// </summary>
        private static int _nodeNumber;
        /// <summary>
        /// Analog counts are one word per item, so "Words" equals the item count for the 0, 2 and 4
        /// areas.
        /// </summary>
        private static int _totalAnalogOutsWords;
        private static int _totalAnalogRetentiveWords;
        private static int _totalAnalogRetentiveVolatileWords;
        /// <summary>
        /// Discrete "Words" fields are Count / 16 + 1, so 20 items give 2 words and 32 bit slots,
        /// 16 items also give 2 words, and 0 items still give 1 word.
        /// </summary>
        private static int _totalDiscreteOutsWords;
        /// <summary>
        /// Raw discrete item counts; these, not the word counts, decide whether a discrete area is
        /// read at all.
        /// </summary>
        private static int _totalDiscreteOuts;
        private static int _totalDiscreteRetentiveWords;
        private static int _totalDiscreteRetentive;
        private static int _totalDiscreteRetentiveVolatileWords;
        private static int _totalDiscreteRetentiveVolatile;
        private static FSCNodeManager _nodeManager;
        /// <summary>
        /// Number type (0 analog outputs, 1 discrete outputs, 2 analog retentive, 3 discrete
        /// retentive, 4 analog retentive volatile, 5 discrete retentive volatile) to display
        /// strings, one per slot; slots become "?" after a failed read.
        /// </summary>
        private static Dictionary<int, string[]> _valuesByNumberType;
        /// <summary>
        /// For each designer item, number type to the (name, slot index) pairs of its inputs and
        /// outputs found in that area.
        /// </summary>
        private static Dictionary<DesignerItem, Dictionary<int, List<(string Name, int Index)>>> _inOutsByNumberTypeByDesignerItem;
        /// <summary>
        /// Guards _valuesByNumberType between the background read loop and the UI timer.
        /// </summary>
        private static object _valuesLock;
        private static DispatcherTimer _uiTimer;

        /// <summary>
        /// True from StartExaminer until EndExaminer.
        /// </summary>
        public static bool IsRunning => _cancellationTokenSource != null;

        /// <summary>
        /// Replaces the shared collections, lock and timer with new ones so nothing from an earlier
        /// run survives; the count fields are left for BuildInOutAddressTable to overwrite.
        /// </summary>
        private static void Initalize(int nodeNumber, FSCNodeManager nodeManager)
        {
            _valuesByNumberType = new Dictionary<int, string[]>();
            _inOutsByNumberTypeByDesignerItem = new Dictionary<DesignerItem, Dictionary<int, List<(string Name, int Index)>>>();
            _valuesLock = new object();
            _uiTimer = new DispatcherTimer();
            _nodeNumber = nodeNumber;
            _nodeManager = nodeManager;
        }

        public static void StartExaminer(int nodeNumber, FSCNodeManager nodeManager, bool isFSC)
        {
            // On the first call _uiTimer is still null; later calls may start only after
            // EndExaminer has stopped the previous timer.
            if (_uiTimer == null || !_uiTimer.IsEnabled)
            {
                Initalize(nodeNumber, nodeManager);
                // Keeps this run's timer in a local so the finally block below waits on it even if
                // a later start has replaced _uiTimer.
                DispatcherTimer timer = _uiTimer;

                _nodeManager.BuildForExamine();
                // Must run before the arrays are sized below, because it sets the count fields
                // they use.
                FSCExaminer.BuildInOutAddressTable();

                // Each discrete array holds 16 strings per word, the same length the discrete bit
                // buffers of ReadFSCValues copy in place; slots stay null until the first read
                // fills them.
                _valuesByNumberType.Add(0, new string[_totalAnalogOutsWords]);
                _valuesByNumberType.Add(1, new string[_totalDiscreteOutsWords * 16]);
                _valuesByNumberType.Add(2, new string[_totalAnalogRetentiveWords]);
                _valuesByNumberType.Add(3, new string[_totalDiscreteRetentiveWords * 16]);
                _valuesByNumberType.Add(4, new string[_totalAnalogRetentiveVolatileWords]);
                _valuesByNumberType.Add(5, new string[_totalDiscreteRetentiveVolatileWords * 16]);

                // The lambda reads the static field when it runs, so the source is created before
                // the task starts.
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        if (isFSC)
                        {
                            await ReadFSCValues(_cancellationTokenSource.Token);
                        }
                        else
                        {
                            await ReadFSCBValues(_cancellationTokenSource.Token);
                        }
                    }
                    finally
                    {
                        // Runs once the read loop ends after cancellation; it switches to the UI
                        // thread because the connections are canvas children.
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // EndExaminer stops the timer before cancelling, so this wait normally
                            // ends at once; the 100 ms sleeps block the UI thread while it lasts.
                            while (timer.IsEnabled)
                            {
                                System.Threading.Thread.Sleep(100);
                            }

                            // Clears the live text on every connection of every canvas so no stale
                            // value is left shown after the run.
                            foreach (DesignerCanvas canvas in _nodeManager.ExistingCanvas)
                            {
                                foreach (Connection line in canvas.Children.OfType<Connection>())
                                {
                                    line.connVMod.LiveValueTxT = null;
                                }
                            }
                        });
                    }
                });

                // The DispatcherTimer ticks on the dispatcher of the thread that created it in
                // Initalize, so WriteLiveValues can set connection text directly.
                _uiTimer.Interval = TimeSpan.FromMilliseconds(1000);
                _uiTimer.Tick += (_, __) =>
                {
                    FSCExaminer.WriteLiveValues();
                };
                _uiTimer.Start();

                return;
            }
            else
            {
                // Thrown when StartExaminer is called again without EndExaminer having stopped the
                // previous run.
                throw new Exception("The previous examination has not ended");
            }
        }

        /// <summary>
        /// Reverses StartExaminer: the timer stops first so the finally block's wait can end, then
        /// cancellation lets the loop exit at its next check, which may take about a second because
        /// the delays ignore the token.
        /// </summary>
        public static void EndExaminer()
        {
            // Any exception, such as calling this when no examination was started, is shown in a
            // message box rather than rethrown.
            try
            {
                _uiTimer.Stop();

                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();

                // Setting the field to null makes IsRunning false.
                _cancellationTokenSource = null;
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occurred ending FSC live connection examiner please send the following message to the developer:\n\n"
                    + $"Message: { e.Message }\n\nSource: { e.Source }", "FSC Live Connection Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Fills the count fields and _inOutsByNumberTypeByDesignerItem by matching each block's
        /// inputs and outputs against the entry names in the blockware definition lists. An entry's
        /// position in its list is the slot index into the matching value array.
        /// </summary>
        private static void BuildInOutAddressTable()
        {
            OutBuffer.BlockNumberList blockNumberList = _nodeManager.Nodes[_nodeNumber].BlockNumberList;
            // Numbers the blocks of the selected node so that NumberedVisualBlockList and
            // NumberedDesignerItemList below share the same ids.
            blockNumberList.MakeNumberedBlockLists(_nodeManager.Nodes[_nodeNumber], GlobalVariables.LoadedItemDef);
            OutBuffer.BlockwareDefinitions blockwareDefinitions = new OutBuffer.BlockwareDefinitions(_nodeManager.Nodes, _nodeManager.Nodes[_nodeNumber], GlobalVariables.LoadedItemDef);

            _totalAnalogOutsWords = blockwareDefinitions.AnalogOutputs.Count;
            _totalDiscreteOuts = blockwareDefinitions.DiscreteOutputs.Count;

            // Worked example: 33 discrete outputs give 33 / 16 + 1 = 3 words, and the array for
            // type 1 gets 48 slots.
            _totalDiscreteOutsWords = (blockwareDefinitions.DiscreteOutputs.Count / 16) + 1;
            _totalAnalogRetentiveWords = blockwareDefinitions.AnalogRetentive.Count;
            _totalAnalogRetentiveVolatileWords = blockwareDefinitions.AnalogRetentiveVolatile.Count;

            _totalDiscreteRetentiveWords = (blockwareDefinitions.DiscreteRetentive.Count / 16) + 1;
            _totalDiscreteRetentiveVolatileWords = (blockwareDefinitions.DiscreteRetentiveVolatile.Count / 16) + 1;

            _totalDiscreteRetentive = blockwareDefinitions.DiscreteRetentive.Count;
            _totalDiscreteRetentiveVolatile = blockwareDefinitions.DiscreteRetentiveVolatile.Count;

            // Every numbered block gets an entry, even one with no matches, whose inner dictionary
            // is then empty.
            foreach (int blockNumberId in blockNumberList.NumberedVisualBlockList.Keys)
            {
                VisualBlock block = blockNumberList.NumberedVisualBlockList[blockNumberId];
                Dictionary<int, List<(string, int)>> inOutsByNumberType = new Dictionary<int, List<(string, int)>>();
                foreach (Input input in block.Inputs)
                {
                    // The input's position is used to count how many persistent or volatile inputs
                    // come up to and including it.
                    int inputIndex = block.Inputs.IndexOf(input);
                    // Only persistent inputs are looked up; each one is searched in all four
                    // retentive lists, and every matching entry adds a pair.
                    if (input.Persistent)
                    {
                        // The Select turns each entry into (index, name), so Index is the entry's
                        // position in the list, which is the slot number in the value array for
                        // type 2.
                        foreach ((int Index, string value) in blockwareDefinitions.AnalogRetentive.Select((element, index) => (index, element)))
                        {
                            // The k in "P{k}" counts persistent inputs from the first input
                            // through this one; for inputs [A persistent, B not, C persistent], C
                            // matches "B{n}.P2".
                            if (value == $"B{block.blockNumber}.P{block.Inputs.Take(inputIndex + 1).Count(tempInput => tempInput.Persistent)}")
                            {
                                if (!inOutsByNumberType.ContainsKey(2))
                                {
                                    inOutsByNumberType.Add(2, new List<(string, int)>());
                                }

                                inOutsByNumberType[2].Add((input.Name, Index));
                            }
                        }

                        foreach ((int Index, string value) in blockwareDefinitions.DiscreteRetentive.Select((element, index) => (index, element)))
                        {
                            if (value == $"B{block.blockNumber}.P{block.Inputs.Take(inputIndex + 1).Count(tempInput => tempInput.Persistent)}")
                            {
                                if (!inOutsByNumberType.ContainsKey(3))
                                {
                                    inOutsByNumberType.Add(3, new List<(string, int)>());
                                }

                                inOutsByNumberType[3].Add((input.Name, Index));
                            }
                        }

                        // Volatile entries use "VP{k}", where k counts inputs marked Volatile up
                        // to and including this one; the check still happens only for inputs that
                        // are also Persistent.
                        foreach ((int Index, string value) in blockwareDefinitions.AnalogRetentiveVolatile.Select((element, index) => (index, element)))
                        {
                            if (value == $"B{block.blockNumber}.VP{block.Inputs.Take(inputIndex + 1).Count(tempInput => tempInput.Volatile)}")
                            {
                                if (!inOutsByNumberType.ContainsKey(4))
                                {
                                    inOutsByNumberType.Add(4, new List<(string, int)>());
                                }

                                inOutsByNumberType[4].Add((input.Name, Index));
                            }
                        }

                        foreach ((int Index, string value) in blockwareDefinitions.DiscreteRetentiveVolatile.Select((element, index) => (index, element)))
                        {
                            if (value == $"B{block.blockNumber}.VP{block.Inputs.Take(inputIndex + 1).Count(tempInput => tempInput.Volatile)}")
                            {
                                if (!inOutsByNumberType.ContainsKey(5))
                                {
                                    inOutsByNumberType.Add(5, new List<(string, int)>());
                                }

                                inOutsByNumberType[5].Add((input.Name, Index));
                            }
                        }
                    }
                }

                // Outputs are matched against both output lists by "B{n}.O{k}", where k is the
                // 1-based position of the output's name in OutputNames, so the second name matches
                // "B{n}.O2".
                foreach (Output output in blockNumberList.NumberedVisualBlockList[blockNumberId].Outputs)
                {
                    foreach ((int Index, string value) in blockwareDefinitions.AnalogOutputs.Select((element, index) => (index, element)))
                    {
                        if (value == $"B{block.blockNumber}.O{block.OutputNames.ToList().IndexOf(output.Name) + 1}")
                        {
                            if (!inOutsByNumberType.ContainsKey(0))
                            {
                                inOutsByNumberType.Add(0, new List<(string, int)>());
                            }

                            inOutsByNumberType[0].Add((output.Name, Index));
                        }
                    }

                    foreach ((int Index, string value) in blockwareDefinitions.DiscreteOutputs.Select((element, index) => (index, element)))
                    {
                        if (value == $"B{block.blockNumber}.O{block.OutputNames.ToList().IndexOf(output.Name) + 1}")
                        {
                            if (!inOutsByNumberType.ContainsKey(1))
                            {
                                inOutsByNumberType.Add(1, new List<(string, int)>());
                            }

                            inOutsByNumberType[1].Add((output.Name, Index));
                        }
                    }
                }

                // The key is the designer item with the same numbered id as the block; Add throws
                // if the same designer item is already present.
                _inOutsByNumberTypeByDesignerItem.Add(blockNumberList.NumberedDesignerItemList[blockNumberId], inOutsByNumberType);
            }
        }

        /// <summary>
        /// Runs on each timer tick and pushes the current values into the LiveValueTxT of
        /// connections attached to mapped designer items.
        /// </summary>
        private static void WriteLiveValues()
        {
            Dictionary<int, string[]> valuesByNumberTypeClone = null;
            lock (_valuesLock)
            {
                // Copies each array inside the lock so the loop can replace or overwrite arrays
                // while this pass reads a stable snapshot, and so the lock is held only briefly.
                valuesByNumberTypeClone = _valuesByNumberType.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray());
            }

            foreach (DesignerItem designerItem in _inOutsByNumberTypeByDesignerItem.Keys)
            {
                // Items no longer inside a DesignerCanvas are skipped until they are placed on one
                // again.
                if (designerItem.Parent is DesignerCanvas designerItemCanvas)
                {
                    List<Connector> connectors = new List<Connector>();
                    designerItemCanvas.GetConnectors(designerItem, connectors);

                    foreach (Connector connector in connectors)
                    {
                        foreach (Connection line in connector.conVMod.ConnectionsLt)
                        {
                            // Flattens the item's map into (name, slot, number type) triples, so
                            // each connection is compared with every mapped name of the item.
                            foreach ((string Name, int Index, int NumberType) in _inOutsByNumberTypeByDesignerItem[designerItem]
                                .SelectMany(kvp => kvp.Value.Select(value => (Name: value.Name, Index: value.Index, NumberType: kvp.Key))))
                            {
                                // The input side matches on the name alone; the displayed text is
                                // the raw slot value, which is null before the first read.
                                if (line.connVMod.InputBi != null && line.connVMod.InputBi.Name == Name)
                                {
                                    // InternalType values not listed here leave the connection's
                                    // text unchanged.
                                    switch (line.connVMod.InputBi.InternalType)
                                    {
                                        case "BIT":
                                        case "Bit":
                                            {
                                                line.connVMod.LiveValueTxT = valuesByNumberTypeClone[NumberType][Index];
                                                break;
                                            }

                                        case "SINT16":
                                        case "UINT16":
                                        case "register":
                                            {
                                                line.connVMod.LiveValueTxT = valuesByNumberTypeClone[NumberType][Index];
                                                break;
                                            }
                                    }
                                }

                                // The output side also requires that the connection's source
                                // connector belongs to this designer item, and pads the value with
                                // one space on each side.
                                if (line.connVMod.OutputBi != null && line.connVMod.OutputBi.Name == Name && line.connVMod.SourceCt.conVMod.ParentDesignerItemDI == designerItem)
                                {
                                    switch (line.connVMod.OutputBi.InternalType)
                                    {
                                        case "BIT":
                                        case "Bit":
                                            {
                                                line.connVMod.LiveValueTxT = $" {valuesByNumberTypeClone[NumberType][Index]} ";
                                                break;
                                            }

                                        case "SINT16":
                                        case "UINT16":
                                        case "register":
                                            {
                                                line.connVMod.LiveValueTxT = $" {valuesByNumberTypeClone[NumberType][Index]} ";
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads each area with a nonzero count through FSCController.ReadBlockwareAreaSegment,
        /// once per pass, until the token is cancelled. Analog words become decimal strings, and
        /// discrete words are split into one string per bit.
        /// </summary>
        private async static Task ReadFSCValues(System.Threading.CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (_totalAnalogOutsWords > 0)
                    {
                        // Requests _totalAnalogOutsWords words, and the resulting string array
                        // replaces the type 0 array under the lock.
                        ushort[] analogOutputValues = await FSCController.ReadBlockwareAreaSegment(
                            BlockwareAreaModbusAddress.AnalogOutputs,
                            _totalAnalogOutsWords);

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[0] = analogOutputValues.Select(analogOutputValue => analogOutputValue.ToString()).ToArray();
                        }
                    }

                    // Discrete areas are skipped when they have no items, even though their word
                    // counts are at least 1.
                    if (_totalDiscreteOuts > 0)
                    {
                        ushort[] discreteOutputValues = await FSCController.ReadBlockwareAreaSegment(
                            BlockwareAreaModbusAddress.DiscreteOutputs,
                            _totalDiscreteOutsWords);

                        // Buffer sized like the type 1 array so the in-place copy below fills it;
                        // slots past the words actually returned stay null.
                        string[] values = new string[_totalDiscreteOutsWords * 16];
                        for (int i = 0; i < discreteOutputValues.Length; i++)
                        {
                            // Splits the word into bytes in the machine's byte order and each byte
                            // into bit strings.
                            string[] bits = BitConverter.GetBytes(discreteOutputValues[i])
                                .SelectMany(b => b.ToBits().Select(bit => bit.ToString()))
                                .ToArray();

                            // Word i lands at i * bits.Length; with eight bits per byte that is
                            // slots 16i to 16i + 15.
                            Array.Copy(bits, 0, values, i * bits.Length, bits.Length);
                        }

                        lock (_valuesLock)
                        {
                            // Copied into the existing array instead of replacing it, so its
                            // length stays as StartExaminer sized it.
                            Array.Copy(values, _valuesByNumberType[1], values.Length);
                        }
                    }

                    // Same pattern as the analog outputs, for type 2.
                    if (_totalAnalogRetentiveWords > 0)
                    {
                        ushort[] analogRetentiveValues = await FSCController.ReadBlockwareAreaSegment(
                            BlockwareAreaModbusAddress.AnalogRetentive,
                            _totalAnalogRetentiveWords);

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[2] = analogRetentiveValues.Select(analogRetentiveValue => analogRetentiveValue.ToString()).ToArray();
                        }
                    }

                    // Same bit expansion as the discrete outputs, for type 3.
                    if (_totalDiscreteRetentive > 0)
                    {
                        ushort[] discreteRetentiveValues = await FSCController.ReadBlockwareAreaSegment(
                            BlockwareAreaModbusAddress.DiscreteRetentive,
                            _totalDiscreteRetentiveWords);

                        string[] values = new string[_totalDiscreteRetentiveWords * 16];
                        for (int i = 0; i < discreteRetentiveValues.Length; i++)
                        {
                            string[] bits = BitConverter.GetBytes(discreteRetentiveValues[i])
                                .SelectMany(b => b.ToBits().Select(bit => bit.ToString()))
                                .ToArray();

                            Array.Copy(bits, 0, values, i * bits.Length, bits.Length);
                        }

                        lock (_valuesLock)
                        {
                            Array.Copy(values, _valuesByNumberType[3], values.Length);
                        }
                    }

                    // Same pattern as the analog outputs, for type 4.
                    if (_totalAnalogRetentiveVolatileWords > 0)
                    {
                        ushort[] analogRetentiveVolatileValues = await FSCController.ReadBlockwareAreaSegment(
                            BlockwareAreaModbusAddress.AnalogRetentiveVolatile,
                            _totalAnalogRetentiveVolatileWords);

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[4] = analogRetentiveVolatileValues.Select(analogRetentiveVolatileValue => analogRetentiveVolatileValue.ToString()).ToArray();
                        }
                    }

                    // Same bit expansion as the discrete outputs, for type 5.
                    if (_totalDiscreteRetentiveVolatile > 0)
                    {
                        ushort[] discreteRetentiveVolatileValues = await FSCController.ReadBlockwareAreaSegment(
                            BlockwareAreaModbusAddress.DiscreteRetentiveVolatile,
                            _totalDiscreteRetentiveVolatileWords);

                        string[] values = new string[_totalDiscreteRetentiveVolatileWords * 16];
                        for (int i = 0; i < discreteRetentiveVolatileValues.Length; i++)
                        {
                            string[] bits = BitConverter.GetBytes(discreteRetentiveVolatileValues[i])
                                .SelectMany(b => b.ToBits().Select(bit => bit.ToString()))
                                .ToArray();

                            Array.Copy(bits, 0, values, i * bits.Length, bits.Length);
                        }

                        lock (_valuesLock)
                        {
                            Array.Copy(values, _valuesByNumberType[5], values.Length);
                        }
                    }

                    // The pause does not watch the token, so cancellation is noticed at the loop
                    // condition after it.
                    await Task.Delay(1000);
                }
                catch (Exception e)
                {
                    // The exception is dropped; the loop keeps retrying after each failure.
                    _ = e;
                    // Areas read earlier in the same pass keep their new values until the marking
                    // below.
                    await Task.Delay(1000);

                    // Marking is skipped when every slot is already "?"; null slots count as not
                    // "?", so a failure before any read still marks them.
                    if (_valuesByNumberType.Values.SelectMany(values => values).Any(value => value != "?"))
                    {
                        lock (_valuesLock)
                        {
                            // Walks keys 0 to 5, the keys StartExaminer added, and overwrites
                            // every slot in place.
                            for (int i = 0; i < _valuesByNumberType.Count; i++)
                            {
                                for (int j = 0; j < _valuesByNumberType[i].Count(); j++)
                                {
                                    _valuesByNumberType[i][j] = "?";
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads whole areas through FSCBController.ReadBlockwareArea as bytes and converts them.
        /// Unlike ReadFSCValues, several results replace their array with one sized by the item
        /// count rather than the word count.
        /// </summary>
        public async static Task ReadFSCBValues(System.Threading.CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (_totalAnalogOutsWords > 0)
                    {
                        // Each four-byte segment becomes an Int32, and only the first
                        // _totalAnalogOutsWords values are kept.
                        int[] analogOutputValues = (await FSCBController.ReadBlockwareArea(FSCBBlockwareArea.AnalogOutputs, null))
                            .Segment(4)
                            .Select(segment => BitConverter.ToInt32(segment.ToArray(), 0))
                            .Take(_totalAnalogOutsWords)
                            .ToArray();

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[0] = analogOutputValues.Select(analogOutputValue => analogOutputValue.ToString()).ToArray();
                        }
                    }

                    if (_totalDiscreteOuts > 0)
                    {
                        // Every byte is expanded to bits and the first _totalDiscreteOuts are
                        // kept, so the new type 1 array has one slot per item.
                        int[] discreteOutputValues = (await FSCBController.ReadBlockwareArea(FSCBBlockwareArea.DiscreteOutputs, null))
                            .SelectMany(b => b.ToBits())
                            .Take(_totalDiscreteOuts)
                            .ToArray();

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[1] = discreteOutputValues.Select(discreteOutputValue => discreteOutputValue.ToString()).ToArray();
                        }
                    }

                    if (_totalAnalogRetentiveWords > 0)
                    {
                        // Reads the first two bytes of each four-byte segment as a UInt16, with no
                        // Take, so every segment in the area yields a value.
                        ushort[] analogRetentiveValues = (await FSCBController.ReadBlockwareArea(FSCBBlockwareArea.AnalogRetentive, null))
                            .Segment(4)
                            .Select(segment => BitConverter.ToUInt16(segment.ToArray(), 0))
                            .ToArray();

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[2] = analogRetentiveValues.Select(analogRetentiveValue => analogRetentiveValue.ToString()).ToArray();
                        }
                    }

                    if (_totalDiscreteRetentive > 0)
                    {
                        // Buffer of 16 slots per word; for example 2 words give 32 slots, and Take
                        // keeps 32 / 8 = 4 bytes.
                        string[] values = new string[_totalDiscreteRetentiveWords * 16];
                        byte[] discreteRetentiveValues = (await FSCBController.ReadBlockwareArea(FSCBBlockwareArea.DiscreteRetentive, null))
                            .Take(values.Length / 8)
                            .ToArray();

                        // Byte i fills slots starting at i * bits.Length, and any slots beyond the
                        // bytes returned stay null.
                        for (int i = 0; i < discreteRetentiveValues.Length; i++)
                        {
                            string[] bits = discreteRetentiveValues[i].ToBits()
                                .Select(bit => bit.ToString())
                                .ToArray();

                            Array.Copy(bits, 0, values, i * bits.Length, bits.Length);
                        }

                        lock (_valuesLock)
                        {
                            // Copied into the existing type 3 array, so its length stays as
                            // StartExaminer sized it.
                            Array.Copy(values, _valuesByNumberType[3], values.Length);
                        }
                    }

                    if (_totalAnalogRetentiveVolatileWords > 0)
                    {
                        // Same Int32 conversion and Take as the analog outputs, for type 4.
                        int[] analogRetentiveVolatileValues = (await FSCBController.ReadBlockwareArea(FSCBBlockwareArea.AnalogRetentiveVolatile, null))
                            .Segment(4)
                            .Select(segment => BitConverter.ToInt32(segment.ToArray(), 0))
                            .Take(_totalAnalogRetentiveVolatileWords)
                            .ToArray();

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[4] = analogRetentiveVolatileValues.Select(analogOutputValue => analogOutputValue.ToString()).ToArray();
                        }
                    }

                    if (_totalDiscreteRetentiveVolatile > 0)
                    {
                        // Same per-item bit expansion as the discrete outputs, for type 5.
                        int[] discreteOutputValues = (await FSCBController.ReadBlockwareArea(FSCBBlockwareArea.DiscreteRetentiveVolatile, null))
                            .SelectMany(b => b.ToBits())
                            .Take(_totalDiscreteRetentiveVolatile)
                            .ToArray();

                        lock (_valuesLock)
                        {
                            _valuesByNumberType[5] = discreteOutputValues.Select(analogOutputValue => analogOutputValue.ToString()).ToArray();
                        }
                    }

                    // As in ReadFSCValues, the delay ignores the token, and failures below leave
                    // the loop running.
                    await Task.Delay(1000);
                }
                catch (Exception e)
                {
                    _ = e;
                    // After a one-second wait, every slot is set to "?" unless all of them already
                    // are.
                    await Task.Delay(1000);

                    if (_valuesByNumberType.Values.SelectMany(values => values).Any(value => value != "?"))
                    {
                        lock (_valuesLock)
                        {
                            for (int i = 0; i < _valuesByNumberType.Count; i++)
                            {
                                for (int j = 0; j < _valuesByNumberType[i].Count(); j++)
                                {
                                    _valuesByNumberType[i][j] = "?";
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
