/*
 * Runs the station helpers against the sample project. The tests compile a station by name, tell
 * PLC stations from the others, and export a PLC's software group by group while collecting
 * failures. They also check that the export converts to the same OPC editor XML as its source
 * folder.
 */
using System.IO;
using System.Linq;
using Siemens.Engineering;
using Siemens.Engineering.HW;
using TiaOpennessHelper;
using Xunit;

namespace handletiav14.Tests
{
    public class OpennessHelperTests
    {
        private static Device Station(CHandleTiaV14 handle, string name)
        {
            // A device has no name of its own, so a station is found by the name of its single
            // device item.
            return handle.m_Project.Devices.Single(device => device.DeviceItems.Single().Name == name);
        }

        // Lines in order, so that the order in which the file system lists the files does not count.
        private static string[] Lines(string xml)
        {
            return xml.Replace("</DB>", "</DB>\n").Split('\n').OrderBy(line => line).ToArray();
        }

        [Fact]
        public void A_station_is_compiled_by_name()
        {
            // A handle with no open project returns 1; once the sample is open, even an unknown
            // station name is expected to return 0.
            Assert.Equal(1, new CHandleTiaV14().CompileStation("PLC_1"));

            CHandleTiaV14 handle = Sample.Open();
            Assert.Equal(0, handle.CompileStation("PLC_1"));
            Assert.Equal(0, handle.CompileStation("PLC_9"));
        }

        // ExportStation calls WPF, which Mono lacks: its export runs here through ExportStructure.
        [Fact]
        public void A_station_is_exported_group_by_group_and_converts_as_its_source()
        {
            CHandleTiaV14 handle = Sample.Open();
            Assert.Null(OpennessHelper.GetPlcSoftware(Station(handle, "HMI_1")));

            string folder = Sample.NewFolder();
            // m_FaultyBlocks is static and only ever appended to, so it is cleared before the
            // export whose failures are checked.
            OpennessHelper.m_FaultyBlocks = "";
            OpennessHelper.ExportStructure(OpennessHelper.GetPlcSoftware(Station(handle, "PLC_2")), ExportOptions.WithDefaults, folder);
            Assert.True(File.Exists(Path.Combine(folder, "Valves", "Valve.xml")));
            // Only the document named Bad fails to export, so the list is <Bad>, five characters
            // long.
            Assert.Equal("<Bad>", handle.GetFaultyBlockNames());
            Assert.Equal(5, handle.GetFaultyBlockNamesLength());

            folder = Sample.NewFolder();
            OpennessHelper.ExportStructure(OpennessHelper.GetPlcSoftware(Station(handle, "PLC_1")), ExportOptions.WithDefaults, folder);
            handle.CreateOpcEditorXml(Sample.Folder("PLC_1"));
            string[] source = Lines(handle.GetCreatedOpcEditorXml());
            handle.CreateOpcEditorXml(folder);
            Assert.Equal(source, Lines(handle.GetCreatedOpcEditorXml()));
            Assert.Equal(8, Directory.GetFiles(folder).Length);
        }
    }
}
