using System;
using System.IO;
using System.Linq;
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
    }
}
