using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarsaNo.Tests
{
    /// <summary>Runs the program as its start does, behind the licence check that the test opens first.</summary>
    public static class Run
    {
        static Run() { Aspose.LicenseStandIn.OpenForTest(); }

        /// <summary>MainClass.Main with these arguments; returns what it printed.</summary>
        public static string Main(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>A new empty folder for one test.</summary>
        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "garsano-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The GUID folder that a run made under the temp folder.</summary>
        public static string WorkFolder(string temp) { return Directory.GetDirectories(temp).Single(); }
    
        /// <summary>A zip package of the named text parts, in order.</summary>
        public static string Zip(string path, params string[] namesAndContents)
        {
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                for (int i = 0; i < namesAndContents.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(namesAndContents[i]).Open(), new UTF8Encoding(false)))
                        writer.Write(namesAndContents[i + 1]);
            return path;
        }

        /// <summary>What a program prints, standard output and error.</summary>
        public static string Program(string fileName, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = System.Diagnostics.Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>The PDF's text as pdftotext reads it, pages parted by form feeds.</summary>
        public static string PdfText(string pdf) { return Program("pdftotext", "\"" + pdf + "\" -"); }
    }
}
