using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.XPath;

namespace DraveZa_Library
{
    /// <summary>
    /// Finds the firmware specs of one blockware version. Each is a file in the ItemDefs folder
    /// named "firmspec{blockware version}_{spec version}", e.g. "firmspec1_2", holding
    /// &lt;FirmwareSpec&gt; with a ReleaseName and one GlobalLimits element per FirmwareSpecs
    /// field (id = field name, Value = number, or a comma-separated list for the enum arrays).
    /// </summary>
    public class FirmwareSpecLoader
    {
        const string _sSpecPrefix = "firmspec";
        const string _sItemDefFolder = "ItemDefs";

        DingoItemDef m_def;
        Common m_common = new Common();

        public FirmwareSpecLoader(DingoItemDef def)
        {
            m_def = def;
        }

        /// <summary>
        /// One FirmwareSpecs per matching file, in the order Directory.GetFiles returns them.
        /// Throws DirectoryNotFoundException if the ItemDefs folder is absent.
        /// </summary>
        public List<FirmwareSpecs> getAvailableFirmwareSpecs()
        {
            List<FirmwareSpecs> list = new List<FirmwareSpecs>();
            string AppPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string prefix = $"{_sSpecPrefix}{m_def.Version}_";
            foreach (string file in Directory.GetFiles($"{AppPath}\\{_sItemDefFolder}"))
            {
                string fileName = Path.GetFileName(file);
                if (fileName.StartsWith(prefix))
                {
                    list.Add(LoadSpecFile(file, Int32.Parse(fileName.Substring(prefix.Length))));
                }
            }
            return list;
        }

        /// <summary>
        /// GlobalLimits whose id names no field are skipped, as DingoItemDef skips the limits it
        /// does not use.
        /// </summary>
        FirmwareSpecs LoadSpecFile(string fileName, int version)
        {
            FirmwareSpecs specs = new FirmwareSpecs();
            specs.Version = version;
            XPathNavigator nav = new XPathDocument(fileName).CreateNavigator();
            specs.ReleaseName = nav.SelectSingleNode("/FirmwareSpec/ReleaseName").Value.Trim(m_common.whiteSpace);
            XPathNodeIterator iter = nav.Select("/FirmwareSpec/GlobalLimits");
            while (iter.MoveNext())
            {
                FieldInfo field = typeof(FirmwareSpecs).GetField(iter.Current.GetAttribute("id", ""));
                string value = iter.Current.SelectSingleNode("Value").Value.Trim(m_common.whiteSpace);
                if (field == null)
                    continue;
                if (field.FieldType == typeof(string[]))
                    field.SetValue(specs, value.Split(',').Select(s => s.Trim(m_common.whiteSpace)).ToArray());
                else
                    field.SetValue(specs, Convert.ToInt32(value));
            }
            return specs;
        }
    }
}
