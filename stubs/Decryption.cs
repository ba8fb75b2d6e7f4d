// Part of the Aspose stand-ins: opens password-encrypted packages for the Words and Cells stand-ins with .NET's
// own cryptography. An ODF package (ODT, ODS) as LibreOffice encrypts it (ODF 1.2 part 3: each encrypted part
// raw-deflated, then AES-256-CBC, the key by PBKDF2 over the SHA-256 of the password) becomes a plain zip; an OOXML
// package in a compound file, as Office 2013 and later encrypt it (MS-OFFCRYPTO agile encryption, AES-256 with
// SHA-512), becomes the zip it holds.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Aspose.Words;
using NPOI.POIFS.FileSystem;

namespace Aspose
{
    static class Decryption
    {
        static readonly XNamespace M = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", P = "http://schemas.microsoft.com/office/2006/keyEncryptor/password";

        /// <summary>The data decrypted where it is an encrypted package, else as it is; IncorrectPasswordException
        /// without the right password.</summary>
        internal static byte[] Open(byte[] data, string password)
        {
            if (data.Length > 8 && BitConverter.ToUInt64(data, 0) == 0xE11AB1A1E011CFD0)
            {
                POIFSFileSystem ole;
                try { ole = new POIFSFileSystem(new MemoryStream(data)); }
                catch (IOException) { return data; } // not a compound file: left to the reader
                Func<string, byte[]> stream = name => NPOI.Util.IOUtils.ToByteArray(ole.CreateDocumentInputStream(name));
                return ole.Root.HasEntry("EncryptionInfo") ? Agile(stream("EncryptionInfo"), stream("EncryptedPackage"), password) : data;
            }
            if (data.Length < 4 || BitConverter.ToInt32(data, 0) != 0x04034B50)
                return data;
            using (var zip = new ZipArchive(new MemoryStream(data)))
            {
                XDocument manifest = WordsReader.Part(zip, "META-INF/manifest.xml");
                if (manifest == null || !manifest.Descendants(M + "encryption-data").Any())
                    return data;
                byte[] start = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Need(password))), plain;
                var result = new MemoryStream();
                using (var target = new ZipArchive(result, ZipArchiveMode.Create))
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (Stream part = entry.Open()) plain = NPOI.Util.IOUtils.ToByteArray(part);
                        XElement e = manifest.Descendants(M + "file-entry")
                            .FirstOrDefault(f => (string)f.Attribute(M + "full-path") == entry.FullName)?.Element(M + "encryption-data");
                        if (e != null)
                        {
                            XElement k = e.Element(M + "key-derivation");
                            plain = Aes(new Rfc2898DeriveBytes(start, Base64(k, M + "salt"), (int)k.Attribute(M + "iteration-count")).GetBytes(32),
                                Base64(e.Element(M + "algorithm"), M + "initialisation-vector"), plain, 0, plain.Length);
                            // W3C padding: the last byte counts the padding bytes. The checksum is over the first 1024 bytes of the deflated part.
                            plain = plain.Take(plain.Length - plain.Last()).ToArray();
                            Check(SHA256.Create().ComputeHash(plain.Take(1024).ToArray()).SequenceEqual(Base64(e, M + "checksum")));
                            using (var inflate = new DeflateStream(new MemoryStream(plain), CompressionMode.Decompress)) plain = NPOI.Util.IOUtils.ToByteArray(inflate);
                        }
                        using (Stream part = target.CreateEntry(entry.FullName).Open()) part.Write(plain, 0, plain.Length);
                    }
                return result.ToArray();
            }
        }

        /// <summary>EncryptionInfo: version 4.4, flags, then the XML. The password's key unwraps the package key, and the
        /// verifier tells a wrong password; the package, after its 8-byte size, is decrypted in segments of 4096 bytes.</summary>
        static byte[] Agile(byte[] info, byte[] package, string password)
        {
            XElement root = XDocument.Load(new MemoryStream(info, 8, info.Length - 8)).Root, k = root.Descendants(P + "encryptedKey").Single();
            SHA512 sha = SHA512.Create();
            byte[] salt = Base64(k, "saltValue"), hash = sha.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(Need(password))).ToArray());
            for (int i = 0; i < (int)k.Attribute("spinCount"); i++)
                hash = sha.ComputeHash(BitConverter.GetBytes(i).Concat(hash).ToArray());
            // Each value has its own key, told apart by its block key (MS-OFFCRYPTO 2.3.4.11), here as a little-endian number.
            Func<string, ulong, byte[]> unwrap = (name, block) =>
            {
                byte[] value = Base64(k, name);
                return Aes(sha.ComputeHash(hash.Concat(BitConverter.GetBytes(block)).ToArray()).Take(32).ToArray(), salt, value, 0, value.Length);
            };
            byte[] verifier = unwrap("encryptedVerifierHashInput", 0x799E4B3B76D2A7FE).Take(salt.Length).ToArray();
            byte[] key = unwrap("encryptedKeyValue", 0xD6D0ACABE70B6E14).Take(32).ToArray();
            Check(sha.ComputeHash(verifier).SequenceEqual(unwrap("encryptedVerifierHashValue", 0x4E3461306D0FAAD7).Take(64)));
            byte[] keySalt = Base64(root.Element(root.Name.Namespace + "keyData"), "saltValue");
            var result = new MemoryStream();
            for (int i = 0, offset = 8; offset < package.Length; i++, offset += 4096)
            {
                byte[] iv = sha.ComputeHash(keySalt.Concat(BitConverter.GetBytes(i)).ToArray()).Take(16).ToArray();
                byte[] segment = Aes(key, iv, package, offset, Math.Min(4096, package.Length - offset) & ~15);
                result.Write(segment, 0, segment.Length);
            }
            result.SetLength(BitConverter.ToInt64(package, 0));
            return result.ToArray();
        }

        static string Need(string password)
        {
            if (password == null)
                throw new IncorrectPasswordException("The document is encrypted: it needs its password.");
            return password;
        }

        static void Check(bool right)
        {
            if (!right)
                throw new IncorrectPasswordException("The password is incorrect.");
        }

        static byte[] Base64(XElement element, XName name) { return Convert.FromBase64String((string)element.Attribute(name)); }

        static byte[] Aes(byte[] key, byte[] iv, byte[] data, int offset, int count)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Padding = PaddingMode.None;
                return aes.CreateDecryptor(key, iv).TransformFinalBlock(data, offset, count);
            }
        }
    }
}
