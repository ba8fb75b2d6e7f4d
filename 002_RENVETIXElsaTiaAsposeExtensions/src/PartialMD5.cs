using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

using RENVETIX.ElsaTia.AsposeExtensions;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    /// <summary>
    /// MD5 hash for large files using partial file contents.
    /// </summary>
    /// <see cref="http://stackoverflow.com/questions/1496182"/>
    /// <see cref="http://support.microsoft.com/kb/303974"/>
    public class PartialMD5 : IDisposable
    {
        #region Properties and Constructors

        private MD5 md5;

        private int PartSize;

        private PartialMD5(int partSize)
        {
            this.md5 = MD5.Create();
            this.PartSize = partSize; //1048576 1M
        }

        private PartialMD5() : this(1048576) { }

        /// <summary>
        /// Inputs shorter than this are hashed whole; in integer math with the default 1048576-byte
        /// part, 23 * 1048576 / 10 = 2411724 bytes.
        /// </summary>
        private int SinglePassLimit
        {
            get { return (23 * PartSize / 10); } // 2.3 * PartSize
        }

        public void Dispose()
        {
            this.md5.Dispose();
        }

        #endregion

        /// <summary>
        /// Create an md5 checksum for the provided file.
        /// </summary>
        /// <param name="fi">FileInfo for file to process.</param>
        /// <returns></returns>
        public static byte[] ComputeHash(FileInfo fi)
        {
            byte[] result = null;
            using (Stream inputStream = fi.OpenRead())
            using (PartialMD5 pmd5 = new PartialMD5())
                result = pmd5.MyComputeHash(inputStream);

            return result;
        }

        /// <summary>
        /// Calls ComputeHash(FileInfo)
        /// </summary>
        /// <param name="filePathAndName"></param>
        /// <returns></returns>
        public static byte[] ComputeHash(string filePathAndName)
        {
            return ComputeHash(new FileInfo(filePathAndName));
        }

        public static byte[] ComputeHash(byte[] bytes)
        {
            byte[] result = null;
            using (PartialMD5 pmd5 = new PartialMD5())
                result = pmd5.MyComputeHash(bytes);

            return result;
        }

        #region MyComputeHash

        private byte[] MyComputeHash(Stream inputStream)
        {
            long len = inputStream.Length;

            //check to see if we shoudl calculate the entire file...
            if (len < SinglePassLimit)
                return this.md5.ComputeHash(inputStream);

            // there is no point optimising this as a Parallel.Invoke as one is dependant on the other
            this.md5.Initialize();
            // Past the limit only the first and last PartSize bytes are hashed, so edits in
            // between leave the result unchanged and it differs from a plain MD5 of the file.
            AddPart(inputStream, 0, PartSize, false);
            // Since len is at least 2.3 parts, the tail starts after the head ends and the two
            // never overlap.
            AddPart(inputStream, (len - PartSize), len, true);
            // Hash is readable only because the second AddPart call, with final true, ends in
            // TransformFinalBlock.
            return md5.Hash;
        }

        private void AddPart(Stream inputStream, long start, long end, bool final)
        {
            // The stream must be seekable, since each part starts by setting Position.
            inputStream.Position = start;

            bool loop = true;
            byte[] data = new byte[1024 * 128];
            long size = end - start;

            int read, count;
            bool quit = false;
            do
            {
                // this fixes a small bug when the full file length is not a multiple of 1024 * 128
                count = (size < data.Count()) ? (int)size : data.Count();
                read = inputStream.Read(data, 0, count);
                size -= read;
                quit = (size == 0);

                // if we have not read anything then quit
                if (read > 0)
                {
                    // check to see if this is the last block to read
                    if (quit && final)
                        md5.TransformFinalBlock(data, 0, read); // its the last one!
                    else
                        md5.TransformBlock(data, 0, read, null, 0);
                }

                loop = (read > 0 && !quit);
            } while (loop);
        }

        #endregion

        private byte[] MyComputeHash(byte[] bytes)
        {
            // check to see if we should calculate the entire file...
            if (bytes.Count() < SinglePassLimit)
                return this.md5.ComputeHash(bytes);

            // there is no point optimising this as a Parallel.Invoke as one is dependant on the other
            this.md5.Initialize();
            // Same head and tail as the stream path, so equal content gives the same hash from
            // bytes or from a file.
            md5.TransformBlock(bytes, 0, PartSize, null, 0);
            md5.TransformFinalBlock(bytes, bytes.Count() - PartSize, PartSize);

            return md5.Hash;
        }
        
    }
}
