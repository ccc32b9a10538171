/*
 * Holds one loaded profile: its table of file operations, that table split per path, the source
 * file name, a timestamp and the detected data format. LoadData picks a loader by trying each
 * loader's Check in turn, and FromXmlNode restores a profile written by ToXmlNode. Both end with
 * UpdatePerPathTables, so PerPathTables and the duplicate counts on their first rows follow the
 * current table. The timestamp also serves as ID and, together with the file name and TitleFormat,
 * feeds Title.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace FileProfileAnalyzer
{
    // A class managing all relevant data for a profile
    public class Profile
    {
        /// <summary>
        /// Stays Unknown until LoadData or FromXmlNode sets it; Clear leaves it unchanged.
        /// </summary>
        private DataFormatType mDataFormat = DataFormatType.Unknown;
        private string mFileName;
        private DateTime mDateTime;
        private Table mTable;
        private List<Table> mPerPathTables = new List<Table>();
        /// <summary>
        /// Affects only Title; it is neither reset by Clear nor written to XML.
        /// </summary>
        private TitleFormatType mTitleFormat = TitleFormatType.ShortDateTime;

        #region Constructor, Destructor /////////////////////////////////////////////////////////////

        // Construct a profile
        public Profile()
        {
            Clear();
        }

        // Clears a profile to its default state
        public void Clear()
        {
            // Clear resets the name, the time and the tables, but not mDataFormat or mTitleFormat.
            mFileName = string.Empty;
            mDateTime = new DateTime();

            mTable = new Table();

            mPerPathTables = new List<Table>();
        }

        #endregion
        #region Methods ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Loaders are tried in a fixed order, and the first whose Check finds its header wins.
        /// Each failed Check reads the whole file, so an unrecognised file is scanned three times
        /// before InvalidDataException. If a loader throws, mTable, the name and the time keep
        /// their previous values, because they are assigned only after the load returns.
        /// </summary>
        public void LoadData(string fileName)
        {
            if (XBOX360ProfileLoader.Check(fileName))
            {
                mTable = XBOX360ProfileLoader.LoadTable(fileName);
                mDataFormat = DataFormatType.XBOX360;
            }
            else if (PRODGProfileLoader.Check(fileName))
            {
                mTable = PRODGProfileLoader.LoadTable(fileName);
                mDataFormat = DataFormatType.Playstation3;
            }
            else if (SimpleProfileLoader.Check(fileName))
            {
                SimpleProfileLoader loader = new SimpleProfileLoader();
                mTable = loader.Load(fileName);
                mDataFormat = loader.DataFormat;
            }
            else
            {
                throw new InvalidDataException("The file \"" + fileName + "\" does not contain valid profile data");
            }
            
            UpdatePerPathTables();

            mFileName = fileName;

            // The file's last write time becomes mDateTime, and therefore also the ID.
            mDateTime = File.GetLastWriteTime(fileName);
        }

        // Load a profile from an xml node
        public void FromXmlNode(XmlNode root)
        {
            // Starts from Clear, so any attribute missing from the node keeps its default.
            Clear();

            XmlElement element = root as XmlElement;

            XmlAttribute attribFileName = element.GetAttributeNode("FileName");
            if (attribFileName != null)
            {
                mFileName = attribFileName.Value;
            }

            XmlAttribute attribDateTime = element.GetAttributeNode("DateTime");
            if (attribDateTime != null)
            {
                // Reverses the ToBinary call in ToXmlNode, which restores the DateTimeKind as well
                // as the ticks.
                mDateTime = DateTime.FromBinary(long.Parse(attribDateTime.Value));
            }

            XmlAttribute attribDataFormat = element.GetAttributeNode("DataFormat");
            if (attribDataFormat != null)
            {
                // Expects an enum name as written by ToXmlNode; an unknown name makes Enum.Parse
                // throw ArgumentException.
                mDataFormat = (DataFormatType)Enum.Parse(typeof(DataFormatType), attribDataFormat.Value);
            }

            // GetElementsByTagName searches all descendants, and exactly one Table is required:
            // zero tables and several tables both throw.
            XmlNodeList tables = element.GetElementsByTagName("Table");
            if (tables.Count != 1)
            {
                throw new XmlException("Invalid XML (a profile cannot contain more than one table");
            }

            mTable.FromXmlNode(tables[0]);
            UpdatePerPathTables();
        }

        // Splits the table per path and puts each path's duplicate read and write on its first row
        private void UpdatePerPathTables()
        {
            // Must run after mTable is set, because the split is taken from it.
            mPerPathTables = mTable.GetPerPathTables();

            long duplicateData;
            long duplicateMin;
            long duplicateMax;

            foreach (Table pathTable in mPerPathTables)
            {
                // Only the duplicate total is stored; the min and max results are discarded.
                Table.CalculateDuplicateInfo(pathTable, out duplicateData, out duplicateMin, out duplicateMax, Table.CalculateDuplicateInfoType.Read);
                pathTable.Rows[0].SetInt64(Table.Row.READ_DUPLICATE_INDEX, duplicateData);

                Table.CalculateDuplicateInfo(pathTable, out duplicateData, out duplicateMin, out duplicateMax, Table.CalculateDuplicateInfoType.Write);
                pathTable.Rows[0].SetInt64(Table.Row.WRITE_DUPLICATE_INDEX, duplicateData);
            }
        }

        // Save a profile to an xml node
        public XmlNode ToXmlNode(XmlDocument document)
        {
            XmlElement root = document.CreateElement("Profile");

            XmlAttribute attribFileName = document.CreateAttribute("FileName");
            attribFileName.Value = mFileName;
            root.Attributes.Append(attribFileName);
            
            XmlAttribute attribDateTime = document.CreateAttribute("DateTime");
            // Stored as ToBinary ticks so that FromXmlNode can restore the exact value.
            attribDateTime.Value = mDateTime.ToBinary().ToString();
            root.Attributes.Append(attribDateTime);

            XmlAttribute attribDataFormat = document.CreateAttribute("DataFormat");
            attribDataFormat.Value = mDataFormat.ToString();
            root.Attributes.Append(attribDataFormat);

            root.AppendChild(mTable.ToXmlNode(document));

            return root;
        }
        #endregion
        #region Enumerations ///////////////////////////////////////////////////////////////////////

        public enum DataFormatType
        {
            Unknown,
            XBOX360,
            Playstation3,
            Windows
        }

        public enum TitleFormatType
        {
            LongDateTime,
            ShortDateTime,
            LongFileName,
            ShortFileName
        }

        #endregion
        #region Properties /////////////////////////////////////////////////////////////////////////

        public string ID
        {
            // Two profiles with the same timestamp get the same ID.
            get { return mDateTime.ToBinary().ToString(); }
        }
        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }
        public DateTime DateTime
        {
            get { return mDateTime; }
            set { mDateTime = value; }
        }

        public Table Table
        {
            get { return mTable; }
        }

        public List<Table> PerPathTables
        {
            get { return mPerPathTables; }
        }

        public TitleFormatType TitleFormat
        {
            set { mTitleFormat = value; }
            get { return mTitleFormat; }
        }

        public DataFormatType DataFormat
        {
            get { return mDataFormat; }
        }

        public string Title
        {
            get
            {
                string title = string.Empty;

                switch (mTitleFormat)
                {
                    case TitleFormatType.LongDateTime : title = mDateTime.ToLongDateString() + " @ " + mDateTime.ToLongTimeString(); break;
                    case TitleFormatType.LongFileName : title = mFileName; break;
                    case TitleFormatType.ShortDateTime: title = mDateTime.ToShortDateString() + "@" + mDateTime.ToShortTimeString(); break;
                    // Takes the text after the last '/' or '\', whichever comes later. For
                    // data\logs/run.txt, the '/' at index 9 gives last = 10 and the title
                    // "run.txt". With neither separator, last goes from -1 to 0 and the whole name
                    // is returned.
                    case TitleFormatType.ShortFileName:
                        {
                            int lastSlash1 = mFileName.LastIndexOf('/');
                            int lastSlash2 = mFileName.LastIndexOf('\\');

                            int last = lastSlash1;
                            if (lastSlash2 > last) last = lastSlash2;
                            last++;

                            title = mFileName.Substring(last);
                        }
                        break;
                }

                return title;
            } 
        }
        #endregion
    }
}
