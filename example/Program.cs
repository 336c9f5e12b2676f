/*
 * Builds one receiver card per cabinet name given on the command line, all bound to the same
 * program file and INI. It exports the cards with NCFOperation, then opens the written package as
 * a zip and prints its entry names. It returns 2 when there are too few arguments, 1 when the
 * export fails and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ChipCommon.Model;
using Nova.DMLayer.Object.ScanBoard;
using PDLayer.LibManage.Models;
using PDLayer.LibManage.ScanProvider;
using PDlayer.NCF;

namespace Example
{
    /// <summary>
    /// Exports a package for the given cabinets, all bound to one program file and its INI:
    /// dotnet run --project example -- &lt;out.ncf|out.ncp&gt; &lt;program file&gt; &lt;program ini&gt; &lt;cabinet name&gt;...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: <out.ncf|out.ncp> <program file> <program ini> <cabinet name>...");
                return 2;
            }
            // GetIniInfo returns null when the INI file does not exist, and data stays null when
            // the file has no [data] section. Either way Version becomes just "V", while
            // dataVersion=2.1 gives "V2.1".
            ScanCardIni ini = IniOperation.GetIniInfo(args[2]);
            Dictionary<string, ReceiverCard> cards = new Dictionary<string, ReceiverCard>();
            List<CabinetFile> cabinetFiles = new List<CabinetFile>();
            foreach (string cabinet in args.Skip(3))
            {
                // Each cabinet gets a fresh GUID, and the same byte array goes into its
                // CabinetFile below so that card and file can be paired by GUID.
                ReceiverCard card = new ReceiverCard
                {
                    Program = new ProgramInfo
                    {
                        ProgramName = Path.GetFileNameWithoutExtension(args[1]),
                        ProgramFilePath = args[1],
                        ProgramIniFilePath = args[2],
                        Version = "V" + ini?.data?.dataVersion
                    },
                    CabinetConfigGuid = Guid.NewGuid().ToByteArray(),
                    ChipList = new List<object> { new ChipModel { ModeName = "Default" } },
                    Modes = new List<string> { "Default" }
                };
                // A repeated cabinet name replaces the earlier card here, while cabinetFiles still
                // gains one record for each argument.
                cards[cabinet] = card;
                cabinetFiles.Add(new CabinetFile { Name = cabinet, CabinetConfigGuid = card.CabinetConfigGuid });
            }

            // Only the extension picks the kind: "OUT.NCP" counts as ncp, and any other name, such
            // as "out.zip", counts as ncf.
            bool isNcp = args[0].EndsWith(".ncp", StringComparison.OrdinalIgnoreCase);
            if (!NCFOperation.Instance.ExportCabinetList(cards, isNcp, args[0], new NcfPackageUtils.Description(), out ExportErrorCode code, out string errorStr, cabinetFiles))
            {
                Console.WriteLine($"export failed: {code} {errorStr}");
                return 1;
            }
            using (ZipArchive zip = ZipFile.OpenRead(args[0]))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    Console.WriteLine(entry.FullName);
                }
            }
            return 0;
        }
    }
}
