/*
 * Exercises library pieces directly, not through Main: TorroVel's HTML page and the text positions
 * it returns, PartialMD5, the macOS AppDelegate's menu, and Helper.printFontDirs. The licence
 * check is tested in a separate mono process. The local User and Tweet classes are Tweetinvi
 * doubles that carry the values the page writes. Where code prints, Console.Out is redirected and
 * then restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using AppKit;
using RENVETIX.ElsaTia.AsposeExtensions;
using Tweetinvi.Core.Interfaces;
using Tweetinvi.Core.Interfaces.Models;
using Xunit;

namespace GarsaNo.Tests
{
    /// <summary>The library's own pieces, the macOS delegate and the licence check.</summary>
    public class LibraryTests
    {
        class User : IUser { public string Name { get; set; } public string ScreenName { get; set; } }
        class Tweet : ITweet { public DateTime CreatedAt { get; set; } public IUser CreatedBy { get; set; } public string Text { get; set; } }

        /// <summary>
        /// Position arithmetic: "a&lt;b 😀" is 6 UTF-16 units (the emoji is a surrogate pair), but
        /// its natural length is 5, counting the emoji once. The second post starts at 6 with
        /// length 2, and its natural index 5 follows the first post's natural length. The third
        /// post starts at 6+2=8.
        /// </summary>
        [Fact]
        public void TorroVelNumbersPostsAndCountsTheirText()
        {
            TorroVel page = new TorroVel();
            RENVETIXTextPosition first = page.appendTweet("a<b \U0001F600");
            RENVETIXTextPosition second = page.appendTweet(new Tweet { CreatedAt = new DateTime(2020, 1, 2, 3, 4, 0), CreatedBy = new User { Name = "Ann & Co", ScreenName = "ann" }, Text = "hi" });
            RENVETIXTextPosition third = page.appendTweet(new Tweet { CreatedAt = new DateTime(2020, 1, 2), Text = "yo" });
            string file = Path.Combine(Run.Folder(), "posts.html");
            page.storeDocument(file);

            Assert.Equal(new[] { 0, 6, 6, 5 }, new[] { first.startPosition, first.length, first.endPosition, first.naturalTextLenght });
            Assert.Equal(new[] { 6, 2, 5, 8 }, new[] { second.startPosition, second.length, second.naturalTextIndex, third.startPosition });
            string html = File.ReadAllText(file);
            // The ids are collected in document order and must run 0 to 15, so every numbered
            // element gets the next id with no gap or repeat.
            List<int> ids = System.Text.RegularExpressions.Regex.Matches(html, "id=\"(\\d+)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.Equal(Enumerable.Range(0, 16), ids);
            // The '<' is escaped, and the emoji is written as one decimal numeric entity, not as
            // two surrogate halves.
            Assert.Contains("<span id=\"2\">a&lt;b &#128512;</span>", html);
            Assert.Contains("<span class=\"name\" id=\"6\">Ann &amp; Co</span><span class=\"screenName\" id=\"7\">@ann</span>", html);
            // The third post has no CreatedBy, so the page must not write a name span for it.
            Assert.DoesNotContain("name\" id=\"13", html);
        }

        [Fact]
        public void PartialMD5HashesSmallInputWholeAndLargeInputByHeadAndTail()
        {
            // At 1000 bytes the input is hashed whole, so the result must equal a plain MD5.
            byte[] small = new byte[1000];
            small[500] = 1;
            Assert.Equal(MD5.Create().ComputeHash(small), PartialMD5.ComputeHash(small));

            byte[] large = new byte[2411724];
            large[0] = 1;
            large[large.Length - 1] = 2;
            byte[] hash = PartialMD5.ComputeHash(large);
            // Byte 1200000 lies past the first 1048576 bytes and before the tail, which starts at
            // 2411724-1048576=1363148. Changing it must leave the hash unchanged.
            large[1200000] = 3;
            Assert.Equal(hash, PartialMD5.ComputeHash(large));
            Assert.NotEqual(MD5.Create().ComputeHash(large), hash);
            // The hash must equal the MD5 of the first MiB joined to the last MiB. The file
            // overload must agree with this.
            byte[] headAndTail = large.Take(1048576).Concat(large.Skip(large.Length - 1048576)).ToArray();
            Assert.Equal(MD5.Create().ComputeHash(headAndTail), hash);

            string file = Path.Combine(Run.Folder(), "large.bin");
            File.WriteAllBytes(file, large);
            Assert.Equal(hash, PartialMD5.ComputeHash(file));
        }

        [Fact]
        public void QuitItemTerminatesTheApplication()
        {
            new AppDelegate().DidFinishLaunching(new Foundation.NSNotification());
            NSMenu appMenu = NSApplication.SharedApplication.MainMenu.Items[0].Submenu;
            NSMenuItem quit = appMenu.Items.Single();
            object terminatedBy = null;
            // The handler is attached before the Quit item is performed, so the sender is
            // recorded.
            NSApplication.SharedApplication.WillTerminate += (sender, e) => terminatedBy = sender;

            appMenu.PerformActionForItem(0);

            Assert.Equal("Quit " + Foundation.NSProcessInfo.ProcessInfo.ProcessName, quit.Title);
            Assert.Equal("q", quit.KeyEquivalent);
            Assert.Same(NSApplication.SharedApplication.MainMenu, terminatedBy);
        }

        [Fact]
        public void FontDirsArePrinted()
        {
            // Passing false as the second argument sets a single, non-recursive fonts folder,
            // which is the only directory expected in the output.
            Aspose.Words.Fonts.FontSettings.SetFontsFolder("/usr/share/fonts/", false);
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { Helper.printFontDirs(); }
            finally { Console.SetOut(console); }
            Assert.Equal("I am looking for fonts at: \n/usr/share/fonts/\n", output.ToString());
        }

        [Fact]
        public void WithoutALicenceTheProgramStopsAtTheActivation()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "a.txt");
            File.WriteAllText(source, "text");
            // The exe runs as its own mono process, outside the test process, where Run has
            // already opened the licence check.
            string printed = Run.Program("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarsaNo.exe") + "\" \"" + source + "\" \"" + temp + "\"");
            Assert.Contains("Cannot find license 'Aspose.Total.lic'", printed);
            // WorkFolder's Single requires that the run made its GUID folder. That folder must
            // hold no files.
            Assert.Empty(Directory.GetFiles(Run.WorkFolder(temp)));
        }
    }
}
