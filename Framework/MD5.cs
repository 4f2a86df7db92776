using System.Text;
using System.IO;
using System.Security.Cryptography;

public class MD5
{
	// Compute the MD5 hash of a file's contents
	public static string EncodeFile(string strFilename)
	{
		// Check if the file exists
		if (!File.Exists(strFilename))
		{
			return (string.Empty);
		}
		string hash = string.Empty;
		BinaryReader br = new BinaryReader(File.Open(strFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		try
		{
			// Get the size of the file
			br.BaseStream.Seek(0, SeekOrigin.End);
			long size = br.BaseStream.Position;
			// Make sure we are at the beginning
			br.BaseStream.Seek(0, SeekOrigin.Begin);
			// Read all the bytes for the encoding
			byte[] fileData = br.ReadBytes((int)size);
			// Encode the bytes
			hash = EncodeBytes(fileData);
		}
		catch
		{
			return (string.Empty);
		}
		finally
		{
			br.Close();
		}
		return (hash);
	}

	public static string EncodeString(string password)
	{
		byte[] bytes = Encoding.Default.GetBytes(password);
		string encoded = EncodeBytes(bytes);

		return encoded;
	}

	public static string EncodeBytes(byte[] bytes)
	{
		try
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(bytes);
			md5.Dispose();
			string result = "";
			foreach (byte num in hash)
			{
				result += num.ToString("x2");
			}
			return result;
		}
		catch
		{
			throw;
		}
	}
}
