/*
 * Builds small Asura archives byte by byte in memory, writes them to temporary files, and checks
 * that AsuraPC lists their two lumps. It also checks that FileTools.ExtractLump returns each
 * lump's data from the reported offsets. Plain builds the uncompressed layout and can damage one
 * size field; Packed wraps any plain archive in an AsuraZlb header followed by zlib data. The
 * error test reuses one AsuraPC and one temporary file across several bad archives, so each Load
 * must replace the previous status.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Asura;
using Framework;
using Xunit;

namespace Tests
{
    public class AsuraPCTests
    {
        #region Archive builders

        // Writes a chunk signature as its four ASCII bytes.
        private static void Sig(BinaryWriter bw, string sig)
        {
            bw.Write(Encoding.ASCII.GetBytes(sig));
        }

        // Writes an RSCF chunk; chunkSize overrides the size field when given.
        private static void Rscf(BinaryWriter bw, string name, byte[] data, int chunkSize = 0)
        {
            // The name is stored with two NUL bytes after it, and those bytes count toward the
            // chunk size.
            byte[] nameBytes = Encoding.ASCII.GetBytes(name + "\0\0");
            Sig(bw, "RSCF");
            // The default size covers the whole chunk with its signature: 4 signature bytes, then
            // 24 for the size field, 16 zero bytes and the data length, then name and data. For
            // "two.wav" with 11 data bytes this gives 28 + 9 + 11 = 48.
            bw.Write(chunkSize != 0 ? chunkSize : 4 + 24 + nameBytes.Length + data.Length);
            bw.Write(new byte[16]);
            bw.Write(data.Length);
            bw.Write(nameBytes);
            bw.Write(data);
        }

        // A plain archive in the layout that AsuraPC.cs documents; the sizes damage it when given.
        private static byte[] Plain(int firstChunkSize = 0, int rsflSize = 28, int unknownSize = 20)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // The magic is eight bytes, "Asura" padded with three spaces; LoadErrors overwrites
            // the first space to get InvalidFileType.
            bw.Write(Encoding.ASCII.GetBytes("Asura   "));
            Sig(bw, "FNFO");
            // These zero bytes begin where a size field would be, so the loader must step over
            // FNFO, and ASTS below, without that field for the plain test to pass.
            bw.Write(new byte[20]);
            Sig(bw, "RSFL");
            // The default 28 counts from the signature: 4 signature bytes, 4 size bytes and the 20
            // bytes written next, just as the unknown chunk's 20 is 4 + 4 + 12.
            bw.Write(rsflSize);
            bw.Write(new byte[12 + 8]);
            Rscf(bw, "gfx\\one.tga", new byte[] { 1, 2, 3, 4, 5 }, firstChunkSize);
            Sig(bw, "ASTS");
            bw.Write(new byte[16]);
            Sig(bw, "XXXX");
            bw.Write(unknownSize);
            bw.Write(new byte[12]);
            Rscf(bw, "two.wav", Encoding.ASCII.GetBytes("second lump"));
            // Seven trailing bytes, too few for a signature and a size, follow the last chunk; the
            // plain test expects them to add no lump and not fail the load.
            bw.Write(new byte[7]);
            return (ms.ToArray());
        }

        // The same archive packed as AsuraZlb.
        private static byte[] Packed(byte[] plain)
        {
            MemoryStream packed = new MemoryStream();
            // leaveOpen keeps packed usable; disposing the zlib stream flushes its end before
            // packed.Length is read.
            using (ZLibStream zs = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                zs.Write(plain, 0, plain.Length);
            }
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(Encoding.ASCII.GetBytes("AsuraZlb"));
            // After the magic come a zero int, the compressed length and the inflated length, so
            // the zlib data starts at byte 20.
            bw.Write(0);
            bw.Write((int)packed.Length);
            bw.Write(plain.Length);
            bw.Write(packed.ToArray());
            return (ms.ToArray());
        }

        private static string TempFile(byte[] contents)
        {
            // A GUID name keeps parallel tests from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pc");
            File.WriteAllBytes(path, contents);
            return (path);
        }

        #endregion

        private static void AssertLumps(AsuraPC pc)
        {
            Assert.Equal(AsuraPC.AsuraLoadStatus.Success, pc.loadStatus);
            Assert.Equal(2, pc.lumps.Length);
            // Names keep their folder part and archive order; each offset and size cover only the
            // data, as the extracted bytes show.
            Assert.Equal(new[] { "gfx\\one.tga", "two.wav" }, Array.ConvertAll(pc.lumps, l => l.name));
            Assert.All(pc.lumps, l => Assert.Equal("RSCF", l.chunkSig));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 },
                FileTools.ExtractLump(pc.currentWorkingFilename, pc.lumps[0].offset, pc.lumps[0].size));
            Assert.Equal("second lump", Encoding.ASCII.GetString(
                FileTools.ExtractLump(pc.currentWorkingFilename, pc.lumps[1].offset, pc.lumps[1].size)));
        }

        [Fact]
        public void ListsAndExtractsPlainArchive()
        {
            string path = TempFile(Plain());
            AsuraPC pc = new AsuraPC();
            Assert.True(pc.Load(path));
            Assert.Equal(path, pc.currentWorkingFilename);
            AssertLumps(pc);
            File.Delete(path);
        }

        [Fact]
        public void ListsAndExtractsPackedArchiveFromInflatedCopy()
        {
            string path = TempFile(Packed(Plain()));
            AsuraPC pc = new AsuraPC(path);
            // The constructor loads at once, and for a packed archive it works from a separate
            // inflated file; the test deletes that copy itself.
            Assert.NotEqual(path, pc.currentWorkingFilename);
            Assert.Equal(Plain(), File.ReadAllBytes(pc.currentWorkingFilename));
            AssertLumps(pc);
            File.Delete(pc.currentWorkingFilename);
            File.Delete(path);
        }

        [Fact]
        public void LoadErrors()
        {
            AsuraPC missing = new AsuraPC();
            Assert.False(missing.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
            // A missing file leaves the status at None rather than reporting a bad file type.
            Assert.Equal(AsuraPC.AsuraLoadStatus.None, missing.loadStatus);

            byte[] wrong = Plain();
            wrong[5] = (byte)'X';
            string path = TempFile(wrong);
            AsuraPC pc = new AsuraPC();
            Assert.False(pc.Load(path));
            Assert.Equal(AsuraPC.AsuraLoadStatus.InvalidFileType, pc.loadStatus);

            // A chunk size smaller than the RSCF's struct and data is a corrupt chunk.
            File.WriteAllBytes(path, Plain(10));
            Assert.False(pc.Load(path));
            Assert.Equal(AsuraPC.AsuraLoadStatus.Unknown, pc.loadStatus);

            // A size of 0 in the RSFL chunk or in the unknown chunk is a corrupt chunk too, and
            // must not send the walk back to the same chunk.
            foreach (byte[] damaged in new[] { Plain(rsflSize: 0), Plain(unknownSize: 0) })
            {
                File.WriteAllBytes(path, damaged);
                // Running Load on a task with a ten-second limit makes a walk that loops on a zero
                // size fail the test instead of hanging it.
                Task<bool> load = Task.Run(() => pc.Load(path));
                Assert.True(load.Wait(10000));
                Assert.False(load.Result);
                Assert.Equal(AsuraPC.AsuraLoadStatus.Unknown, pc.loadStatus);
            }
            File.Delete(path);
        }
    }
}
