using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BelviLia
{
    /// <summary>
    /// The memory limits of one controller memory map, read from "ItemDefs\fscmap{Version}A" beside
    /// the program. The file is XML laid out like an fscdef file: a ReleaseName element, and
    /// GlobalLimits elements whose id names one of the properties below and whose Value child holds
    /// its value. SYSTEM_PARAMETER_FORMAT and CONFIG_INFO_FORMAT are comma-separated names, tERROR
    /// is C text written into Blockdef.h as it stands, and the rest are numbers (invariant culture).
    /// A limit the file leaves out stays 0 or null; an id naming no property is ignored.
    /// </summary>
    public class FSCMemoryMap
    {
        public int Version { get; set; }
        public string ReleaseName { get; set; }

        public int MAX_CHARS_BLOCKWARE_NAME { get; set; }
        public int MAX_NUM_BLOCKS { get; set; }
        public int MAX_ANALOG_OUTPUTS { get; set; }
        public int MAX_ANALOG_RETENTIVE { get; set; }
        public int RETENTIVE_ANALOG_BYTES { get; set; }
        public int MAX_DISCRETE_OUTPUTS { get; set; }
        public int MAX_DISCRETE_RETENTIVE { get; set; }
        public double RETENTIVE_DISCRETE_BYTES { get; set; }
        public int MAX_BLOCK_INPUTS { get; set; }
        public int INPUT_BYTES { get; set; }
        public int MAX_BLOCK_STORAGE { get; set; }
        public int MAX_BLOCK_RETENTIVE_STORAGE { get; set; }
        public int MAX_MODBUS_REGISTERS { get; set; }
        public int MAX_MODBUS_COILS { get; set; }
        public int MAX_ANALOG_RETENTIVE_VOLATILE { get; set; }
        public int VOLATILE_ANALOG_BYTES { get; set; }
        public int MAX_DISCRETE_RETENTIVE_VOLATILE { get; set; }
        public double VOLATILE_DISCRETE_BYTES { get; set; }
        public int MAX_ANALOG_BROADCAST_ITEMS_PER_NODE { get; set; }
        public int MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE { get; set; }
        public int MAX_NUM_NODES { get; set; }
        public int BROADCAST_ITEM_BYTES { get; set; }
        public string[] SYSTEM_PARAMETER_FORMAT { get; set; }
        public string[] CONFIG_INFO_FORMAT { get; set; }
        public string tERROR { get; set; }

        /// <summary>
        /// Reads the map file of this version; a missing file throws FileNotFoundException.
        /// </summary>
        public FSCMemoryMap(int version)
        {
            string path = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            XElement root = XElement.Load(path + String.Format("\\{0}\\{1}{2}A", FSCMemModifier.MapFolder, FSCMemModifier.MapPrefix, version));

            ReleaseName = ((string)root.Element("ReleaseName") ?? "").Trim();
            foreach (XElement limit in root.Elements("GlobalLimits"))
            {
                PropertyInfo prop = GetType().GetProperty((string)limit.Attribute("id") ?? "");
                string val = ((string)limit.Element("Value") ?? "").Trim();
                if (prop == null)
                    continue;
                if (prop.PropertyType == typeof(string[]))
                    prop.SetValue(this, val.Split(',').Select(s => s.Trim()).ToArray());
                else
                    prop.SetValue(this, Convert.ChangeType(val, prop.PropertyType, CultureInfo.InvariantCulture));
            }
            Version = version;
        }
    }

    /// <summary>
    /// Finds the memory maps an item definition can be adjusted to (FSCItemDef.GetMemAdjustedItemDef).
    /// </summary>
    public class FSCMemModifier
    {
        internal const string MapFolder = "ItemDefs";
        internal const string MapPrefix = "fscmap";

        private FSCItemDef itemDef;
        private List<FSCMemoryMap> maps;

        public FSCMemModifier(FSCItemDef def)
        {
            itemDef = def;
        }

        /// <summary>
        /// Loads every "fscmap{N}A" file in the ItemDefs folder whose version N the definition lists
        /// in COMPATIBLE_MEMORY_MAP_VERSIONS; a definition that lists none takes every map.
        /// </summary>
        public List<FSCMemoryMap> getAvailableMaps()
        {
            maps = new List<FSCMemoryMap>();
            string path = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            foreach (string file in Directory.GetFiles(String.Format("{0}\\{1}", path, MapFolder)))
            {
                string name = System.IO.Path.GetFileName(file);
                if (name.StartsWith(MapPrefix) && name.EndsWith("A"))
                {
                    int version = int.Parse(name.Substring(MapPrefix.Length, name.Length - 1 - MapPrefix.Length));
                    if ((itemDef.COMPATIBLE_MEMORY_MAP_VERSIONS == null) || itemDef.COMPATIBLE_MEMORY_MAP_VERSIONS.Contains(version))
                        maps.Add(new FSCMemoryMap(version));
                }
            }
            return maps;
        }

        /// <summary>
        /// The map of this version among the available ones (loaded on first use if
        /// getAvailableMaps has not run); throws KeyNotFoundException when there is none.
        /// </summary>
        public FSCMemoryMap GetMemMap(int version)
        {
            FSCMemoryMap map = (maps ?? getAvailableMaps()).Find(m => m.Version == version);
            if (map == null)
                throw new KeyNotFoundException(String.Format("Memory map {0} is not available for blockware {1}", version, itemDef.ReleaseName));
            return map;
        }
    }
}
