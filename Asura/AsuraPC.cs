/*
 * Opens an archive file and indexes its named resources without loading their contents. Load
 * checks the file's 8-byte signature. A compressed file is first inflated with ZLibMan into a temp
 * copy, and reading continues on that copy; a copy is reused when its length already matches the
 * header's uncompressed size. Load then walks the file chunk by chunk, choosing by each 4-byte
 * signature whether to skip or decode the chunk, and only RSCF chunks yield an AsuraLump. The
 * status fields, header and working filename stay on the instance, so lump offsets refer to
 * currentWorkingFilename rather than always to the original file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Framework;

namespace Asura
{
    public class AsuraPC
    {
        /// <summary>
        /// Set to Decompressing just before inflating and to Reading just before the chunk walk;
        /// Load never resets it afterwards.
        /// </summary>
        public enum AsuraLoadProcess
        {
            None = 0,
            Decompressing = 1,
            Reading = 2
        }

        public enum AsuraLoadStatus
        {
            None = 0,
            Success = 1,
            NotEnoughSpaceOnDrive = 2,
            InvalidFileType = 3,
            Unknown = 4
        }

        /// <summary>
        /// Both signatures are matched against the file's first 8 bytes; they differ only in their
        /// last three bytes, and that difference decides whether the file is inflated first.
        /// </summary>
        private byte[] AsuraCompressedSig = { 0x41, 0x73, 0x75, 0x72, 0x61, 0x5A, 0x6C, 0x62 };
        private byte[] AsuraUncompressedSig = { 0x41, 0x73, 0x75, 0x72, 0x61, 0x20, 0x20, 0x20 };

        /// <summary>
        /// Compared with the first Int32 of each chunk as BinaryReader reads it, which is
        /// little-endian.
        /// </summary>
        private const int SigFNFO = 0x4F464E46;
        private const int SigRSFL = 0x4C465352;
        private const int SigRSCF = 0x46435352;

        private const int SigASTS = 0x53545341;

        /// <summary>
        /// Gathers each distinct chunk signature string met during a walk; nothing clears it, so it
        /// keeps growing across repeated Load calls on one instance.
        /// </summary>
        HashSet<string> hash = new HashSet<string>();
        /// <summary>
        /// Assigned only when a walk completes, so a failed Load leaves in place the lumps from an
        /// earlier successful load, or null.
        /// </summary>
        public AsuraLump[] lumps;

        public bool isLoaded = false;
        public string originalFilename;//I.e. C:\Crap\Asura.pc
        public string currentWorkingFilename;//I.e. C:\Temp\Asura.pc
        public AsuraLoadStatus loadStatus;
        public AsuraLoadProcess loadProcess;
        /// <summary>
        /// Start offset of the chunk being read, refreshed on every loop pass and quoted in the
        /// InvalidDataException messages.
        /// </summary>
        public int readPosition = 0;
        /// <summary>
        /// Reused across loads; for an uncompressed file only fileSig is written, so the size
        /// fields keep their earlier values.
        /// </summary>
        public AsuraHeader header = new AsuraHeader();

        public AsuraPC()
        {

        }

        /// <summary>
        /// Discards Load's result; callers learn the outcome from isLoaded and loadStatus.
        /// </summary>
        public AsuraPC(string strFilename)
        {
            Load(strFilename);
        }

        /// <summary>
        /// A missing file returns false before any field changes. A lack of space or a wrong
        /// signature sets loadStatus, and any exception sets Unknown. True is returned only after
        /// the walk reaches the end of the file.
        /// </summary>
        public bool Load(string strFilename)
        {
            if (!File.Exists(strFilename))
            {
                return false;
            }

            originalFilename = strFilename;
            currentWorkingFilename = originalFilename;

            // This local list shadows the lumps field and is copied into it only on success.
            List<AsuraLump> lumps = new List<AsuraLump>();
            ASCIIEncoding ae = new ASCIIEncoding();

            AsuraRSFL RSFL = new AsuraRSFL();

            BinaryReader br = null;
            BinaryWriter bw = null;

            try
            {
                br = new BinaryReader(File.Open(strFilename, FileMode.Open, FileAccess.Read));

                byte[] b = new byte[8];
                br.Read(b, 0, 8);
                header.fileSig = new byte[8];
                Array.Copy(b, header.fileSig, 8);

                if (AsuraCompressedSig.SequenceEqual(header.fileSig))
                {
                    // The compressed header holds three Int32 fields after the signature, so the
                    // data ZLibMan.inf reads begins at byte 20.
                    header.zeroField = br.ReadInt32();
                    header.sizeCompressed = br.ReadInt32();
                    header.sizeUncompressed = br.ReadInt32();

                    //Get temporary folder, and uncompressed filename
                    string tempDirPath = Path.GetTempPath();
                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(strFilename);
                    string filenameExtension = Path.GetExtension(strFilename);
                    // For Asura.pc this gives Asura.uncompressed.pc in the temp folder, the same
                    // name on every load, which is what lets the size check below reuse an earlier
                    // copy.
                    string uncompressedFilename = filenameWithoutExtension + ".uncompressed" + filenameExtension;
                    currentWorkingFilename = tempDirPath + "\\" + uncompressedFilename;

                    //If file doesn't exist, or size of temp file doesn't match header's size, then uncompress
                    bool doUncompress = true;
                    // Only the length is compared; a copy of the right size is reused without
                    // checking its contents.
                    if (File.Exists(currentWorkingFilename))
                    {
                        FileInfo fi = new FileInfo(currentWorkingFilename);
                        if (fi.Length == header.sizeUncompressed)
                        {
                            doUncompress = false;
                        }
                    }

                    if (doUncompress)
                    {
                        // Compares the bytes still free in the temp folder's drive with the
                        // header's uncompressed size before any file is created.
                        long freeSpace = Framework.FileTools.GetFreeSpaceOnDrive(tempDirPath);
                        if (freeSpace < header.sizeUncompressed)
                        {
                            loadStatus = AsuraLoadStatus.NotEnoughSpaceOnDrive;
                            return false;
                        }

                        bw = new BinaryWriter(File.Open(currentWorkingFilename, FileMode.Create, FileAccess.Write));
                        loadProcess = AsuraLoadProcess.Decompressing;
                        // Inflates from br's current position, just past the 20-byte header, into
                        // the temp copy.
                        ZLibMan.inf(br, bw);
                        bw.Close();
                        br.Close();
                    }

                    br.Close();
                    // Reopening the working file makes the signature test below apply to the
                    // inflated data, and the walk starts at its byte 8.
                    br = new BinaryReader(File.Open(currentWorkingFilename, FileMode.Open, FileAccess.Read));
                    br.Read(header.fileSig, 0, 8);
                }

                // Uncompressed input reaches this test with br still at byte 8 of the original
                // file.
                if (!header.fileSig.SequenceEqual(AsuraUncompressedSig))
                {
                    loadStatus = AsuraLoadStatus.InvalidFileType;
                    return false;
                }

                loadProcess = AsuraLoadProcess.Reading;
                int debugCounter = 0;

                while (true)
                {
                    readPosition = (int)br.BaseStream.Position;

                    // Fewer than 16 bytes left ends the walk normally: in a 100-byte file a chunk
                    // start of 84 continues, while 85 stops.
                    if (br.BaseStream.Position + 16 > br.BaseStream.Length)
                    {
                        break;
                    }

                    int chunkSig = br.ReadInt32();

                    // On a little-endian machine this rebuilds the four signature bytes in file
                    // order; the resulting string becomes each lump's chunkSig.
                    string chunkSigString = ae.GetString(System.BitConverter.GetBytes(chunkSig));
                    if (!hash.Contains(chunkSigString))
                    {
                        hash.Add(chunkSigString);
                    }

                    debugCounter++;

                    switch (chunkSig)
                    {
                        // A zero signature ends Load with false; lumps and loadStatus keep their
                        // previous values, and the finally block still closes the streams.
                        case 0:
                            return false;
                        case SigFNFO:
                            //Toss the data - not needed
                            b = new byte[Marshal.SizeOf(typeof(AsuraFNFO))];
                            br.Read(b, 0, b.Length);
                            // Pinning keeps the byte array from moving while PtrToStructure copies
                            // it into the struct; the handle is freed straight after.
                            GCHandle pinnedPacket = GCHandle.Alloc(b, GCHandleType.Pinned);
                            AsuraFNFO FNFO = (AsuraFNFO)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(AsuraFNFO));
                            pinnedPacket.Free();
                            // Only the 20 struct bytes are consumed, so the next signature is read
                            // directly after them.
                            break;
                        case SigRSFL:
                            //Toss the data - not needed
                            b = new byte[Marshal.SizeOf(typeof(AsuraRSFL))];
                            br.Read(b, 0, b.Length);
                            pinnedPacket = GCHandle.Alloc(b, GCHandleType.Pinned);
                            RSFL = (AsuraRSFL)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(AsuraRSFL));
                            pinnedPacket.Free();
                            // The 4-byte signature and the 16-byte struct are already consumed,
                            // hence the 20. A chunk size of 64 skips the remaining 44 bytes; one
                            // below 20 would not move past the chunk and means a corrupt chunk.
                            if (RSFL.sizeThisChunk < 20)
                            {
                                throw new InvalidDataException("Invalid chunk size at position " + readPosition);
                            }
                            br.BaseStream.Seek(RSFL.sizeThisChunk - 20, SeekOrigin.Current);
                            break;
                        case SigRSCF:
                            b = new byte[Marshal.SizeOf(typeof(AsuraRSCF))];
                            br.Read(b, 0, b.Length);
                            pinnedPacket = GCHandle.Alloc(b, GCHandleType.Pinned);
                            AsuraRSCF RSCF = (AsuraRSCF)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(AsuraRSCF));
                            pinnedPacket.Free();

                            // sizeThisChunk covers the signature, the 24-byte struct, the name and
                            // the data. For example, 100 - 40 - 24 - 4 leaves a 32-byte name.
                            int stringSize = RSCF.sizeThisChunk - RSCF.SizeThisData - b.Length - 4;
                            if (stringSize < 0 || stringSize > br.BaseStream.Length - br.BaseStream.Position)
                            {
                                throw new InvalidDataException("Invalid resource name size at position " + readPosition);
                            }
                            b = new byte[stringSize];
                            br.Read(b, 0, b.Length);
                            // Names are padded with NUL bytes inside their fixed-size field; the
                            // trim drops that padding.
                            string name = ae.GetString(b).TrimEnd(new char[] { '\0' });

                            // The offset is taken after the name is read, so it points at the
                            // first data byte; in the example above, a chunk at 1000 gives offset
                            // 1060.
                            lumps.Add(new AsuraLump(
                                name,
                                chunkSigString,
                                RSCF.SizeThisData,
                                (int)br.BaseStream.Position
                                ));

                            // Skipping the data lands on the next chunk, at 1100 in the example,
                            // which is readPosition plus sizeThisChunk.
                            br.BaseStream.Seek(RSCF.SizeThisData, SeekOrigin.Current);
                            break;
                        case SigASTS:
                            //Toss the data - not needed
                            b = new byte[Marshal.SizeOf(typeof(AsuraASTS))];
                            br.Read(b, 0, b.Length);
                            pinnedPacket = GCHandle.Alloc(b, GCHandleType.Pinned);
                            AsuraASTS ASTS = (AsuraASTS)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(AsuraASTS));
                            pinnedPacket.Free();
                            // This extra Int32 after the 12-byte struct makes the ASTS chunk 20
                            // bytes in all, counting its signature.
                            br.ReadInt32();
                            break;
                        default:
                            //First field is usually the size of the data + chunk, not including the first 8 bytes
                            int dataSize = br.ReadInt32();
                            // The signature and this size field (8 bytes) have already been read.
                            // The seek therefore assumes dataSize is measured from the chunk
                            // start, and it relies on that to land on the next chunk. A size below
                            // those 8 bytes means a corrupt chunk.
                            if (dataSize < 8)
                            {
                                throw new InvalidDataException("Invalid chunk size at position " + readPosition);
                            }
                            // With dataSize 64 at readPosition 500, the stream is at 508 and this
                            // seek lands on 564.
                            br.BaseStream.Seek(dataSize - 8, SeekOrigin.Current);
                            break;
                    }
                }

                // Publishing the list only here means no partial index is exposed when the walk
                // fails.
                this.lumps = lumps.ToArray();
                loadStatus = AsuraLoadStatus.Success;
                isLoaded = true;
                return true;
            }
            catch (Exception e)
            {
                // Catches both the InvalidDataException thrown above for bad sizes and any IO
                // error, and reports each one as Unknown.
                Console.WriteLine(e.Message);
                isLoaded = false;
                loadStatus = AsuraLoadStatus.Unknown;
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, including the early false returns, so no
                // file handle stays open.
                if (br != null)
                {
                    br.Close();
                }
                if (bw != null)
                {
                    bw.Close();
                }
            }
        }

        /// <summary>
        /// With Pack = 1 and the 8-byte inline array, this matches the 20-byte compressed header,
        /// though Load fills its fields one at a time with BinaryReader.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AsuraHeader
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
            public byte[] fileSig;
            public int zeroField;
            public int sizeCompressed;
            public int sizeUncompressed;
        }

        /// <summary>
        /// Each chunk struct is marshalled from Marshal.SizeOf bytes read right after the
        /// signature: 20 here, 16 for RSFL, 24 for RSCF and 12 for ASTS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AsuraFNFO
        {
            public int sizeThisChunk;
            public int unknown2;
            public int unknown3;
            public int SizeThisData;
            public int unknown4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AsuraRSFL
        {
            public int sizeThisChunk;
            public int unknown2;
            public int unknown3;
            public int SizeThisData;
        }

        /// <summary>
        /// sizeThisChunk counts the whole chunk from its signature, while SizeThisData counts only
        /// the resource bytes that follow the name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AsuraRSCF
        {
            public int sizeThisChunk;
            public int unknown1;
            public int unknown2;
            public int unknown3;
            public int unknown4;
            public int SizeThisData;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AsuraASTS
        {
            public int sizeThisChunk;
            public int unknown1;
            public int unknown2;
        }

        /// <summary>
        /// size counts only the resource's data bytes, and offset is a byte position in the file
        /// that was read, which for compressed input is the temp copy.
        /// </summary>
        public class AsuraLump
        {
            public string name;
            public string chunkSig;
            public int size;
            public int offset;

            public AsuraLump(string newName, string newChunkSig, int newSize, int newOffset)
            {
                this.name = newName;
                this.chunkSig = newChunkSig;
                this.size = newSize;
                this.offset = newOffset;
            }
        }
    }
}
