/*
 * Checks an XML release list for a newer version of a named application and returns the outcome as
 * an OnlineUpdateResult. IsUpdate loads the whole document from strUpdateURL and reads Software,
 * then the application's element, then its Releases. IsUpdateOld streams the same source and
 * expects the application element as the root. Load and parse failures set isError and print the
 * message to the console.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Framework
{
	/// <summary>
	/// isError marks a failed load or parse, and isUpdate marks that a newer version was found.
	/// </summary>
	public class OnlineUpdateResult
	{
		#region Declarations
		public bool isError;
		public bool isUpdate;
		public string strURL;
		public string strDescription;
		public string strStatus;
		public Version version;
		#endregion // Declarations
		public OnlineUpdateResult(bool newIsError, bool newIsUpdate, string newStrURL,
		                          string newStrDescription, string newStrStatus, Version newVersion)
		{
			isError = newIsError;
			isUpdate = newIsUpdate;
			strURL = newStrURL;
			strDescription = newStrDescription;
			strStatus = newStrStatus;
			version = newVersion;
		}
	} // OnlineUpdateResult

	public class OnlineUpdate
	{
		// information class for holding version and description complete
		public class OnlineUpdateInformation
		{
			public string description;
			public Version version;

			public OnlineUpdateInformation(string newDescription, Version newVersion)
			{
				version = newVersion;
				description = newDescription;
			}
		} // OnlineUpdateInformation

		/// <summary>
		/// Both checks read this public static field, so changing it redirects every later call.
		/// </summary>
		public static string strUpdateURL = "https://www.updates.example/downloads/software.xml";

		public static OnlineUpdateResult IsUpdate(string strAppName, Version curVersion)
		{
			#region Declarations
			Version newVersion = null;
			string strURL = "";
			string strDescription = "";
			
			bool bFound = false;

			List<OnlineUpdateInformation> release = new List<OnlineUpdateInformation>();

			#endregion // Declarations
			// Load the xml file
			XmlTextReader reader = new XmlTextReader(OnlineUpdate.strUpdateURL);
			// Keeps the reader from resolving external resources, such as a DTD that the document
			// references.
			reader.XmlResolver = null;
			XmlDocument doc = new XmlDocument();
			// Load the xml data
			try
			{
				doc.Load(reader);
			}
			catch (Exception xe)
			{
				Console.WriteLine(xe.Message);
				reader.Close();
				return (new OnlineUpdateResult(true, false, "", "", "", null));
			}

			if (reader == null)
			{
				return (new OnlineUpdateResult(true, false, "", "", "", null));
			}
			reader.Close();

			try
			{
				// Without a Software root, rootNode is null and the next indexer throws, which the
				// catch below turns into an error result.
				XmlNode rootNode = doc["Software"];
				XmlNode appNode = rootNode[strAppName];

				if (appNode != null)
				{

					if (appNode["URL"] != null)
					{
						strURL = appNode["URL"].InnerText;
					}

					if (appNode["Releases"] != null)
					{
						foreach(XmlNode node in appNode.SelectSingleNode("Releases").ChildNodes)
						{
							string curDescription = "";
							// A release without a Version element keeps 0.0, which is never newer
							// than any current version.
							Version releaseVersion = new Version();
							
							if (node["Description"] != null)
							{
								curDescription = node["Description"].InnerText;
							}
							
							if (node["Version"] != null)
							{
								// A malformed version string throws here and fails the whole
								// check, not just this one release.
								releaseVersion = new Version(node["Version"].InnerText);
							}
							// Add the item to the list
							release.Add(new OnlineUpdateInformation(curDescription, releaseVersion));
						}
					}
				}
			}
			catch (Exception xe)
			{
				Console.WriteLine(xe.Message);
				return (new OnlineUpdateResult(true, false, "", "", "", null));
			}

			// loop through all versions and keep the last one
			// that is newer than what we are currently running
			foreach (OnlineUpdateInformation item in release)
			{
				if ((item != null) && (item.version != null))
				{
					// Later entries overwrite earlier ones, so the list order decides. With
					// current 1.0 and releases listed as 1.2 then 1.1, the result is 1.1.
					if (curVersion.CompareTo(item.version) < 0)
					{
						strDescription = item.description;
						newVersion = item.version;
						
						// We found an newer version
						bFound = true;
					}
				}

			} // foreach

			if (bFound)
			{
				return (new OnlineUpdateResult(false, true, strURL, strDescription, "", newVersion));
			}
			
			return (new OnlineUpdateResult(false, false, strURL, "", "", null));

		} // IsUpdate

		public static OnlineUpdateResult IsUpdateOld(string strAppName, Version curVersion)
		{
			#region Declarations
			Version newVersion = null;
			string strURL = "";
			string strDescription = "";
			#endregion // Declarations
			// Load the xml file
			XmlTextReader reader = new XmlTextReader(OnlineUpdate.strUpdateURL);
			reader.XmlResolver = null;

			if (reader == null)
			{
				return (new OnlineUpdateResult(true, false, "", "", "", new Version()));
			}

			try
			{
				// Move to next node
				reader.MoveToContent();
				// Remembers the last element name opened at any depth, and the next text node is
				// assigned by it. Nothing is read unless the root element is named strAppName.
				string strLine = "";
				// Go until we are found
				if (reader.NodeType == XmlNodeType.Element && reader.Name == strAppName)
				{
					// Read in the file
					while (reader.Read())
					{
						// Save our line from the last output
						if (reader.NodeType == XmlNodeType.Element)
						{
							strLine = reader.Name;
						}
						else if (reader.NodeType == XmlNodeType.Text && reader.HasValue)
						{                            
							switch (strLine)
							{
								// Matching is case-sensitive and lowercase, unlike the capitalized
								// names that IsUpdate reads.
								case "version":
									newVersion = new Version(reader.Value);
									break;
								case "url":
									strURL = reader.Value;
									break;
								case "description":
									strDescription = reader.Value;
									break;
							}
						}
					}
				}
			}
			catch (Exception xe)
			{
				Console.WriteLine(xe.Message);
				return (new OnlineUpdateResult(true, false, "Error", "Error: " + xe.Message, "Error", new Version()));
			}
			finally
			{
				// Close our stream
				if (reader != null) reader.Close();
			}
			// If no version text was read, newVersion is null, and Version.CompareTo ranks null
			// below any version, so no update is reported.
			if (curVersion.CompareTo(newVersion) < 0)
			{
				return (new OnlineUpdateResult(false, true, strURL, strDescription, "", newVersion));
			}
			return (new OnlineUpdateResult(false, false, strURL, strDescription, "", new Version()));
		}
	}

}
