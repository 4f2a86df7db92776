/*
 * Exercises the Framework helpers, one class per area. FileTools is tested on reading, writing and
 * ranged extraction of temporary files, MD5 on hex digests of strings, bytes and files, and
 * Vector2F on its operators and geometry. OnlineUpdate is tested against local XML files that its
 * static URL points at, and WaveOut on the header layout of the WAV files it writes. Every file a
 * test creates has a GUID name and is deleted before the test ends.
 */
using System;
using System.IO;
using System.Text;
using Framework;
using Xunit;

namespace Tests
{
	public class FileToolsTests
	{
		[Fact]
		public void WritesReadsAndExtracts()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			byte[] data = Encoding.ASCII.GetBytes("0123456789");
			Assert.True(FileTools.WriteFile(path, data));
			Assert.Equal(data, FileTools.ReadFile(path));
			using (FileStream fs = File.OpenRead(path))
			{
				Assert.Equal(data, FileTools.ReadFile(fs));
			}
			// Offset 3 and size 4 of "0123456789" give bytes 3 to 6, "3456".
			Assert.Equal(Encoding.ASCII.GetBytes("3456"), FileTools.ExtractLump(path, 3, 4));
			// A range past the end, 8 + 3 = 11 of 10 bytes, yields null rather than a shorter
			// array.
			Assert.Null(FileTools.ExtractLump(path, 8, 3));
			File.Delete(path);
			Assert.Null(FileTools.ExtractLump(path, 0, 1));
			Assert.Null(FileTools.ReadFile(path));
			// An empty path gives false instead of an exception.
			Assert.False(FileTools.WriteFile("", data));
			Assert.Equal("Asura", new FileTools().ConvertByteArrayToString(Encoding.ASCII.GetBytes("Asura")));
			Assert.True(FileTools.GetFreeSpaceOnDrive(Path.GetTempPath()) > 0);
		}
	}

	public class MD5Tests
	{
		[Fact]
		public void HashesAsHex()
		{
			// This is the well-known MD5 digest of "abc", written as lowercase hex.
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.EncodeString("abc"));
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			byte[] data = { 0, 1, 2, 255 };
			File.WriteAllBytes(path, data);
			Assert.Equal(MD5.EncodeBytes(data), MD5.EncodeFile(path));
			// A file that another writer holds open is hashed as well.
			using (FileStream writer = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
			{
				Assert.Equal(MD5.EncodeBytes(data), MD5.EncodeFile(path));
			}
			File.Delete(path);
			Assert.Equal(string.Empty, MD5.EncodeFile(path));
		}
	}

	public class Vector2FTests
	{
		private static void AssertVector(float x, float y, Vector2F v)
		{
			// Five decimal places absorb float rounding in division and normalisation.
			Assert.Equal(x, v.X, 5);
			Assert.Equal(y, v.Y, 5);
		}

		[Fact]
		public void Operators()
		{
			Vector2F v = new Vector2F(2f, 4f);
			AssertVector(3f, 5f, 1f + v);
			// With the scalar on the left, each component is the scalar minus it, so 10 - (2, 4)
			// is (8, 6) and 8 / (2, 4) is (4, 2).
			AssertVector(8f, 6f, 10f - v);
			AssertVector(4f, 2f, 8f / v);
			AssertVector(6f, 12f, 3f * v);
			AssertVector(3f, 5f, v + 1f);
			AssertVector(1f, 3f, v - 1f);
			AssertVector(1f, 2f, v / 2f);
			AssertVector(6f, 12f, v * 3f);
			Vector2F w = new Vector2F(1f, 8f);
			AssertVector(3f, 12f, v + w);
			AssertVector(1f, -4f, v - w);
			// Division between vectors works per component: (2 / 1, 4 / 8) is (2, 0.5).
			AssertVector(2f, 0.5f, v / w);
			AssertVector(2f, 32f, v * w);
		}

		[Fact]
		public void Methods()
		{
			Vector2F a = new Vector2F(3f, 4f);
			Vector2F b = new Vector2F(1f, 2f);
			Assert.Equal(11f, a.DotProduct(b));
			Assert.Equal(11f, Vector2F.DotProduct(a, b));
			Assert.Equal(5f, Vector2F.Length(a));
			// The two-vector Length is the distance between them: (3, 4) - (1, 2) = (2, 2), whose
			// length is the square root of 8.
			Assert.Equal((float)Math.Sqrt(8), Vector2F.Length(a, b), 5);
			Vector2F u = new Vector2F(3f, 0f);
			Vector2F v = new Vector2F(1f, 0f);
			AssertVector(0f, -1f, Vector2F.CrossProduct(ref u, ref v));
			// Reflection about the unit normal (0, 1): (1, -1) - 2 * (-1) * (0, 1) = (1, 1).
			AssertVector(1f, 1f, Vector2F.Reflect(new Vector2F(1f, -1f), new Vector2F(0f, 1f)));
			// Normalize changes a in place: (3, 4) divided by its length 5 is (0.6, 0.8).
			a.Normalize();
			AssertVector(0.6f, 0.8f, a);
		}
	}

	// Both tests set the static OnlineUpdate.strUpdateURL, so they share one class and run in turn.
	public class OnlineUpdateTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test and disposes it afterwards, so the URL is
		/// restored and the file removed after every test.
		/// </summary>
		private readonly string saved = OnlineUpdate.strUpdateURL;
		private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

		public void Dispose()
		{
			OnlineUpdate.strUpdateURL = saved;
			File.Delete(path);
		}

		private void Serve(string xml)
		{
			File.WriteAllText(path, xml);
			// The update URL is set to a local file path, and both OnlineUpdate methods read their
			// XML from it.
			OnlineUpdate.strUpdateURL = path;
		}

		[Fact]
		public void IsUpdate()
		{
			Serve("<Software><Tool><URL>http://localhost/tool</URL><Releases>"
				+ "<Release><Version>1.0</Version><Description>one</Description></Release>"
				+ "<Release><Version>1.2</Version><Description>two</Description></Release>"
				+ "<Release><Version>1.5</Version><Description>three</Description></Release>"
				+ "</Releases></Tool></Software>");
			OnlineUpdateResult r = OnlineUpdate.IsUpdate("Tool", new Version(1, 1));
			Assert.True(r.isUpdate);
			// Of releases 1.0, 1.2 and 1.5, the reported one is 1.5, the last and highest, with
			// its own description.
			Assert.Equal(new Version(1, 5), r.version);
			Assert.Equal("three", r.strDescription);
			Assert.Equal("http://localhost/tool", r.strURL);
			// An equal version is not an update.
			Assert.False(OnlineUpdate.IsUpdate("Tool", new Version(1, 5)).isUpdate);
			r = OnlineUpdate.IsUpdate("Other", new Version(1, 0));
			Assert.False(r.isUpdate);
			// A tool missing from the XML gives neither an update nor an error.
			Assert.False(r.isError);
			OnlineUpdate.strUpdateURL = path + ".missing";
			// An unreadable source is reported through isError instead of an exception.
			Assert.True(OnlineUpdate.IsUpdate("Tool", new Version(1, 0)).isError);
		}

		[Fact]
		public void IsUpdateOld()
		{
			// The older format has a single version per tool, in lowercase elements with no
			// Releases list.
			Serve("<Tool><version>2.0</version><url>http://localhost/tool</url><description>new</description></Tool>");
			OnlineUpdateResult r = OnlineUpdate.IsUpdateOld("Tool", new Version(1, 9));
			Assert.True(r.isUpdate);
			Assert.Equal("http://localhost/tool", r.strURL);
			Assert.Equal("new", r.strDescription);
			Assert.False(OnlineUpdate.IsUpdateOld("Tool", new Version(2, 0)).isUpdate);
			OnlineUpdate.strUpdateURL = path + ".missing";
			Assert.True(OnlineUpdate.IsUpdateOld("Tool", new Version(1, 0)).isError);
		}
	}

	public class WaveOutTests
	{
		[Fact]
		public void WriteWAVWritesHeaderAndData()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
			byte[] pcm = { 1, 2, 3, 4, 5, 6 };
			// The arguments are channels 2, bits 16 and rate 8000, as the header fields read back
			// below show.
			Assert.True(WaveOut.WriteWAV(path, 2, 16, 8000, pcm));
			byte[] file = File.ReadAllBytes(path);
			File.Delete(path);
			// A 44-byte header plus 6 data bytes gives 50.
			Assert.Equal(50, file.Length);
			Assert.Equal("RIFF", Encoding.ASCII.GetString(file, 0, 4));
			// The RIFF size excludes its own 8 bytes: 50 - 8 = 42.
			Assert.Equal(file.Length - 8, BitConverter.ToInt32(file, 4));
			Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(file, 8, 8));
			Assert.Equal(16, BitConverter.ToInt32(file, 16));
			// Format tag 1 is plain PCM.
			Assert.Equal(1, BitConverter.ToInt16(file, 20));
			Assert.Equal(2, BitConverter.ToInt16(file, 22));
			Assert.Equal(8000, BitConverter.ToInt32(file, 24));
			// Byte rate is 8000 * 2 channels * 16 bits / 8 = 32000, and block align is 2 * 16 / 8
			// = 4.
			Assert.Equal(32000, BitConverter.ToInt32(file, 28));
			Assert.Equal(4, BitConverter.ToInt16(file, 32));
			Assert.Equal(16, BitConverter.ToInt16(file, 34));
			Assert.Equal("data", Encoding.ASCII.GetString(file, 36, 4));
			Assert.Equal(pcm.Length, BitConverter.ToInt32(file, 40));
			Assert.Equal(pcm, file[44..]);
		}
	}
}
