/*
 * Checks the text form of a Symbol and how XmlInformation objects are ordered.
 */
using System;
using TiaOpennessHelper.Enums;
using TiaOpennessHelper.Models;
using Xunit;

namespace handletiav14.Tests
{
    public class ModelTests
    {
        // XmlInformation is abstract: the library's caller brings the subclass.
        private class Information : XmlInformation
        {
            public Information(TiaXmlType type, string name)
            {
                XmlType = type;
                Name = name;
            }
        }

        [Fact]
        public void A_symbol_quotes_its_first_component_only()
        {
            Symbol symbol = new Symbol();
            Assert.Equal("", symbol.ToString());
            symbol.Components.AddRange(new[] { "A", "B", "C" });
            // Only the first component is quoted and all components are joined by dots, so A, B, C
            // gives "A".B.C; an empty symbol gives "".
            Assert.Equal("\"A\".B.C", symbol.ToString());
        }

        [Fact]
        public void Xml_information_is_ordered_by_type_alone()
        {
            Information block = new Information(TiaXmlType.Block, "Z");
            // Only the type counts: PlcType sorts after Block whatever the names, Block A equals
            // Block Z, and comparing with a string throws ArgumentException.
            Assert.True(new Information(TiaXmlType.PlcType, "A").CompareTo(block) > 0);
            Assert.Equal(0, new Information(TiaXmlType.Block, "A").CompareTo(block));
            Assert.Throws<ArgumentException>(() => block.CompareTo("Block"));
        }
    }
}
