/*
 * Reads XML exports of PLC program objects found under a directory and turns them into one XML
 * text of tag items with addresses, type names and lengths. Three lists of s7type hold the parsed
 * data types, data blocks and tag tables. Each is a flat element list in which Struct and
 * EndStruct entries mark nesting. CreateOpcEditorXmlFromExportPath runs a fixed order: parse and
 * size the types in rounds, parse and size the data blocks using the resolved types, and parse the
 * tag tables. It then writes the E, A, M, T and Z area sections and one DB section per resolved
 * block. Sizing walks each element list recursively, aligns values to byte or 16-bit boundaries,
 * and rewrites the list in place, replacing variables of known types and arrays by expanded member
 * entries. Two registry preferences read in the constructor decide whether string arrays are
 * expanded and whether DB names get quotation marks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace handletiav14
{
    /// <summary>
    /// Holds the state of one conversion: the type list (built-in structures first, then parsed
    /// types), the data block list and the tag table list. These fill up in the order
    /// CreateOpcEditorXmlFromExportPath calls the parse methods, and the later sizing and output
    /// steps read and rewrite them in place. Nothing in the class clears these lists, so a second
    /// run on the same instance adds its entries to those of the first run.
    /// </summary>
    class CParseTiaXMLV14
    {
        //Member Variables
        List<s7type> m_s7typelist;
        /// <summary>
        /// Parsed global and instance data blocks. Each keeps its DB number in m_number and gets
        /// bit offsets and DB addresses from CalculateS7DatablockOffsets; only the ones that
        /// resolve are written out.
        /// </summary>
        List<s7type> m_s7datablocklist;
        /// <summary>
        /// One s7type per tag table. Each element is a tag whose address is in area notation such
        /// as E1.3 or MW10, not a DB address, and whose members, if any, are addressed by
        /// CalculateS7GlobalFromType.
        /// </summary>
        List<s7type> m_s7symtablist;
        /// <summary>
        /// Names accepted as array element types by GetBitlenForType: the built-in names from
        /// AddBasicDatatypes plus every user type name that CalculateS7TypeOffsets resolves. The
        /// match there is by substring, so an element type passes when it contains any listed name.
        /// </summary>
        List<string> m_Datatypes;

        /// <summary>
        /// Names of types still unresolved after all rounds of CalculateS7TypeOffsets, each wrapped
        /// as &lt;Name&gt; and concatenated; that method clears it before it starts.
        /// </summary>
        public string m_unresolvableTypes;
        /// <summary>
        /// Same &lt;Name&gt; format for data blocks, cleared and filled by
        /// CalculateS7DatablockOffsets. The blocks listed here get no addresses and no DB section
        /// in the output.
        /// </summary>
        public string m_unresolvableDatablocks;
        /// <summary>
        /// Tag tables left without elements, in the same &lt;Name&gt; format.
        /// CalculateS7SymtabOffsets appends to it, and after the constructor nothing in the class
        /// clears it.
        /// </summary>
        public string m_unresolvedSymbols;

        /// <summary>
        /// When true, an array of String is replaced by one entry per item, each written as its own
        /// output item. When false it stays one entry carrying the item count, and
        /// GetNativeTypeFromPLCType keeps the array declaration as its native type. Arrays of
        /// Struct and of user types are unfolded either way.
        /// </summary>
        public bool m_fResolveArrays;
        /// <summary>
        /// When true, CreateOpcEditorDBXMLSegment writes the DB name without the surrounding
        /// &amp;quot; entities.
        /// </summary>
        public bool m_fNoQuotationMarks;

        /// <summary>
        /// Sets the defaults, loads the built-in names and structures, and then lets the per-user
        /// registry preferences override the two flags.
        /// </summary>
        public CParseTiaXMLV14()
        {
            m_s7typelist = new List<s7type>();
            m_s7datablocklist = new List<s7type>();
            m_s7symtablist = new List<s7type>();
            m_Datatypes = new List<string>();

            // Both calls must come before any parsing. AddBasicStructures puts the built-in
            // structures at the head of m_s7typelist, ahead of types parsed later, and
            // GetComplexType returns the first resolved entry with a matching name.
            AddBasicDatatypes();
            AddBasicStructures();

            m_unresolvableTypes = "";
            m_unresolvableDatablocks = "";
            m_unresolvedSymbols = "";

            // Defaults that stay in force when the preferences key is absent: string arrays
            // expanded, quotation marks written.
            m_fResolveArrays = true;
            m_fNoQuotationMarks = false;

            // The key under the 32-bit registry view path is tried first, then the plain path. If
            // neither exists, the defaults above stay and no value is read.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\ALVOVIK belsara GmbH\\OPCEditor\\Preferences");
            if (rk == null)
            {
                rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\ALVOVIK belsara GmbH\\OPCEditor\\Preferences");
            }
            if (rk != null)
            {
                // A present value of "0" turns expansion off and any other value turns it on. A
                // missing value also turns it off, unlike a missing key, which keeps the default
                // true.
                Object o = rk.GetValue("ExpandArrays");
                if (o != null)
                {
                    if (o.ToString() == "0")
                    {
                        m_fResolveArrays = false;
                    }
                    else
                    {
                        m_fResolveArrays = true;
                    }
                }
                else
                {
                    m_fResolveArrays = false;
                }
                // Only the exact text "1" switches quotation marks off; any other value, or no
                // value, leaves the default false.
                o = rk.GetValue("NoQuotationMarks");
                if (o != null)
                {
                    if (o.ToString() == "1")
                    {
                        m_fNoQuotationMarks = true;
                    }
                }
                // Reached only when one of the two keys was opened, so the handle opened above is
                // the one released.
                rk.Close();
            }
        }

        /// <summary>
        /// Seeds m_Datatypes with the built-in type names. GetBitlenForType only unfolds an Array
        /// declaration whose element type contains one of these names. For that reason Struct must
        /// be listed for arrays of Struct, and a user type is accepted as an element type only
        /// after CalculateS7TypeOffsets has appended its name.
        /// </summary>
        public void AddBasicDatatypes()
        {
            m_Datatypes.Add("Bool");
            m_Datatypes.Add("Byte");
            m_Datatypes.Add("Char");
            m_Datatypes.Add("Int");
            m_Datatypes.Add("Word");
            m_Datatypes.Add("S5Time");
            m_Datatypes.Add("Date");
            m_Datatypes.Add("DInt");
            m_Datatypes.Add("DWord");
            m_Datatypes.Add("Real");
            m_Datatypes.Add("Time");
            m_Datatypes.Add("Time_Of_Day");
            m_Datatypes.Add("Date_And_Time");
            m_Datatypes.Add("String");
            m_Datatypes.Add("Struct");
            m_Datatypes.Add("Any");

            // Block, timer and counter references, sized 16 bits in GetBitlenForSimpleType.
            m_Datatypes.Add("Block_DB");
            m_Datatypes.Add("Block_FB");
            m_Datatypes.Add("Block_FC");
            m_Datatypes.Add("Block_SDB");
            m_Datatypes.Add("Timer");
            m_Datatypes.Add("Counter");

            m_Datatypes.Add("AOM_IDENT");
            m_Datatypes.Add("CONN_ANY");
            m_Datatypes.Add("CONN_OUC");
            m_Datatypes.Add("CONN_PRG");
            m_Datatypes.Add("CONN_R_ID");
            m_Datatypes.Add("DB_ANY");
            m_Datatypes.Add("DB_WWW");
            m_Datatypes.Add("EVENT_ANY");
            m_Datatypes.Add("EVENT_ATT");
            m_Datatypes.Add("EVENT_HWINT");

            m_Datatypes.Add("HW_ANY");
            m_Datatypes.Add("HW_DEVICE");
            m_Datatypes.Add("HW_DPMASTER");
            m_Datatypes.Add("HW_DPSLAVE");
            m_Datatypes.Add("HW_HSC");
            m_Datatypes.Add("HW_IEPORT");
            m_Datatypes.Add("HW_INTERFACE");
            m_Datatypes.Add("HW_IO");
            m_Datatypes.Add("HW_IOSYSTEM");
            m_Datatypes.Add("HW_MODULE");
            m_Datatypes.Add("HW_PTO");
            m_Datatypes.Add("HW_PWM");
            m_Datatypes.Add("HW_SUBMODULE");

            m_Datatypes.Add("LDT");
            m_Datatypes.Add("LInt");
            m_Datatypes.Add("LReal");
            m_Datatypes.Add("LTime");
            m_Datatypes.Add("LTime_Of_Day");
            m_Datatypes.Add("LWord");

            m_Datatypes.Add("OB_ANY");
            m_Datatypes.Add("OB_ATT");
            m_Datatypes.Add("OB_CYCLIC");
            m_Datatypes.Add("OB_DELAY");
            m_Datatypes.Add("OB_DIAG");
            m_Datatypes.Add("OB_HWINT");
            m_Datatypes.Add("OB_PCYCLE");
            m_Datatypes.Add("OB_STARTUP");
            m_Datatypes.Add("OB_TIMEERROR");
            m_Datatypes.Add("OB_TOD");

            m_Datatypes.Add("PIP");
            m_Datatypes.Add("PORT");
            m_Datatypes.Add("RTM");

            m_Datatypes.Add("SInt");
            m_Datatypes.Add("UDInt");
            m_Datatypes.Add("UInt");
            m_Datatypes.Add("ULInt");
            m_Datatypes.Add("USInt");
            m_Datatypes.Add("WChar");
            m_Datatypes.Add("WString");

        }
         
        /// <summary>
        /// Adds the built-in structures to m_s7typelist with preset layouts and m_fResolved set.
        /// These presets are not final: CalculateS7TypeOffsets resets m_fResolved on every type in
        /// the list and recomputes bit lengths and member offsets from the element lists. What
        /// counts for later sizing is therefore the order and datatypes of the elements.
        /// </summary>
        public void AddBasicStructures()
        {
            AddCTDStructure();
            AddCTUStructure();
            AddCREFStructure();
            AddDTLStructure();
            AddNREFStructure();
            AddErrorStructStructure();
            AddIEC_COUNTERStructure();
            AddIEC_DCOUNTERStructure();
            AddIEC_LCOUNTERStructure();
            AddIEC_LTIMERStructure();
            AddIEC_SCOUNTERStructure();
            AddIEC_TIMERStructure();
            AddIEC_UCOUNTERStructure();
            AddIEC_UDCOUNTERStructure();
            AddIEC_ULCOUNTERStructure();
            AddIEC_USCOUNTERStructure();
            AddS_RCVStructure();
            AddTOFStructure();
            AddTONStructure();
            AddTON_TIMEStructure();
            AddTOF_TIMEStructure();
            AddTPStructure();
            AddTURCVStructure();
            AddTUSENDStructure();
        }
         
        /// <summary>
        /// Builds one element with its bit length from GetBitlenForSimpleType and the given bit
        /// offset; the byte length is the bit length rounded up to whole bytes. Names that switch
        /// does not know, such as Struct, EndStruct and array declarations, get 0 bits here.
        /// Address and comment start empty, and elements is 0, so the element is written as a
        /// scalar unless sizing sets a count.
        /// </summary>
        public s7element    BuildS7Element(String varname, String datatype, int bitoffset)
        {
            // NOTE:    only used for building complex types with simple datatypes
            // 
            s7element actElement = new s7element();
            actElement.address = "";
            actElement.bitlen = GetBitlenForSimpleType(datatype);
            actElement.bitoffset = bitoffset;
            // Worked values: Bool gives 1 bit, 1 / 8 = 0 with remainder 1, so 1 byte. UInt gives
            // 16 bits and exactly 2 bytes.
            actElement.bytelen = actElement.bitlen / 8;
            if ((actElement.bitlen % 8) != 0)
            {
                actElement.bytelen++;
            }
            actElement.comment = "";
            actElement.datatype = datatype;
            actElement.varname = varname;
            actElement.elements = 0;

            return actElement;
        }

        /// <summary>
        /// Built-in CREF layout: the BLOCK_TYPE byte at bit 0, CB_NUMBER at bit 16 after a pad
        /// byte, and OFFSET at bit 32, ending at 64.
        /// </summary>
        public void AddCREFStructure()
        {
            s7type CREFStructure = new s7type();

            // Every built-in structure has the shape ParseS7TypeFile gives a parsed section: a
            // leading Struct entry, the members, then a closing EndStruct. UnfoldDatatypeItems
            // relies on this, because it turns the variable's own entry into the Struct and copies
            // only the entries after index 0.
            CREFStructure.m_name = "CREF";
            // -1 marks a type rather than a data block, since types carry no DB number.
            CREFStructure.m_number = -1;
            CREFStructure.m_fResolved = true;
            // Preset size. CalculateS7TypeOffsets overwrites it with the size measured from the
            // element list.
            CREFStructure.m_bitlen = 64;

            //"FunctionRef"  
            // Array [0..7] of Byte
            // Raw Datatype : "I"&B#16#30&"ABCD1234"

            CREFStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            CREFStructure.m_elementlist.Add(BuildS7Element("BLOCK_TYPE", "Byte", 0));
            CREFStructure.m_elementlist.Add(BuildS7Element("CB_NUMBER", "UInt", 16));
            CREFStructure.m_elementlist.Add(BuildS7Element("OFFSET", "UDInt", 32));
            // Closes the leading Struct. Copies of this type's entries end with it when a variable
            // is unfolded, and that copy is what closes the variable's Struct in a data block or
            // tag table.
            CREFStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(CREFStructure);
        }

        /// <summary>
        /// CTD layout: CD and LOAD in bits 0 and 1, PV at 16, Q at 32, CV at 48 and CDO at 64.
        /// Sized by CalculateS7OffsetFromType, the members end at bit 65, and rounding the outer
        /// Struct to 16 bits gives the 80 preset here.
        /// </summary>
        public void AddCTDStructure()
        {
            s7type CTDStructure = new s7type();

            CTDStructure.m_name = "CTD";
            CTDStructure.m_number = -1;
            CTDStructure.m_fResolved = true;
            CTDStructure.m_bitlen = 80;

            //CD           :BOOL;
            //LOAD         :BOOL;
            //PV           :INT;
            //Q            :BOOL;
            //CV           :INT;
            //CDO          :BOOL;

            CTDStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            CTDStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 0));
            CTDStructure.m_elementlist.Add(BuildS7Element("LOAD", "Bool", 1));
            CTDStructure.m_elementlist.Add(BuildS7Element("PV", "Int", 16));
            CTDStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 32));
            CTDStructure.m_elementlist.Add(BuildS7Element("CV", "Int", 48));
            CTDStructure.m_elementlist.Add(BuildS7Element("CDO", "Bool", 64));
            CTDStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(CTDStructure);
        }
         
        /// <summary>
        /// CTU uses the offsets of CTD, with CU, R and CUO in place of CD, LOAD and CDO.
        /// </summary>
        public void AddCTUStructure()
        {
            s7type CTUStructure = new s7type();

            CTUStructure.m_name = "CTU";
            CTUStructure.m_number = -1;
            CTUStructure.m_fResolved = true;
            CTUStructure.m_bitlen = 80;

            //CU           :BOOL;
            //R            :BOOL;
            //PV           :INT;
            //Q            :BOOL;
            //CV           :INT;
            //CUO          :BOOL;

            CTUStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            CTUStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            CTUStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 1));
            CTUStructure.m_elementlist.Add(BuildS7Element("PV", "Int", 16));
            CTUStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 32));
            CTUStructure.m_elementlist.Add(BuildS7Element("CV", "Int", 48));
            CTUStructure.m_elementlist.Add(BuildS7Element("CUO", "Bool", 64));
            CTUStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(CTUStructure);
        }

        /// <summary>
        /// DTL layout: YEAR is a 16-bit value at 0, and the six USInt fields follow byte by byte
        /// from bit 16 to bit 56. NANOSECOND takes 32 bits from 64, ending at 96.
        /// </summary>
        public void AddDTLStructure()
        {
            s7type DTLStructure = new s7type();

            DTLStructure.m_name = "DTL";
            DTLStructure.m_number = -1;
            DTLStructure.m_fResolved = true;
            // 16 bits of YEAR, plus 6 × 8 for the one-byte fields, plus 32 for NANOSECOND gives
            // 96.
            DTLStructure.m_bitlen = 96;

            //YEAR         :UINT;
            //MONTH        :USINT;
            //DAY          :USINT;
            //WEEKDAY      :USINT;
            //HOUR         :USINT;
            //MINUTE       :USINT;
            //SECOND       :USINT;
            //NANOSECOND   :UDINT;

            DTLStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            DTLStructure.m_elementlist.Add(BuildS7Element("YEAR", "UInt", 0));
            DTLStructure.m_elementlist.Add(BuildS7Element("MONTH", "USInt", 16));
            DTLStructure.m_elementlist.Add(BuildS7Element("DAY", "USInt", 24));
            DTLStructure.m_elementlist.Add(BuildS7Element("WEEKDAY", "USInt", 32));
            DTLStructure.m_elementlist.Add(BuildS7Element("HOUR", "USInt", 40));
            DTLStructure.m_elementlist.Add(BuildS7Element("MINUTE", "USInt", 48));
            DTLStructure.m_elementlist.Add(BuildS7Element("SECOND", "USInt", 56));
            DTLStructure.m_elementlist.Add(BuildS7Element("NANOSECOND", "UDInt", 64));
            DTLStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(DTLStructure);
        }

        /// <summary>
        /// NREF has the CREF layout, with AREA and DB_NUMBER as its first two fields.
        /// </summary>
        public void AddNREFStructure()
        {
            s7type NREFStructure = new s7type();

            NREFStructure.m_name = "NREF";
            NREFStructure.m_number = -1;
            NREFStructure.m_fResolved = true;
            NREFStructure.m_bitlen = 64;

            //AREA         :BYTE;
            //DB_NUMBER    :UINT;
            //OFFSET       :UDINT;

            NREFStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            NREFStructure.m_elementlist.Add(BuildS7Element("AREA", "Byte", 0));
            NREFStructure.m_elementlist.Add(BuildS7Element("DB_NUMBER", "UInt", 16));
            NREFStructure.m_elementlist.Add(BuildS7Element("OFFSET", "UDInt", 32));
            NREFStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(NREFStructure);
        }

        /// <summary>
        /// ErrorStruct nests two structures. Their members carry dotted full names such as
        /// CODE_ADDRESS.OFFSET, because UnfoldDatatypeItems only puts the variable name in front
        /// and does not rebuild the path from the nesting.
        /// </summary>
        public void AddErrorStructStructure()
        {
            s7type ErrorStructStructure = new s7type();

            ErrorStructStructure.m_name = "ErrorStruct";
            ErrorStructStructure.m_number = -1;
            ErrorStructStructure.m_fResolved = true;
            ErrorStructStructure.m_bitlen = 224;

            //ERROR_ID	Word	ERROR_ID            
            //FLAGS	Byte	 FLAGS               
            //REACTION	Byte	 REACTION            
            //		        Struct    CODE_ADDRESS        
            //BLOCK_TYPE	Byte	CODE_ADDRESS.BLOCK_TYPE
            //CB_NUMBER	UInt	CODE_ADDRESS.CB_NUMBER 
            //OFFSET	UDInt	CODE_ADDRESS.OFFSET    
            //	    EndStruct	                   
            //MODE	Byte	MODE                
            //OPERAND_NUMBER	UInt	OPERAND_NUMBER      
            //POINTER_NUMBER_LOCATION	UInt	POINTER_NUMBER_LOCATION
            //SLOT_NUMBER_SCOPE	UInt	SLOT_NUMBER_SCOPE   
            //		        Struct    DATA_ADDRESS        
            //AREA	Byte	DATA_ADDRESS.AREA   
            //DB_NUMBER	UInt	DATA_ADDRESS.DB_NUMBER
            //OFFSET	UDInt	DATA_ADDRESS.OFFSET    
            //	    EndStruct	                   
            //	    EndStruct	 

            ErrorStructStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("ERROR_ID", "Word", 0));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("FLAGS", "Byte", 16));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("REACTION", "Byte", 24));
            // An inner Struct entry starts at the same bit as its first member; the EndStruct
            // after OFFSET closes it.
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("CODE_ADDRESS", "Struct", 32));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("CODE_ADDRESS.BLOCK_TYPE", "Byte", 32));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("CODE_ADDRESS.CB_NUMBER", "UInt", 48));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("CODE_ADDRESS.OFFSET", "UDInt", 64));
            // Closes CODE_ADDRESS. MODE follows at bit 96, where the 32-bit OFFSET that started at
            // 64 ends.
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("MODE", "Byte", 96));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("OPERAND_NUMBER", "UInt", 112));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("POINTER_NUMBER_LOCATION", "UInt", 128));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("SLOT_NUMBER_SCOPE", "UInt", 144));
            // DATA_ADDRESS repeats the NREF layout starting at bit 160, ending at 224.
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("DATA_ADDRESS", "Struct", 160));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("DATA_ADDRESS.AREA", "Byte", 160));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("DATA_ADDRESS.DB_NUMBER", "UInt", 176));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("DATA_ADDRESS.OFFSET", "UDInt", 192));
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));
            // The second EndStruct closes the leading Struct, which keeps the list balanced at
            // three Struct and three EndStruct entries.
            ErrorStructStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(ErrorStructStructure);
        }

        /// <summary>
        /// IEC_COUNTER: the six control bits share the first byte (bits 0 to 5), and PV and CV are
        /// 16-bit values at 16 and 32, ending at 48.
        /// </summary>
        public void AddIEC_COUNTERStructure()
        {
            s7type IEC_COUNTERStructure = new s7type();

            IEC_COUNTERStructure.m_name = "IEC_COUNTER";
            IEC_COUNTERStructure.m_number = -1;
            IEC_COUNTERStructure.m_fResolved = true;
            IEC_COUNTERStructure.m_bitlen = 48;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //PV           :INT;
            //CV           :INT;

            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "Int", 16));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "Int", 32));
            IEC_COUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_COUNTERStructure);
        }

        /// <summary>
        /// IEC_DCOUNTER pads with a reserved Word at 16 so that both 32-bit counters start on
        /// 32-bit positions, at 32 and 64, ending at 96.
        /// </summary>
        public void AddIEC_DCOUNTERStructure()
        {
            s7type IEC_DCOUNTERStructure = new s7type();

            IEC_DCOUNTERStructure.m_name = "IEC_DCOUNTER";
            IEC_DCOUNTERStructure.m_number = -1;
            IEC_DCOUNTERStructure.m_fResolved = true;
            IEC_DCOUNTERStructure.m_bitlen = 96;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //Reserved     :WORD;
            //PV           :DINT;
            //CV           :DINT;

            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            // Without this entry, sizing would still place PV at 16, because 16-bit alignment is
            // all CalculateS7OffsetFromType applies, so the pad fixes the position at 32.
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved", "Word", 16));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "DInt", 32));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "DInt", 64));
            IEC_DCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_DCOUNTERStructure);
        }

        /// <summary>
        /// IEC_LCOUNTER pads with three reserved Words so that PV starts at 64. The two 64-bit
        /// counters then end at 192.
        /// </summary>
        public void AddIEC_LCOUNTERStructure()
        {
            s7type IEC_LCOUNTERStructure = new s7type();

            IEC_LCOUNTERStructure.m_name = "IEC_LCOUNTER";
            IEC_LCOUNTERStructure.m_number = -1;
            IEC_LCOUNTERStructure.m_fResolved = true;
            IEC_LCOUNTERStructure.m_bitlen = 192;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //Reserved0    :WORD;
            //Reserved1    :WORD;
            //Reserved2    :WORD;
            //PV           :LINT;
            //CV           :LINT;

            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            // Three Words fill bits 16 to 63, because sizing only aligns to 16 bits and PV would
            // otherwise start at 16.
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved0", "Word", 16));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved1", "Word", 32));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved2", "Word", 48));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "LInt", 64));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "LInt", 128));
            IEC_LCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_LCOUNTERStructure);
        }

        /// <summary>
        /// IEC_LTIMER: three 64-bit times end at 192, and the bits RU, IN and Q sit at 192 to 194.
        /// The reserved Word at 208 ends the layout at 224.
        /// </summary>
        public void AddIEC_LTIMERStructure()
        {
            s7type IEC_LTIMERStructure = new s7type();

            IEC_LTIMERStructure.m_name = "IEC_LTIMER";
            IEC_LTIMERStructure.m_number = -1;
            IEC_LTIMERStructure.m_fResolved = true;
            IEC_LTIMERStructure.m_bitlen = 224;

            //ST           :LTime;
            //PT           :LTime;
            //ET           :LTime;
            //RU           :BOOL;
            //IN           :BOOL;
            //Q            :BOOL;
            //Reserved     :Word;

            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("ST", "LTime", 0));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("PT", "LTime", 64));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("ET", "LTime", 128));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("RU", "Bool", 192));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 193));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 194));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("Reserved", "Word", 208));
            IEC_LTIMERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_LTIMERStructure);
        }

        /// <summary>
        /// IEC_SCOUNTER packs its one-byte counters tightly. After bits 0 to 5, PV lands on 8,
        /// because byte-sized types only align to 8 bits in CalculateS7OffsetFromType, and CV
        /// follows at 16, ending at 24.
        /// </summary>
        public void AddIEC_SCOUNTERStructure()
        {
            s7type IEC_SCOUNTERStructure = new s7type();

            IEC_SCOUNTERStructure.m_name = "IEC_SCOUNTER";
            IEC_SCOUNTERStructure.m_number = -1;
            IEC_SCOUNTERStructure.m_fResolved = true;
            IEC_SCOUNTERStructure.m_bitlen = 24;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //PV           :sInt;
            //CV           :sInt;

            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            // SInt is byte-aligned, so it starts right after the byte holding the six bits rather
            // than on the next 16-bit boundary.
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "SInt", 8));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "SInt", 16));
            IEC_SCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_SCOUNTERStructure);
        }

        /// <summary>
        /// IEC_TIMER: three 32-bit times end at 96, the bits RU, IN and Q follow at 96 to 98, and
        /// the reserved Word at 112 ends the layout at 128.
        /// </summary>
        public void AddIEC_TIMERStructure()
        {
            s7type IEC_TIMERStructure = new s7type();

            IEC_TIMERStructure.m_name = "IEC_TIMER";
            IEC_TIMERStructure.m_number = -1;
            IEC_TIMERStructure.m_fResolved = true;
            IEC_TIMERStructure.m_bitlen = 128;

            //ST           :Time;
            //PT           :Time;
            //ET           :Time;
            //RU           :BOOL;
            //IN           :BOOL;
            //Q            :BOOL;
            //Reserved     :Word;

            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("ST", "Time", 0));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("PT", "Time", 32));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("ET", "Time", 64));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("RU", "Bool", 96));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 97));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 98));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("Reserved", "Word", 112));
            IEC_TIMERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_TIMERStructure);
        }

        /// <summary>
        /// IEC_UCOUNTER has the IEC_COUNTER layout with unsigned 16-bit PV and CV.
        /// </summary>
        public void AddIEC_UCOUNTERStructure()
        {
            s7type IEC_UCOUNTERStructure = new s7type();

            IEC_UCOUNTERStructure.m_name = "IEC_UCOUNTER";
            IEC_UCOUNTERStructure.m_number = -1;
            IEC_UCOUNTERStructure.m_fResolved = true;
            IEC_UCOUNTERStructure.m_bitlen = 48;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //PV           :UINT;
            //CV           :UINT;

            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "UInt", 16));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "UInt", 32));
            IEC_UCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_UCOUNTERStructure);
        }

        /// <summary>
        /// IEC_UDCOUNTER has the IEC_DCOUNTER layout with unsigned 32-bit counters.
        /// </summary>
        public void AddIEC_UDCOUNTERStructure()
        {
            s7type IEC_UDCOUNTERStructure = new s7type();

            IEC_UDCOUNTERStructure.m_name = "IEC_UDCOUNTER";
            IEC_UDCOUNTERStructure.m_number = -1;
            IEC_UDCOUNTERStructure.m_fResolved = true;
            IEC_UDCOUNTERStructure.m_bitlen = 96;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //Reserved     :WORD;
            //PV           :UDINT;
            //CV           :UDINT;

            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved", "Word", 16));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "UDInt", 32));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "UDInt", 64));
            IEC_UDCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_UDCOUNTERStructure);
        }

        /// <summary>
        /// IEC_ULCOUNTER has the IEC_LCOUNTER layout with unsigned 64-bit counters.
        /// </summary>
        public void AddIEC_ULCOUNTERStructure()
        {
            s7type IEC_ULCOUNTERStructure = new s7type();

            IEC_ULCOUNTERStructure.m_name = "IEC_ULCOUNTER";
            IEC_ULCOUNTERStructure.m_number = -1;
            IEC_ULCOUNTERStructure.m_fResolved = true;
            IEC_ULCOUNTERStructure.m_bitlen = 192;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //Reserved0    :WORD;
            //Reserved1    :WORD;
            //Reserved2    :WORD;
            //PV           :ULINT;
            //CV           :ULINT;

            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved0", "Word", 16));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved1", "Word", 32));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("Reserved2", "Word", 48));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "ULInt", 64));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "ULInt", 128));
            IEC_ULCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_ULCOUNTERStructure);
        }

        /// <summary>
        /// IEC_USCOUNTER has the IEC_SCOUNTER layout with unsigned one-byte counters.
        /// </summary>
        public void AddIEC_USCOUNTERStructure()
        {
            s7type IEC_USCOUNTERStructure = new s7type();

            IEC_USCOUNTERStructure.m_name = "IEC_USCOUNTER";
            IEC_USCOUNTERStructure.m_number = -1;
            IEC_USCOUNTERStructure.m_fResolved = true;
            IEC_USCOUNTERStructure.m_bitlen = 24;

            //CU           :BOOL;
            //CD           :BOOL;
            //R            :BOOL;
            //LD           :BOOL;
            //QU           :BOOL;
            //QD           :BOOL;
            //PV           :USINT;
            //CV           :USINT;

            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("CU", "Bool", 0));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("CD", "Bool", 1));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 2));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("LD", "Bool", 3));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("QU", "Bool", 4));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("QD", "Bool", 5));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("PV", "USInt", 8));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("CV", "USInt", 16));
            IEC_USCOUNTERStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(IEC_USCOUNTERStructure);
        }

        /// <summary>
        /// S_RCV is the longest built-in layout: 16-bit values on 16-bit offsets, and groups of
        /// bits sharing a byte. Two 32-byte buffers sit at bits 384 and 640, followed by Rack, Slot
        /// and SubAddr at 896, 912 and 928, ending at 944.
        /// </summary>
        public void AddS_RCVStructure()
        {
            s7type S_RCVStructure = new s7type();

            S_RCVStructure.m_name = "S_RCV";
            S_RCVStructure.m_number = -1;
            S_RCVStructure.m_fResolved = true;
            S_RCVStructure.m_bitlen = 944;

            //EN_R       :Bool      
            //R          :Bool      
            //LADDR      :Int       
            //DB_NO      :Int       
            //DBB_NO     :Int       
            //NDR        :Bool      
            //ERROR      :Bool      
            //LEN        :Int       
            //STATUS     :Word      
            //COM_RST    :Bool      
            //SFCERR     :Int       
            //State      :Byte      
            //AdrArea    :Byte      
            //StatusWord :Word      
            //FpR        :Bool      
            //ResetInProgress      :Bool      
            //AbortInProgress      :Bool      
            //InError    :Bool      
            //OutError   :Bool      
            //IsDP       :Bool      
            //SiLaddr    :Word      
            //InRequest  :Int       
            //InSequence :Int       
            //OutRequest :Int       
            //OutSequence          :Int       
            //DbbOffset  :Int       
            //ReceiveLength        :Int       
            //RemainingLength      :Int       
            //ModuleSize :Int       
            //CurrentLength        :Int       
            //LastSegmentLength    :Int       
            //IdleStatus           :Int       
            //InBuffer   :Array[0..31] of Byte     	
            //OutBuffer  :Array[0..31] of Byte     	
            //Rack       :Word      
            //Slot       :Word      
            //SubAddr    :Word      

            S_RCVStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("EN_R", "Bool", 0));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("R", "Bool", 1));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("LADDR", "Int", 16));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("DB_NO", "Int", 32));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("DBB_NO", "Int", 48));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("NDR", "Bool", 64));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("ERROR", "Bool", 65));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("LEN", "Int", 80));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("STATUS", "Word", 96));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("COM_RST", "Bool", 112));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("SFCERR", "Int", 128));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("State", "Byte", 144));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("AdrArea", "Byte", 152));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("StatusWord", "Word", 160));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("FpR", "Bool", 176));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("ResetInProgress", "Bool", 177));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("AbortInProgress", "Bool", 178));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("InError", "Bool", 179));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("OutError", "Bool", 180));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("IsDP", "Bool", 181));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("SiLaddr", "Word", 192));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("InRequest", "Int", 208));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("InSequence", "Int", 224));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("OutRequest", "Int", 240));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("OutSequence", "Int", 256));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("DbbOffset", "Int", 272));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("ReceiveLength", "Int", 288));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("RemainingLength", "Int", 304));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("ModuleSize", "Int", 320));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("CurrentLength", "Int", 336));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("LastSegmentLength", "Int", 352));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("IdleStatus", "Int", 368));
            // The buffers are given as array declarations, so BuildS7Element sets 0 bits for them.
            // Their size of 32 × 8 = 256 bits each comes from the Array branch of GetBitlenForType
            // when the type is sized, and each stays one entry with elements = 32.
            S_RCVStructure.m_elementlist.Add(BuildS7Element("InBuffer", "Array[0..31] of Byte", 384));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("OutBuffer", "Array[0..31] of Byte", 640));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("Rack", "Word", 896));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("Slot", "Word", 912));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("SubAddr", "Word", 928));
            S_RCVStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(S_RCVStructure);
        }

        /// <summary>
        /// TOF layout: IN at bit 0, the 32-bit PT at 16, Q at 48, ET at 64, the STATE byte at 96,
        /// STIME at 112 and the USInt ATIME at 144. TON and TP below use the same offsets.
        /// </summary>
        public void AddTOFStructure()
        {
            s7type TOFStructure = new s7type();

            TOFStructure.m_name = "TOF";
            TOFStructure.m_number = -1;
            TOFStructure.m_fResolved = true;
            TOFStructure.m_bitlen = 176;

            //IN           :BOOL;
            //PT           :TIME;
            //Q            :BOOL;
            //ET           :TIME;
            //STATE        :BYTE;
            //STIME        :TIME;
            //ATIME        :USINT;

            TOFStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TOFStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 0));
            // A Time is 32 bits and aligned to 16, so after IN in bit 0 it starts at 16, not at 1.
            TOFStructure.m_elementlist.Add(BuildS7Element("PT", "Time", 16));
            TOFStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 48));
            TOFStructure.m_elementlist.Add(BuildS7Element("ET", "Time", 64));
            TOFStructure.m_elementlist.Add(BuildS7Element("STATE", "Byte", 96));
            TOFStructure.m_elementlist.Add(BuildS7Element("STIME", "Time", 112));
            TOFStructure.m_elementlist.Add(BuildS7Element("ATIME", "USInt", 144));
            TOFStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));
 
            m_s7typelist.Add(TOFStructure);
        }

        /// <summary>
        /// TON has the same member list and offsets as TOF.
        /// </summary>
        public void AddTONStructure()
        {
            s7type TONStructure = new s7type();

            TONStructure.m_name = "TON";
            TONStructure.m_number = -1;
            TONStructure.m_fResolved = true;
            TONStructure.m_bitlen = 176;

            //IN           :BOOL;
            //PT           :TIME;
            //Q            :BOOL;
            //ET           :TIME;
            //STATE        :BYTE;
            //STIME        :TIME;
            //ATIME        :USINT;

            TONStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TONStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 0));
            TONStructure.m_elementlist.Add(BuildS7Element("PT", "Time", 16));
            TONStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 48));
            TONStructure.m_elementlist.Add(BuildS7Element("ET", "Time", 64));
            TONStructure.m_elementlist.Add(BuildS7Element("STATE", "Byte", 96));
            TONStructure.m_elementlist.Add(BuildS7Element("STIME", "Time", 112));
            TONStructure.m_elementlist.Add(BuildS7Element("ATIME", "USInt", 144));
            TONStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));
 
            m_s7typelist.Add(TONStructure);
        }

        /// <summary>
        /// TON_TIME: three 32-bit times at 0, 32 and 64, then RU, IN and Q in bits 96 to 98.
        /// TOF_TIME below is identical apart from its name.
        /// </summary>
        public void AddTON_TIMEStructure()
        {
            s7type  TON_TIMEStructure = new s7type();

            TON_TIMEStructure.m_name = "TON_TIME";
            TON_TIMEStructure.m_number = -1;
            TON_TIMEStructure.m_fResolved = true;
            TON_TIMEStructure.m_bitlen = 176;

            //ST           :TIME;
            //PT           :TIME;
            //ET           :TIME;
            //RU           :BOOL;
            //IN           :BOOL;
            //Q            :BOOL;

            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("ST", "Time", 0));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("PT", "Time", 32));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("ET", "Time", 64));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("RU", "Bool", 96));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 97));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 98));
            TON_TIMEStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(TON_TIMEStructure);
        }

        /// <summary>
        /// TOF_TIME repeats the TON_TIME layout.
        /// </summary>
        public void AddTOF_TIMEStructure()
        {
            s7type TOF_TIMEStructure = new s7type();

            TOF_TIMEStructure.m_name = "TOF_TIME";
            TOF_TIMEStructure.m_number = -1;
            TOF_TIMEStructure.m_fResolved = true;
            TOF_TIMEStructure.m_bitlen = 176;

            //ST           :TIME;
            //PT           :TIME;
            //ET           :TIME;
            //RU           :BOOL;
            //IN           :BOOL;
            //Q            :BOOL;

            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("ST", "Time", 0));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("PT", "Time", 32));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("ET", "Time", 64));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("RU", "Bool", 96));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 97));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 98));
            TOF_TIMEStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(TOF_TIMEStructure);
        }

        /// <summary>
        /// TP has the same member list and offsets as TOF.
        /// </summary>
        public void AddTPStructure()
        {
            s7type TPStructure = new s7type();

            TPStructure.m_name = "TP";
            TPStructure.m_number = -1;
            TPStructure.m_fResolved = true;
            TPStructure.m_bitlen = 176;

            //IN           :BOOL;
            //PT           :TIME;
            //Q            :BOOL;
            //ET           :TIME;
            //STATE        :BYTE;
            //STIME        :TIME;
            //ATIME        :USINT;

            TPStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TPStructure.m_elementlist.Add(BuildS7Element("IN", "Bool", 0));
            TPStructure.m_elementlist.Add(BuildS7Element("PT", "Time", 16));
            TPStructure.m_elementlist.Add(BuildS7Element("Q", "Bool", 48));
            TPStructure.m_elementlist.Add(BuildS7Element("ET", "Time", 64));
            TPStructure.m_elementlist.Add(BuildS7Element("STATE", "Byte", 96));
            TPStructure.m_elementlist.Add(BuildS7Element("STIME", "Time", 112));
            TPStructure.m_elementlist.Add(BuildS7Element("ATIME", "USInt", 144));
            TPStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(TPStructure);
        }

        /// <summary>
        /// TURCV: control bits and 16-bit values up to bit 96, then two Any pointers of 80 bits
        /// each at 96 and 176, and two bits at 256.
        /// </summary>
        public void AddTURCVStructure()
        {
            s7type TURCVStructure = new s7type();

            TURCVStructure.m_name = "TURCV";
            TURCVStructure.m_number = -1;
            TURCVStructure.m_fResolved = true;
            TURCVStructure.m_bitlen = 272;

            //EN_R         :BOOL;
            //ID           :WORD;
            //LEN          :INT;
            //NDR          :BOOL;
            //BUSY         :BOOL;
            //ERROR        :BOOL;
            //STATUS       :WORD;
            //RCVD_LEN     :INT;
            //DATA         :ANY;
            //ADDR         :ANY;
            //REQ_old      :BOOL;
            //SFC_active   :BOOL;

            TURCVStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TURCVStructure.m_elementlist.Add(BuildS7Element("EN_R", "Bool", 0));
            TURCVStructure.m_elementlist.Add(BuildS7Element("ID", "Word", 16));
            TURCVStructure.m_elementlist.Add(BuildS7Element("LEN", "Int", 32));
            TURCVStructure.m_elementlist.Add(BuildS7Element("NDR", "Bool", 48));
            TURCVStructure.m_elementlist.Add(BuildS7Element("BUSY", "Bool", 49));
            TURCVStructure.m_elementlist.Add(BuildS7Element("ERROR", "Bool", 50));
            TURCVStructure.m_elementlist.Add(BuildS7Element("STATUS", "Word", 64));
            TURCVStructure.m_elementlist.Add(BuildS7Element("RCVD_LEN", "Int", 80));
            // Any entries are sized 80 bits and, once sized, carry elements = 10, so they are
            // written out as a 10-byte array.
            TURCVStructure.m_elementlist.Add(BuildS7Element("DATA", "Any", 96));
            TURCVStructure.m_elementlist.Add(BuildS7Element("ADDR", "Any", 176));
            TURCVStructure.m_elementlist.Add(BuildS7Element("REQ_old", "Bool", 256));
            TURCVStructure.m_elementlist.Add(BuildS7Element("SFC_active", "Bool", 257));
            TURCVStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(TURCVStructure);
        }

        /// <summary>
        /// TUSEND mirrors TURCV without RCVD_LEN, so its two Any pointers start 16 bits earlier, at
        /// 80 and 160, and its last two bits sit at 240 and 241.
        /// </summary>
        public void AddTUSENDStructure()
        {
            s7type TUSENDStructure = new s7type();

            TUSENDStructure.m_name = "TUSEND";
            TUSENDStructure.m_number = -1;
            TUSENDStructure.m_fResolved = true;
            TUSENDStructure.m_bitlen = 256;

            //REQ          :BOOL;
            //ID           :WORD;
            //LEN          :INT;
            //DONE         :BOOL;
            //BUSY         :BOOL;
            //ERROR        :BOOL;
            //STATUS       :WORD;
            //DATA         :ANY;
            //ADDR         :ANY;
            //REQ_old      :BOOL;
            //SFC_active   :BOOL;

            TUSENDStructure.m_elementlist.Add(BuildS7Element("None", "Struct", 0));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("REQ", "Bool", 0));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("ID", "Word", 16));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("LEN", "Int", 32));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("DONE", "Bool", 48));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("BUSY", "Bool", 49));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("ERROR", "Bool", 50));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("STATUS", "Word", 64));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("DATA", "Any", 80));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("ADDR", "Any", 160));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("REQ_old", "Bool", 240));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("SFC_active", "Bool", 241));
            TUSENDStructure.m_elementlist.Add(BuildS7Element("", "EndStruct", 0));

            m_s7typelist.Add(TUSENDStructure);
        }


        /// <summary>
        /// Loads the file and checks that exactly one node matches RequestedType, evaluated as
        /// XPath from the document element. For global and instance data blocks, the MemoryLayout
        /// attribute must also read exactly "Standard" when it is present once; a block without it
        /// passes. Load and XPath errors go to the caller, which skips the file.
        /// </summary>
        public bool IsFileOfRequestedType(String xmlfile, String RequestedType)
        {
            //
            // Open the document.
            //

            XmlDocument doc = new XmlDocument();
            // The whole file is loaded here, and loaded again by the matching parse method when
            // this returns true.
            doc.Load(xmlfile);

            // --------------------------------------------------------------------
            // Verify, that document contains exactly one DataBlock 
            // --------------------------------------------------------------------

            XmlNodeList docNodesDocumentInfo = doc.DocumentElement.SelectNodes(RequestedType);
            if (docNodesDocumentInfo == null)
            {
                return false;   // nothing found
            }
            // Zero matches means another object kind; more than one match is rejected as well.
            if (docNodesDocumentInfo.Count != 1)
            {
                return false;
            }

            // Global and instance data blocks get the extra layout check; types, functions and tag
            // tables only need the single match above.
            if ((RequestedType == s7defs.DataBlock) || (RequestedType == s7defs.InstanceDB))
            {
                // --------------------------------------------------------------------
                // filter only standard DBs, no optimized ones
                // --------------------------------------------------------------------
                String strpath = RequestedType + "/AttributeList/MemoryLayout";

                XmlNodeList nodes = doc.DocumentElement.SelectNodes(strpath);
                // If MemoryLayout is missing or repeated, the check is skipped and the default at
                // the end accepts the file.
                if (nodes.Count == 1)
                {
                    if (nodes.Item(0).InnerText == "Standard")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;  // default true
        }


        /// <summary>
        /// Copies comment text into actelement by walking every descendant of node, including
        /// nested Member nodes. Each MultiLanguageText found overwrites the previous one, so the
        /// last one in document order wins; in the example shown above, that is the de-DE text.
        /// Always returns 0.
        /// </summary>
        public int FindCommentNodes(XmlNode node, ref s7element actelement)
        {
            //------------------------------------------------------------------------------------------------------
            //          <Comment>
            //            <MultiLanguageText Lang="en-US">adrFwrd</MultiLanguageText>
            //            <MultiLanguageText Lang="de-DE">adrFwrd</MultiLanguageText>
            //          </Comment>
            //------------------------------------------------------------------------------------------------------
            foreach (XmlNode test in node.ChildNodes)
            {
                if (test.Name == "MultiLanguageText")
                {
                    actelement.comment = test.InnerText;
                }
                // The recursion does not stop at other Member elements, so for a Struct member, a
                // comment on one of its sub-members can replace its own.
                FindCommentNodes(test, ref actelement);
            }

            return 0;
        }
        
        /// <summary>
        /// Appends one element per Member node in nodes to the flat element list of type, and
        /// recursively the Member nodes directly under each. strName is the dotted path of the
        /// parent: empty at section level in types, and the section name in data blocks. A member
        /// of type Struct, or an array of Struct, is followed by an EndStruct once its children are
        /// added, which keeps Struct and EndStruct entries paired for the sizing and output code.
        /// </summary>
        public void FindMemberNodes(XmlNodeList nodes, ref s7type type, String strName)
        {
            //-----------------------------------------------------------
            //  input contains all nodes of particular DataType
            //-----------------------------------------------------------

            foreach (XmlNode node in nodes)
            {
                // Both values are reset for every node, so one member's Struct state and path do
                // not carry over to the next sibling.
                bool fStartStruct = false;
                String name = strName;
                if (node.Name == "Member")
                {
                    s7element actElement = new s7element();
                    actElement.elements = 0;
                    // At section level in types the member name stands alone; below that, it is
                    // joined to the parent path with a dot.
                    if (strName.Length == 0)
                    {
                        actElement.varname = node.Attributes["Name"].Value;
                        // Dots inside a single member name become underscores. The only dots left
                        // in varname are then the path separators added below, which the prefix
                        // stripping in UnfoldArrayItems, ReadIOLine and ReadDBLine depends on.
                        if (actElement.varname.Contains('.'))
                        {
                            actElement.varname = actElement.varname.Replace('.', '_');
                        }
                    }
                    else
                    {
                        String strname = node.Attributes["Name"].Value;
                        if (strname.Contains('.'))
                        {
                            strname = strname.Replace('.', '_');
                        }
                        // Example: member Speed under parent Motor gives Motor.Speed.
                        actElement.varname = strName + "." + strname;
                    }
                    // '%' anywhere in the full path is replaced as well, including in parent parts
                    // of the path.
                    if (actElement.varname.Contains('%'))
                    {
                        actElement.varname = actElement.varname.Replace('%', '_');
                    }
                    // A Member without a Name or Datatype attribute throws here; the calling scan
                    // catches it and skips the whole file.
                    actElement.datatype = node.Attributes["Datatype"].Value;
                    // The array case matches declarations such as Array[0..3] of Struct. Sizing
                    // later replaces that datatype with Struct and unfolds the items.
                    if (actElement.datatype == "Struct")
                    {
                        fStartStruct = true;
                    }
                    else if (actElement.datatype.Contains("] of Struct"))
                    {
                        fStartStruct = true;
                    }

                    FindCommentNodes(node, ref actElement);

                    // R_TRIG members are dropped together with their children. Because such a
                    // member is not a Struct, no EndStruct is added for it either.
                    if (actElement.datatype != "R_TRIG")  // suppress internal Datatype
                    {
                        type.addElement(actElement);
                        name = actElement.varname;

                        // Children are searched with this element's path as prefix. Only Member
                        // nodes directly under node are taken at that level; other children fail
                        // the name test above and are passed over.
                        FindMemberNodes(node.ChildNodes, ref type, name);
                    }

                    // fStartStruct was decided before the recursion, so the EndStruct lands after
                    // all the nested entries of this member.
                    if (fStartStruct)
                    {
                        // --------------------------------------------------------------------------------------
                        // if we found datatype == struct we must close the struct with "EndStruct" element
                        // --------------------------------------------------------------------------------------

                        s7element actEndStruct = new s7element();
                        actEndStruct.elements = 0;
                        actEndStruct.varname = "";
                        actEndStruct.datatype = "EndStruct";
                        type.addElement(actEndStruct);
                    }
                }
            }
        }

        /// <summary>
        /// Parses one type-like object (a data type, function block or function) into an s7type and
        /// appends it to m_s7typelist. Each non-empty section except Temp, Constant and Return
        /// becomes a Struct named after the section, followed by its members with unprefixed paths
        /// and a closing EndStruct. Nothing is added when Name or Interface is missing or repeated,
        /// or when an Interface child has no children. Always returns 0.
        /// </summary>
        public int ParseS7TypeFile(String xmlfile, String RequestedType)
        {
            int iCount = 0;
            s7type  actType = new s7type();

            //
            // Open the document.
            //

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlfile);

            // --------------------------------------------------------------------
            // DataBlock info: containing name 
            // --------------------------------------------------------------------
            String strpath = RequestedType + "/AttributeList/Name";
            
            XmlNodeList nodesName = doc.DocumentElement.SelectNodes(strpath);
            // Exactly one Name is required; otherwise the file contributes nothing.
            if (nodesName.Count != 1)
            {
                return 0;
            }

            XmlNode nodeName = nodesName.Item(0);
            actType.m_name = nodeName.InnerText;
            // Dots in the object name become underscores, as they do for member names.
            if (actType.m_name.Contains('.'))
            {
                actType.m_name = actType.m_name.Replace('.', '_');
            }

            // no type number for types
            actType.m_number = -1;

            // --------------------------------------------------------------------
            // DataBlock Interface containing sections and members
            // --------------------------------------------------------------------
            strpath = RequestedType + "/AttributeList/Interface";

            XmlNodeList nodes = doc.DocumentElement.SelectNodes(strpath);
            if (nodes.Count != 1)
            {
                return 0;
            }

            // Each child of Interface is expected to hold Section elements.
            foreach (XmlNode nodeDBInterface in nodes.Item(0).ChildNodes)  // enumerate Sections somewhere outside of Input
            {
                XmlNodeList childNodes = nodeDBInterface.ChildNodes;

                // An Interface child without children ends the parse at once, discarding any
                // sections already collected for this object.
                if (childNodes.Count == 0)
                {
                    return 0;
                }
                foreach (XmlNode section in childNodes)
                {
                    // Temp, Constant and Return sections are left out, as are sections with no
                    // child nodes. A Section without a Name attribute throws here, and the caller
                    // then skips the file.
                    if ((section.Name == "Section") && (section.HasChildNodes) &&
                        (!section.Attributes["Name"].Value.Equals("Temp")) &&
                        (!section.Attributes["Name"].Value.Equals("Constant")) &&
                        (!section.Attributes["Name"].Value.Equals("Return")))
                    {
                        // Counts kept sections; the type is listed only if this is at least 1.
                        iCount++;
                        s7element actElement = new s7element();
                        actElement.elements = 0;

                        actElement.varname = section.Attributes["Name"].Value;
                        if (actElement.varname.Contains('.'))
                        {
                            actElement.varname = actElement.varname.Replace('.', '_');
                        }
                        actElement.datatype = "Struct";
                        actType.addElement(actElement);
                        XmlNodeList DBsectionNodes = section.ChildNodes;
                        // Type members get no section prefix, so when a variable of this type is
                        // unfolded, UnfoldDatatypeItems only puts the variable name in front, e.g.
                        // Motor.Speed.
                        FindMemberNodes(DBsectionNodes, ref actType, "");

                        // finally close the global Struct
                        s7element actEndStruct = new s7element();
                        actEndStruct.elements = 0;
                        actEndStruct.varname = "";
                        actEndStruct.datatype = "EndStruct";
                        actType.addElement(actEndStruct);
                    }
                }
            }

            // A type with no kept section is not listed, so variables declared with it cannot be
            // resolved later.
            if (iCount > 0)
            {
                m_s7typelist.Add(actType);
            }

            return 0;
        }

        /// <summary>
        /// UDTs are read first, then FBs, then FCs, all into one list. Dependencies between them
        /// are resolved later by the rounds in CalculateS7TypeOffsets. A file that throws is skipped
        /// and the scan goes on.
        /// </summary>
        public int ParseS7Types(String ExportPath)
        {
            try
            {
                // Lists every .xml file under ExportPath, subdirectories included. If the
                // directory cannot be listed, the outer catch returns without anything parsed.
                string[] files = Directory.GetFiles(ExportPath, "*.xml", SearchOption.AllDirectories);

                // Each of the three passes loads every file again, once for the type test and once
                // more on a match. List order decides which of two entries with the same name
                // GetComplexType finds first.
                foreach (string file in files)
                {
                    try
                    {
                        if (IsFileOfRequestedType(file, s7defs.ControllerDatatype))
                        {
                            ParseS7TypeFile(file, s7defs.ControllerDatatype);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be read is skipped; the scan goes on.
                    }
                }

                foreach (string file in files)
                {
                    try
                    {
                        if (IsFileOfRequestedType(file, s7defs.CodeBlock))
                        {
                            ParseS7TypeFile(file, s7defs.CodeBlock);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be read is skipped; the scan goes on.
                    }
                }

                foreach (string file in files)
                {
                    try
                    {
                        if (IsFileOfRequestedType(file, s7defs.Function))
                        {
                            ParseS7TypeFile(file, s7defs.Function);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be read is skipped; the scan goes on.
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Parses one global or instance data block into an s7type with a name, a DB number and
        /// sections, and appends it to m_s7datablocklist. It follows the steps of ParseS7TypeFile
        /// with two differences: the Number element is required and parsed, and member paths start
        /// with the section name. Always returns 0.
        /// </summary>
        public int ParseS7DatablockFile(String xmlfile, String RequestedType)
        {
            int iCount = 0;
            s7type  actType = new s7type();

            //
            // Open the document.
            //

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlfile);

            // --------------------------------------------------------------------
            // DataBlock info: containing name + number
            // --------------------------------------------------------------------
            String strpath = RequestedType + "/AttributeList/Name";

            XmlNodeList nodesName = doc.DocumentElement.SelectNodes(strpath);
            if (nodesName.Count != 1)
            {
                return 0;
            }

            XmlNode nodeName = nodesName.Item(0);
            actType.m_name = nodeName.InnerText;
            if (actType.m_name.Contains('.'))
            {
                actType.m_name = actType.m_name.Replace('.', '_');
            }

            // Exactly one Number is required; it becomes m_number and the DB part of every
            // address.
            strpath = RequestedType + "/AttributeList/Number";

            XmlNodeList nodesNumber = doc.DocumentElement.SelectNodes(strpath);
            if (nodesNumber.Count != 1)
            {
                return 0;
            }

            XmlNode nodeNumber = nodesNumber.Item(0);
            // A non-numeric Number throws, and ParseS7Datablocks then skips this file.
            actType.m_number = int.Parse(nodeNumber.InnerText);

            // --------------------------------------------------------------------
            // DataBlock Interface containing sections and members
            // --------------------------------------------------------------------
            strpath = RequestedType + "/AttributeList/Interface";

            XmlNodeList nodesInterface = doc.DocumentElement.SelectNodes(strpath);
            if (nodesInterface.Count != 1)
            {
                return 0;
            }

            // Same section walk as in ParseS7TypeFile: an empty Interface child stops the parse,
            // and Temp, Constant, Return and empty sections are skipped.
            foreach (XmlNode nodeIntf in nodesInterface.Item(0).ChildNodes)  // enumerate Sections somewhere outside of Input
            {
                XmlNodeList childNodes = nodeIntf.ChildNodes;

                if (childNodes.Count == 0)
                {
                    return 0;
                }
                foreach (XmlNode section in childNodes)
                {
                    if ((section.Name == "Section") && (section.HasChildNodes) &&
                        (!section.Attributes["Name"].Value.Equals("Temp")) &&
                        (!section.Attributes["Name"].Value.Equals("Constant")) &&
                        (!section.Attributes["Name"].Value.Equals("Return")))
                    {
                        iCount++;
                        s7element actElement = new s7element();
                        actElement.elements = 0;

                        actElement.varname = section.Attributes["Name"].Value;
                        if (actElement.varname.Contains('.'))
                        {
                            actElement.varname = actElement.varname.Replace('.', '_');
                        }
                        actElement.datatype = "Struct";
                        actType.addElement(actElement);
                        XmlNodeList DBsectionNodes = section.ChildNodes;
                        // Members are prefixed with the section name, e.g. Speed in section Static
                        // becomes Static.Speed. ReadDBLine strips that prefix again, so section
                        // names do not appear in item names.
                        FindMemberNodes(DBsectionNodes, ref actType, actElement.varname);

                        // finally close the global Struct
                        s7element actEndStruct = new s7element();
                        actEndStruct.elements = 0;
                        actEndStruct.varname = "";
                        actEndStruct.datatype = "EndStruct";
                        actType.addElement(actEndStruct);
                    }
                }
            }

            // A block with no kept section is not listed, and so produces no output.
            if (iCount > 0)
            {
                m_s7datablocklist.Add(actType);
            }

            return 0;
        }
        /// <summary>
        /// A file is tested as an instance DB only if it is not accepted as a global DB. A file
        /// that throws is skipped and the scan goes on.
        /// </summary>
        public int ParseS7Datablocks(String ExportPath)
        {
            try
            {
                // If the directory cannot be listed, the outer catch ends the scan with nothing
                // parsed.
                string[] files = Directory.GetFiles(ExportPath, "*.xml", SearchOption.AllDirectories);

                foreach (string file in files)
                {
                    try
                    {
                        if (IsFileOfRequestedType(file, s7defs.DataBlock))
                        {
                            ParseS7DatablockFile(file, s7defs.DataBlock);
                        }
                        else if (IsFileOfRequestedType(file, s7defs.InstanceDB))
                        {
                            ParseS7DatablockFile(file, s7defs.InstanceDB);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be read is skipped; the scan goes on.
                    }
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Turns each PlcTag node into one element of type: name, area address, bit offset,
        /// datatype, bit length and comment. Returns the number of tag nodes seen. Tags of a
        /// resolved user type are expanded in place into their members by GetBitlenForType, so the
        /// element count can exceed the return value. A node missing Name, LogicalAddress or a
        /// datatype path throws, and the caller's catch then drops the whole file.
        /// </summary>
        public int FindSymtabEntries(XmlNodeList nodes, ref s7type type)
        {
            int which = 0;
            int iCount = 0;

            foreach (XmlNode node in nodes)
            {
                iCount++;

                s7element actElement = new s7element();
                actElement.elements = 0;

                // Every tag is expected to have AttributeList/Name; the name becomes varname with
                // '%' and '.' replaced.
                XmlNode nodeInfo = node.SelectSingleNode("AttributeList/Name");
                actElement.varname = nodeInfo.InnerText;
                // '%' and '.' in the tag name become underscores, as they do for member names.
                if (actElement.varname.Contains('%'))
                {
                    actElement.varname = actElement.varname.Replace('%', '_');
                }
                if (actElement.varname.Contains('.'))
                {
                    actElement.varname = actElement.varname.Replace('.', '_');
                }
                // The element is added before its fields are filled. The list holds the same
                // object, so the assignments below show up in the list.
                type.addElement(actElement);
                // Index of the new entry, passed by ref to GetBitlenForType so that it can set
                // elements or expand the entry at this position.
                which = type.m_elementlist.Count - 1;

                nodeInfo = node.SelectSingleNode("AttributeList/LogicalAddress");
                // Only leading '%' characters are removed, e.g. %I1.3 becomes I1.3.
                String s7addr = nodeInfo.InnerText.TrimStart(new char[] { '%' });

                // The editor's areas are E, A, M, T and Z (see CreateOpcEditorXMLSegment), so I, Q
                // and C map onto E, A and Z: "I1.3" becomes "E1.3", "QW4" becomes "AW4", "C5"
                // becomes "Z5".
                if (s7addr[0] == 'I')
                {
                    actElement.address = s7addr.Replace('I', 'E');
                }
                else if (s7addr[0] == 'Q')
                {
                    actElement.address = s7addr.Replace('Q', 'A');
                }
                else if (s7addr[0] == 'C')
                {
                    actElement.address = s7addr.Replace('C', 'Z');
                }
                else
                {
                    actElement.address = s7addr;
                }

                // A dot means a bit address: the text between the area letter and the dot is the
                // byte, and the rest is the bit. E1.3 gives 1 × 8 + 3 = 11.
                int pt1 = actElement.address.IndexOf('.');
                if (pt1 > 0)
                {
                    // Starting at index 1 assumes a one-letter area such as E, A or M in front of
                    // the byte number.
                    String s1 = actElement.address.Substring(1, pt1 - 1);
                    String s2 = actElement.address.Substring(pt1 + 1);

                    int byteo = int.Parse(s1);
                    int boffs = int.Parse(s2);

                    actElement.bitoffset = (byteo * 8) + boffs;
                }
                else
                {
                    // Timers and counters are numbered, not byte-addressed. Each number gets 16
                    // bits, so T5 gets bit offset 80 and Z3 gets 48.
                    if (actElement.address[0] == 'T') // Timer = substring must have length = 1
                    {
                        int byteo = int.Parse(actElement.address.Substring(1));

                        actElement.bitoffset = (byteo * 16);    // 16 bit = 1 Word;
                    }
                    else if (actElement.address[0] == 'Z') // Counter = substring must have length = 1
                    {
                        int byteo = int.Parse(actElement.address.Substring(1));

                        actElement.bitoffset = (byteo * 16);    // 16 bit = 1 Word;
                    }
                    else
                    {
                        // For byte, word and double-word forms, the size letter must be the second
                        // character. MB5 gets bit offset 40, MW10 gets 80 (B is absent, W is at
                        // index 1), and MD20 gets 160. Other forms leave bitoffset unchanged.
                        int which2 = actElement.address.IndexOf('B');

                        if (which2 <= 0)
                        {
                            which2 = actElement.address.IndexOf('W');
                        } 

                        if (which2 <= 0)
                        {
                            which2 = actElement.address.IndexOf('D');
                        } 

                        if (which2 == 1)
                        {
                            // must only consider E B and A Counters, not Z Counters
                            int byteo = int.Parse(actElement.address.Substring(2));

                            actElement.bitoffset = (byteo * 8);
                        }
                    }
                }

                // The datatype comes from LinkList/DataType/Name when present, else from
                // AttributeList/DataTypeName. Both branches then do the same sizing and comment
                // lookup.
                XmlNode nodeDataType = node.SelectSingleNode("LinkList/DataType/Name");
                if (nodeDataType != null)
                {
                    actElement.datatype = nodeDataType.InnerText;
                    
                    // Bit offset 0 is passed because a tag's members are placed relative to the
                    // tag; CalculateS7GlobalFromType adds the tag's own offset later. For a user
                    // type, this call turns the entry into a Struct and inserts the type's members
                    // after it.
                    actElement.bitlen = GetBitlenForType(actElement.datatype, type, ref which, 0);
                    actElement.bytelen = actElement.bitlen / 8;

                    if ((actElement.bitlen % 8) != 0)
                    {
                        actElement.bytelen++;
                    }

                    // A missing comment path gives an empty comment rather than leaving the field
                    // unset.
                    XmlNode nodeInfoComment = node.SelectSingleNode("ObjectList/MultilingualText/AttributeList/TextItems/Value");
                    if (nodeInfoComment != null)
                    {
                        actElement.comment = nodeInfoComment.InnerText;
                    }
                    else
                    {
                        actElement.comment = "";
                    }
                }
                else
                {
                    // Used for tags without a linked data type; a missing DataTypeName throws here
                    // and the file is skipped.
                    XmlNode nodeInfoDataType = node.SelectSingleNode("AttributeList/DataTypeName");
                    actElement.datatype = nodeInfoDataType.InnerText;

                    actElement.bitlen = GetBitlenForType(actElement.datatype, type, ref which, 0);
                    actElement.bytelen = actElement.bitlen / 8;

                    if ((actElement.bitlen % 8) != 0)
                    {
                        actElement.bytelen++;
                    }

                    XmlNode nodeInfoComment = node.SelectSingleNode("ObjectList/MultilingualText/AttributeList/TextItems/Value");
                    if (nodeInfoComment != null)
                    {
                        actElement.comment = nodeInfoComment.InnerText;
                    }
                    else
                    {
                        actElement.comment = "";
                    }
                }
            }

            return iCount;
        }

        /// <summary>
        /// Parses one tag table: its name, then every PlcTag under ObjectList through
        /// FindSymtabEntries. The table is appended to m_s7symtablist only if it has at least one
        /// tag. Always returns 0.
        /// </summary>
        public int ParseS7SymtabFile(String xmlfile, String RequestedType)
        {
            s7type  actType = new s7type();

            //
            // Open the document.
            //

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlfile);

            // --------------------------------------------------------------------
            // Symtab info: containing name + number
            // --------------------------------------------------------------------
            String strpath = RequestedType + "/AttributeList/Name";

            XmlNodeList nodesName = doc.DocumentElement.SelectNodes(strpath);
            if (nodesName == null)
            {
                return 0;
            }

            if (nodesName.Count != 1)
            {
                return 0;
            }

            XmlNode nodeName = nodesName.Item(0);
            actType.m_name = nodeName.InnerText;
            if (actType.m_name.Contains('.'))
            {
                actType.m_name = actType.m_name.Replace('.', '_');
            }
            actType.m_number = -1;

            // --------------------------------------------------------------------
            // SymTab parsing
            // --------------------------------------------------------------------
            strpath = RequestedType + "/ObjectList/SW.Tags.PlcTag";

            // SW.Tags.PlcTag is read here as one element name under ObjectList.
            XmlNodeList nodesSymtab = doc.DocumentElement.SelectNodes(strpath);
 
            // A table with no tags is not listed, so it never reaches m_unresolvedSymbols either.
            if (FindSymtabEntries(nodesSymtab, ref actType) > 0)
            {
                m_s7symtablist.Add(actType);
            }

            return 0;
        }

        /// <summary>
        /// A file that throws is skipped and the scan goes on.
        /// </summary>
        public int ParseS7Symtab(String ExportPath)
        {
            try
            {
                // A directory that cannot be listed ends the scan through the outer catch.
                string[] files = Directory.GetFiles(ExportPath, "*.xml", SearchOption.AllDirectories);

                foreach (string file in files)
                {
                    try
                    {
                        if (IsFileOfRequestedType(file, s7defs.ControllerTagTable))
                        {
                            ParseS7SymtabFile(file, s7defs.ControllerTagTable);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be read is skipped; the scan goes on.
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return 0;
        }


        /// <summary>
        /// Maps a simple type name to its size in bits. Fixed-length strings are parsed from their
        /// declaration: String[20] gives (20 + 2) × 8 = 176 bits and WString[10] gives (10 + 2) ×
        /// 16 = 192, two units more than the length, as in the default cases. Any other name,
        /// including Struct, arrays and user types, returns 0, which callers read as not a simple
        /// type.
        /// </summary>
        public int GetBitlenForSimpleType(String strType)
        {
            switch (strType)
            {
                case "Bool":
                    return 1;
                case "Byte":
                    return 8;
                case "Char":
                    return 8;
                case "Int":
                    return 16;
                case "Word":
                    return 16;
                case "S5Time":
                    return 16;
                case "Date":
                    return 16;
                case "DInt":
                    return 32;
                case "DWord":
                    return 32;
                case "Real":
                    return 32;
                case "Time":
                    return 32;
                case "Time_Of_Day":
                    return 32;
                case "Date_And_Time":
                    return 64;
                case "SInt":
                    return 8;
                case "UDInt":
                    return 32;
                case "UInt":
                    return 16;
                case "ULInt":
                    return 64;
                case "USInt":
                    return 8;
                case "WChar":
                    return 16;
                case "String":
                    return 2048;    // Default length is 254 characters, i.e. (254+2) * 8 = 2048 bits
                case "WString":
                    return 4096;    // Default length is 254 characters, i.e. (254+2) * 16 = 4096 bits
                case "Timer":
                    return 16;
                case "Block_DB":
                    return 16;
                case "Block_FB":
                    return 16;
                case "Block_FC":
                    return 16;
                case "Block_SDB":
                    return 16;
                case "Counter":
                    return 16;

                // Technologische Req
                case "AOM_IDENT":
                    return 32;
                case "CONN_ANY":
                    return 16;
                case "CONN_OUC":
                    return 16;
                case "CONN_PRG":
                    return 16;
                case "CONN_R_ID":
                    return 32;
                case "DB_ANY":
                    return 16;
                case "DB_WWW":
                    return 16;
                case "EVENT_ANY":
                    return 32;
                case "EVENT_ATT":
                    return 32;
                case "EVENT_HWINT":
                    return 32;
                case "HW_ANY":
                    return 16;
                case "HW_DEVICE":
                    return 16;
                case "HW_DPMASTER":
                    return 16;
                case "HW_DPSLAVE":
                    return 16;
                case "HW_HSC":
                    return 16;
                case "HW_IEPORT":
                    return 16;
                case "HW_INTERFACE":
                    return 16;
                case "HW_IO":
                    return 16;
                case "HW_IOSYSTEM":
                    return 16;
                case "HW_MODULE":
                    return 16;
                case "HW_SUBMODULE":
                    return 16;
                case "HW_PTO":
                    return 16;
                case "HW_PWM":
                    return 16;
                case "LDT":
                    return 64;
                case "LInt":
                    return 64;
                case "LReal":
                    return 64;
                case "LTime":
                    return 64;
                case "LTime_Of_Day":
                    return 64;
                case "LWord":
                    return 64;
                case "PIP":
                    return 16;
                case "OB_ATT":
                    return 16;
                case "OB_CYCLIC":
                    return 16;
                case "OB_DELAY":
                    return 16;
                case "OB_DIAG":
                    return 16;
                case "OB_HWINT":
                    return 16;
                case "OB_PCYCLE":
                    return 16;
                case "OB_STARTUP":
                    return 16;
                case "OB_TIMEERROR":
                    return 16;
                case "OB_TOD":
                    return 16;
                case "OB_ANY":
                    return 16;
                case "PORT":
                    return 16;
                case "RTM":
                    return 16;
                case "Any":
                    return 80;
                default:
                    {
                        // Matches declarations such as String[20]. The text between the first [
                        // and the first ] must be a number, otherwise int.Parse throws.
                        if (strType.StartsWith("String"))
                        {
                            String temp = GetSubstringByString("[", "]", strType);

                            return ((int.Parse(temp) + 2) * 8);
                        }
                        else if (strType.StartsWith("WString"))
                        {
                            String temp = GetSubstringByString("[", "]", strType);

                            return ((int.Parse(temp) + 2) * 16);
                        }
                    }

                    return 0;
            }
        }

        /// <summary>
        /// Returns the text between the first occurrence of a and the first occurrence of b in c.
        /// With a = "[", b = "]" and c = "Array[1..3] of String[10]", it gives "1..3", because only
        /// the first ] counts. If b is missing, or comes before a, the length is negative and
        /// Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetSubstringByString(string a, string b, string c)
        {
            return c.Substring(c.IndexOf(a) + a.Length, c.IndexOf(b) - c.IndexOf(a) - a.Length);
        }


        /// <summary>
        /// Looks up a type by name in m_s7typelist and returns its bit length. Names are compared
        /// with surrounding double quotes trimmed from both sides, so "\"Motor\"" matches Motor.
        /// Only resolved entries count; an unresolved entry with that name is passed over and the
        /// search goes on. Returns 0 when no resolved entry matches, which makes the caller treat
        /// the element as unresolved.
        /// </summary>
        public int GetBitLenForComplexType(string strType)
        {
            foreach (s7type actCmplx in m_s7typelist)
            {
                String test1 = strType.Trim(new Char[] { '"' });
                String test2 = actCmplx.m_name.Trim(new Char[] { '"' });

                if (test1 == test2)
                {
                    if (actCmplx.m_fResolved)
                    {
                        // The size returned is the one measured by CalculateS7TypeOffsets, not
                        // necessarily the preset of a built-in structure.
                        return actCmplx.m_bitlen;
                    }
                }
            }

            return 0;   // cannot be resolved
        }

        /// <summary>
        /// Same name matching as GetBitLenForComplexType, but returns the s7type itself. The caller
        /// gets the shared object from m_s7typelist and must copy its elements before changing
        /// them, as UnfoldDatatypeItems does with copyS7Element.
        /// </summary>
        public s7type   GetComplexType(String strType)
        {
            foreach (s7type actCmplx in m_s7typelist)
            {
                if (actCmplx.m_fResolved)
                {
                    String test1 = strType.Trim(new Char[] { '"' });
                    String test2 = actCmplx.m_name.Trim(new Char[] { '"' });

                    if (test1 == test2)
                    {
                        return actCmplx;
                    }
                }
            }

            return null;   // cannot be resolved
        }
        
        /// <summary>
        /// Field-by-field copy, so entries inserted into another list or repeated for array items
        /// are separate objects. Renaming or placing one copy leaves the source and the other
        /// copies unchanged.
        /// </summary>
        public s7element    copyS7Element(s7element source)
        {
            s7element element = new s7element
            {
                varname = source.varname,
                address = source.address,
                datatype = source.datatype,
                comment = source.comment,
                bitoffset = source.bitoffset,
                bitlen = source.bitlen,
                bytelen = source.bytelen,
                elements = source.elements
            };

            return element;
        }

        /// <summary>
        /// Expects startIdx on a Struct entry followed by its members and matching EndStruct. It
        /// renames that block to Name[i] and Name[i].member with i the first of indexNames, then
        /// inserts iCount-1 further copies right after it, named by the other indexNames. Returns
        /// the index just past the last copy.
        /// </summary>
        public int UnfoldArrayItems(s7type actType, int iCount, int startIdx, int elementLen, List<String> indexNames)
        {
            // --------------------------------------------------------------
            // copy all elements of Array (until the final endstruct)
            // --------------------------------------------------------------

            int idx = startIdx;
            List<s7element>  arrayList = new List<s7element>();
            bool fFirstRun = true;
            int startStructCount = 1;

            // The name without an index, e.g. Arr; the members of the block are named Arr.x.
            String orgVarname = actType.m_elementlist[idx].varname;

            // Depth starts at 1 for the opening Struct at startIdx, and fFirstRun keeps that entry
            // from being counted twice. The loop ends after the matching EndStruct has been copied
            // and renamed.
            while (startStructCount > 0)
            {
                if (actType.m_elementlist[idx].datatype == "EndStruct")
                {
                    startStructCount--;
                }
                if ((actType.m_elementlist[idx].datatype == "Struct") && (!fFirstRun))
                {
                    startStructCount++;
                }

                String tempVarname = "";

                // The copy is taken before the rename, so arrayList keeps the names without an
                // index; the later copies are renamed from those.
                arrayList.Add(copyS7Element(actType.m_elementlist[idx]));
                if (fFirstRun)
                {
                    tempVarname = String.Format("{0}[{1}]", orgVarname, indexNames[0]);
                }
                else
                {
                    String compareStr = orgVarname + ".";
                    // Strips the first "Arr." from the member path, so Arr.x becomes x and the
                    // result is Arr[0].x, with the first index name.
                    String suffixStr = RemoveFirst(actType.m_elementlist[idx].varname, compareStr);
                    tempVarname = String.Format("{0}[{1}].{2}", orgVarname, indexNames[0], suffixStr);
                }

                actType.m_elementlist[idx].varname =  tempVarname;
                fFirstRun = false;
                idx++;
            }

            int iCounter = 0;
            // Each further item inserts the whole block right after the previous one. For Arr
            // declared Array[0..1] of Struct with member x, the entries become Arr[0], Arr[0].x,
            // EndStruct, Arr[1], Arr[1].x, EndStruct.
            for (iCounter = 1; iCounter < iCount; iCounter++)
            {
                fFirstRun = true;
                foreach (s7element copy in arrayList)
                {
                    // The copies keep the bit offsets computed for item 0. The caller re-walks the
                    // items afterwards and places each one anew.
                    actType.m_elementlist.Insert(idx, copyS7Element(copy));
                    String tempVarname = "";

                    if (fFirstRun)
                    {
                        tempVarname = String.Format("{0}[{1}]", orgVarname, indexNames[iCounter]);
                    }
                    else
                    {
                        String compareStr = orgVarname + ".";
                        // The inserted copy still has the name without an index from arrayList, so
                        // the same stripping works for every item.
                        String suffixStr = RemoveFirst(actType.m_elementlist[idx].varname, compareStr);
                        tempVarname = String.Format("{0}[{1}].{2}", orgVarname, indexNames[iCounter], suffixStr);
                    }

                    actType.m_elementlist[idx].varname = tempVarname;
                    fFirstRun = false;
                    idx++;
                }
            }

            return idx;
        }

        /// <summary>
        /// Removes the first occurrence of remove wherever it appears in source, not only at the
        /// start, and returns source unchanged when it is not found. RemoveFirst("Motor.Speed",
        /// "Motor.") gives "Speed".
        /// </summary>
        public String   RemoveFirst(String source, String remove)
        {
            int pos = source.IndexOf(remove);
            if (pos >= 0)
            {
                return source.Remove(pos, remove.Length);    
            }

            return source;
        }

        /// <summary>
        /// Expands the element at StartIdx into the members of a resolved type. The element itself
        /// becomes a Struct, and copies of the type's entries after index 0 are inserted behind it
        /// with the element's name as prefix: Motor of a type holding Speed gives Motor (Struct),
        /// Motor.Speed, EndStruct. typeFromArray, when not empty, names the type instead of the
        /// element's own datatype, as for arrays. Returns the index past the inserted entries, or
        /// -1 if no resolved type has that name.
        /// </summary>
        public int UnfoldDatatypeItems(s7type type, int StartIdx, String typeFromArray)
        {
            // --------------------------------------------------------------
            // replace current type with all elements of datatype
            // --------------------------------------------------------------

            int idx = StartIdx;
            s7element   actElement = type.m_elementlist[idx];

            s7type CompType;

            // An empty typeFromArray means the element's own datatype is the type name; array
            // callers pass the element type split from the declaration.
            if (typeFromArray == "")
            {
                CompType = GetComplexType(actElement.datatype);
            }
            else
            {
                CompType = GetComplexType(typeFromArray);
            }

            // -1 leaves the list unchanged, and the callers treat it as unresolved.
            if (CompType == null)
            {
                return -1;
            }

            String prefixvar = actElement.varname + ".";

            for (int ii = 0; ii < CompType.m_elementlist.Count; ii++)
            {
                // Index 0 of every type is its leading Struct entry. It is not copied; the
                // element's own entry stands in for it.
                if (ii == 0)
                {
                    // Must reset current 'Unknown' Datatype to 'Struct', because we want to put a completed Struct as parent
                    type.m_elementlist[idx].datatype = "Struct";
                }
                else
                {
                    // Each copy is inserted at the running index, so the members keep their order
                    // behind the parent entry.
                    type.m_elementlist.Insert(idx, copyS7Element(CompType.m_elementlist[ii]));
                    // Entries with an empty name, such as EndStruct, stay empty instead of getting
                    // the prefix.
                    if (CompType.m_elementlist[ii].varname != "")
                    {
                        type.m_elementlist[idx].varname = prefixvar + CompType.m_elementlist[ii].varname;
                    }
                }
                idx++;
            }

            // The index just past the last inserted entry, which is the copied closing EndStruct
            // of the type.
            return idx;
        }

        /// <summary>
        /// "Array[1..3] of String[10]" at Name becomes Name[1], Name[2] and Name[3] (indexNames),
        /// each of type "String[10]". Returns 0 when the type has no "] of ", which the caller
        /// treats as failure.
        /// </summary>
        public int UnfoldStringItems(s7type actType, int iCount, int startIdx, int elementLen, List<String> indexNames)
        {
            // --------------------------------------------------------------
            // copy all elements of Array
            // --------------------------------------------------------------

            int idx = startIdx;
            // Index into indexNames; item 0 reuses the existing entry.
            int iMember = 0;
            String orgVarname = actType.m_elementlist[idx].varname;
            String orgDataType = actType.m_elementlist[idx].datatype;

            // LastIndexOf takes the last "] of ", so the item type is whatever follows it, e.g.
            // String[10].
            int ofs = orgDataType.LastIndexOf("] of ");
            if (ofs < 0)
            {
                return 0;
            }
            // 5 is the length of "] of ".
            String subDataType = orgDataType.Substring(ofs + 5);

            String tempVarname = String.Format("{0}[{1}]", orgVarname, indexNames[iMember]);

            actType.m_elementlist[idx].varname = tempVarname;
            actType.m_elementlist[idx].datatype = subDataType;
            // The first item reuses the existing entry; its renamed and retyped copy is the
            // template for the others.
            s7element copy = copyS7Element(actType.m_elementlist[idx]);
            idx++;

            // Items are inserted one after another. Because the datatype has changed from the
            // array declaration to String[10], CalculateS7OffsetFromType re-walks from the first
            // item and places each one separately.
            for (iMember = 1; iMember < iCount; iMember++)
            {
                actType.m_elementlist.Insert(idx, copyS7Element(copy));
                tempVarname = String.Format("{0}[{1}]", orgVarname, indexNames[iMember]);
                actType.m_elementlist[idx].varname = tempVarname;
                idx++;
            }

            return idx;
        }

        /// <summary>
        /// Returns the size in bits of strType for the element at actIdx of actType, and may
        /// rewrite the list there. It sets elements for values written out as arrays, and replaces
        /// user types and arrays of Struct, strings or user types with their unfolded entries.
        /// bitoffset is where the element would start and matters only for Struct layouts. 0 means
        /// unresolved.
        /// </summary>
        public int GetBitlenForType(String strType, s7type actType, ref int actIdx, int bitoffset)
        {
            switch (strType)
            {
                case "Bool":
                case "Byte":
                case "Char":
                case "Int":
                case "Word":
                case "S5Time":
                case "Date":
                case "CONN_ANY":
                case "CONN_OUC":
                case "CONN_PRG":
                case "DB_ANY":
                case "DB_WWW":
                case "EVENT_HWINT":
                case "HW_ANY":
                case "HW_DEVICE":
                case "HW_DPMASTER":
                case "HW_DPSLAVE":
                case "HW_HSC":
                case "HW_IEPORT":
                case "HW_INTERFACE":
                case "HW_IO":
                case "HW_IOSYSTEM":
                case "HW_MODULE":
                case "HW_PTO":
                case "HW_PWM":
                case "HW_SUBMODULE":
                case "OB_ANY":
                case "OB_ATT":
                case "OB_CYCLIC":
                case "OB_DELAY":
                case "OB_DIAG":
                case "OB_HWINT":
                case "OB_PCYCLE":
                case "OB_STARTUP":
                case "OB_TIMEERROR":
                case "OB_TOD":
                case "PIP":
                case "PORT":
                case "RTM":
                case "SInt":
                case "UInt":
                case "USInt":
                case "WChar":
                case "DInt":
                case "DWord":
                case "Real":
                case "Time":
                case "Time_Of_Day":
                case "AOM_IDENT":
                case "CONN_R_ID":
                case "EVENT_ANY":
                case "EVENT_ATT":
                case "UDInt":
                case "Block_DB":
                case "Block_FB":
                case "Block_FC":
                case "Block_SDB":
                case "Timer":
                case "Counter":
                case "Date_And_Time":
                    // Types kept as one scalar value; elements stays 0 and only the size is
                    // returned.
                    return GetBitlenForSimpleType(strType);

                case "LDT":
                case "LInt":
                case "LReal":
                case "LTime":
                case "LTime_Of_Day":
                case "LWord":
                case "ULInt":
                    {
                        // 64-bit values are written out as 8-byte arrays. The count set here
                        // becomes the [8] suffix on the address in the output.
                        actType.m_elementlist[actIdx].elements = 8;
                        return GetBitlenForSimpleType(strType);
                    }

                case "String":  // String is always an array with a variable Size (where default seems to be 254)
                    {
                        // A plain String stays one item; its 2048 bits are the default
                        // 254-character length.
                        return GetBitlenForSimpleType(strType);
                    }

                case "WString":  // WString is always an array with a variable Size (where default seems to be 254)
                    {
                        // A plain WString is written out as 256 16-bit elements, matching its 4096
                        // bits.
                        actType.m_elementlist[actIdx].elements = 256;
                        return GetBitlenForSimpleType(strType);
                    }

                case "Any":
                    {
                        // Any is written out as 10 bytes.
                        actType.m_elementlist[actIdx].elements = 10;
                        return GetBitlenForSimpleType(strType);
                    }

                // Lays out the members that follow actIdx and returns their length.
                case "Struct":
                    {
                        // must recurse
                        return CalculateS7OffsetFromType(actType, ref actIdx, bitoffset);
                    }

                default:
                    {
                        // Fixed-length strings: String[20] gives 176 bits and stays a single item,
                        // while WString[20] gives 22 elements of 16 bits, 352 bits.
                        if (strType.StartsWith("String"))
                        {
                            String temp = GetSubstringByString("[", "]", strType);
                            return ((int.Parse(temp) + 2) * 8);
                        }
                        else if (strType.StartsWith("WString"))
                        {
                            String temp = GetSubstringByString("[", "]", strType);
                            int nofelements = int.Parse(temp);

                            actType.m_elementlist[actIdx].elements = nofelements + 2;
                            return ((nofelements + 2) * 16);
                        }
                        else if (strType.StartsWith("Any"))
                        {
                            // A bracketed Any declaration counts n pointers of 80 bits each: 3
                            // gives elements = 3 and 240 bits.
                            String temp = GetSubstringByString("[", "]", strType);
                            int nofelements = int.Parse(temp);

                            actType.m_elementlist[actIdx].elements = nofelements;
                            return (nofelements * 80);
                        }
                        else if (strType.StartsWith("Array"))
                        {
                            //--------------------------------------------
                            // take care of "Array" Datatype 
                            //--------------------------------------------

                            // get the last element of the array variable   '...40]of..'
                            String temp = GetSubstringByString("[", "]", strType);

                            // A "*" bound has no count to multiply, so the element stays
                            // unresolved.
                            if (temp == "*")
                            {
                                // we cannot resolve
                                return 0;
                            }

                            //==========================================================
                            //==========================================================
                            // now remove 'Array' prefix from input string and unwind 
                            // all available 'Array ... of ...' declarations
                            //==========================================================
                            //==========================================================

                            String[] strSplitarray = Regex.Split(strType, "] of ");

                            // next tokenize the remaining array variable part  '41..80, 2, 4, 2..3]of..'  and multiple this to
                            // the iCount

                            if (strSplitarray.Count() != 2)
                            {
                                return 0;   // cannot handle this
                            }

                            // The element type must contain one of the names in m_Datatypes. Which
                            // name matched is not used further, and every branch below returns, so
                            // at most one pass of this loop does work. Arrays of a user type
                            // therefore wait until CalculateS7TypeOffsets has resolved that type
                            // and added its name.
                            foreach (string actype in m_Datatypes)
                            {
                                if (strSplitarray[1].Contains(actype))       // make shure the current datatype has a valid datatype to work with 
                                {
                                    int iCount = 0, iCount2 = 0;
                                    int suffixcount = 0;
                                    int tokencount = 0;
                                    IEnumerable<String> indexNames = new String[] { "" };
                                    String dataType = "";
                                    dataType = strSplitarray[1];

                                    // now get the expanded array dimension
                                    String[] strSplitarray2 = temp.Split(',');
                                    // Dimensions are comma-separated "lo..hi" pairs; "1..4,0..2"
                                    // gives two.
                                    suffixcount = strSplitarray2.Count();
                                    foreach (String member in strSplitarray2)
                                    {
                                        tokencount++;
                                        String  delimiter = "..";
                                        // A pair without ".." makes Substring throw.
                                        // CalculateS7OffsetFromType turns that into an unresolved
                                        // element, and in a tag table the file is skipped.
                                        int delindex = member.IndexOf(delimiter);

                                        String Left = member.Substring(0, delindex);
                                        String Right = member.Substring(delindex + delimiter.Length);

                                        // ensure all char's are digits
                                        bool valid = Left.All(Char.IsDigit) && Right.All(Char.IsDigit);
                                        // Only digits are allowed, so a negative bound or a space
                                        // after the comma makes the array unresolved.
                                        if (!valid)
                                        {
                                            return 0;
                                        }

                                        int tmpi = int.Parse(Left);
                                        int tmpi2 = int.Parse(Right);

                                        // Unfolded items are named by their declared indices, the
                                        // last dimension counting fastest: [1..2,0..1] gives 1,0
                                        // 1,1 2,0 2,1. The names are made only when unfolding.
                                        indexNames = indexNames.SelectMany(prefix => Enumerable.Range(tmpi, tmpi2 - tmpi + 1)
                                            .Select(i => prefix + ((prefix == "") ? "" : ",") + i));

                                        // Item count of this dimension: 1..4 gives 4.
                                        int tmpi3 = tmpi2 - tmpi + 1;

                                        // For an array of Bool, the last dimension is rounded up
                                        // to a multiple of 8. Array[0..9] of Bool counts 16 bits,
                                        // and Array[0..1,0..9] of Bool counts 2 × 16 = 32.
                                        if ((strSplitarray[1] == "Bool") && (tokencount == suffixcount))
                                        {
                                            if ((tmpi3 & 0x7) != 0)
                                            {
                                                tmpi3 = (tmpi3 & 0xFFFFFF8) + 0x8;
                                            }
                                        }

                                        // Counts multiply over all dimensions: [1..4,0..2] gives 4
                                        // × 3 = 12 items.
                                        if (iCount == 0)
                                        {
                                            iCount = tmpi3;
                                        }
                                        else
                                        {
                                            iCount = iCount * tmpi3;
                                        }
                                    }

                                    // For an array of Struct, the first item's members are laid
                                    // out once to get the item size, which is rounded to 16 bits.
                                    // UnfoldArrayItems then repeats the member block for every
                                    // item as Name[0], Name[1] for [0..1], by the declared indices.
                                    if (dataType == "Struct")
                                    {
                                        // Array of type "Struct" must fully unfold all members of type Struct
                                        int saveoffs = bitoffset;
                                        int saveidx = actIdx;
                                        // The array entry becomes the Struct of item 0, and its
                                        // member entries, already in the list from
                                        // FindMemberNodes, are laid out once from bitoffset to
                                        // measure one item. Afterwards actIdx is set back to this
                                        // entry; since its datatype has changed,
                                        // CalculateS7OffsetFromType drops the returned length and
                                        // places every unfolded item again.
                                        actType.m_elementlist[actIdx].datatype = "Struct";
                                        actIdx++;
                                        // Stops on the EndStruct of item 0, leaving actIdx there.
                                        // With members a Int and b Bool, one item measures 17
                                        // bits, rounded below to 32, so Array[0..2] of Struct
                                        // gives 96 bits.
                                        iCount2 = CalculateS7OffsetFromType(actType, ref actIdx, saveoffs);

                                        // be sure to align to 16 bit
                                        if ((iCount2 & 0xf) != 0)
                                        {
                                            iCount2 = (iCount2 & 0xFFFFFF0) + 0x10;
                                        }

                                        // unwind array dimension
                                        if (actIdx >= UnfoldArrayItems(actType, iCount, saveidx, iCount2, indexNames.ToList()))
                                        {
                                            return 0;
                                        }

                                        // reproduce element list per iCount
                                        actIdx = saveidx;

                                        // return full array bit length
                                        return iCount2 * iCount;
                                    }
                                    else if (dataType.StartsWith("String"))
                                    {
                                        // Array of type "String" must also be unwinded, because each member is of variable size

                                        // note:    arrays of String types are never expanded, but individually 
                                        //          provided with an index, i.e. X[0], X[1], ...

                                        iCount2 = GetBitlenForSimpleType(dataType);

                                        if (iCount2 >= 0)
                                        {
                                            // With ExpandArrays on, the entry becomes items
                                            // Name[i], i its declared index, each of type String[n],
                                            // which the caller then places one by one. With it
                                            // off, the entry stays one item carrying elements =
                                            // item count. Example: Array[0..2] of String[10] is 3
                                            // × 96 = 288 bits.
                                            if (m_fResolveArrays)
                                            {
                                                if (actIdx >= UnfoldStringItems(actType, iCount, actIdx, iCount2, indexNames.ToList()))
                                                {
                                                    return 0;
                                                }
                                            }
                                            else
                                            {
                                                actType.m_elementlist[actIdx].elements = iCount;
                                            }
                                        }

                                        return iCount * iCount2;

                                    }
                                    else
                                    {
                                        // get bit length for simple datatypes
                                        iCount2 = GetBitlenForSimpleType(dataType);

                                        // 0 from the simple lookup means the element type may be a
                                        // user type.
                                        if (iCount2 == 0)
                                        {
                                            // complex type not resolved until now 
                                            iCount2 = GetBitLenForComplexType(dataType);

                                            // The type's entries are first copied behind the array
                                            // entry as item 0, and that block is then repeated per
                                            // index. Array[1..2] of a 48-bit type returns 96, and
                                            // the entries become Name[1] and Name[2] blocks, each
                                            // a Struct with its members.
                                            if (iCount2 > 0)
                                            {
                                                // complex type resolved 
                                                // unfold first element into next iCount elements
                                                if (UnfoldDatatypeItems(actType, actIdx, dataType) < 0)
                                                {
                                                    return 0;
                                                }

                                                // unwind array dimension
                                                if (actIdx >= UnfoldArrayItems(actType, iCount, actIdx, iCount2, indexNames.ToList()))
                                                {
                                                    return 0;
                                                }

                                                // return full array bit length

                                                return iCount2 * iCount;
                                            }
                                        }
                                        else
                                        {
                                            // simple type resolved
                                            actType.m_elementlist[actIdx].elements = iCount;
                                        }

                                        // Reached for simple element types, and for a user type
                                        // not yet resolved, with size 0 that the caller retries in
                                        // a later round. A simple array stays one entry:
                                        // Array[0..9] of Int keeps elements = 10 and returns 160
                                        // bits, whatever ExpandArrays says.
                                        return iCount * iCount2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            int iCount = 0;

                            // Any other name is looked up as a user type. If it is resolved, the
                            // entry becomes a Struct with the type's members inserted behind it,
                            // and the type's size is returned.
                            iCount = GetBitLenForComplexType(strType);
                            if (iCount > 0)
                            {
                                // complex type resolved 
                                // unfold first element into next iCount elements
                                if (UnfoldDatatypeItems(actType, actIdx, "") < 0)
                                {
                                    iCount = 0;
                                }
                            }

                            return iCount;
                        }

                        // Reached when no name in m_Datatypes occurs in the array's element type.
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Lays out the elements from actidx on, starting at bit bitoffset, and returns the bits
        /// used. It stops at the first EndStruct at its own depth, leaving actidx on it, or at the
        /// end of the list. Each element gets bitoffset and bitlen. The first element that cannot
        /// be sized sets type.m_fResolved false and m_bitlen 0, and 0 is returned through every
        /// level. An exception also returns 0.
        /// </summary>
        public int CalculateS7OffsetFromType(s7type type, ref int actidx, int bitoffset)
        {
            try
            {
                // offset holds the size of the current element, and newoffs the next free bit.
                int offset = 0;
                int saveoffs = bitoffset;
                int newoffs = bitoffset;


                // The list can grow during the loop when entries are unfolded, so Count is read
                // again on each pass.
                while (actidx < type.m_elementlist.Count)
                {
                    s7element  actelem = type.m_elementlist[actidx];
                    String tmpDatatype = actelem.datatype;

                    // A Struct starts on a 16-bit boundary, and its members are laid out by
                    // recursion from there.
                    if (actelem.datatype == "Struct") // Must we be aware of a datatype == "Struct" ?
                    {
                        // be sure to align to 16 bit
                        if ((newoffs & 0xf) != 0)
                        {
                            newoffs = (newoffs & 0xFFFFFF0) + 0x10;
                        }

                        actidx++;
                        // On return, actidx points at the matching EndStruct; the increment
                        // further down steps over it.
                        offset = CalculateS7OffsetFromType(type, ref actidx, newoffs);
                    }
                    else if (actelem.datatype == "EndStruct")
                    {
                        // An EndStruct closes this level. It is not consumed here, so the caller
                        // can step past it.
                        offset = newoffs - saveoffs;
                        return offset;
                    }
                    else
                    {
                        // see if we can find a new datatype
                        offset = GetBitlenForType(actelem.datatype, type, ref actidx, newoffs);
                    }

                    // GetBitlenForType rewrote this entry, turning a user type or array into
                    // Struct or String items. The loop comes back to the same index without
                    // advancing, so the new entries are laid out one by one and the returned
                    // length is dropped.
                    if (tmpDatatype != actelem.datatype)  // datatype maybe changed by unfold of one complex datatype to multiple subtype elements
                    {
                        continue;
                    }
                    // A size of 0 means unresolved, including a Struct with no members, and ends
                    // the layout of the whole type.
                    if (offset == 0)
                    {
                        type.m_fResolved = false;
                        type.m_bitlen = 0;
                        return 0;
                    }

                    actidx++;

                    // Alignment rules: Bool takes the next bit with no alignment, byte-sized types
                    // start on a byte, and everything else, including structures, strings and
                    // arrays, starts on a 16-bit boundary. Bool a, Byte b, Int c and Bool d land
                    // at bits 0, 8, 16 and 32, and the level measures 33 bits.
                    switch (actelem.datatype)
                    {
                        case "Bool":
                            actelem.bitoffset = newoffs;
                            actelem.bitlen = offset;
                            newoffs = newoffs + offset;
                            break;
                        case "Byte":
                        case "Char":
                        case "SInt":
                        case "USInt":
                            // 0xFFFFFF8 clears the low three bits; adding 8 moves to the next
                            // byte.
                            if ((newoffs & 0x7) != 0)
                            {
                                newoffs = (newoffs & 0xFFFFFF8) + 0x8;
                            }
                            actelem.bitoffset = newoffs;
                            actelem.bitlen = offset;
                            newoffs = newoffs + offset;
                            break;
                        // Structure sizes are rounded to 16 bits as well, so whatever follows a
                        // Struct starts on a 16-bit boundary. A Struct with 65 bits of members
                        // keeps bitlen 65 but takes 80.
                        case "Struct":
                            // be sure to align to 16 bit
                            if ((newoffs & 0xf) != 0)
                            {
                                newoffs = (newoffs & 0xFFFFFF0) + 0x10;
                            }
                            actelem.bitoffset = newoffs;
                            actelem.bitlen = offset;

                            // be sure to align to 16 bit
                            if ((offset & 0xf) != 0)
                            {
                                offset = (offset & 0xFFFFFF0) + 0x10;
                            }
                            newoffs = newoffs + offset;
                            break;
                        // 0xFFFFFF0 clears the low four bits; adding 16 moves to the next 16-bit
                        // boundary.
                        default:
                            // be sure to align to 16 bit
                            if ((newoffs & 0xf) != 0)
                            {
                                newoffs = (newoffs & 0xFFFFFF0) + 0x10;
                            }
                            actelem.bitoffset = newoffs;
                            actelem.bitlen = offset;
                            newoffs = newoffs + offset;
                            break;
                    }
                    // Set after each placed element. Since any failure returns early, reaching the
                    // end leaves it true, unless the list had nothing to place.
                    type.m_fResolved = true;
                }

                // Reached at the end of the list, which is where the top-level call for a type
                // ends.
                offset = newoffs - saveoffs;
                return offset;
            }
            catch (Exception)
            {
                // An exception, such as from int.Parse on a length or an index past the end of the
                // list, counts as unresolved; m_fResolved keeps whatever value it had at that
                // moment.
                return 0;
            }
        }

        /// <summary>
        /// Resolves types in rounds, because one type may use another that only gets sized later.
        /// The first round sizes every type. Further rounds, at most as many as there are types,
        /// retry the unresolved ones until none is left. A chain of n dependent types needs at most
        /// n rounds. Types that stay unresolved, such as unknown or circular references, are listed
        /// in m_unresolvableTypes as "&lt;A&gt;&lt;B&gt;".
        /// </summary>
        public int CalculateS7TypeOffsets()
        {
            int offset = 0;
            bool fResolved = false;
            // Upper bound on the number of retry rounds: one per type in the list.
            int loopCount = m_s7typelist.Count;

            m_unresolvableTypes = "";

            if (loopCount == 0)
            {
                // nothing to do
                return 0;
            }

            // first: add pre set of well known datatype names,
            // so that we can have cross type usage

            foreach (s7type type in m_s7typelist)
            {
                // offset is the start index here, passed by ref as actidx, not a bit position.
                // Every type is laid out from its first entry and bit 0.
                offset = 0;
                type.m_fResolved = false;
                try
                {
                    // A failed attempt may already have unfolded some entries. The retry starts
                    // again at index 0 and finds them as Struct entries.
                    type.m_bitlen = CalculateS7OffsetFromType(type, ref offset, 0);
                    // A resolved name is added to m_Datatypes so that arrays of this type pass the
                    // name check in GetBitlenForType in later rounds.
                    if (type.m_fResolved)
                    {
                        // we suppose this type is resolved
                        m_Datatypes.Add(type.m_name);
                    }
                }
                catch
                {
                }
            }
            // next: do full round for all types

            while ((!fResolved) && (loopCount > 0))
            {
                // Only types still unresolved are tried again. A round that resolves nothing new
                // still uses up one of the loopCount rounds, and the loop ends early once every
                // type is resolved.
                fResolved = true;
                foreach (s7type type in m_s7typelist)
                {
                    if (!type.m_fResolved)
                    {
                        offset = 0;
                        try
                        {
                            type.m_bitlen = CalculateS7OffsetFromType(type, ref offset, 0);
                            if (!type.m_fResolved)
                            {
                                fResolved = false;
                            }
                            else
                            {
                                // we suppose this type is resolved
                                m_Datatypes.Add(type.m_name);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                loopCount--;
            }

            // Types still unresolved are only reported. Their entries stay in the list, but
            // GetComplexType and GetBitLenForComplexType ignore them.
            foreach (s7type type in m_s7typelist)
            {
                if (!type.m_fResolved)
                {
                    m_unresolvableTypes += "<" + type.m_name + ">";
                }
            }

            return 0;
        }

        /// <summary>
        /// Turns each element's bitoffset into an absolute address inside DB m_number and sets its
        /// byte length, choosing the address form from the datatype. For DB 5, a Bool at bit 83
        /// gives DB5.DBX10.3, an Int at bit 160 gives DB5.DBW20, and a DInt at bit 32 gives
        /// DB5.DBD4. It must run after CalculateS7OffsetFromType has placed the elements. Always
        /// returns 0.
        /// </summary>
        public int CalculateS7AddressesFromType(s7type type)
        {
            foreach (s7element element in type.m_elementlist)
            {
                int bytei = 0, biti = 0;

                switch (element.datatype)
                {
                    case "Bool":
                        // 83 / 8 = 10 and 83 % 8 = 3 give DBX10.3.
                        bytei = element.bitoffset / 8;
                        biti = element.bitoffset % 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBX" + bytei.ToString() + "." + biti.ToString();
                        element.bytelen = 1;
                        break;
                    case "Byte":
                    case "Char":
                    case "SInt":
                    case "USInt":
                        // Byte-sized types get the byte form and a fixed length of 1.
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBB" + bytei.ToString();
                        element.bytelen = 1;
                        break;
                    case "Int":
                    case "Word":
                    case "S5Time":
                    case "Date":
                    case "CONN_ANY":
                    case "CONN_OUC":
                    case "CONN_PRG":
                    case "DB_ANY":
                    case "DB_WWW":
                    case "HW_ANY":
                    case "HW_DEVICE":
                    case "HW_DPMASTER":
                    case "HW_DPSLAVE":
                    case "HW_HSC":
                    case "HW_IEPORT":
                    case "HW_INTERFACE":
                    case "HW_IO":
                    case "HW_IOSYSTEM":
                    case "HW_MODULE":
                    case "HW_PTO":
                    case "HW_PWM":
                    case "HW_SUBMODULE":
                    case "OB_ANY":
                    case "OB_ATT":
                    case "OB_CYCLIC":
                    case "OB_DELAY":
                    case "OB_DIAG":
                    case "OB_HWINT":
                    case "OB_PCYCLE":
                    case "OB_STARTUP":
                    case "OB_TIMEERROR":
                    case "OB_TOD":
                    case "PIP":
                    case "PORT":
                    case "RTM":
                    case "UInt":
                    case "WChar":
                    case "Block_DB":
                    case "Block_FB":
                    case "Block_FC":
                    case "Block_SDB":
                    case "Timer":
                    case "Counter":
                        // 16-bit types get the word form and a fixed length of 2 bytes.
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBW" + bytei.ToString();
                        element.bytelen = 2;
                        break;
                    case "DInt":
                    case "DWord":
                    case "Real":
                    case "Time":
                    case "Time_Of_Day":
                    case "AOM_IDENT":
                    case "CONN_R_ID":
                    case "EVENT_ANY":
                    case "EVENT_ATT":
                    case "EVENT_HWINT":
                    case "UDInt":
                        // 32-bit types get the double-word form and a fixed length of 4 bytes.
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBD" + bytei.ToString();
                        element.bytelen = 4;
                        break;
                    // Date_And_Time is given a DBZ address with 8 bytes.
                    case "Date_And_Time":
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBZ" + bytei.ToString();
                        element.bytelen = 8;
                        break;
                    // 64-bit types and Any use the byte form. Combined with elements = 8 or 10
                    // from GetBitlenForType, they are written out as, for example, DB5.DBB8[8].
                    case "LDT":
                    case "LInt":
                    case "LReal":
                    case "LTime":
                    case "LTime_Of_Day":
                    case "LWord":
                    case "ULInt":
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBB" + bytei.ToString();
                        element.bytelen = 8;
                        break;
                    case "Any":
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBB" + bytei.ToString();
                        element.bytelen = 10;
                        break;
                    // A WString gets the word form with its full byte length; the element count
                    // set during sizing is added on output.
                    case "WString":
                        bytei = element.bitoffset / 8;
                        element.address = "DB" + type.m_number.ToString() + ".DBW" + bytei.ToString();
                        element.bytelen = element.bitlen / 8;
                        if ((element.bitlen % 8) != 0)
                        {
                            element.bytelen++;
                        }
                        break;
                    // EndStruct entries get no address and are only used as markers by the output
                    // code.
                    case "EndStruct":
                        break;

                    case "String":
                    default:
                        {
                            // Arrays, strings, Struct entries and all other datatypes get the bit
                            // form DBX<byte>.0, with the byte length taken from bitlen and rounded
                            // up.
                            if (element.datatype.StartsWith("Array"))
                            {
                                String[] strSplitarray = Regex.Split(element.datatype, "] of ");

                                // A declaration that does not split into exactly two parts ends
                                // the pass, so later elements keep no address.
                                if (strSplitarray.Count() != 2)
                                {
                                    return 0;   // cannot handle this
                                }

                                // An array of Date_And_Time gets the DBZ form with the byte length
                                // of the whole array.
                                if (GetNativeTypeFromPLCType(strSplitarray[1]) == "DATE_AND_TIME")
                                {
                                    bytei = element.bitoffset / 8;
                                    element.address = "DB" + type.m_number.ToString() + ".DBZ" + bytei.ToString();
                                    element.bytelen = element.bitlen / 8;
                                    if ((element.bitlen % 8) != 0)
                                    {
                                        element.bytelen++;
                                    }
                                }
                                else
                                {
                                    // Array[0..9] of Int at bit 160 has 160 bits, which gives
                                    // DB5.DBX20.0 with 20 bytes; with elements = 10 it is written
                                    // as DB5.DBX20.0[10].
                                    bytei = element.bitoffset / 8;
                                    element.address = "DB" + type.m_number.ToString() + ".DBX" + bytei.ToString() + ".0";
                                    element.bytelen = element.bitlen / 8;
                                    if ((element.bitlen % 8) != 0)
                                    {
                                        element.bytelen++;
                                    }
                                }
                            }
                            else
                            {
                                bytei = element.bitoffset / 8;
                                element.address = "DB" + type.m_number.ToString() + ".DBX" + bytei.ToString() + ".0";
                                element.bytelen = element.bitlen / 8;
                                if ((element.bitlen % 8) != 0)
                                {
                                    element.bytelen++;
                                }
                            }
                            break;
                        }
                }
            }

            return 0;
        }

        /// <summary>
        /// Sizes all data blocks the way CalculateS7TypeOffsets sizes types, then gives DB
        /// addresses to each block that resolved and lists the others in m_unresolvableDatablocks.
        /// It must run after the type list is sized, since variables of user types unfold from the
        /// resolved entries there. Unlike the type pass, no names are added to m_Datatypes.
        /// </summary>
        public int CalculateS7DatablockOffsets()
        {
            int offset = 0;
            bool fResolved = false;
            int loopCount = m_s7datablocklist.Count;

            m_unresolvableDatablocks = "";

            if (loopCount == 0)
            {
                // nothing to do
                return 0;
            }

            // offset is again the starting index, reset to 0 for each block.
            foreach (s7type type in m_s7datablocklist)
            {
                offset = 0;
                type.m_fResolved = false;
                type.m_bitlen = CalculateS7OffsetFromType(type, ref offset, 0);
            }

            // At most one retry round per block; the loop ends as soon as every block is resolved.
            while ((!fResolved) && (loopCount > 0))
            {
                fResolved = true;
                foreach (s7type type in m_s7datablocklist)
                {
                    if (!type.m_fResolved)
                    {
                        offset = 0;
                        type.m_bitlen = CalculateS7OffsetFromType(type, ref offset, 0);
                        if (!type.m_fResolved)
                        {
                            fResolved = false;
                        }
                    }
                }
                loopCount--;
            }

            // Addresses are computed only for resolved blocks; the others have no complete
            // offsets.
            foreach (s7type type in m_s7datablocklist)
            {
                if (type.m_fResolved)
                {
                    CalculateS7AddressesFromType(type);
                }
                else
                {
                    m_unresolvableDatablocks += "<" + type.m_name + ">";
                }
            }

            return 0;
        }

        /// <summary>
        /// Gives area addresses to the members of structured tags in a tag table. A top-level entry
        /// keeps the address parsed from the table. Inside a Struct tag, each member's address
        /// becomes the tag's area letter plus the byte and bit of (tag bit offset + member offset):
        /// Motor at M10.0 (bit 80) with a member at bit 16 gives M12.0. Every member gets this
        /// byte.bit form, whatever its size. Always returns 0.
        /// </summary>
        public int CalculateS7GlobalFromType(s7type type)
        {
            int idx = 0;
            int startstructcount = 0;
            String iowhich = "";
            int orgBytei = 0;
            bool firstRun = false;

            for (idx = 0; idx < type.m_elementlist.Count; idx++)
            {
                // At depth 0 the current entry is a top-level tag, so its area letter and base
                // offset are remembered for the members that may follow.
                if (startstructcount == 0)
                {
                    // The first character of the tag's address is the area, e.g. M from M10.0.
                    iowhich = type.m_elementlist[idx].address.Substring(0, 1);
                    orgBytei = type.m_elementlist[idx].bitoffset;
                    firstRun = true;
                }
                if (type.m_elementlist[idx].datatype == "EndStruct")
                {
                    startstructcount--;
                }
                if (type.m_elementlist[idx].datatype == "Struct")
                {
                    startstructcount++;
                }

                // Entries inside the struct, except EndStruct. The first of them is the tag's own
                // Struct entry, which keeps its table address.
                if ((startstructcount > 0) && (type.m_elementlist[idx].datatype != "EndStruct"))
                {
                    if (firstRun)
                    {
                        // always use selected array start
                        firstRun = false;
                    }
                    else
                    {
                        // fallback to Siemens default area addressing
                        type.m_elementlist[idx].address = iowhich + ((type.m_elementlist[idx].bitoffset + orgBytei) / 8).ToString() + "." + ((type.m_elementlist[idx].bitoffset + orgBytei) % 8).ToString();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Finishes each tag table by setting member addresses through CalculateS7GlobalFromType.
        /// It then sets m_fResolved when the table has elements, which is what
        /// CreateOpcEditorGlobalXMLSegment checks. Tables without elements are appended to
        /// m_unresolvedSymbols, which this method does not clear first.
        /// </summary>
        public int CalculateS7SymtabOffsets()
        {
            foreach (s7type type in m_s7symtablist)
            {
                CalculateS7GlobalFromType(type);
                if (type.m_elementlist.Count > 0)
                {

                    type.m_fResolved = true;
                }
                else
                {
                    m_unresolvedSymbols += "<" + type.m_name + ">";
                }

            }
            return 0;
        }

        /// <summary>
        /// Maps a datatype to the COM VARIANT type name written as CanonicalType. 64-bit values and
        /// Any become byte arrays, matching the element counts set in GetBitlenForType, and WString
        /// becomes an array of 16-bit integers. An array maps to VT_ARRAY| plus its element type:
        /// Array[0..9] of Int gives VT_ARRAY|VT_I2, and Array[0..1] of LReal gives
        /// VT_ARRAY|VT_ARRAY|VT_UI1. Unknown names give an empty string.
        /// </summary>
        public String GetCanonicalTypeFromPLCType(String sDatatype)
        {
            switch (sDatatype)
            {
                case "Bool":
                    return "VT_BOOL";
                case "Byte":
                case "USInt":
                    return "VT_UI1";
                case "Char":
                case "SInt":
                    return "VT_I1";
                case "Int":
                case "WChar":
                    return "VT_I2";
                case "Word":
                case "S5Time":
                case "Date":
                case "CONN_ANY":
                case "CONN_OUC":
                case "CONN_PRG":
                case "DB_ANY":
                case "DB_WWW":
                case "HW_ANY":
                case "HW_DEVICE":
                case "HW_DPMASTER":
                case "HW_DPSLAVE":
                case "HW_HSC":
                case "HW_IEPORT":
                case "HW_INTERFACE":
                case "HW_IO":
                case "HW_IOSYSTEM":
                case "HW_MODULE":
                case "HW_PTO":
                case "HW_PWM":
                case "HW_SUBMODULE":
                case "OB_ANY":
                case "OB_ATT":
                case "OB_CYCLIC":
                case "OB_DELAY":
                case "OB_DIAG":
                case "OB_HWINT":
                case "OB_PCYCLE":
                case "OB_STARTUP":
                case "OB_TIMEERROR":
                case "OB_TOD":
                case "PIP":
                case "PORT":
                case "RTM":
                case "UInt":
                case "Block_DB":
                case "Block_FB":
                case "Block_FC":
                case "Block_SDB":
                case "Timer":
                case "Counter":
                    return "VT_UI2";
                case "DInt":
                    return "VT_I4";
                case "DWord":
                case "Time":
                case "Time_Of_Day":
                case "AOM_IDENT":
                case "CONN_R_ID":
                case "EVENT_ANY":
                case "EVENT_ATT":
                case "EVENT_HWINT":
                case "UDInt":
                    return "VT_UI4";
                case "Real":
                    return "VT_R4";
                case "Date_And_Time":
                    return "VT_DATE";
                case "LDT":
                case "LInt":
                case "LTime":
                case "LTime_Of_Day":
                case "LWord":
                case "ULInt":
                case "LReal":
                case "Any":
                    return "VT_ARRAY|VT_UI1";
                case "String":
                    return "VT_BSTR";
                case "WString":
                    return "VT_ARRAY|VT_I2";
                default:
                    {
                        if (sDatatype.StartsWith("String"))
                        {
                            return "VT_BSTR";
                        }
                        else if (sDatatype.StartsWith("WString"))
                        {
                            return "VT_ARRAY|VT_I2";
                        }
                        else if (sDatatype.StartsWith("Array"))
                        {
                            // Only the text after "] of " is mapped, so all dimensions of a
                            // multi-dimensional array collapse into one VT_ARRAY.
                            String[] strSplitarray = Regex.Split(sDatatype, "] of ");

                            if (strSplitarray.Count() != 2)
                            {
                                return "";   // cannot handle this
                            }

                            return "VT_ARRAY|" + GetCanonicalTypeFromPLCType(strSplitarray[1]);
                        }
                        return "";
                    }
            }
        }

        /// <summary>
        /// Maps a datatype to the NativeType text of an output item. String[n] keeps its length as
        /// STRING[n], plain String becomes STRING[254], and 64-bit values and Any become BYTE to
        /// match their byte-array form. An array gives its element's native type, e.g. INT for
        /// Array[0..9] of Int, except for the two cases handled below. Unknown names give an empty
        /// string.
        /// </summary>
        public String   GetNativeTypeFromPLCType(String sDatatype)
        {
            switch (sDatatype)
            {
                case "Bool":
                    return "BOOL";
                case "Byte":
                case "USInt":
                    return "BYTE";
                case "Char":
                case "SInt":
                    return "CHAR";
                case "Int":
                case "WChar":
                case "WString":
                    return "INT";
                case "Word":
                case "S5Time":
                case "Date":
                case "CONN_ANY":
                case "CONN_OUC":
                case "CONN_PRG":
                case "DB_ANY":
                case "DB_WWW":
                case "HW_ANY":
                case "HW_DEVICE":
                case "HW_DPMASTER":
                case "HW_DPSLAVE":
                case "HW_HSC":
                case "HW_IEPORT":
                case "HW_INTERFACE":
                case "HW_IO":
                case "HW_IOSYSTEM":
                case "HW_MODULE":
                case "HW_PTO":
                case "HW_PWM":
                case "HW_SUBMODULE":
                case "OB_ANY":
                case "OB_ATT":
                case "OB_CYCLIC":
                case "OB_DELAY":
                case "OB_DIAG":
                case "OB_HWINT":
                case "OB_PCYCLE":
                case "OB_STARTUP":
                case "OB_TIMEERROR":
                case "OB_TOD":
                case "PIP":
                case "PORT":
                case "RTM":
                case "UInt":
                case "Block_DB":
                case "Block_FB":
                case "Block_FC":
                case "Block_SDB":
                case "Timer":
                case "Counter":
                    return "WORD";
                case "DInt":
                    return "DINT";
                case "DWord":
                case "Time":
                case "Time_Of_Day":
                case "AOM_IDENT":
                case "CONN_R_ID":
                case "EVENT_ANY":
                case "EVENT_ATT":
                case "EVENT_HWINT":
                case "UDInt":
                    return "DWORD";
                case "Real":
                    return "REAL";
                case "Date_And_Time":
                    return "DATE_AND_TIME";
                case "LInt":
                case "LDT":
                case "LTime":
                case "LTime_Of_Day":
                case "LWord":
                case "ULInt":
                case "LReal":
                case "Any":
                    return "BYTE";
                // The default length of a plain String, matching the 2048 bits in
                // GetBitlenForSimpleType.
                case "String":
                    return "STRING[254]";
                default:
                    {
                        if (sDatatype.StartsWith("String"))
                        {
                            String oneString = GetSubstringByString("[", "]", sDatatype);

                            return String.Format("STRING[{0}]", int.Parse(oneString));
                        }
                        else if (sDatatype.StartsWith("WString"))
                        {
                            return "INT";
                        }
                        else if (sDatatype.StartsWith("Array"))
                        {
                            String[] strSplitarray = Regex.Split(sDatatype, "] of ");

                            if (strSplitarray.Count() != 2)
                            {
                                return "";   // cannot handle this
                            }

                            // An array of Date_And_Time keeps its whole declaration upper-cased,
                            // e.g. ARRAY[0..1] OF DATE_AND_TIME.
                            if (GetNativeTypeFromPLCType(strSplitarray[1]) == "DATE_AND_TIME")
                            {
                                return sDatatype.ToUpper();
                            }
                            else if ((!m_fResolveArrays) && (GetNativeTypeFromPLCType(strSplitarray[1]).StartsWith("STRING[")))
                            {
                                return sDatatype.Replace("String [", "String[").ToUpper();
                            }
                            else
                            {
                                return GetNativeTypeFromPLCType(strSplitarray[1]);
                            }
                        }
                        return "";
                    }
            }
        }

        /// <summary>
        /// Builds the XML lines for the entries of one tag table whose address starts with ioArea,
        /// reading from actidx on. A Struct opens a &lt;Struct&gt; element, and its content is read
        /// by recursion, which returns after writing &lt;/Struct&gt; at the matching EndStruct.
        /// skip is the dotted path of the enclosing struct, removed from item names so that each
        /// name is relative: under Motor, Motor.Speed is written as Speed. At the top level it
        /// reads to the end of the list.
        /// </summary>
        public String   ReadIOLine(String ioArea, ref int actidx, s7type type, String skip)
        {
            String xml = "";

            // actidx is shared with the recursive calls through ref, so after a nested struct
            // returns, reading goes on behind its EndStruct.
            while (actidx < type.m_elementlist.Count)
            {
                s7element actelement;

                actelement = type.m_elementlist[actidx];
                actidx++;

                // A Struct in another area is skipped together with everything up to its matching
                // EndStruct, and the loop repeats for consecutive foreign Structs. Elements whose
                // address is null or empty (EndStruct entries) pass the area filter.
                while ((actelement.address != null) && (actelement.datatype == "Struct") && (!actelement.address.StartsWith(ioArea)))
                {
                    // remove complete struct, not of area requested
                    int structstack = 1;
                    while (structstack > 0)
                    {
                        actelement = type.m_elementlist[actidx];
                        if (actelement.datatype == "Struct")
                        {
                            structstack++;
                        }
                        if (actelement.datatype == "EndStruct")
                        {
                            structstack--;
                        }

                        actidx++;
                        if (actidx >= type.m_elementlist.Count) return xml;
                    }

                    actelement = type.m_elementlist[actidx];
                    actidx++;
                }

                // Scalar tags of another area are passed over one at a time.
                if (!String.IsNullOrEmpty(actelement.address) && (!actelement.address.StartsWith(ioArea)))
                {
                    continue;
                }

                if (actelement.datatype == "Struct")
                {
                    String skip2 = skip;
                    String skip3 = "";
                    if (skip != "")
                    {
                        // Nested path: inside Motor, the Struct Motor.Cfg is written as Cfg, and
                        // its members are then stripped of Motor.Cfg.
                        skip3 = RemoveFirst(actelement.varname, skip);
                        skip3 = skip3.TrimStart(new Char[] { '.' });

                        skip2 = skip2 + "." + skip3;
                    }
                    else
                    {
                        skip2 = actelement.varname;
                        skip3 = actelement.varname;
                    }

                    // Names are XML-escaped; addresses and type names are written as they are.
                    xml += String.Format("<Struct Name=\"{0}\">\n", SecurityElement.Escape(skip3));
                    xml += ReadIOLine(ioArea, ref actidx, type, skip2);
                }
                else if (actelement.datatype == "EndStruct")
                {
                    xml += "</Struct>\n";
                    return xml;
                }
                else
                {
                    String cantype = GetCanonicalTypeFromPLCType(actelement.datatype);
                    String natype = GetNativeTypeFromPLCType(actelement.datatype);
                    String lineitem = "";
                    if (skip != "")
                    {
                        lineitem = RemoveFirst(actelement.varname, skip);
                        lineitem = lineitem.TrimStart(new Char[] { '.' });
                    }
                    else
                    {
                        lineitem = actelement.varname;
                    }

                    // Entries with an element count get [count] after the address, e.g. M20.0[10].
                    if (actelement.elements == 0)
                    {
                        xml += String.Format("<Item Address=\"{0}\" CanonicalType=\"{1}\" DataLen=\"{2}\" IsActive=\"1\" Name=\"{3}\" NativeType=\"{4}\" ReadOnly=\"0\"/>\n", actelement.address, cantype, actelement.bytelen, SecurityElement.Escape(lineitem), natype);
                    }
                    else
                    {
                        xml += String.Format("<Item Address=\"{0}[{1}]\" CanonicalType=\"{2}\" DataLen=\"{3}\" IsActive=\"1\" Name=\"{4}\" NativeType=\"{5}\" ReadOnly=\"0\"/>\n", actelement.address, actelement.elements, cantype, actelement.bytelen, SecurityElement.Escape(lineitem), natype);
                    }
                }
            }

            return xml;
        }
            
        /// <summary>
        /// Collects the items of one area (E, A, M, T or Z) from all resolved tag tables inside an
        /// element named after the area. Each table is read by repeated ReadIOLine calls until its
        /// index reaches the end. When no item matched, the empty wrapper is dropped and an empty
        /// string is returned, so areas without tags leave no trace in the output.
        /// </summary>
        public String   CreateOpcEditorGlobalXMLSegment(String ioArea)
        {
            String xml = String.Format("<{0}>\n", ioArea);
            // The exact text of an empty wrapper, compared with the result at the end.
            String xmlempty = String.Format("<{0}>\n</{0}>\n", ioArea);

            foreach (s7type type in m_s7symtablist)
            {
                if (type.m_fResolved)
                {
                    int idx = 0;
                    // ReadIOLine advances idx through ref; a call can return early at an
                    // EndStruct, so the loop calls it again until the table is used up.
                    while (idx < type.m_elementlist.Count)
                    {
                        xml += ReadIOLine(ioArea, ref idx, type, "");
                    }
                }
            };

            xml += String.Format("</{0}>\n", ioArea);

            if (xml == xmlempty)
            {
                // we have nothing interessting
                xml = "";
            }

            return xml;
        }
        
        /// <summary>
        /// Builds the XML lines for a data block from actidx on, like ReadIOLine but without an
        /// area filter. iLevel counts open Struct entries. The outermost level, the section Struct,
        /// writes no &lt;Struct&gt; tags, so a block's members appear directly under the DB
        /// element: section Static with member Static.Speed yields only an item named Speed.
        /// Returns at the EndStruct that closes the level it was called for, leaving actidx past
        /// it.
        /// </summary>
        public String   ReadDBLine(ref int actidx, s7type type, String skip, ref int iLevel)
        {
            String xml = "";

            while (actidx < type.m_elementlist.Count)
            {
                s7element actelement;

                actelement = type.m_elementlist[actidx];
                actidx++;

                if (actelement.datatype == "Struct")
                {
                    String skip2 = skip;
                    String skip3 = "";
                    if (skip != "")
                    {
                        skip3 = RemoveFirst(actelement.varname, skip);
                        skip3 = skip3.TrimStart(new Char[] { '.' });

                        skip2 = skip2 + "." + skip3;
                    }
                    else
                    {
                        skip2 = actelement.varname;
                        skip3 = actelement.varname;
                    }

                    // Level 0 means a section Struct; only deeper structures are written.
                    if (iLevel > 0)
                    {
                        xml += String.Format("<Struct Name=\"{0}\">\n", SecurityElement.Escape(skip3));
                    }
                    iLevel++;

                    xml += ReadDBLine(ref actidx, type, skip2, ref iLevel);
                }
                else if (actelement.datatype == "EndStruct")
                {
                    // The EndStruct of a section brings iLevel back to 0 and writes no closing
                    // tag.
                    iLevel--;
                    if (iLevel > 0)
                    {
                        xml += "</Struct>\n";
                    }

                    return xml;
                }
                else
                {
                    String cantype = GetCanonicalTypeFromPLCType(actelement.datatype);
                    String natype = GetNativeTypeFromPLCType(actelement.datatype);
                    String lineitem = "";
                    if (skip != "")
                    {
                        lineitem = RemoveFirst(actelement.varname, skip);
                        lineitem = lineitem.TrimStart(new Char[] { '.' });
                    }
                    else
                    {
                        lineitem = actelement.varname;
                    }

                    // Items with an element count get [count] after the address, e.g.
                    // DB5.DBX20.0[10] for an unexpanded Array[0..9] of Int.
                    if (actelement.elements == 0)
                    {
                        xml += String.Format("<Item Address=\"{0}\" CanonicalType=\"{1}\" DataLen=\"{2}\" IsActive=\"1\" Name=\"{3}\" NativeType=\"{4}\" ReadOnly=\"0\"/>\n", actelement.address, cantype, actelement.bytelen, SecurityElement.Escape(lineitem), natype);
                    }
                    else
                    {
                        xml += String.Format("<Item Address=\"{0}[{1}]\" CanonicalType=\"{2}\" DataLen=\"{3}\" IsActive=\"1\" Name=\"{4}\" NativeType=\"{5}\" ReadOnly=\"0\"/>\n", actelement.address, actelement.elements, cantype, actelement.bytelen, SecurityElement.Escape(lineitem), natype);
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Writes one data block as a DB element with DBNr as "DB &lt;number&gt;" and the name,
        /// wrapped in &amp;quot; entities by default, e.g. &lt;DB DBNr="DB 5"
        /// Name="&amp;quot;Line&amp;quot;"&gt;, followed by all its items and the closing tag.
        /// </summary>
        public String   CreateOpcEditorDBXMLSegment(s7type type)
        {
            String xml;

            // The name was stored with dots replaced, and it is XML-escaped here in both forms.
            if (!m_fNoQuotationMarks)
            {
                xml = String.Format("<DB DBNr=\"DB {0}\" Name=\"&quot;{1}&quot;\">\n", type.m_number, SecurityElement.Escape(type.m_name));
            }
            else
            {
                xml = String.Format("<DB DBNr=\"DB {0}\" Name=\"{1}\">\n", type.m_number, SecurityElement.Escape(type.m_name));
            }

            int idx = 0;
 
            // Each ReadDBLine call normally covers one section, and iLevel restarts at 0 for each
            // call.
            while (idx < type.m_elementlist.Count)
            {
                int iLevel = 0;
                xml += ReadDBLine(ref idx, type, "", ref iLevel);
            };

            xml +=  "</DB>";

            return xml;
        }

        /// <summary>
        /// Joins the area sections in the fixed order E, A, M, T, Z, then one DB element per
        /// resolved data block in list order. Blocks named in m_unresolvableDatablocks are left
        /// out.
        /// </summary>
        public String   CreateOpcEditorXMLSegment()
        {
            String xml = "";

            xml += CreateOpcEditorGlobalXMLSegment("E");
            xml += CreateOpcEditorGlobalXMLSegment("A");
            xml += CreateOpcEditorGlobalXMLSegment("M");
            xml += CreateOpcEditorGlobalXMLSegment("T");
            xml += CreateOpcEditorGlobalXMLSegment("Z");

            foreach (s7type type in m_s7datablocklist)
            {
                if (type.m_fResolved)
                {
                    xml += CreateOpcEditorDBXMLSegment(type);
                }
            };

            return xml;
        }

        public void DumpTypeElements(s7type type)
        {
            String sTemp = String.Format("\nTyp Name = {0}", type.m_name);

            foreach (s7element element in type.m_elementlist)
            {
                sTemp = String.Format("varname={0}, address={1}, datatype={2}, comment={3}, bitoffset={4}, bitlen={5}, bytelen={6}",
                                        element.varname, element.address, element.datatype, element.comment, element.bitoffset, element.bitlen, element.bytelen);
            }
        }

        public void DumpTypeList(List<s7type> typelist)
        {
            foreach (s7type type in typelist)
            {
                DumpTypeElements(type);
            }
        }

        public void DumpTypeLists()
        {
            DumpTypeList(m_s7typelist);
            DumpTypeList(m_s7datablocklist);
            DumpTypeList(m_s7symtablist);
        }

        /// <summary>
        /// Runs the full conversion for one export directory and returns the text wrapped in a
        /// plctags element. Types are parsed and sized before data blocks, because data block
        /// variables of user types are unfolded from the resolved type entries; tag tables come
        /// last for the same reason. Unreadable files are skipped inside the parse steps, and an
        /// exception that escapes any step makes the result an empty string.
        /// </summary>
        public    String    CreateOpcEditorXmlFromExportPath(String ExportPath)
        {
            String xmlresult = "<plctags>";

            try
            {
                ParseS7Types(ExportPath);
                CalculateS7TypeOffsets();

                // second: subst complex type to all multitype variables in datablocks

                ParseS7Datablocks(ExportPath);
                // Only after this step are DB addresses known; unresolved blocks are now listed in
                // m_unresolvableDatablocks.
                CalculateS7DatablockOffsets();

                // next: subst complex type to all symboltable variables

                ParseS7Symtab(ExportPath);
                // Tag tables are finished last; their member addresses come from offsets copied
                // out of the resolved types.
                CalculateS7SymtabOffsets();

                xmlresult += CreateOpcEditorXMLSegment();

                xmlresult += "</plctags>";
            }
            catch (Exception)
            {
                // An empty string, not a partial document, marks a failed run.
                xmlresult = "";
            }

            return  xmlresult;
        }
    }
}
