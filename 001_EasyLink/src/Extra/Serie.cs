/*
 * Reads and writes a small XML description holding a serie type flag and an archive string.
 * Loading from a string, a file or a stream all go through LoadFromStream, which scans for
 * file_system elements and passes each subtree to ReadFileSystemTree to set SerieType and Archive.
 * Save writes those same two elements back under a file_system root.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows;
using Measurements;


namespace EasyLink.Extra
{
	public class Serie
	{
		public enum SERIE { E_SERIE, UNKNOWN, };

		SERIE _serieType = SERIE.UNKNOWN;
		public SERIE SerieType
		{
			get { return _serieType; }
			set {_serieType = value; }
		}

		/// <summary>
		/// The setter ignores the assigned value, so assigning false still sets SerieType to
		/// E_SERIE.
		/// </summary>
		public bool E_Serie
		{
			get { return SerieType == SERIE.E_SERIE?true:false; }
			set { SerieType = SERIE.E_SERIE; }
		}

		string _Archive = "";
		public string Archive
		{
			get { return _Archive; }
			set { _Archive = value; }
		}

		public void LoadFromString(string str)
		{
			// Convert string to array of bytes
			byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(str);
			// Convert array of bytes to stream
			using (var strm = new System.IO.MemoryStream(byteArray))
			{
				LoadFromStream(strm);
			}
		}

		public void Load(string filename)
		{
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				LoadFromStream(fs);
			}
		}

		public void LoadFromStream(System.IO.Stream stream)
		{
			// Rewinds so a stream that was already written or read is parsed from its start; the
			// stream must be seekable.
			stream.Position = 0;
			XmlTextReader objXml = new XmlTextReader(stream);
			objXml.XmlResolver = null;

			try
			{
				while (objXml.Read())
				{
					if (objXml.NodeType == XmlNodeType.Element)
					{
						string node = objXml.Name.Trim().ToLower();

						System.Xml.XmlReader subtree;

						switch (node)
						{
							case "file_system":
								subtree = objXml.ReadSubtree();
								ReadFileSystemTree(subtree);
								break;
						}
					}
				}
			}
			catch { }

			// Parse errors are swallowed above, so values read before the error are kept; an empty
			// Archive then forces UNKNOWN even when e_series was true.
			if (Archive.Length < 1) { SerieType = SERIE.UNKNOWN; }

			objXml.Close();
		} //End

		void ReadFileSystemTree(XmlReader objXml)
		{
			while (objXml.Read())
			{
				if (objXml.NodeType == XmlNodeType.Element)
				{
					string node = objXml.Name.Trim().ToLower();

					switch (node)
					{
						case "e_series":
							bool? value = Measurements.Utilities.Xml.XmlUtils.ReadBoolNullable(objXml);
							// A false or missing value leaves SerieType as it was instead of
							// clearing it.
							if (value.HasValue) { if (value == true) SerieType = SERIE.E_SERIE; }
							break;
							
						case "archive":
							Archive = Measurements.Utilities.Xml.XmlUtils.ReadString(objXml);
							break;
					}
				}
			}
		} //End

		public void Save(string filename)
		{
			XmlElement node = null;
			XmlElement elem = null;
			XmlText text = null;

			XmlDocument doc = new XmlDocument();

			node = doc.CreateElement("file_system");

			// Only E_SERIE writes e_series; for UNKNOWN the element is omitted, so reloading
			// leaves the type unchanged.
			switch (SerieType)
			{
				case SERIE.E_SERIE:
					text = doc.CreateTextNode("true");
					elem = doc.CreateElement("e_series");

					elem.AppendChild(text);
					node.AppendChild(elem);
					break;
			}

			text = doc.CreateTextNode(Archive);
			elem = doc.CreateElement("archive");
            
			elem.AppendChild(text);
			node.AppendChild(elem);

			doc.AppendChild(node);

			doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "UTF-8", null), doc.DocumentElement);

			if (System.IO.File.Exists(filename)) System.IO.File.Delete(filename);

			doc.Save(filename);
		} //End
	}
}
