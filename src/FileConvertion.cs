/*
 * Converts a Word, Excel, PowerPoint, Visio or plain-text document (plain text goes through Word)
 * into the format of a virtual printer, XPS or MDI, by opening it with the MsWord, MSExcel,
 * MsPowerPoint or MsVisio wrapper and printing it to a file under the conversion folder. The file
 * keeps its path relative to the base folder. After printing, the class waits until the printer has
 * finished writing the file, then closes the document and quits the application it started.
 * ConvertOneFile matches AsyncEventHandler, so callers can run it with BeginInvoke and EndInvoke.
 */
using System;
using System.Collections;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CryptionTool
{
	/// <summary>
	/// tmpFile is "-1" when the file is not a conversion target, null when conversion failed,
	/// and otherwise the converted file.
	/// </summary>
	public delegate void AsyncEventHandler(string basePath, string conBasePath, string file, out string tmpFile);

	public class FileConvertion
	{
		// Values returned by GetFileType; they are also indexes into officeExtensions.
		private const int WORD = 0, EXCEL = 1, POWERPOINT = 2, VISIO = 3, PLAIN_TEXT = 4;
		private static readonly string[][] officeExtensions = {
			new string[] { ".doc", ".docx", ".docm", ".dot", ".dotx", ".dotm", ".rtf" },
			new string[] { ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx", ".xltm" },
			new string[] { ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".ppsm", ".pot", ".potx", ".potm" },
			new string[] { ".vsd", ".vsdx", ".vsdm", ".vdx" } };

		// Polling interval, and how long the output file may stay missing or unchanged before failing.
		private const int POLL_MS = 500;
		private const int IDLE_LIMIT_MS = 180000;

		private string printerName;
		private Hashtable allPrinters;		// printer name -> driver name
		private ArrayList plainTextType = new ArrayList();

		[DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool SetDefaultPrinter(string name);

		public FileConvertion(string printerName, Hashtable allPrinters)
		{
			this.printerName = printerName;
			this.allPrinters = allPrinters;
		}

		/// <summary>
		/// Extensions, lower case with the leading dot (".txt"), that are converted as plain text.
		/// </summary>
		public void SetPlainTextType(ArrayList plainTextType)
		{
			this.plainTextType = plainTextType == null ? new ArrayList() : plainTextType;
		}

		/// <summary>
		/// True when the printer is a known XPS or MDI virtual printer.
		/// </summary>
		public bool CheckPrinterExists()
		{
			return GetOutputExtension() != null;
		}

		/// <summary>
		/// WORD, EXCEL, POWERPOINT, VISIO or PLAIN_TEXT by the extension, or -1 when the file is not
		/// converted. Office owner files (~$name) are never converted.
		/// </summary>
		public int GetFileType(string file)
		{
			if (file == null || Path.GetFileName(file).StartsWith("~$"))
			{
				return -1;
			}
			string ext = Path.GetExtension(file).ToLower();
			for (int i = 0; i < officeExtensions.Length; i++)
			{
				if (Array.IndexOf(officeExtensions[i], ext) >= 0)
				{
					return i;
				}
			}
			return ext.Length > 0 && plainTextType.Contains(ext) ? PLAIN_TEXT : -1;
		}

		/// <summary>
		/// Converts file into conBasePath, at its path relative to basePath with the printer's
		/// extension (a.doc -> a.xps; a.doc.xps when a sibling already took a.xps).
		/// </summary>
		public void ConvertOneFile(string basePath, string conBasePath, string file, out string tmpFile)
		{
			tmpFile = "-1";
			int type = GetFileType(file);
			if (type < 0)
			{
				return;
			}
			tmpFile = null;
			try
			{
				string ext = GetOutputExtension();
				if (ext == null)
				{
					return;
				}
				string relative = !string.IsNullOrEmpty(basePath) && file.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
					? file.Substring(basePath.Length).TrimStart('\\', '/') : Path.GetFileName(file);
				string output = Path.Combine(conBasePath, Path.ChangeExtension(relative, ext));
				if (File.Exists(output))
				{
					output = Path.Combine(conBasePath, relative + ext);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(output));
				File.Delete(output);
				bool printed = PrintDocument(type, file, output);
				// Releases the wrappers' COM objects so the Office process can end.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				if (printed)
				{
					tmpFile = output;
				}
			}
			catch (Exception)
			{
				tmpFile = null;
			}
		}

		/// <summary>
		/// Output extension of the printer's driver, or null for an unknown printer.
		/// </summary>
		private string GetOutputExtension()
		{
			object driver = printerName == null || allPrinters == null ? null : allPrinters[printerName];
			if (Constants.XPS_PRINTER.Equals(driver))
			{
				return Constants.XPS_EXTENSION;
			}
			return Constants.MDI_PRINTER.Equals(driver) ? Constants.MDI_EXTENSION : null;
		}

		/// <summary>
		/// Opens file in the application for type, prints it to output and waits for the file; the
		/// document is closed and the application quit whatever happens.
		/// </summary>
		private bool PrintDocument(int type, string file, string output)
		{
			Action<string> open = null;
			Action print = null, close = null, quit = null;
			string defaultPrinter = null;
			bool done = false;
			try
			{
				if (type == EXCEL)
				{
					MSExcel excel = new MSExcel();
					open = excel.Open; close = excel.Close; quit = excel.Quit;
					print = () => excel.Print(output, printerName);
				}
				else if (type == POWERPOINT)
				{
					MsPowerPoint powerPoint = new MsPowerPoint();
					open = powerPoint.Open; close = powerPoint.Close; quit = powerPoint.Quit;
					print = () => powerPoint.Print(output, printerName);
				}
				else if (type == VISIO)
				{
					MsVisio visio = new MsVisio();
					open = visio.Open; close = visio.Close; quit = visio.Quit;
					// Any intConType but 0 prints to the file output.
					print = () => visio.Print(output, printerName, 1);
				}
				else
				{
					// MsWord.Print takes no printer: a Word started now prints to the Windows default
					// printer, so the default is switched for this call and restored afterwards.
					defaultPrinter = new PrinterSettings().PrinterName;
					if (!SetDefaultPrinter(printerName))
					{
						defaultPrinter = null;
						return false;
					}
					MsWord word = new MsWord();
					open = word.Open; close = word.Close; quit = word.Quit;
					print = () => word.Print(output);
				}
				open(file);
				try
				{
					print();
					done = WaitForOutput(output);
				}
				finally
				{
					close();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				try
				{
					if (quit != null)
					{
						quit();
					}
				}
				catch (Exception)
				{
				}
				if (defaultPrinter != null)
				{
					SetDefaultPrinter(defaultPrinter);
				}
			}
			return done;
		}

		/// <summary>
		/// True once output exists, is not empty, keeps its size between two polls and can be
		/// opened exclusively, i.e. the printer has finished and closed it. False when it stays
		/// missing or unchanged for IDLE_LIMIT_MS.
		/// </summary>
		private static bool WaitForOutput(string output)
		{
			long lastLength = -1;
			for (int idle = 0; idle < IDLE_LIMIT_MS; idle += POLL_MS)
			{
				Thread.Sleep(POLL_MS);
				FileInfo info = new FileInfo(output);
				long length = info.Exists ? info.Length : 0;
				if (length != lastLength)
				{
					lastLength = length;
					idle = 0;
					continue;
				}
				if (length == 0)
				{
					continue;
				}
				try
				{
					using (new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.None))
					{
						return true;
					}
				}
				catch (IOException)
				{
				}
			}
			return false;
		}
	}
}
