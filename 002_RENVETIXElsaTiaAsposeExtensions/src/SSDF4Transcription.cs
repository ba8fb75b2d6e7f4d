/*
 * Collects a transcription as an ordered list of time code and text pairs, plus an optional media
 * file. addText stores a pair with a null time code to mark untimed text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class SSDF4Transcription
    {
        public string mediaFile;
        //TimeCode - Text - pairs, no timecode, when timecode == null
        protected List<Tuple<String, String>> timeCodes;
        public SSDF4Transcription()
        {
            init();
        }
        /// <summary>
        /// Calling it again discards mediaFile and every collected pair.
        /// </summary>
        protected void init()
        {
            mediaFile = null;
            timeCodes = new List<Tuple<String, String>>();
        }

        public void addTimeCode(String timeCode, String text)
        {
            timeCodes.Add(Tuple.Create(timeCode, text));
        }
        public void addText(String text)
        {
            addTimeCode(null, text);
        }
    }
}
