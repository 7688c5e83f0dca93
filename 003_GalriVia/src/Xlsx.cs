/*
 * Writes spreadsheet files through a native library named xlsx. XlsxWorkbook creates the native
 * workbook in a scratch directory, caches native format ids by their format string, and creates
 * worksheets that share its workbook pointer. XlsxWorksheet writes cells and row breaks into its
 * native worksheet. Text and formatted cells go through calls that take both the workbook and the
 * worksheet pointer. XlsxWorkbook.Finish writes the workbook to the target path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalriVia{

	class XlsxWorkbook{
		private IntPtr mWorkbook;
		private string mXlsx;
		private string mTempDir;
		/// <summary>
		/// Maps each format string to its native format id, so each distinct string is registered
		/// with the library once.
		/// </summary>
		private Dictionary<string,uint> mFormats;

		public XlsxWorkbook(string filename, string author, bool compact){
			mXlsx = filename;
			mTempDir = System.IO.Path.GetTempFileName();
			// The native workbook is built under a scratch directory named after a new temp file,
			// which is deleted; the .xlsx itself is only written by Finish.
			System.IO.File.Delete(mTempDir);
			// The suffix turns the deleted file's name into a directory path, so tmp123.tmp
			// becomes tmp123.tmp_XLSX.
			mTempDir = mTempDir + "_XLSX";
			// The native call takes compact as a byte: 1 for true and 0 for false.
			mWorkbook = Xlsx.workbook_new(mTempDir, author, compact?(byte)1:(byte)0);
			mFormats = new Dictionary<string,uint>();
		}

		/// <summary>
		/// Any file already at the target path is deleted before the native library writes the
		/// workbook there.
		/// </summary>
		public void Finish(){
			if(System.IO.File.Exists(mXlsx))
				System.IO.File.Delete(mXlsx);
			Xlsx.workbook_finish (mWorkbook, mXlsx);
		}

		/// <summary>
		/// Returns the cached id for a string seen before, so asking for the same format string
		/// twice calls format_new once and gives the same id both times.
		/// </summary>
		public uint NewFormat (string format)
		{
			if (mFormats.ContainsKey (format))
				return mFormats[format];
			uint f = Xlsx.format_new (mWorkbook, format);
			mFormats [format] = f;
			return f;
		}

		public XlsxWorksheet NewWorksheet (string title, uint headerRows)
		{
			return new XlsxWorksheet (mWorkbook, title, headerRows);
		}

	}

	class XlsxWorksheet{
		private IntPtr mWorkbook;
		private IntPtr mWorksheet;

		public XlsxWorksheet (IntPtr workbook, string title, uint headerRows)
		{
			mWorkbook = workbook;
			mWorksheet = Xlsx.worksheet_new (mWorkbook, title, headerRows);
		}

		public void Finish ()
		{
			Xlsx.worksheet_finish (mWorksheet);
			mWorksheet = IntPtr.Zero;
		}

		/// <summary>
		/// Each U+001F unit separator in the text is replaced with a space before the text is
		/// passed to the library.
		/// </summary>
		public void Txt(string txt)
		{
			Xlsx.workbook_cell_txt(mWorkbook, mWorksheet, txt.Replace('\u001F',' '));
		}

		/// <summary>
		/// The number goes to the library as a string, along with a style id such as one returned
		/// by NewFormat.
		/// </summary>
		public void Num(string num, uint style)
		{
			Xlsx.worksheet_cell_num(mWorksheet, num, style);
		}

		public void Fmt (string txt, uint style)
		{
			Xlsx.workbook_cell_fmt (mWorkbook, mWorksheet, txt, style);
		}

		public void Row ()
		{
			Xlsx.worksheet_row (mWorksheet);
		}

	}

	/// <summary>
	/// Native entry points, each bound by name from the library named xlsx, with string arguments
	/// passed by default P/Invoke marshalling.
	/// </summary>
	class Xlsx
	{
	[DllImport("xlsx", EntryPoint="workbook_new")]
	public static extern IntPtr workbook_new(string path, string author, byte compact);
	[DllImport("xlsx", EntryPoint="workbook_val")]
	public static extern uint workbook_val(IntPtr workbook, string value);
	[DllImport("xlsx", EntryPoint="workbook_flush")]
	public static extern byte workbook_flush(IntPtr workbook);
	[DllImport("xlsx", EntryPoint="workbook_finish")]
	public static extern byte workbook_finish(IntPtr workbook, string file);
	[DllImport("xlsx", EntryPoint="workbook_xlsx")]
	public static extern byte workbook_xlsx(IntPtr workbook, string file);
	[DllImport("xlsx", EntryPoint="workbook_destroy")]
	public static extern byte workbook_destroy (IntPtr workbook);
	[DllImport("xlsx", EntryPoint="format_new")]
	public static extern uint format_new(IntPtr workbook, string format);
	[DllImport("xlsx", EntryPoint="worksheet_new")]
	public static extern IntPtr worksheet_new(IntPtr workbook, string title, uint headerRows);
	[DllImport("xlsx", EntryPoint="worksheet_cell_txt")]
	public static extern byte worksheet_cell_txt(IntPtr worksheet, uint value);
	[DllImport("xlsx", EntryPoint="worksheet_cell_num")]
	public static extern byte worksheet_cell_num(IntPtr worksheet, string value, uint style);
	[DllImport("xlsx", EntryPoint="worksheet_cell_fmt")]
	public static extern byte worksheet_cell_fmt(IntPtr worksheet, uint value, uint style);
	[DllImport("xlsx", EntryPoint="workbook_cell_txt")]
	public static extern byte workbook_cell_txt(IntPtr workbook, IntPtr worksheet, string value);
	[DllImport("xlsx", EntryPoint="workbook_cell_fmt")]
	public static extern byte workbook_cell_fmt(IntPtr workbook, IntPtr worksheet, string value, uint style);
	[DllImport("xlsx", EntryPoint="worksheet_row")]
	public static extern byte worksheet_row(IntPtr worksheet);
	[DllImport("xlsx", EntryPoint="worksheet_finish")]
	public static extern byte worksheet_finish (IntPtr worksheet);
	}
}
