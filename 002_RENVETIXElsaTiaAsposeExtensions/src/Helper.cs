/*
 * Console and file diagnostics shared by the converters. Log writes a line to the console,
 * printFontDirs lists the folder font sources reported by FontSettings, and writeExceptionData
 * appends a formatted exception record to a log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Words.Fonts;
using System.Collections;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public static class Helper
    {

        public static void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        public static void  printFontDirs()
        {
            ArrayList dirs = new ArrayList(FontSettings.GetFontsSources());
            Console.WriteLine("I am looking for fonts at: ");
            // Only folder sources print a path; other font source types are skipped without
            // output.
            foreach(FontSourceBase element in dirs){
                if (element.Type == FontSourceType.FolderFontSource)
                {
                    FolderFontSource ffs = (FolderFontSource) element;
                    Console.WriteLine(ffs.FolderPath);
                }
            }
        }

        // formats and appends all information available from the passed exception
        public static void writeExceptionData(Exception e, string infile, string outdir, string logpath)
        {
            // only write the log if a path was passed
            if (logpath.Length > 1) {
                // Each record starts with a dashed separator so appended entries stay apart. The
                // timestamp uses the current culture's date format.
                System.Text.StringBuilder dummy = new System.Text.StringBuilder();
                dummy.Append("----------- exception occured ---------------\n");
                dummy.Append("Filename: " + infile + "\n");
                dummy.Append(System.DateTime.Now.ToString() + "\n");
                dummy.Append("type: " + (e.GetType()) + "\n");
                dummy.Append("saying:" + e.Message + "\n");
                dummy.Append("source:" + e.Source + "\n");
                dummy.Append("innerexception:[" + e.InnerException + "]\n" + "\n");
                dummy.Append("stacktrace:[" + e.StackTrace + "]\n");
                dummy.Append("throwing method:" + e.TargetSite + "\n");
                dummy.Append("data [" + e.Data + "]\n");
                // Keys and values are listed in two separate passes, so a key matches its value
                // only by position in the two lists.
                foreach (var key in e.Data.Keys)
                {
                    dummy.Append("data key of the Dictionary Item is:" + key.ToString() + "\n");
                }
                foreach (var Value in e.Data.Values)
                {
                    dummy.Append("data Value of the Dictionary Item is:" + Value.ToString() + "\n");
                }

                // Appends to a fixed file name inside logpath and creates the file if it is
                // missing, so records from every call accumulate in order.
                System.IO.File.AppendAllText(logpath + "/ElsaTiaRTFConverterException.log", dummy.ToString());
            }
        }

    }

}
