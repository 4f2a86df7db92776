using System;
using System.IO;
using System.Text;

namespace Framework
{
	public class FileTools
	{
		public FileTools()
		{
		}

		public static byte[] ExtractLump(string fileName, int offset, int length)
		{
			// first check if the file exists
			if(!System.IO.File.Exists(fileName))
				return null;

			// define reader
			BinaryReader fs= null;
  
			// define byte return for stream
			byte[] fStream = null;

			// now, create a reader to open the file
			try 
			{
				fs = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read));

				// save file length for later use
				int fLength;

				// check if the offset and length are correct for this file stream
				if(offset + length > fs.BaseStream.Length)
				{
					// return null
					return null;
				}

				// move to specified offset in file
				fs.BaseStream.Seek(offset, SeekOrigin.Begin);

				// now, read the lump
				fStream = new byte[length];

				// and read in data
				fLength = fs.Read(fStream, 0, fStream.Length);

				// are the lengths the same?  they should be
				if(fLength.Equals(length) == false)
				{
					// ahh we got an error
					throw new Exception("");
				}
			}
			catch(Exception ee)
			{
				// report any errors to the console
				Console.WriteLine(ee.Message);
				return null;
			}
			finally
			{
				// close the file
				if(fs != null) fs.Close();
			}

			// return the extracted lump
			return fStream;
		}

		// gets amount of free space on drive with 'letter' drive letter.
		// returns free space in bytes.
		// NOTE: This is only for windows systems only
		public static long GetFreeSpaceOnDrive(string letter)
		{
			System.IO.DriveInfo drive = new System.IO.DriveInfo(letter);

			return drive.AvailableFreeSpace;
		}

		public string ConvertByteArrayToString(byte[] input)
		{
			System.Text.ASCIIEncoding ASCII = new System.Text.ASCIIEncoding();

			return ASCII.GetString(input);
		}

		// reads in a file's data into a byte array
		public static byte[] ReadFile(string fileName)
		{
			if (!System.IO.File.Exists(fileName))
			{
				return (null);
			}

			BinaryReader br = null;
			byte[] fileData = null;

			try
			{
				br = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read));
				fileData = ReadFile(br.BaseStream);
			}
			catch (Exception e)
			{
				Console.WriteLine("FileTools.ReadFile(string) Error: " + e.Message);
				return (null);
			}
			finally
			{
				if (br != null)
				{
					br.Close();
				}
			}

			return (fileData);
		}

		public static byte[] ReadFile(Stream stream)
		{
			if (stream == null)
				return (null);

			byte[] fileData = null;
			byte[] buff = new byte[32768];
			int read;

			using (MemoryStream ms = new MemoryStream())
			{
				while ((read = stream.Read(buff, 0, buff.Length)) > 0)
				{
					ms.Write(buff, 0, read);
				}
				fileData = ms.ToArray();
			}

			return (fileData);
		}

		public static bool WriteFile(string outFilename, byte [] buffer)
		{
			if (String.IsNullOrEmpty(outFilename))
			{
				return (false);
			}
			BinaryWriter bw = null;

			try
			{
				bw = new BinaryWriter(File.Open(outFilename, FileMode.Create, FileAccess.Write));
			}
			catch (Exception e)
			{
				Console.WriteLine("FileTools.WriteFile(string, byte []) Error: " + e.Message);
				return (false);
			}

			try
			{
				bw.Write(buffer);
			}
			catch (Exception e)
			{
				Console.WriteLine("FileTools.WriteFile(string, byte []) Error: " + e.Message);
				return (false);
			}
			finally
			{
				bw.Close();
			}

			return(true);
		}
	}
}
