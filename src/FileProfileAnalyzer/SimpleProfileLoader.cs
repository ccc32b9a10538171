/*
 * Reads an XML trace whose root element must be SimpleProfiler and turns it into a Table. Check
 * parses the file and tests only the root name, reporting any failure as false. Load parses the
 * file again, validates the Header, and stores the platform in a field that DataFormat exposes. It
 * then turns each Read or Write child of Events into a row through LoadEntry and calls
 * table.Update once at the end.
 */
using System;
using System.IO;
using System.Xml;

namespace FileProfileAnalyzer
{
	/// <summary>
	/// A profile loader for a simple XML text file format.
	/// </summary>
	public class SimpleProfileLoader
	{
		/// <summary>
		/// Check whether the provided file is readable by this loader
		/// </summary>
		/// <param name="fileName">The path to the file in question</param>
		/// <returns>True if the file can be loaded by the loader</returns>
		public static bool Check(string fileName)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops the parser from fetching external DTDs or entities that
				// the file refers to.
				doc.XmlResolver = null;
				doc.Load(fileName);
				XmlNode node = doc.DocumentElement;
				return node.Name == "SimpleProfiler";
			}
			catch (Exception)
			{
				// Any exception, such as a missing file or malformed XML, becomes false instead of
				// propagating to the caller.
				return false;
			}
		}


		/// <summary>
		/// Loads the trace file contained in fileName.
		/// </summary>
		/// <param name="fileName"> The path the the trace file to be loaded</param>
		/// <returns>A table with one row per read or write event</returns>
		public Table Load(string fileName)
		{
			Table table = new Table();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(fileName);

				XmlNode top = doc.DocumentElement;
				if (top.Name != "SimpleProfiler")
				{
					// This is the same root-name test as Check, but here a mismatch is an error
					// rather than a false result.
					throw new System.IO.InvalidDataException("File \"" + fileName + "\" is not valid SimpleProfiler data");
				}

				// The Header contains the version and the platform
				foreach (XmlNode node1 in top.ChildNodes)
				{
					// Top-level children are visited in document order, and elements with any
					// other name are ignored.
					if (node1.Name == "Header")
					{
						foreach (XmlAttribute attrib in node1.Attributes)
						{
							if (attrib.Name == "version")
							{
								// Only the exact string "0.1" is accepted, and a Header with no
								// version attribute passes unchecked.
								if (attrib.Value != "0.1")
								{
									throw new System.IO.InvalidDataException("File \"" + fileName + "\" is not valid SimpleProfiler data (unrecognized version)");
								}
							}
							else if (attrib.Name == "platform")
							{
								if (attrib.Value == "Windows")
								{
									mDataFormat = Profile.DataFormatType.Windows;
								}
								else if (attrib.Value == "PS3")
								{
									mDataFormat = Profile.DataFormatType.Playstation3;	
								}
								else if (attrib.Value == "Xenon")
								{
									mDataFormat = Profile.DataFormatType.XBOX360;
								}
								else
								{
									// Any other platform string falls back to Unknown, so the
									// value left by an earlier load is overwritten.
									mDataFormat = Profile.DataFormatType.Unknown;
								}
							}
						}
					}
					else if (node1.Name == "Events")
					{
						foreach (XmlNode node2 in node1.ChildNodes)
						{
							if (node2.Name == "Read")
							{
								Table.Row row;
								// LoadEntry fills only the attribute-driven columns, and the event
								// type is set afterwards from the element name.
								LoadEntry(node2, out row);
								row.SetInt64(Table.Row.TYPE_INDEX, Table.Row.EVENT_TYPE_READ);
								table.Rows.Add(row);
							}
							else if (node2.Name == "Write")
							{
								Table.Row row;
								LoadEntry(node2, out row);
								row.SetInt64(Table.Row.TYPE_INDEX, Table.Row.EVENT_TYPE_WRITE);
								table.Rows.Add(row);
							}
							else if (node2.Name == "OpenFail")
							{
							}
							else
							{
								// OpenFail is accepted without adding a row, but any other child
								// of Events aborts the whole load.
								throw new System.IO.InvalidDataException("File \"" + fileName + "\" is not valid SimpleProfiler data (Invalid data in Events)");
							}
						}

					}
				}

				// Update runs once, after every row has been added.
				table.Update();
				return table;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// the data format for the last file loaded
		/// </summary>
		public Profile.DataFormatType DataFormat
		{
			get { return mDataFormat; }
		}

		/// <summary>
		/// Creates a fresh row and maps recognised attributes onto columns, ignoring all others.
		/// Numeric attributes go through Int64.Parse, so a value like "12a" throws and aborts Load.
		/// readOffset and writeOffset share one column, so if both appear, the later attribute
		/// wins.
		/// </summary>
		private void LoadEntry(XmlNode node, out Table.Row row)
		{
			row = new Table.Row();
			foreach (XmlAttribute attrib in node.Attributes)
			{
				if (attrib.Name == "tag")
				{
					row.SetString(Table.Row.TAG_INDEX, attrib.Value);
				}
				else if (attrib.Name == "device")
				{
					row.SetString(Table.Row.DEVICE_INDEX, attrib.Value);
				}
				else if (attrib.Name == "bigfile")
				{
					row.SetString(Table.Row.ARCHIVE_INDEX, attrib.Value);
				}
				else if (attrib.Name == "file")
				{
					row.SetString(Table.Row.FILE_INDEX, attrib.Value);
				}
				else if (attrib.Name == "time")
				{
					row.SetInt64(Table.Row.TIME_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "seekTime")
				{
					row.SetInt64(Table.Row.SEEK_TIME_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "readTime")
				{
					row.SetInt64(Table.Row.READ_TIME_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "writeTime")
				{
					row.SetInt64(Table.Row.WRITE_TIME_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "actualTime")
				{
					row.SetInt64(Table.Row.ACTUAL_TIME_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "location")
				{
					row.SetInt64(Table.Row.LOCATION_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "readOffset" || attrib.Name == "writeOffset")
				{
					row.SetInt64(Table.Row.OFFSET_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "readSize")
				{
					row.SetInt64(Table.Row.READ_SIZE_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "writeSize")
				{
					row.SetInt64(Table.Row.WRITE_SIZE_INDEX, Int64.Parse(attrib.Value));
				}
				else if (attrib.Name == "priority")
				{
					row.SetInt64(Table.Row.PRIORITY_INDEX, Int64.Parse(attrib.Value));
				}
			}
		}

		

		/// <summary>
		/// Holds the platform from the most recent Load and is left unchanged when the Header has
		/// no platform attribute.
		/// </summary>
		private Profile.DataFormatType mDataFormat;
	}
}
