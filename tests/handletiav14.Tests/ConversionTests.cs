/*
 * Tests that a PLC project export folder is turned into one XML string of `plctags`, with the
 * address areas and data blocks in a fixed order, and that the converter reports the types and
 * blocks it could not resolve. Each test builds a fresh converter, calls CreateOpcEditorXml on a
 * folder and then reads back the created XML and the unresolved lists. The last test writes two
 * preference values to the current user's registry before converting and always deletes them
 * afterwards.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace handletiav14.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Registry key whose values the converter reads as preferences; only the last test writes
        /// to it.
        /// </summary>
        private const string Preferences = "SOFTWARE\\Wow6432Node\\ALVOVIK belsara GmbH\\OPCEditor\\Preferences";

        /// <summary>
        /// CreateOpcEditorXml returns the length of the XML it built, so every conversion also
        /// checks that this count matches the string that GetCreatedOpcEditorXml hands back.
        /// </summary>
        private static string Convert(string folder)
        {
            IHandleTiaV14Interface handle = new CHandleTiaV14();
            int length = handle.CreateOpcEditorXml(folder);
            Assert.Equal(handle.GetCreatedOpcEditorXml().Length, length);
            return handle.GetCreatedOpcEditorXml();
        }

        /// <summary>
        /// Builds one expected item line: always active, never read-only, and ended by a newline,
        /// as the converter writes it.
        /// </summary>
        private static string Item(string address, string canonicalType, int length, string name, string nativeType)
        {
            return string.Format("<Item Address=\"{0}\" CanonicalType=\"{1}\" DataLen=\"{2}\" IsActive=\"1\" Name=\"{3}\" NativeType=\"{4}\" ReadOnly=\"0\"/>\n", address, canonicalType, length, name, nativeType);
        }

        [Fact]
        public void Tag_table_areas_and_a_standard_DB_are_converted()
        {
            string xml = Convert(Sample.Folder("PLC_1"));

            // Each area tag is a block of its own, in the order E, A, M, T, Z. In the Clock
            // struct, YEAR takes 2 bytes at M20, the six single bytes follow at M22 to M27, and
            // NANOSECOND takes 4 bytes at M28.
            Assert.StartsWith("<plctags>"
                + "<E>\n" + Item("E0.1", "VT_BOOL", 1, "Start", "BOOL") + "</E>\n"
                + "<A>\n" + Item("A1.0", "VT_BOOL", 1, "Lamp", "BOOL") + "</A>\n"
                + "<M>\n"
                // A tag of a built-in structure is closed before the next tag.
                + "<Struct Name=\"Clock\">\n" + Item("M20.0", "VT_UI2", 2, "YEAR", "WORD")
                + Item("M22.0", "VT_UI1", 1, "MONTH", "BYTE") + Item("M23.0", "VT_UI1", 1, "DAY", "BYTE")
                + Item("M24.0", "VT_UI1", 1, "WEEKDAY", "BYTE") + Item("M25.0", "VT_UI1", 1, "HOUR", "BYTE")
                + Item("M26.0", "VT_UI1", 1, "MINUTE", "BYTE") + Item("M27.0", "VT_UI1", 1, "SECOND", "BYTE")
                + Item("M28.0", "VT_UI4", 4, "NANOSECOND", "DWORD") + "</Struct>\n"
                + Item("MW10", "VT_I2", 2, "Level", "INT") + "</M>\n"
                + "<T>\n" + Item("T3", "VT_UI2", 2, "Delay", "WORD") + "</T>\n"
                + "<Z>\n" + Item("Z5", "VT_UI2", 2, "Pieces", "WORD") + "</Z>\n", xml);
            // The quoted block name comes out escaped as &quot; unless the preference that drops
            // quotation marks is set.
            Assert.Contains("<DB DBNr=\"DB 1\" Name=\"&quot;Data&quot;\">\n"
                + Item("DB1.DBW0", "VT_I2", 2, "Count", "INT")
                + Item("DB1.DBX2.0", "VT_BOOL", 1, "Flag", "BOOL")
                + "<Struct Name=\"Axis\">\n"
                + Item("DB1.DBW4", "VT_I2", 2, "Speed", "INT")
                + Item("DB1.DBX6.0", "VT_BOOL", 1, "Run", "BOOL")
                + "</Struct>\n", xml);
            Assert.EndsWith("</DB></plctags>", xml);
        }

        [Fact]
        public void Arrays_instance_DBs_and_what_cannot_be_resolved()
        {
            // The handle is kept here because the unresolved lists are read from it after the
            // conversion.
            IHandleTiaV14Interface handle = new CHandleTiaV14();
            handle.CreateOpcEditorXml(Sample.Folder("PLC_1"));
            string xml = handle.GetCreatedOpcEditorXml();

            // An array of a UDT is unfolded item by item, an array of String into one item per string.
            Assert.Contains("<Struct Name=\"Axes[1]\">\n"
                + Item("DB1.DBW12", "VT_I2", 2, "Speed", "INT")
                + Item("DB1.DBX14.0", "VT_BOOL", 1, "Run", "BOOL")
                + "</Struct>\n"
                + Item("DB1.DBX16.0", "VT_BSTR", 6, "Names[0]", "STRING[4]")
                + Item("DB1.DBX22.0", "VT_BSTR", 6, "Names[1]", "STRING[4]"), xml);
            // The sections of an instance DB follow each other on word boundaries; Temp takes no room.
            Assert.Contains("<DB DBNr=\"DB 2\" Name=\"&quot;Drive_DB&quot;\">\n"
                + Item("DB2.DBX0.0", "VT_BOOL", 1, "Start", "BOOL")
                + Item("DB2.DBX2.0", "VT_BOOL", 1, "Busy", "BOOL")
                + Item("DB2.DBW4", "VT_I2", 2, "Count", "INT")
                + "</DB>", xml);
            // The optimized DB is left out, as is the DB that uses the type that cannot be resolved.
            Assert.DoesNotContain("DB 3", xml);
            Assert.DoesNotContain("DB 4", xml);
            // Each length equals the length of its string, for example 8 for "<Broken>" and 0 for
            // an empty list.
            Assert.Equal("<Broken>", handle.GetUnresovledTypes());
            Assert.Equal(8, handle.GetUnresovledTypesLength());
            Assert.Equal("<Spare>", handle.GetUnresovledDatablocks());
            Assert.Equal(7, handle.GetUnresovledDatablocksLength());
            Assert.Equal("", handle.GetUnresovledSymbols());
            Assert.Equal(0, handle.GetUnresovledSymbolsLength());
        }

        [Fact]
        public void A_folder_without_an_export_gives_empty_tags()
        {
            // With nothing to convert, only the empty root element is left.
            Assert.Equal("<plctags></plctags>", Convert(Sample.NewFolder()));
        }

        [Fact]
        public void Preferences_keep_string_arrays_whole_and_drop_quotation_marks()
        {
            // ExpandArrays "0" and NoQuotationMarks "1" are written before the conversion, because
            // they change the output shown below.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Preferences))
            {
                key.SetValue("ExpandArrays", "0");
                key.SetValue("NoQuotationMarks", "1");
            }
            try
            {
                string xml = Convert(Sample.Folder("PLC_1"));

                Assert.Contains("<DB DBNr=\"DB 1\" Name=\"Data\">\n", xml);
                // Without expansion, the array becomes one item of 2 × 6 = 12 bytes, with its
                // element count in brackets after the address.
                Assert.Contains(Item("DB1.DBX16.0[2]", "VT_ARRAY|VT_BSTR", 12, "Names", "ARRAY[0..1] OF STRING[4]"), xml);
            }
            finally
            {
                // The key is removed even if an assertion fails, so other tests run with the
                // default behaviour.
                Registry.CurrentUser.DeleteSubKeyTree(Preferences);
            }
        }
    }
}
