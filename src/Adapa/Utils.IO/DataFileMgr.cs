// Adapa.Utils.IO: the data file package (a zip of named XML entries and attachments), its header and attachments.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;

namespace Adapa.Utils.IO
{
	/// <summary>Writes a data file's entries into the manager (SaveStream); false when nothing was written.</summary>
	public delegate bool DataFileSaveEventHandler(DataFileMgr mgr, bool recovery);

	/// <summary>
	/// Reads and writes a data file package: a zip whose entries are named streams. Reading runs
	/// between BeginRead and EndRead; a save runs between BeginSave and EndSave, the owner writing its
	/// entries with SaveStream (through SaveEvent when Save is used).
	/// </summary>
	public class DataFileMgr
	{
		[ThreadStatic]
		private static DataFileMgr _Reading;

		private ZipFile _ReadZip;
		private ZipFile _SaveZip;

		/// <summary>The window that owns the manager's messages (may be null).</summary>
		public Form Owner { get; }

		public string Filename { get; set; } = "";

		/// <summary>Set when the file may not be saved over.</summary>
		public bool ReadOnly { get; set; }

		/// <summary>True while a recovery (automatic background) save runs.</summary>
		public bool RecoverySave { get; private set; }

		/// <summary>The picture stored with the next save, if any.</summary>
		public Image Thumbnail { get; set; }

		/// <summary>Raised by Save to have the owner write its entries.</summary>
		public event DataFileSaveEventHandler SaveEvent;

		/// <summary>The manager whose package is being read on this thread (between BeginRead and EndRead), or null.</summary>
		public static DataFileMgr Reading => _Reading;

		public DataFileMgr(Form owner)
		{
			Owner = owner;
		}

		private static string EntryName(string name)
		{
			return name.Replace('\\', '/');
		}

		#region Reading

		/// <summary>Opens the package named by Filename for reading.</summary>
		public void BeginRead()
		{
			EndRead();
			_ReadZip = ZipFile.Read(Filename);
			_Reading = this;
		}

		public void EndRead()
		{
			if (_Reading == this)
				_Reading = null;
			_ReadZip?.Dispose();
			_ReadZip = null;
		}

		/// <summary>The content of the entry, or null when the package has no such entry.</summary>
		public Stream GetStream(string name)
		{
			if (_ReadZip == null)
				throw new InvalidOperationException("The data file is not open for reading");
			ZipEntry entry = _ReadZip[EntryName(name)];
			if (entry == null)
				return null;
			var ms = new MemoryStream();
			entry.Extract(ms);
			ms.Position = 0;
			return ms;
		}

		/// <summary>The content of the entry, or null when the package has no such entry.</summary>
		public Stream GetFileStream(string name)
		{
			return GetStream(name);
		}

		/// <summary>The names of the package's entries.</summary>
		public IEnumerable<string> EntryNames()
		{
			if (_ReadZip == null)
				throw new InvalidOperationException("The data file is not open for reading");
			return _ReadZip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).ToList();
		}

		#endregion

		#region Saving

		/// <summary>Starts a new package for Filename; false when there is no filename.</summary>
		public bool BeginSave(bool recovery)
		{
			_SaveZip?.Dispose();
			_SaveZip = null;
			if (string.IsNullOrEmpty(Filename))
				return false;
			_SaveZip = new ZipFile();
			return true;
		}

		/// <summary>Adds an entry with the stream's content from its current position.</summary>
		public void SaveStream(string name, Stream stream)
		{
			if (_SaveZip == null)
				throw new InvalidOperationException("No save is in progress");
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			string entry = EntryName(name);
			if (_SaveZip[entry] != null)
				_SaveZip.RemoveEntry(entry);
			_SaveZip.AddEntry(entry, ms.ToArray());
		}

		/// <summary>Writes the package started by BeginSave to Filename (nothing when no save was started).</summary>
		public void EndSave(bool recovery)
		{
			ZipFile zip = _SaveZip;
			_SaveZip = null;
			if (zip == null)
				return;
			using (zip)
			{
				string dir = Path.GetDirectoryName(Path.GetFullPath(Filename));
				string temp = Path.Combine(dir, Path.GetFileName(Filename) + ".saving");
				zip.Save(temp);
				if (File.Exists(Filename))
					File.Delete(Filename);
				File.Move(temp, Filename);
			}
		}

		/// <summary>Drops the package started by BeginSave without writing it.</summary>
		public void AbortSave()
		{
			_SaveZip?.Dispose();
			_SaveZip = null;
		}

		/// <summary>
		/// Saves the owner's data to the file (Filename when null): the SaveEvent handlers write the
		/// entries. Returns false, writing nothing, when the file is read-only, there is no filename
		/// or the handlers wrote nothing.
		/// </summary>
		public bool Save(string filename = null, bool recovery = false)
		{
			if (filename != null)
				Filename = filename;
			if (ReadOnly && !recovery)
				return false;
			if (!BeginSave(recovery))
				return false;
			RecoverySave = recovery;
			bool written = false;
			try
			{
				if (SaveEvent != null)
					foreach (DataFileSaveEventHandler handler in SaveEvent.GetInvocationList())
						written |= handler(this, recovery);
			}
			catch
			{
				AbortSave();
				throw;
			}
			finally
			{
				RecoverySave = false;
			}
			if (!written)
			{
				AbortSave();
				return false;
			}
			EndSave(recovery);
			return true;
		}

