/*
 * Builds password-protected sources and runs them through the program's entry point via Run,
 * checking that the right password lets the text through and that a wrong or missing one prints
 * the PROTECTED code. Odf writes an ODF zip whose content.xml is encrypted and described by its
 * manifest. Agile wraps any package bytes in an OLE compound file holding an EncryptionInfo stream
 * and an EncryptedPackage stream. All symmetric encryption goes through the Aes helper. The survey
 * tests read their results back through SurveyTests.Import.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NPOI.POIFS.FileSystem;
using NPOI.XSSF.UserModel;
using RENVETIX.ElsaTia.AsposeExtensions;
using Xunit;

namespace GarsaNo.Tests
{
    /// <summary>Sources encrypted with a password, as LibreOffice (ODF) and Office (agile) do; nothing here writes them.</summary>
    public class EncryptionTests
    {
        /// <summary>
        /// Fills a new buffer from the cryptographic generator, so each run gets its own salts, IVs
        /// and keys.
        /// </summary>
        static byte[] Random(int count) { byte[] bytes = new byte[count]; RandomNumberGenerator.Create().GetBytes(bytes); return bytes; }

        static string B(byte[] data) { return Convert.ToBase64String(data); }

        /// <summary>
        /// Aes.Create defaults to CBC mode, and a 32-byte key selects AES-256. With the default
        /// zero padding, input already a multiple of 16 bytes gets no extra block. Agile relies on
        /// this for its 16-, 32- and 64-byte values, and its short last segment is filled out with
        /// zeros.
        /// </summary>
        static byte[] Aes(byte[] key, byte[] iv, byte[] data, PaddingMode padding = PaddingMode.Zeros)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            // The padding must be set before CreateEncryptor, because the encryptor takes the
            // algorithm's settings when it is created.
            aes.Padding = padding;
            return aes.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>An ODF package whose content.xml is deflated, then AES-256-CBC, the key by PBKDF2 over the password's SHA-256.</summary>
        static string Odf(string path, string xml, string password)
        {
            var deflated = new MemoryStream();
            // The fragment is wrapped in a root that declares the text and table prefixes, so
            // callers can pass bare text: or table: markup.
            byte[] content = Encoding.UTF8.GetBytes("<d xmlns:text='urn:oasis:names:tc:opendocument:xmlns:text:1.0' xmlns:table='urn:oasis:names:tc:opendocument:xmlns:table:1.0'>" + xml + "</d>"), salt = Random(16), iv = Random(16);
            // Disposing the DeflateStream flushes its last block; calling ToArray earlier would
            // give truncated data.
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress)) deflate.Write(content, 0, content.Length);
            // The key is PBKDF2 (Rfc2898DeriveBytes, HMAC-SHA1 by default) over the SHA-256 of the
            // UTF-8 password, with 1000 iterations and 32 bytes out. These must match what the
            // manifest declares.
            byte[] compressed = deflated.ToArray(), key = new Rfc2898DeriveBytes(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password)), salt, 1000).GetBytes(32);
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                // The manifest gives the uncompressed size and the IV, salt and iteration count
                // used above. Its checksum is the SHA-256 of the first 1024 compressed bytes,
                // taken before encryption. A reader that decrypts with a wrong key gets bytes that
                // hash differently, and so can tell that the password is wrong.
                using (var writer = new StreamWriter(zip.CreateEntry("META-INF/manifest.xml").Open()))
                    writer.Write("<m:manifest xmlns:m='urn:oasis:names:tc:opendocument:xmlns:manifest:1.0'><m:file-entry m:full-path='content.xml' m:size='" + content.Length
                        + "'><m:encryption-data m:checksum-type='urn:oasis:names:tc:opendocument:xmlns:manifest:1.0#sha256-1k' m:checksum='" + B(SHA256.Create().ComputeHash(compressed.Take(1024).ToArray()))
                        + "'><m:algorithm m:algorithm-name='http://www.w3.org/2001/04/xmlenc#aes256-cbc' m:initialisation-vector='" + B(iv) + "'/><m:start-key-generation m:start-key-generation-name='http://www.w3.org/2000/09/xmldsig#sha256' m:key-size='32'/>"
                        + "<m:key-derivation m:key-derivation-name='PBKDF2' m:key-size='32' m:iteration-count='1000' m:salt='" + B(salt) + "'/></m:encryption-data></m:file-entry></m:manifest>");
                // PKCS7 padding lets the reader strip the padding exactly.
                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
                using (var writer = new BinaryWriter(zip.CreateEntry("content.xml").Open())) writer.Write(Aes(key, iv, compressed, PaddingMode.PKCS7));
            }
            return path;
        }

        /// <summary>The package in a compound file with agile encryption (AES-256, SHA-512), as Office writes it.</summary>
        static string Agile(string path, byte[] package, string password)
        {
            Func<byte[], byte[], byte[]> hash = (x, y) => SHA512.Create().ComputeHash(x.Concat(y).ToArray());
            // h starts as the SHA-512 of the salt followed by the UTF-16LE password. The data key,
            // the verifier and the HMAC key are random for each file.
            byte[] salt = Random(16), keySalt = Random(16), key = Random(32), verifier = Random(16), hmacKey = Random(64), h = hash(salt, Encoding.Unicode.GetBytes(password));
            // Runs 1000 rounds, each hashing the counter's four bytes ahead of the previous hash.
            // The count has to equal spinCount in the XML.
            for (int i = 0; i < 1000; i++) h = hash(BitConverter.GetBytes(i), h);
            // Each value the password protects gets its own key: the first 32 bytes of SHA-512(h +
            // an 8-byte block constant). It is encrypted with the password salt as IV and written
            // out as base64.
            Func<ulong, byte[], string> wrap = (block, value) => B(Aes(hash(h, BitConverter.GetBytes(block)).Take(32).ToArray(), salt, value));
            // IVs for values encrypted under the data key are the first 16 bytes of
            // SHA-512(keySalt + block bytes).
            Func<byte[], byte[]> iv = block => hash(keySalt, block).Take(16).ToArray();
            var data = new MemoryStream();
            // The stream begins with the plain package length as 8 bytes, so a reader can cut off
            // the zero padding of the last segment.
            data.Write(BitConverter.GetBytes((long)package.Length), 0, 8);
            // The package is split into 4096-byte segments, and segment i gets an IV derived from
            // its index. For example, 5000 bytes give segment 0 of 4096 bytes and segment 1 of 904
            // bytes, which padding brings to 912.
            for (int i = 0; i * 4096 < package.Length; i++)
                new BinaryWriter(data).Write(Aes(key, iv(BitConverter.GetBytes(i)), package.Skip(i * 4096).Take(4096).ToArray()));
            // This shared attribute list ends inside an open saltValue quote, so each use appends
            // its own salt and the closing quote.
            string a = "saltSize='16' blockSize='16' keyBits='256' hashSize='64' cipherAlgorithm='AES' cipherChaining='ChainingModeCBC' hashAlgorithm='SHA512' saltValue='";
            var ole = new POIFSFileSystem();
            // EncryptionInfo is eight header bytes followed by the XML. dataIntegrity holds the
            // HMAC key and the HMAC-SHA512 of the whole EncryptedPackage stream, length prefix
            // included, both encrypted under the data key. The key encryptor holds the verifier,
            // the verifier's SHA-512 and the data key, each wrapped with a password-derived key.
            // Decrypting the verifier pair and comparing them is how a reader checks the password.
            ole.CreateDocument(new MemoryStream(new byte[] { 4, 0, 4, 0, 0x40, 0, 0, 0 }.Concat(Encoding.UTF8.GetBytes("<encryption xmlns='http://schemas.microsoft.com/office/2006/encryption' xmlns:p='http://schemas.microsoft.com/office/2006/keyEncryptor/password'><keyData "
                + a + B(keySalt) + "'/><dataIntegrity encryptedHmacKey='" + B(Aes(key, iv(BitConverter.GetBytes(0xF6E1B90C01ADB25F)), hmacKey)) + "' encryptedHmacValue='" + B(Aes(key, iv(BitConverter.GetBytes(0x33842CB2027F67A0)), new HMACSHA512(hmacKey).ComputeHash(data.ToArray())))
                + "'/><keyEncryptors><keyEncryptor uri='http://schemas.microsoft.com/office/2006/keyEncryptor/password'><p:encryptedKey spinCount='1000' " + a + B(salt) + "' encryptedVerifierHashInput='" + wrap(0x799E4B3B76D2A7FE, verifier)
                + "' encryptedVerifierHashValue='" + wrap(0x4E3461306D0FAAD7, hash(verifier, new byte[0])) + "' encryptedKeyValue='" + wrap(0xD6D0ACABE70B6E14, key) + "'/></keyEncryptor></keyEncryptors></encryption>")).ToArray()), "EncryptionInfo");
            ole.CreateDocument(new MemoryStream(data.ToArray()), "EncryptedPackage");
            using (var file = File.Create(path)) ole.WriteFileSystem(file);
            return path;
        }

        [Fact]
        public void EncryptedOdtOpensWithItsPasswordOnly()
        {
            // The source lives in a folder apart from temp, so temp holds only the run's GUID
            // folder and Run.WorkFolder's Single succeeds.
            string temp = Run.Folder(), source = Odf(Path.Combine(Run.Folder(), "minutes.odt"), "<text:p>Secret minutes</text:p>", "secret");
            Run.Main(source, temp, "password='secret'");
            Assert.Contains(">Secret minutes</span></p>", ConversionTests.Page(temp));

            // temp is reassigned inside the argument list, so the wrong-password run gets a fresh
            // folder, which the next line inspects for HTML.
            Assert.Contains("exception: " + (int)Exceptions.PROTECTED, Run.Main(source, temp = Run.Folder(), "password='wrong'"));
            Assert.Empty(Directory.GetFiles(Run.WorkFolder(temp), "*.html"));
        }

        [Fact]
        public void EncryptedDocxOpensWithItsPassword()
        {
            // A plain docx is zipped first, and its bytes are then wrapped by Agile into a
            // separate letter.docx.
            string temp = Run.Folder(), docx = Run.Zip(Path.Combine(temp, "plain.docx"), "word/document.xml", "<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:body><w:p><w:r><w:t>Hidden letter</w:t></w:r></w:p></w:body></w:document>");
            Run.Main(Agile(Path.Combine(Run.Folder(), "letter.docx"), File.ReadAllBytes(docx), "secret"), temp = Run.Folder(), "password='secret'");
            Assert.Contains(">Hidden letter</span></p>", ConversionTests.Page(temp));
        }

        [Fact]
        public void EncryptedXlsxSurveyNeedsItsPassword()
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("answers");
            string[] cells = { "!name", "answer", "Eve", "hidden words" };
            // Index i maps to row i/2 and column i%2, so i=3 puts "hidden words" at row 1, column
            // 1. GetRow returns null for a row not yet made, so ?? creates it.
            for (int i = 0; i < 4; i++) (sheet.GetRow(i / 2) ?? sheet.CreateRow(i / 2)).CreateCell(i % 2).SetCellValue(cells[i]);
            var xlsx = new MemoryStream();
            book.Write(xlsx);
            string source = Agile(Path.Combine(Run.Folder(), "survey.xlsx"), xlsx.ToArray(), "secret"), work;
            XElement[] documents;
            // Without the password option the import must print PROTECTED. The import with the
            // password then yields the single respondent.
            Assert.Contains("exception: " + (int)Exceptions.PROTECTED, SurveyTests.Import(source, out work, out documents, "survey"));
            SurveyTests.Import(source, out work, out documents, "survey", "password='secret'");
            Assert.Equal("Eve", (string)documents.Single().Attribute("name"));
            Assert.Equal(new[] { "hidden words" }, SurveyTests.Names(documents[0], "quotations"));
        }

        [Fact]
        public void EncryptedOdsSurveyOpensWithItsPassword()
        {
            // Each "a|b" string becomes a table row of text cells. The first row is the
            // "!name|answer" header.
            string rows = string.Concat(new[] { "!name|answer", "Eve|hidden words", "Bob|sealed words" }.Select(row => "<table:table-row>"
                + string.Concat(row.Split('|').Select(cell => "<table:table-cell><text:p>" + cell + "</text:p></table:table-cell>")) + "</table:table-row>")), work;
            XElement[] documents;
            SurveyTests.Import(Odf(Path.Combine(Run.Folder(), "survey.ods"), "<table:table table:name='answers'>" + rows + "</table:table>", "secret"), out work, out documents, "survey", "password='secret'");
            // Sorting by name keeps the assertion independent of the order in which the import
            // returns documents.
            Assert.Equal(new[] { "Bob", "Eve" }, documents.Select(d => (string)d.Attribute("name")).OrderBy(n => n));
            Assert.Equal(new[] { "sealed words" }, SurveyTests.Names(documents.Single(d => (string)d.Attribute("name") == "Bob"), "quotations"));
        }
    }
}
