// Adapa.WinForms: the Windows GDI calls used to build enhanced metafiles (where the platform has no GDI, the calls throw and callers draw a bitmap).
using System;
using System.Runtime.InteropServices;

namespace Adapa.WinForms
{
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left, Top, Right, Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public static class MiscWin32Api
	{
		/// <summary>Indexes of GetDeviceCaps.</summary>
		public enum DeviceCap
		{
			HORZSIZE = 4,
			VERTSIZE = 6,
			HORZRES = 8,
			VERTRES = 10,
		}

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateEnhMetaFile(IntPtr hdcRef, string lpFilename, ref RECT lpRect, string lpDescription);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CloseEnhMetaFile(IntPtr hdc);
	}
}
