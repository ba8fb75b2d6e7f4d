using System;
using System.IO;
using Xunit;

namespace GarsaNo.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void EmptySourceGivesTheEmptyPage()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "empty.rtf");
            File.WriteAllText(source, "");
            string printed = Run.Main(source, temp);
            string page = File.ReadAllText(Directory.GetFiles(Run.WorkFolder(temp), "*.html")[0]);
            Assert.Contains("<p id=\"1\"><span id=\"2\"><br id=\"3\"/></span></p></body></html>", page);
            Assert.Contains("return: 0", printed);
        }
    }
}
