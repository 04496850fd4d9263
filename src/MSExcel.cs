/*
 * Drives an installed Excel through late-bound COM calls, so no interop assembly is needed. The
 * constructor starts Excel. Open must run before Print or Close, since both use the workbook it
 * stores, and Quit ends the Excel process.
 */
namespace CryptionTool
{
    using System;
    using System.Reflection;

    public class MSExcel
    {
        private object ExcelApplication;
        /// <summary>
        /// GetTypeFromProgID returns null when Excel is not registered, and the constructor's
        /// CreateInstance then throws.
        /// </summary>
        private System.Type ExcelType = System.Type.GetTypeFromProgID("Excel.Application");
        private object oBook = null;
        private object oDocs = null;

        public MSExcel()
        {
            this.ExcelApplication = Activator.CreateInstance(this.ExcelType);
        }

        public void Close()
        {
            this.oBook.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, this.oBook, null);
            this.oDocs.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, this.oDocs, null);
        }

        public void Open(string strFileName)
        {
            object fileName = strFileName;
            object readOnly = true;
            object missing = System.Reflection.Missing.Value;
            object[] args = new object[1];
            this.oDocs = this.ExcelApplication.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, this.ExcelApplication, null, System.Globalization.CultureInfo.InvariantCulture);
            // The arguments map by position to Workbooks.Open: file name, UpdateLinks left as
            // Missing, and ReadOnly set to true.
            args = new object[] { fileName, missing, readOnly };
            this.oBook = this.oDocs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, this.oDocs, args);
        }

        public void Print(string outputName, string printer)
        {
            // PrintOut arguments are positional: Preview is false, ActivePrinter is printer,
            // PrintToFile is true and PrToFileName is outputName, so the output goes to that file.
            this.oBook.GetType().InvokeMember("PrintOut", BindingFlags.InvokeMethod, null, this.oBook, new object[] { Type.Missing, Type.Missing, Type.Missing, false, printer, true, Type.Missing, outputName });
        }

        public void Quit()
        {
            this.ExcelApplication.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, this.ExcelApplication, null);
        }
    }
}
