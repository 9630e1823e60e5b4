/*
 * Holds the settings of one folder (an expanded flag, a bar code, icon and tag image file names
 * and a free text) and moves them to and from a small XML file. The constructor fixes the folder.
 * ReadInfoFile and SaveInfoFile build the default file path from it and turn any exception into
 * false, while Load and Save do the work and let exceptions through. Loading walks the XML with a
 * forward-only reader and hands each known section to its own method through a subtree reader,
 * which fills the properties.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;

namespace EasyLink.Extra
{
    internal class TreeLevelInformation
    {
        /// <summary>
        /// Name of the info file inside each folder; the trees leave it out of their file lists.
        /// </summary>
        public const string UniqueFileName = "levelinfo.xml";

        /// <summary>
        /// Folder the info file belongs to; set once by the constructor and used only to build the
        /// default file path.
        /// </summary>
        private string _Path = "";

        /// <summary>
        /// path is the folder the info file belongs to.
        /// </summary>
        public TreeLevelInformation(string path)
        {
            _Path = path;
        }

        /// <summary>
        /// Reads the info file of the folder, or filename when one is given. False when the file
        /// is missing or cannot be read.
        /// </summary>
        public bool ReadInfoFile(string filename)
        {
            // A null or empty filename falls back to the folder's own file: a folder of C:\data\A
            // gives C:\data\A\levelinfo.xml.
            if (string.IsNullOrEmpty(filename)) filename = Path.Combine(_Path, UniqueFileName);
            // A missing file gives false before any read is tried, so the properties keep their
            // current values.
            if (!File.Exists(filename)) return false;
            try
            {
                // Any exception from opening or parsing, such as malformed XML, ends in false;
                // properties already set before the failure keep their new values.
                Load(filename);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the info file of the folder, or filename when one is given. False when it cannot
        /// be written (for example a missing or read-only folder).
        /// </summary>
        public bool SaveInfoFile(string filename)
        {
            // Same default path as ReadInfoFile, but with no existence check, since Save creates
            // the file.
            if (string.IsNullOrEmpty(filename)) filename = Path.Combine(_Path, UniqueFileName);
            try
            {
                Save(filename);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private string _BarCode = "";
        private string _IconImageFileName = "";
        private string _TagImageFileName = "";
        private string _InfoText = "";
        private bool _IsExpanded = false;

        public string BarCode
        {
            get
            {
                return _BarCode;
            }
            set
            {
                _BarCode = value;
            }
        }

        public string IconImageFileName
        {
            get
            {
                return _IconImageFileName;
            }
            set
            {
                _IconImageFileName = value;
            }

        }

        public String TagImageFileName
        {
            get
            {
                return _TagImageFileName;
            }
            set
            {
                _TagImageFileName = value;
            }
        }

        public string InfoText
        {
            get
            {
                return _InfoText;
            }
            set
            {
                _InfoText = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                _IsExpanded = value;
            }

        }

        /// <summary>
        /// Builds the whole document in memory as info holding IsExpanded, BarCode, image
        /// (iconimagefilename, tagimagefilename) and text (tagtext), then writes it; the loader
        /// finds these names after lower-casing them.
        /// </summary>
        public void Save(string filename)
        {
            XmlElement info = null;
            XmlElement image = null;
            XmlElement text = null;

            XmlDocument oDoc = new XmlDocument();

            info = oDoc.CreateElement("info");
            image = oDoc.CreateElement("image");
            text = oDoc.CreateElement("text");

            // The flag is written as "True" or "false"; the loader lower-cases the text, so both
            // read back correctly.
            if (IsExpanded == true)
                Program.Import.DCF.AddXMLChild(oDoc, info, "IsExpanded", "True");
            else
                Program.Import.DCF.AddXMLChild(oDoc, info, "IsExpanded", "false");
            Program.Import.DCF.AddXMLChild(oDoc, info, "BarCode", BarCode);

            Program.Import.DCF.AddXMLChild(oDoc, image, "iconimagefilename", IconImageFileName);
            Program.Import.DCF.AddXMLChild(oDoc, image, "tagimagefilename", TagImageFileName);

            Program.Import.DCF.AddXMLChild(oDoc, text, "tagtext", InfoText);
            
            // image and text are filled first and then attached under info, which becomes the
            // root.
            info.AppendChild(image);
            info.AppendChild(text);

            oDoc.AppendChild(info);

            // The declaration has to precede the root element, hence InsertBefore rather than
            // AppendChild.
            oDoc.InsertBefore(oDoc.CreateXmlDeclaration("1.0", "UTF-8", null), oDoc.DocumentElement);

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            oDoc.Save(filename);

        }

        /// <summary>
        /// The using block closes the file even when parsing throws, which ReadInfoFile then turns
        /// into false.
        /// </summary>
        public void Load(string filename)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                LoadFromStream(stream);
            }

        }

        private void LoadFromStream(Stream stream)
        {
            XmlTextReader xnl = new XmlTextReader(stream);
            xnl.XmlResolver = null;

            while (xnl.Read())
            {
                // Only element nodes count, and names are lower-cased and trimmed, so matching
                // ignores case; the info subtree is read in full before the outer loop moves past
                // it.
                if (xnl.NodeType == XmlNodeType.Element)
                {
                    string NameXML = xnl.Name.ToLower().Trim();

                    switch (NameXML)
                    {
                        case "info":
                            LoadFromStreamInfo(xnl.ReadSubtree());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The subtree reader first stops on info itself, which matches no case and is skipped;
        /// unknown elements are ignored, and properties whose elements are absent keep their
        /// current values.
        /// </summary>
        private void LoadFromStreamInfo(XmlReader objXml)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType == XmlNodeType.Element)
                {
                    string NameXML = objXml.Name.ToLower().Trim();

                    switch (NameXML)
                    {
                        case "image":
                            LoadFromStreamImage(objXml.ReadSubtree());
                            break;

                        case "text":
                            LoadFromStreamText(objXml.ReadSubtree());
                            break;

                        case "isexpanded":
                            // Read steps from the start tag onto its text node, whose Value is the
                            // content; any text other than "true" in any case leaves the flag
                            // false.
                            objXml.Read();
                            string IsExpe = objXml.Value.Trim().ToLower();
                            IsExpanded = false;
                            if (IsExpe.Equals("true"))
                            {
                                IsExpanded = true;
                            }
                            break;

                        case "barcode":
                            objXml.Read();
                            // The bar code is stored lower-cased, so a saved "AB12" reads back as
                            // "ab12".
                            BarCode =  objXml.Value.Trim().ToLower();
                            break;

                            
                    }
                }
            }
        }

         /// <summary>
         /// Reads both image file names the same way, trimming the text but keeping its case.
         /// </summary>
         private void LoadFromStreamImage(XmlReader objXml)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType == XmlNodeType.Element)
                {
                    string NameXML = objXml.Name.ToLower().Trim();

                    switch (NameXML)
                    {
                        case "iconimagefilename":
                            objXml.Read();
                            IconImageFileName = objXml.Value.Trim();
                            break;

                        case "tagimagefilename":
                            objXml.Read();
                            TagImageFileName = objXml.Value.Trim();
                            break;

                    }
                }
            }
        }

         /// <summary>
         /// The text is trimmed, so leading and trailing spaces or line breaks of the saved text
         /// are not kept on reload.
         /// </summary>
         private void LoadFromStreamText(XmlReader objXml)
         {
             while (objXml.Read())
             {
                 if (objXml.NodeType == XmlNodeType.Element)
                 {
                     string NameXML = objXml.Name.ToLower().Trim();

                     switch (NameXML)
                     {
                         case "tagtext":
                             objXml.Read();
                             InfoText = objXml.Value.Trim();
                             
                             break;

                     }
                 }
             }
         }
        
    }
}
