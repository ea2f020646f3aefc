// Replacement for Rebex.IO.Compression (not served by any registry): read access to a ZIP archive,
// handed on to DotNetZip (Ionic.Zip), which does the reading.
using System;
using System.IO;
using Ionic.Zip;

namespace Rebex.IO.Compression
{
	public enum ArchiveOpenMode { Open }

	public enum ArchiveAccessMode { Read }

	public class ZipArchive : IDisposable
	{
		private readonly ZipFile _Zip;

		public ZipArchive(string path, ArchiveOpenMode openMode, ArchiveAccessMode accessMode)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("Archive not found.", path);
			_Zip = ZipFile.Read(path);
		}

		/// <summary>
		/// The entry at the given archive path ("\dir\name" or "dir/name", matched without case), or
		/// null when the archive holds no such file.
		/// </summary>
		public ZipItem GetItem(string path)
		{
			string name = path.Replace('\\', '/').TrimStart('/');
			foreach (ZipEntry e in _Zip.Entries)
				if (!e.IsDirectory && string.Equals(e.FileName.TrimStart('/'), name, StringComparison.OrdinalIgnoreCase))
					return new ZipItem(e);
			return null;
		}

		public void Dispose() => _Zip.Dispose();
	}

	public class ZipItem
	{
		private readonly ZipEntry _Entry;

		internal ZipItem(ZipEntry entry) { _Entry = entry; }


		/// <summary>The uncompressed content, read into memory so it outlives the archive.</summary>
		public Stream Open()
		{
			MemoryStream ms = new MemoryStream();
			_Entry.Extract(ms);
			ms.Position = 0;
			return ms;
		}
	}
}