		#endregion
	}

	/// <summary>The header entry of a data file: title, author, revision and the program that wrote it.</summary>
	[XSerializable]
	public class FileHeader
	{
		public string Title { get; set; } = "";
		public string Author { get; set; } = "";
		public string Description { get; set; } = "";
		public int Revision { get; set; }
		public string ApplicationVersion { get; set; } = "";
		public DateTime Created { get; set; } = DateTime.Now;
		public DateTime Modified { get; set; } = DateTime.Now;
		public byte[] Thumbnail { get; set; }

		/// <summary>Stamps a save: next revision, modification time and the running program's version.</summary>
		public void RefreshHeader()
		{
			Revision++;
			Modified = DateTime.Now;
			ApplicationVersion = Application.ProductVersion;
		}

		public void ReadXml(XmlReader reader)
		{
			var rd = (XmlExtendedReader)reader;
			Title = rd.ReadString("Title", "");
			Author = rd.ReadString("Author", "");
			Description = rd.ReadString("Description", "");
			Revision = rd.ReadInt("Revision");
			ApplicationVersion = rd.ReadString("ApplicationVersion", "");
			Created = (rd.ReadObjectValue("Created") as DateTime?) ?? Created;
			Modified = (rd.ReadObjectValue("Modified") as DateTime?) ?? Modified;
			Thumbnail = rd.ReadObjectValue("Thumbnail") as byte[];
		}

		public void WriteXml(XmlWriter writer)
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteValue("Title", Title);
			wr.WriteValue("Author", Author);
			wr.WriteValue("Description", Description);
			wr.WriteValue("Revision", Revision);
			wr.WriteValue("ApplicationVersion", ApplicationVersion);
			wr.WriteValue("Created", Created);
			wr.WriteValue("Modified", Modified);
			wr.WriteValue("Thumbnail", wr.ShortFormat ? null : Thumbnail);
		}
	}

	/// <summary>An attachment's content as a stream, under the attachment's name.</summary>
	public class FileAttachmentStream
	{
		public string Name { get; }
		public Stream Stream { get; }

		public FileAttachmentStream(string name, Stream stream)
		{
			Name = name;
			Stream = stream;
		}
	}

	/// <summary>
	/// Files attached to a data file. The index is written as XML and each file's content as its own
	/// package entry "Attachments\name"; when the index is read while a package is being read, the
	/// contents are loaded from it.
	/// </summary>
	[XSerializable]
	public class Attachments
	{
		public const string FOLDER = @"Attachments\";

		private readonly SortedDictionary<string, byte[]> _Files = new SortedDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		public IEnumerable<string> Names => _Files.Keys;

		public int Count => _Files.Count;

		/// <summary>Attaches a copy of the file under its file name (replacing one of the same name).</summary>
		public void Add(string filename)
		{
			Add(Path.GetFileName(filename), File.ReadAllBytes(filename));
		}

		public void Add(string name, byte[] content)
		{
			_Files[name] = content ?? new byte[0];
		}

		public bool Remove(string name)
		{
			return _Files.Remove(name);
		}

		/// <summary>The attachment's content, or null.</summary>
		public byte[] GetContent(string name)
		{
			byte[] data;
			return _Files.TryGetValue(name, out data) ? data : null;
		}

		/// <summary>A stream on each attachment's content, for saving.</summary>
		public IEnumerable<FileAttachmentStream> GetFileStreams()
		{
			return _Files.Select(x => new FileAttachmentStream(x.Key, new MemoryStream(x.Value, false))).ToList();
		}

		public void ReadXml(XmlReader reader)
		{
			var rd = (XmlExtendedReader)reader;
			var names = new List<string>();
			rd.ReadList("Files", names);
			_Files.Clear();
			DataFileMgr package = DataFileMgr.Reading;
			foreach (string name in names)
			{
				byte[] data = null;
				using (Stream s = package?.GetStream(FOLDER + name))
				{
					if (s != null)
						data = ((MemoryStream)s).ToArray();
				}
				_Files[name] = data ?? new byte[0];
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			((XmlExtendedWriter)writer).WriteList("Files", _Files.Keys.ToList());
		}
	}

	/// <summary>Opens the attachments stored in the data file of its DataFileMgr.</summary>
	public class AttachmentMgr
	{
		public DataFileMgr DataFileMgr { get; set; }

		/// <summary>The stored content of the attachment in the saved file, or null.</summary>
		public byte[] ReadAttachment(string name)
		{
			if (DataFileMgr == null || string.IsNullOrEmpty(DataFileMgr.Filename) || !File.Exists(DataFileMgr.Filename))
				return null;
			using (ZipFile zip = ZipFile.Read(DataFileMgr.Filename))
			{
				ZipEntry entry = zip[(Attachments.FOLDER + name).Replace('\\', '/')];
				if (entry == null)
					return null;
				using (var ms = new MemoryStream())
				{
					entry.Extract(ms);
					return ms.ToArray();
				}
			}
		}
	}
}
