using System;
using System.IO;
using Siemens.Engineering;
using Siemens.Engineering.Compiler;
using Siemens.Engineering.HW;
using Siemens.Engineering.SW;
using Siemens.Engineering.SW.Blocks;
using Siemens.Engineering.SW.Tags;
using Siemens.Engineering.SW.Types;

namespace TiaOpennessHelper
{
    /// <summary>
    /// The Openness calls made on a station's PLC software: find it, compile it, export it.
    /// </summary>
    public static class OpennessHelper
    {
        /// <summary>
        /// "&lt;A&gt;&lt;B&gt;": the names of the objects that failed to export; the caller resets it
        /// before an export.
        /// </summary>
        public static string m_FaultyBlocks = "";

        /// <summary>
        /// The PLC software of the device's first item that holds one, or null for a device without
        /// software.
        /// </summary>
        public static PlcSoftware GetPlcSoftware(Device device)
        {
            foreach (DeviceItem item in device.DeviceItems)
            {
                PlcSoftware plcSoftware = item.GetService<ISoftwareContainer>()?.Software as PlcSoftware;
                if (plcSoftware != null)
                {
                    return plcSoftware;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes every block, PLC data type and tag table as "Name.xml" under path, each group into a
        /// folder of its name. An object that fails is listed in m_FaultyBlocks and the export goes on.
        /// </summary>
        public static void ExportStructure(PlcSoftware plcSoftware, ExportOptions exportOptions, string path)
        {
            ExportBlocks(plcSoftware.BlockGroup, exportOptions, path);
            ExportTypes(plcSoftware.TypeGroup, exportOptions, path);
            ExportTagTables(plcSoftware.TagTableGroup, exportOptions, path);
        }

        private static void ExportBlocks(PlcBlockGroup group, ExportOptions exportOptions, string path)
        {
            foreach (PlcBlock block in group.Blocks)
            {
                ExportObject(block.Name, path, file => block.Export(file, exportOptions));
            }
            foreach (PlcBlockGroup subGroup in group.Groups)
            {
                ExportBlocks(subGroup, exportOptions, Path.Combine(path, subGroup.Name));
            }
        }

        private static void ExportTypes(PlcTypeGroup group, ExportOptions exportOptions, string path)
        {
            foreach (PlcType type in group.Types)
            {
                ExportObject(type.Name, path, file => type.Export(file, exportOptions));
            }
            foreach (PlcTypeGroup subGroup in group.Groups)
            {
                ExportTypes(subGroup, exportOptions, Path.Combine(path, subGroup.Name));
            }
        }

        private static void ExportTagTables(PlcTagTableGroup group, ExportOptions exportOptions, string path)
        {
            foreach (PlcTagTable tagTable in group.TagTables)
            {
                ExportObject(tagTable.Name, path, file => tagTable.Export(file, exportOptions));
            }
            foreach (PlcTagTableGroup subGroup in group.Groups)
            {
                ExportTagTables(subGroup, exportOptions, Path.Combine(path, subGroup.Name));
            }
        }

        private static void ExportObject(string name, string path, Action<FileInfo> export)
        {
            try
            {
                Directory.CreateDirectory(path);
                export(new FileInfo(Path.Combine(path, name + ".xml")));
            }
            catch (Exception)
            {
                m_FaultyBlocks += "<" + name + ">";
            }
        }

        /// <summary>
        /// Compiles the software through its ICompilable service.
        /// </summary>
        public static void CompileObject(Software software)
        {
            software.GetService<ICompilable>().Compile();
        }
    }
}
