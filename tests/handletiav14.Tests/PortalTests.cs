/*
 * Checks the handle's portal lifecycle, how a failed open is reported and the station list. It
 * also covers two registry lookups: the diagnostics switch and the install folder from which the
 * Openness assembly is loaded.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace handletiav14.Tests
{
    public class PortalTests
    {
        [Fact]
        public void A_portal_is_started_and_disposed()
        {
            IHandleTiaV14Interface handle = new CHandleTiaV14();
            // Disposing before any portal has started returns 1; after StartTIA the same call
            // returns 0.
            Assert.Equal(1, handle.DisposeTIA());
            Assert.Equal(0, handle.StartTIA(0));
            Assert.Equal(0, handle.DisposeTIA());
        }

        [Fact]
        public void A_project_opens_once_its_prompt_is_answered_and_closes()
        {
            // Projects.Open throws unless a Confirmation subscriber handles the prompt with Yes,
            // so the 0 returned inside Sample.Open shows that the handle answered it.
            IHandleTiaV14Interface handle = Sample.Open();
            Assert.Equal(0, handle.CloseProject());
        }

        [Fact]
        public void A_failed_open_tells_what_failed_and_why()
        {
            IHandleTiaV14Interface handle = new CHandleTiaV14();
            handle.StartTIA(0);
            string missing = Sample.Folder("Missing.ap14");

            Assert.Equal(1, handle.OpenProject(missing));
            // Projects.Open throws a message made of blocks separated by blank lines; the handle
            // is expected to drop the headline and the trailing line break and to join the
            // remaining blocks with a single \r\n.
            string error = "The project " + missing + " could not be opened.\r\nThe file does not exist.";
            Assert.Equal(error, handle.GetLastTiaError());
            Assert.Equal(error.Length, handle.GetLastTiaErrorLength());
        }

        [Fact]
        public void The_station_list_names_the_devices_with_software()
        {
            IHandleTiaV14Interface closed = new CHandleTiaV14();
            Assert.Equal("", closed.GetStationList());
            Assert.Equal(0, closed.GetStationListLength());

            IHandleTiaV14Interface handle = Sample.Open();
            // HMI_1 holds no XML documents and so has no PLC software; the two PLCs, in name
            // order, give <PLC_1><PLC_2>, 7 characters each and 14 in all.
            Assert.Equal("<PLC_1><PLC_2>", handle.GetStationList());
            Assert.Equal(14, handle.GetStationListLength());
        }

        [Fact]
        public void The_diagnostics_switch_is_read_from_the_registry()
        {
            const string diagnostics = "SOFTWARE\\Wow6432Node\\RenneTo GmbH\\dg\\opcv4";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(diagnostics))
                {
                    // The editordiag value is read when a handle is constructed: "1" turns
                    // m_fEnableDiag on and "0" turns it off. The key is deleted afterwards even
                    // when an assertion fails.
                    key.SetValue("editordiag", "1");
                    Assert.True(new CHandleTiaV14().m_fEnableDiag);
                    key.SetValue("editordiag", "0");
                    Assert.False(new CHandleTiaV14().m_fEnableDiag);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(diagnostics);
            }
        }

        [Fact]
        public void The_Openness_assembly_is_found_in_the_install_folder()
        {
            const string openness = "SOFTWARE\\Wow6432Node\\Siemens\\Automation\\_InstalledSW\\TIAP14\\TIA_Opns";
            string name = typeof(Siemens.Engineering.TiaPortal).Assembly.FullName;
            Registry.LocalMachine.DeleteSubKeyTree(openness, false);
            // With the install key removed, the resolver returns null.
            Assert.Null(CHandleTiaV14.MyResolver(null, new ResolveEventArgs(name)));

            string install = Sample.NewFolder() + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(install, "PublicAPI", "V14"));
            // A copy of the loaded assembly is placed at PublicAPI\V14\Siemens.Engineering.dll
            // under the folder written to the key's Path value, so the resolver is expected to
            // load an assembly with the same full name.
            File.Copy(typeof(Siemens.Engineering.TiaPortal).Assembly.Location, Path.Combine(install, "PublicAPI", "V14", "Siemens.Engineering.dll"));
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(openness))
                {
                    key.SetValue("Path", install);
                }
                Assembly found = CHandleTiaV14.MyResolver(null, new ResolveEventArgs(name));
                Assert.Equal(name, found.FullName);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(openness);
            }
        }
    }
}
