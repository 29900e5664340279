/*
 * Declares a COM-visible interface with a fixed GUID, which COM clients call through dispatch IDs
 * 1 to 20. Most methods return an int. Most string queries are paired with a separate Length
 * method; GetCreatedOpcEditorXml is the exception.
 */
using System;
using System.Runtime.InteropServices;

namespace handletiav14
{
    /// <summary>
    /// COM clients bind to the GUID and DispId values, so changing any of them breaks clients built
    /// or scripted against the old values.
    /// </summary>
    [ComVisible(true)]
    [Guid("8388bdc7-a057-49e7-9fa7-10a8a5dcfa52")]
    public interface IHandleTiaV14Interface
    {
        [DispId(1)]
        int StartTIA(int iMode);

        [DispId(2)]
        int DisposeTIA();

        [DispId(3)]
        int OpenProject(string ProjectPath);

        [DispId(4)]
        int CloseProject();

        [DispId(5)]
        int ExportStation(string StationName, string ExportPath);

        [DispId(6)]
        String GetStationList();

        [DispId(7)]
        int GetStationListLength();

        [DispId(8)]
        int CompileStation(string StationName);

        [DispId(9)]
        int CreateOpcEditorXml(string ExportPath);

        [DispId(10)]
        String GetCreatedOpcEditorXml();

        [DispId(11)]
        String GetFaultyBlockNames();

        [DispId(12)]
        int GetFaultyBlockNamesLength();

        [DispId(13)]
        String GetUnresovledTypes();

        [DispId(14)]
        int GetUnresovledTypesLength();

        [DispId(15)]
        String GetUnresovledDatablocks();

        [DispId(16)]
        int GetUnresovledDatablocksLength();

        [DispId(17)]
        String GetUnresovledSymbols();

        [DispId(18)]
        int GetUnresovledSymbolsLength();

        [DispId(19)]
        string GetLastTiaError();

        [DispId(20)]
        int GetLastTiaErrorLength();
    }
}
