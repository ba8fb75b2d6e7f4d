using System;
using System.Globalization;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    /// <summary>
    /// default implementation of interface: messages are printed on console
    /// </summary>
    public class ConverterHandler : ConverterCallback
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public ConverterHandler()
        {
        }

        /// <summary>
        /// exceptions during parsing
        /// </summary>
        public void exception(Exceptions e)
        {
            // The numeric value of the enum is printed, not its name, so reordering the Exceptions
            // members changes this output.
            Console.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture)+ "exception: "+(int)e);
        }

        /// <summary>
        /// exceptions with info during parsing 
        /// </summary>
        public void exception(Exceptions e, String info)
        {
            // Only the info text is printed here; the exception code itself is dropped from the
            // output.
            Console.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture) + "exceptionInfo: " + info);
        }
        /// <summary>
        /// set the maximum for a progress bar
        /// </summary>
        public void setMaxProgress(int max)
        {
            // Unlike the exception lines, a colon follows the timestamp here and in all later
            // messages.
            Console.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture) + ": max:" + max);
        }

        /// <summary>
        /// signal progress
        /// </summary>
        public void done(int done)
        {
            // Written in three parts with no separator before the colon, so the line matches the
            // single-call format of the other messages.
            Console.Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            Console.Write(": done:");
            Console.WriteLine(done);
        }

        /// <summary>
        /// signal progress: URL of an image
        /// </summary>
        public void url(String urlstring)
        {
            Console.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture) + ": url:" + urlstring);
        }

        /// <summary>
        /// signal returning the status code of a subconversion
        /// </summary>
        public void status(int status)
        {
            // The status code is printed as a plain integer, with no mapping to ReturnCodes.
            Console.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture) + ": return: "+status);
        }

        /// <summary>
        /// warning message: OLE conversion problems
        /// </summary>
        public void warning(String warning)
        {
            // A null warning prints as an empty string rather than throwing.
            Console.Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            Console.Write(": warning: ");
            Console.WriteLine(warning);
        }

        /// <summary>
        /// signal progress: name of an image
        /// </summary>
        public void image(String image)
        {
            Console.Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            Console.Write(": image:");
            Console.WriteLine(image);
        }
    }
}
