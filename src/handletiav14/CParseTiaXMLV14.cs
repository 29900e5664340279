/*
 * Declares two record classes: s7element holds one entry's name, address, data type, comment and
 * sizes, and s7type groups s7element entries under a name and number, starting unresolved with
 * counts at zero.
 */
namespace handletiav14 {
    using Siemens.Engineering;
    using System.Collections.Generic;
    using System.Windows;

    internal class s7element {
        public string varname;
        public string address;
        public string datatype;
        public string comment;
        public int bitoffset = 0;
        public int bitlen = 0;
        public int bytelen = 0;
        public int elements = 0;

    }

    internal class s7type {
        public string m_name;
        public int m_number = 0;
        public bool m_fResolved = false;
        public int m_bitlen = 0;
        public List<s7element> m_elementlist;

        /// <summary>
        /// The list is created here so addElement works on any new instance.
        /// </summary>
        public s7type() {
            m_elementlist = new List<s7element>();
        }
        public void addElement(s7element element) {
            m_elementlist.Add(element);
        }

    }
}
