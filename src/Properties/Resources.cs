// Galmevo.SPCommon.Properties: the library's images and cursor, embedded from Properties/Images.
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Galmevo.SPCommon.Properties
{
	/// <summary>
	/// Reads the library's embedded images and cursor from the assembly's manifest resources named
	/// "Galmevo.SPCommon.Properties.Images." plus the file name. Each image property loads
	/// "&lt;name&gt;.png" into a new Bitmap on every read, so callers get separate objects.
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// GetManifestResourceStream returns null when no resource has the full name.
		/// </summary>
		private static Stream Open(string name)
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream("Galmevo.SPCommon.Properties.Images." + name);
		}

		private static Bitmap Image(string name)
		{
			using (Stream stream = Open(name + ".png"))
				return new Bitmap(stream);
		}

		public static Bitmap ProgramLogo => Image("ProgramLogo");

		public static Bitmap Shot_Plus_LOGO => Image("Shot_Plus_LOGO");

		public static Bitmap Oricalogo => Image("Oricalogo");

		public static Bitmap Blast_IQ_LOGO => Image("Blast_IQ_LOGO");

		public static Bitmap MonitorPoint => Image("MonitorPoint");

		public static Bitmap OR3471_Icons_Exceptions_View => Image("OR3471_Icons_Exceptions_View");

		public static Bitmap OR3471_Icons_Exceptions_View32 => Image("OR3471_Icons_Exceptions_View32");

		/// <summary>
		/// The cursor's bytes are copied into a new array on each read.
		/// </summary>
		public static byte[] HoleTool
		{
			get
			{
				using (Stream stream = Open("HoleTool.cur"))
				using (MemoryStream copy = new MemoryStream())
				{
					stream.CopyTo(copy);
					return copy.ToArray();
				}
			}
		}
	}
}
