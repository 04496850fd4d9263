/*
 * Drives Visio through late-bound COM calls made by reflection. The constructor starts the
 * application, Open hides it and loads a document into the public oVs field, Print sends every
 * page either to a printer or to a file, and Close and Quit end the document and the application.
 * Open must run before Print or Close, since both read oVs.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace CryptionTool
{
    internal class MsVisio
    {
        Type visioType;
        object visioApplication;
        /// <summary>
        /// Close leaves this field set to the closed document and Quit leaves the application
        /// reference set, unlike the PowerPoint wrapper.
        /// </summary>
        public object oVs;

        public MsVisio()
        {
            visioType = Type.GetTypeFromProgID("Visio.Application");
            visioApplication = Activator.CreateInstance(visioType);
        }

        public void Open(string strFileName)
        {
            object FileName = strFileName;
            object Untitled = Missing.Value;

            object[] Parameters = new Object[1];
            // Visible is set false before the document opens, so the application stays hidden.
            visioApplication.GetType().InvokeMember("Visible",
                             BindingFlags.SetProperty,
                             null,
                             visioApplication,
                             new Object[] { false }, CultureInfo.InvariantCulture);
            object oDocs = visioApplication.GetType().InvokeMember("Documents",
                           BindingFlags.GetProperty,
                           null,
                           visioApplication,
                           null, CultureInfo.InvariantCulture);
            Parameters = new Object[1];
            Parameters[0] = FileName;
            oVs = oDocs.GetType().InvokeMember("Open",
                                  BindingFlags.InvokeMethod,
                                  null,
                                  oDocs, Parameters, CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            oVs.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, oVs, null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only intConType 0 leaves the sixth PrintOut argument false; any other value, e.g. 1 or
        /// -1, sets it true so output goes to outputName. Either way the range runs from page 1 to
        /// the page count, one copy.
        /// </summary>
        public void Print(string outputName, string printer, Int32 intConType)
        {
            object oPages = oVs.GetType().InvokeMember("Pages", BindingFlags.GetProperty, null, oVs, null, CultureInfo.InvariantCulture);
            object nPageCount = oPages.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, oPages, null, CultureInfo.InvariantCulture);
            //PrintOut(ByRow,From,To,PreviewOnly,Printer,PrintToFile,PrintOutFileName,Copies,Collate,PrintBackgrounds)
            
            if(intConType == 0)
            {
            // for Ms Visio Online
            oVs.GetType().InvokeMember("PrintOut", BindingFlags.InvokeMethod, null, oVs,
                new object[] { 1, 1, nPageCount, false, printer, false, outputName, 1, false, false }, CultureInfo.InvariantCulture);
            }
            else
            {
            // for Ms Visio Offline
            oVs.GetType().InvokeMember("PrintOut", BindingFlags.InvokeMethod, null, oVs,
                new object[] { 1, 1, nPageCount, false, printer, true, outputName, 1, false, false }, CultureInfo.InvariantCulture);
            }

        }

        public void Quit()
        {
            visioApplication.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, visioApplication, null, CultureInfo.InvariantCulture);
        }
    }
}
