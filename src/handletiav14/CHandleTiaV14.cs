/*
 * Exposes TIA Portal Openness V14 to COM clients. The client starts the portal, opens a project,
 * lists, exports or compiles a PLC station, then turns the exported files into OPC editor XML.
 * Calls must come in that order, since each works on the m_TiaPortal or m_Project left by an
 * earlier one. Most methods return 0 for success and 1 when any exception is caught; the others
 * return an empty string or a zero length instead. Results and diagnostics are kept in static
 * strings shared by every instance, and are read through getter methods, most of them paired with
 * a Length getter.
 */
using System;


namespace handletiav14 {
    using Siemens.Engineering;
    using Siemens.Engineering.HW;
    using Siemens.Engineering.SW;
    using TiaOpennessHelper;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using System.Windows;
    using System.IO;
    using System.Runtime.InteropServices.ComTypes;
    using System.Reflection;
    using System.Runtime;

    /// <summary>
    /// The fixed GUID and ProgID register the class as a COM object, so COM clients create it
    /// through ibhhandle-v14.tia and call the IHandleTiaV14Interface methods.
    /// </summary>
    [Guid("ca930563-0d2e-4db6-8f15-4b89f63c83e2"),
     ComVisible(true),
     ProgIdAttribute("ibhhandle-v14.tia")
    ]
    public class CHandleTiaV14 : IHandleTiaV14Interface {
        /// <summary>
        /// Set by StartTIA and OpenProject. Any method called before them fails on the null
        /// reference inside its try block and reports failure (1, an empty string or zero) instead
        /// of throwing.
        /// </summary>
        public TiaPortal m_TiaPortal;
        public Project m_Project;
        public bool m_fEnableDiag;
        /// <summary>
        /// Static, so these results are shared by every instance in the process. CreateOpcEditorXml
        /// resets the first four, and OpenProject sets m_LastTiaError.
        /// </summary>
        public static string m_ResultingXML = "";
        public static string m_unresolvableTypes = "";
        public static string m_unresolvableDatablocks = "";
        public static string m_unresolvedSymbols = "";
        public static string m_LastTiaError = "";

        public CHandleTiaV14() {

            // The resolver is attached before any Openness type is used, so assemblies that normal
            // probing fails to find are looked up through MyResolver.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += new ResolveEventHandler(MyResolver);

            m_fEnableDiag = false;
            // The 32-bit registry view is tried first and the native key second; when neither
            // exists, diagnostics stay off.
            RegistryKey SoftwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\RenneTo GmbH\\dg\\opcv4");
            if (SoftwareKey == null) {
                SoftwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RenneTo GmbH\\dg\\opcv4");
            }
            if (SoftwareKey != null) {
                object fDiag = SoftwareKey.GetValue("editordiag");
                if (fDiag != null) {
                    // Any value whose text is not exactly "0" turns diagnostics on, e.g. 1 or
                    // "yes". The only effect shown is the export-path message box in
                    // ExportStation.
                    if (fDiag.ToString() != "0") {
                        m_fEnableDiag = true;
                    }
                }
                SoftwareKey.Close();
            }
        }

        //
        // Starts an instance of the TIA Portal
        //
        public int StartTIA(int iMode) {
            try {
                // Mode 0 runs the portal without a user interface; every other value, negative
                // ones included, opens it with its user interface.
                if (iMode == 0) {
                    m_TiaPortal = new TiaPortal(TiaPortalMode.WithoutUserInterface);
                }
                else {
                    m_TiaPortal = new TiaPortal(TiaPortalMode.WithUserInterface);
                }
                // Confirmation_Event lets the portal's Yes or OK prompts be answered in code
                // instead of by the user.
                m_TiaPortal.Confirmation += Confirmation_Event;
                m_TiaPortal.Disposed += Disposed_Event;
                return 0;
            }
            catch (Exception) {
                return 1;
            }
        }

        //
        // Closes a running instance of the TIA Portal
        //
        public int DisposeTIA() {
            try {
                m_TiaPortal.Dispose();
                return 0;
            }
            catch (Exception) {
                return 1;
            }
        }

        //
        // Opens the specified project
        //
        public int OpenProject(string ProjectPath) {
            try {
                m_Project = m_TiaPortal.Projects.Open(ProjectPath);
                return 0;
            }
            catch (Exception e) {
                try {
                    string szFullError = e.ToString();
                    // Keeps the part of the exception text after the first blank line. For
                    // "A\r\n\r\nB\r\n\r\nC\r\nD", szError1 is "B", szError2 is "C", and
                    // m_LastTiaError becomes "B\r\nC". Text lacking either blank line or the final
                    // line break makes a Substring call throw, and the inner catch then leaves the
                    // error empty.
                    string temp = szFullError.Substring(szFullError.IndexOf("\r\n\r\n") + 4);
                    string szError1 = temp.Substring(0, temp.IndexOf("\r\n\r\n"));
                    string szTemp = temp.Substring(temp.IndexOf("\r\n\r\n") + 4);
                    string szError2 = szTemp.Substring(0, szTemp.IndexOf("\r\n"));

                    m_LastTiaError = szError1 + "\r\n" + szError2;
                }
                catch (Exception) {
                    m_LastTiaError = "";
                }
                return 1;
            }
        }

