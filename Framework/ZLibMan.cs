using System.IO;
using System.IO.Compression;

namespace Framework
{
	public class ZLibMan
	{
		// Inflates the zlib stream from the reader's current position to its end,
		// and writes every inflated byte to the writer. The caller closes both.
		public static void inf(BinaryReader br, BinaryWriter bw)
		{
			using (ZLibStream zs = new ZLibStream(br.BaseStream, CompressionMode.Decompress, true))
			{
				zs.CopyTo(bw.BaseStream);
			}
		}
	}
}
