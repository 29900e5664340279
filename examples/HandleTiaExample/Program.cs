/*
 * A console front end that drives the library only through its interface, with a mode chosen from
 * the arguments. The convert mode turns an exported folder into OPC editor XML without starting
 * the portal. The stations and export modes start the portal, open the project and list its
 * stations; export also compiles and exports one station. Both then close the project and dispose
 * the portal.
 */
using System;
using handletiav14;

namespace HandleTiaExample
{
    /// <summary>
    /// Uses the library as the OPC editor does: only through IHandleTiaV14Interface.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            IHandleTiaV14Interface tia = new CHandleTiaV14();
            if (args.Length == 2 && args[0] == "convert")
            {
                Console.WriteLine(tia.CreateOpcEditorXml(args[1]) + " characters:");
                Console.WriteLine(tia.GetCreatedOpcEditorXml());
                Console.WriteLine("unresolved types: " + tia.GetUnresovledTypes());
                Console.WriteLine("unresolved data blocks: " + tia.GetUnresovledDatablocks());
                Console.WriteLine("unresolved symbols: " + tia.GetUnresovledSymbols());
                return 0;
            }
            // Export needs exactly four arguments and stations exactly two; any other count or
            // first word prints the usage and exits with 2.
            bool export = args.Length == 4 && args[0] == "export";
            if (!export && !(args.Length == 2 && args[0] == "stations"))
            {
                Console.Error.WriteLine("usage: HandleTiaExample stations <project> | export <project> <station> <folder> | convert <folder>");
                return 2;
            }

            tia.StartTIA(0);
            // A nonzero result means the project did not open: the error is printed, the portal is
            // disposed, and exit code 1 keeps this apart from a usage error.
            if (tia.OpenProject(args[1]) != 0)
            {
                Console.Error.WriteLine(tia.GetLastTiaError());
                tia.DisposeTIA();
                return 1;
            }
            Console.WriteLine("stations: " + tia.GetStationList());
            if (export)
            {
                Console.WriteLine("compile: " + tia.CompileStation(args[2]));
                // ExportStation calls WPF: under Mono the program stops here.
                Console.WriteLine("export: " + tia.ExportStation(args[2], args[3]));
                Console.WriteLine("faulty blocks: " + tia.GetFaultyBlockNames());
            }
            tia.CloseProject();
            tia.DisposeTIA();
            return 0;
        }
    }
}
