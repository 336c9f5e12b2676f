/*
 * Base class for the tests. xUnit makes a new instance for each test, so each test gets its own
 * temporary folder, which is deleted on Dispose. It also provides builders for cards and chips and
 * a helper that unzips an archive into a dictionary of entry names and bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ChipCommon.Model;
using Nova.DMLayer.Object.ScanBoard;
using Xunit;

// The tests share static state: the selected card and chip, and the library paths.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDlayer.NCF.Tests
{
    /// <summary>
    /// Cards as a caller builds them, on a program file and INI file in a temporary folder.
    /// </summary>
    public abstract class TestCards : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("ncf").FullName;

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        protected ReceiverCard Card(string iniType = "MX", params ChipModel[] chips)
        {
            // Every call rewrites the same two paths, so all cards built in one test share these
            // files, and the last call's iniType is the one in effect.
            string program = Path.Combine(Dir, "prog.rbf");
            string ini = Path.Combine(Dir, "prog.ini");
            // 4000 identical characters, which compress far below their raw size.
            File.WriteAllText(program, new string('P', 4000));
            // A leading type line, then the [basicInfo] and [data] sections that the export reads
            // into the cfg's config.json.
            File.WriteAllText(ini, $"type={iniType}\n[basicInfo]\ntype=A8s\nmoduleID=M-1\n[data]\ndataVersion=V4.6.1\ndataNote=note\nframeDelay=2\n");
            // With no chips given, the card gets a single M1 chip.
            if (chips.Length == 0)
            {
                chips = new[] { Chip("M1") };
            }
            // Each card gets a new GUID, and its Modes list follows the chip mode names in order.
            return new ReceiverCard
            {
                Program = new ProgramInfo { ProgramName = "prog", ProgramFilePath = program, ProgramIniFilePath = ini, Version = "V2.3.4.5" },
                CabinetConfigGuid = Guid.NewGuid().ToByteArray(),
                ChipList = chips.Cast<object>().ToList(),
                Modes = chips.Select(c => c.ModeName).ToList()
            };
        }

        protected static ChipModel Chip(string mode, int refreshRate = 60)
        {
            // The refresh rate defaults to 60, with gray depth 14 and scan type 8 for every chip.
            return new ChipModel { ModeName = mode, NcpParam = { ["refreshRate"] = refreshRate, ["grayDepth"] = 14, ["scanType"] = 8 } };
        }

        protected static Dictionary<string, byte[]> Unzip(byte[] zip)
        {
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            {
                // Maps each entry's full path to its decompressed bytes, reading each entry while
                // the archive is still open.
                return archive.Entries.ToDictionary(e => e.FullName, e =>
                {
                    using (Stream s = e.Open())
                    {
                        MemoryStream m = new MemoryStream();
                        s.CopyTo(m);
                        return m.ToArray();
                    }
                });
            }
        }
    }
}
