namespace DraveZa_Library
{
    /// <summary>
    /// The memory limits of one firmware target of a blockware version, as read by
    /// FirmwareSpecLoader. Version comes from the file name, the rest from the file.
    /// </summary>
    public class FirmwareSpecs
    {
        public int Version;
        public string ReleaseName = "";

        public int MAX_NUM_NODES;
        public int MAX_NUM_BLOCKS;
        public int BLOCK_DATA_SIZE;
        public int MAX_MODBUS_REGISTERS;
        public int MAX_MODBUS_COILS;

        public int TAGSPACE_VERSION;
        public int MAX_NUM_ANALOG_TAGS;
        public int ANALOG_TAGS_MEMORY_SIZE_BYTES;
        public int MAX_NUM_ANALOG_SYS_TAGS;
        public int ANALOG_SYS_TAGS_MEMORY_SIZE_BYTES;
        public int MAX_NUM_ANALOG_TEMP_TAGS;
        public int ANALOG_TEMP_TAGS_MEMORY_SIZE_BYTES;
        public int MAX_NUM_DISCRETE_TAGS;
        public int DISCRETE_TAGS_MEMORY_SIZE_BYTES;
        public int MAX_NUM_DISCRETE_SYS_TAGS;
        public int DISCRETE_SYS_TAGS_MEMORY_SIZE_BYTES;
        public int MAX_NUM_DISCRETE_TEMP_TAGS;
        public int DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES;

        public int NUM_MESSAGES;
        public int NUM_BYTES_IN_MESSAGE;
        public int MESSAGE_MEMORY_SIZE_BYTES;

        // Written in order into the generated C enums, so each entry's index is its C value.
        public string[] PASSWORD_LEVEL_ENUMS = new string[0];
        public string[] VALUE_TYPE_ENUMS = new string[0];
    }
}
