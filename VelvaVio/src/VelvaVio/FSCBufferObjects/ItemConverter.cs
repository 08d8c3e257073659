/*
 * Copies field values between BlockItem and the Input and Output types, in both directions. Each
 * of the four static methods builds a new object and shares no state with the others. Going to a
 * BlockItem, every item gets a zero-based itemID: inputs are numbered from their own inputNumber,
 * and outputs are placed after all inputs using the input count the caller passes. Outputs always
 * become Tagable, while inputs become Tagable only when retentive.
 */
using DraveZa_Library;
using VelvaVio;
using BelviLia;

namespace VelvaVio.FSCBufferObjects
{
    public static class ItemConverter
    {
        /// <summary>
        /// Default, Min, Max and DefaultTagType go to the constructor. The initializer then sets
        /// ValueType, Value and the rest, mapping Retentive to Persistent and VolatileNum to
        /// volatileNumber.
        /// </summary>
        public static Input _BlockItemToInput(BlockItem input)
        {
            Input newInput = new Input(input.Default,input.Min,input.Max,input.DefaultTagType)
            {
                Value = input.Value,
                valType = input.InternalType,
                ValueType = input.DefaultTagType,
                readValue = input.readValue,
                Name = input.Name,
                shortName = input.shortName,
                DisplayName = input.DisplayName,
                Description = input.Description,
                Persistent = input.Retentive,
                Volatile = input.Volatile,
                volatileNumber = input.VolatileNum,
                inputNumber = input.inputNumber,
                parameterNumber = input.parameterNumber,
                source = input.source,
                displayInBlock = input.displayInBlock
            };
            
            

            return newInput;
        }

        /// <summary>
        /// Carries fewer fields than the input conversion: no retentive flag, no input or parameter
        /// numbers, no source, no display flag, and no tag type passed to the constructor.
        /// </summary>
        public static Output _BlockItemToOutput(BlockItem output)
        {
            Output newOutput = new Output(output.Default, output.Min, output.Max)
            {
                Value = output.Value,
                valType = output.InternalType,
                ValueType = output.DefaultTagType,
                readValue = output.readValue,
                Name = output.Name,
                shortName = output.shortName,
                DisplayName = output.DisplayName,
                Description = output.Description,
                Volatile = output.Volatile,
                outputNumber = output.outputNumber
            };

            return newOutput;
        }

        /// <summary>
        /// Min1 fills two constructor arguments, and Max1 fills the next two.
        /// </summary>
        public static BlockItem _InputToBlockItem(Input input)
        {
            BlockItem newBlockItem = new BlockItem(input.Value, input.Min1, input.Min1, input.Max1, input.Max1, input.ValueType)
            {
                Name = input.Name,
                shortName = input.shortName,
                DisplayName = input.DisplayName,
                Description = input.Description,
                Value = input.Value,
                readValue = input.readValue,
                DefaultTagType = input.ValueType,
                InternalType = input.valType,
                Retentive = input.Persistent,
                inputNumber = input.inputNumber,
                parameterNumber = input.parameterNumber,
                Volatile = input.Volatile,
                VolatileNum = input.volatileNumber
            };

            if (newBlockItem.Retentive == true)
                newBlockItem.Tagable = true;

            // itemID is inputNumber minus one, so input 1 becomes ID 0. An inputNumber of 0 gives
            // -1, which Convert.ToUInt16 rejects with an OverflowException.
            newBlockItem.itemID = System.Convert.ToUInt16(input.inputNumber - 1);
            newBlockItem.source = input.source;

            newBlockItem.displayInBlock = input.displayInBlock;

            return newBlockItem;            
        }

        public static BlockItem _OutputToBlockItem(Output output, ushort inputcount)
        {
            BlockItem newBlockItem = new BlockItem(output.Value, output.Min, output.Min, output.Max, output.Max, output.ValueType)
            {
                Name = output.Name,
                shortName = output.shortName,
                DisplayName = output.DisplayName,
                Description = output.Description,
                Value = output.Value,
                readValue = output.readValue,
                DefaultTagType = output.ValueType,
                InternalType = output.valType,
                outputNumber = output.outputNumber                
            };

            // Outputs are numbered after the inputs: with inputcount 3, output 1 gets ID 3 and
            // output 2 gets ID 4, following input IDs 0 to 2.
            newBlockItem.itemID = System.Convert.ToUInt16(inputcount + output.outputNumber - 1);

            newBlockItem.Volatile = output.Volatile;
            newBlockItem.Tagable = true;

            return newBlockItem;
        }


    }
}