        //
        // Closes the current TIA project
        //
        public int CloseProject() {
            try {
                m_Project.Close();
                return 0;
            }
            catch (Exception) {
                return 1;
            }
        }

        //
        // Returns a list of all station names
        //
        public string GetStationList() {
            string szStationNames = "";
            try {
                // Each device item that exposes an ISoftwareContainer counts as a station and is
                // appended as "<name>"; e.g. PLC_1 and PLC_2 give "<PLC_1><PLC_2>". An exception
                // anywhere discards the partial list and returns an empty string.
                foreach (Device device in m_Project.Devices) {
                    foreach (DeviceItem item in device.DeviceItems) {
                        OpennessHelper.GetPlcSoftware(device);
                        if (item.Equals("Sinamics.Device") || item.Equals("PC.Rack")) {
                            // do nothing
                        }
                        else {
                            ISoftwareContainer myIsoftwarecontainer = item.GetService<ISoftwareContainer>();
                            if (myIsoftwarecontainer != null) {
                                string szOneStation = "<" + item.Name + ">";
                                szStationNames += szOneStation;
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                szStationNames = "";
            }
            return szStationNames;
        }

        //
        // Returns the length of ist of all station names
        //
        public int GetStationListLength() {
            // Repeats the GetStationList walk and returns only the string's length: 14 for
            // "<PLC_1><PLC_2>", or 0 on failure. The two walks must stay in step so that the
            // length matches the string.
            string szStationNames = "";
            try {
                foreach (Device device in m_Project.Devices) {
                    foreach (DeviceItem item in device.DeviceItems) {
                        OpennessHelper.GetPlcSoftware(device);
                        if (item.Equals("Sinamics.Device") || item.Equals("PC.Rack")) {
                            // do nothing
                        }
                        else {
                            ISoftwareContainer myIsoftwarecontainer = item.GetService<ISoftwareContainer>();
                            if (myIsoftwarecontainer != null) {
                                string szOneStation = "<" + item.Name + ">";
                                szStationNames += szOneStation;
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                szStationNames = "";
            }
            return szStationNames.Length;
        }


        //
        // Exports the specified station to the specified path
        //
        public int ExportStation(string StationName, string ExportPath) {
            try {
                // The export folder is emptied first so only this export's files remain, and
                // m_FaultyBlocks is reset so GetFaultyBlockNames reports only this run. A missing
                // folder makes GetFiles throw, and the method returns 1.
                ClearExportFolder(ExportPath);
                OpennessHelper.m_FaultyBlocks = "";

                foreach (Device device in m_Project.Devices) {
                    foreach (DeviceItem item in device.DeviceItems) {
                        // The PLC software comes from the whole device, while the match is made on
                        // the device item's name; only the first matching item leads to an export.
                        PlcSoftware plcSoftware = OpennessHelper.GetPlcSoftware(device);
                        if (item.Equals("Sinamics.Device") || item.Equals("PC.Rack")) {
                            // do nothing
                        }
                        else {
                            ISoftwareContainer myIsoftwarecontainer = item.GetService<ISoftwareContainer>();
                            if (myIsoftwarecontainer != null) {
                                if (item.Name == StationName) {
                                    if (m_fEnableDiag) {
                                        MessageBox.Show(ExportPath, "Export Path:");
                                    }
                                    OpennessHelper.ExportStructure(plcSoftware, ExportOptions.WithDefaults, ExportPath);
                                    return 0;
                                }
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception) {
                return 1;
            }
        }

        //
        // Compiles the specified station
        //
        public int CompileStation(string StationName) {
            try {
                foreach (Device device in m_Project.Devices) {
                    foreach (DeviceItem item in device.DeviceItems) {
                        OpennessHelper.GetPlcSoftware(device);
                        if (item.Equals("Sinamics.Device") || item.Equals("PC.Rack")) {
                            // do nothing
                        }
                        else {
                            ISoftwareContainer myIsoftwarecontainer = item.GetService<ISoftwareContainer>();
                            if (myIsoftwarecontainer != null) {
                                // Only the first item whose name matches is compiled, using the
                                // software from its own container.
                                if (item.Name == StationName) {
                                    OpennessHelper.CompileObject(myIsoftwarecontainer.Software);
                                    return 0;
                                }
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception) {
                return 1;
            }
        }

        //
        // Creates OPC editor XML data from previously exported TIA V14 XML data
        //
        public int CreateOpcEditorXml(string ExportPath) {
            // All four results are cleared before parsing, so a failed run keeps no values from an
            // earlier one. The return value is the XML length, 0 when parsing throws.
            m_ResultingXML = "";
            m_unresolvableTypes = "";
            m_unresolvableDatablocks = "";
            m_unresolvedSymbols = "";
            try {
                CParseTiaXMLV14 pV14 = new CParseTiaXMLV14();
                m_ResultingXML = pV14.CreateOpcEditorXmlFromExportPath(ExportPath);
                // The unresolved lists are copied only on success; after an exception they stay
                // empty.
                m_unresolvableTypes = pV14.m_unresolvableTypes;
                m_unresolvableDatablocks = pV14.m_unresolvableDatablocks;
                m_unresolvedSymbols = pV14.m_unresolvedSymbols;
            }
            catch (Exception) {
                m_ResultingXML = "";
            }
            return m_ResultingXML.Length;
        }

        //
        // Returns the result from the most recent file conversion 
        //
        public string GetCreatedOpcEditorXml() {
            // Returns the text built by the latest CreateOpcEditorXml call; it is empty until one
            // succeeds.
            return m_ResultingXML;
        }


        /// <summary>
        /// Maps a requested assembly to a file in the Openness folder read from the registry. The
        /// simple name before the first comma gets ".dll", so "Siemens.Engineering.Contract,
        /// Version=..." becomes Siemens.Engineering.Contract.dll under the Path value with
        /// PublicAPI\V14 appended directly. Returning null lets the runtime report the load
        /// failure.
        /// </summary>
        public static Assembly MyResolver(Object sender, ResolveEventArgs args) {
            int commaPosition = args.Name.IndexOf(',');
            if (commaPosition == -1) {
                return null;
            }

            // "Siemens.Engineering.Contract, Version=14.0.0.0, Culture=neutral, PublicKeyToken=d29ec89bac048f84, processorArchitecture=MSIL" 
            RegistryKey OurKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Siemens\\Automation\\_InstalledSW\\TIAP14\\TIA_Opns");
            if (OurKey == null || OurKey.GetValue("Path") == null) {
                // Closes the key when it exists but has no Path value, before giving up.
                OurKey?.Close();
                return null;
            }
            string PathString = OurKey.GetValue("Path").ToString();
            OurKey.Close();
            PathString += "PublicAPI\\V14";
            string szName = args.Name.Substring(0, commaPosition) + ".dll";

            string szAssemblyPath = Path.GetFullPath(Path.Combine(PathString, szName));
            if (File.Exists(szAssemblyPath)) {
                return Assembly.LoadFrom(szAssemblyPath);
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Answers a prompt only when it is not yet handled and its choices equal Yes alone or OK
        /// alone; any other set of choices is left unanswered here.
        /// </summary>
        static void Confirmation_Event(object sender, ConfirmationEventArgs e) {

            if (!e.IsHandled) {
                if (e.Choices == ConfirmationChoices.Yes) {
                    e.Result = ConfirmationResult.Yes;
                    e.IsHandled = true;
                }
                else if (e.Choices == ConfirmationChoices.OK) {
                    e.Result = ConfirmationResult.OK;
                    e.IsHandled = true;
                }
            }
        }

        private void Disposed_Event(object sender, EventArgs e) {

        }

        /// <summary>
        /// Deletes everything under FolderName but keeps the folder itself. Each subfolder is
        /// emptied by the recursive call before Delete, which without a recursive flag needs an
        /// empty directory.
        /// </summary>
        private void ClearExportFolder(string FolderName) {
            DirectoryInfo DownloadDirectory = new DirectoryInfo(FolderName);

            foreach (FileInfo file in DownloadDirectory.GetFiles()) {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in DownloadDirectory.GetDirectories()) {
                ClearExportFolder(subDirectory.FullName);
                subDirectory.Delete();
            }
        }


        /// <summary>
        /// Each result string has a getter and a matching Length getter that read the same field.
        /// The faulty-block list lives in OpennessHelper and is reset by ExportStation.
        /// </summary>
        public string GetFaultyBlockNames() {
            return OpennessHelper.m_FaultyBlocks;
        }
        public int GetFaultyBlockNamesLength() {
            return OpennessHelper.m_FaultyBlocks.Length;
        }

        public string GetUnresovledTypes() {
            return m_unresolvableTypes;
        }
        public int GetUnresovledTypesLength() {
            return m_unresolvableTypes.Length;
        }

        public string GetUnresovledDatablocks() {
            return m_unresolvableDatablocks;
        }
        public int GetUnresovledDatablocksLength() {
            return m_unresolvableDatablocks.Length;
        }


        public string GetUnresovledSymbols() {
            return m_unresolvedSymbols;
        }
        public int GetUnresovledSymbolsLength() {
            return m_unresolvedSymbols.Length;
        }


        /// <summary>
        /// Holds the text from the last failed OpenProject, or an empty string if that message
        /// could not be split.
        /// </summary>
        public string GetLastTiaError() {
            return m_LastTiaError;
        }
        public int GetLastTiaErrorLength() {
            return m_LastTiaError.Length;
        }


    }
}
