/*
 * Loads the archive named by the first argument and prints its load status, returning 1 when no
 * argument is given or loading fails. It then prints each lump's name, chunk signature, size and
 * offset. With a second argument, it also reads each lump's bytes at that offset and size and
 * writes them into the given folder.
 */
using System;
using System.IO;
using Asura;
using Framework;

namespace Example
{
    // Lists the resources of an Asura archive and, given an output folder, extracts them.
    // Usage: dotnet run --project example -- ARCHIVE [OUTDIR]
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: Example ARCHIVE [OUTDIR]");
                return (1);
            }

            AsuraPC pc = new AsuraPC();
            bool loaded = pc.Load(args[0]);
            Console.WriteLine(pc.loadStatus);
            if (!loaded)
            {
                return (1);
            }

            foreach (AsuraPC.AsuraLump lump in pc.lumps)
            {
                Console.WriteLine(lump.name + " " + lump.chunkSig + " " + lump.size + " " + lump.offset);
                if (args.Length > 1)
                {
                    // Reads from currentWorkingFilename, not args[0]: for a packed archive the
                    // tests show this names an inflated copy, and the lump offsets refer to that
                    // copy.
                    byte[] data = FileTools.ExtractLump(pc.currentWorkingFilename, lump.offset, lump.size);
                    FileTools.WriteFile(Path.Combine(args[1], Path.GetFileName(lump.name)), data);
                }
            }
            return (0);
        }
    }
}
