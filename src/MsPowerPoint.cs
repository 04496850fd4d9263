/*
 * Drives PowerPoint through late-bound COM calls made by reflection, so no interop assembly is
 * referenced. The constructor starts the application, Open loads a file read-only into the held
 * presentation, Print and Close then use it, and Quit ends the application. Calls must come in
 * that order: Close clears the presentation and Quit clears the application reference, so any
 * later call on either throws.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace CryptionTool
{
    internal class MsPowerPoint
    {
        Type ppType;
        object ppApplication;
        object oPre;

        public MsPowerPoint()
        {
            ppType = Type.GetTypeFromProgID("PowerPoint.Application");
            // GetTypeFromProgID returns null when PowerPoint isn't registered, and CreateInstance
            // then throws.
            ppApplication = Activator.CreateInstance(ppType);
        }
  
        public void Open(string strFileName)
        {
            object FileName = strFileName;
            object ReadOnly = true;
            object Untitled = Missing.Value;

            object[] Parameters = new Object[1];
            object oPres = ppApplication.GetType().InvokeMember("Presentations",
                           BindingFlags.GetProperty,
                           null,
                           ppApplication,
                           null, CultureInfo.InvariantCulture);

            // Open arguments are file name, read-only true, untitled false and with-window false,
            // so the presentation opens without a window.
            Parameters = new Object[4];
            Parameters[0] = FileName;
            Parameters[1] = ReadOnly;
            Parameters[2] = false;
            Parameters[3] = false;

            oPre = oPres.GetType().InvokeMember("Open",
                                  BindingFlags.InvokeMethod,
                                  null,
                                  oPres, Parameters, CultureInfo.InvariantCulture);

        }
        public void Close()
        {
            oPre.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, oPre, null, CultureInfo.InvariantCulture);
            oPre = null;
        }

        public void Print(string outputName, string printer)
        {
            object oPrintOpts = oPre.GetType().InvokeMember("PrintOptions", BindingFlags.GetProperty, null, oPre, null, CultureInfo.InvariantCulture);
            oPrintOpts.GetType().InvokeMember("ActivePrinter", BindingFlags.SetProperty, null, oPrintOpts, new object[] { printer }, CultureInfo.InvariantCulture);

            object oSlides = oPre.GetType().InvokeMember("Slides", BindingFlags.GetProperty, null, oPre, null, CultureInfo.InvariantCulture);
            // The count is the last slide of the range, so a 12-slide file prints slides 1 to 12,
            // once and uncollated, to outputName.
            object nSlideCount = oSlides.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, oSlides, null, CultureInfo.InvariantCulture);

            //PrintOut(From,To,PrintOutFileName,...)
            oPre.GetType().InvokeMember("PrintOut", BindingFlags.InvokeMethod, null, oPre,
                new object[] { 1, nSlideCount, outputName, 1, false }, CultureInfo.InvariantCulture);
        }

        public void Quit()
        {
            ppApplication.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, ppApplication, null, CultureInfo.InvariantCulture);
            ppApplication = null;
        }


    }
}
