/*
 * Builds an HTML page from tweets and records where each tweet's text falls in the running plain
 * text of all tweets. Each appendTweet overload adds encoded markup to the shared StringBuilder,
 * tags elements with fresh ids from getId, and returns a RENVETIXTextPosition built from two
 * counters. Those counters grow only by the tweet text, never by markup, dates or names.
 * storeDocument wraps the markup built so far in a fixed head and footer and writes it, leaving
 * the builder intact.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using Tweetinvi.Core.Interfaces;
using Tweetinvi.Core.Interfaces.Models;
using System.Globalization;
using System.Net;


namespace RENVETIX.ElsaTia.AsposeExtensions
{
    /// <summary>
    /// Offsets of one tweet's text within the joined tweet texts, counted both in UTF-16 chars and
    /// in text elements.
    /// </summary>
    public struct RENVETIXTextPosition
    {
        public int startPosition;
        public int endPosition;
        public int length;
        public int naturalTextIndex;
        public int naturalTextLenght;

        public RENVETIXTextPosition(int start, int len, int natStart, int natLength)
        {
            startPosition = start;
            length = len;
            // The end is exclusive: start 10 and length 5 give 15.
            endPosition = start + len;
            naturalTextIndex = natStart;
            naturalTextLenght = natLength;
        }
    }


    public class TorroVel
    {
        private StringBuilder document;
        private int currentAHTMLId;
        private int currentInsertPosition;
        private int naturalTextIndex;

       

        public TorroVel()
        {
            document = new StringBuilder();
            // Ids start at 1 because the body tag written by storeDocument already carries id 0.
            currentAHTMLId = 1;
            currentInsertPosition = 0;
            naturalTextIndex = 0;
        }



        public RENVETIXTextPosition appendTweet(string tweet)
        {
            
            document.Append("<p " + getId() + "><span " + getId() +">");
            document.Append(WebUtility.HtmlEncode(tweet));
            document.Append("</span></p><br " + getId() + " />");

            // Text elements count user-perceived characters, so an emoji made of a surrogate pair
            // adds 1 here but 2 to tweet.Length.
            StringInfo si = new StringInfo(tweet);

            // The raw length is used, not the HTML-encoded one, so positions index the plain text
            // and not the stored document.
            RENVETIXTextPosition t = new RENVETIXTextPosition(currentInsertPosition, tweet.Length, naturalTextIndex, si.LengthInTextElements);
            currentInsertPosition += tweet.Length;
            naturalTextIndex += si.LengthInTextElements;

            return t;

        }

        public RENVETIXTextPosition appendTweet(ITweet tweet)
        {
            document.Append("<p " + getId() + ">");
            
            document.Append("<span class=\"dateTime\" " + getId() + ">");
            document.Append(tweet.CreatedAt.ToShortDateString());
            document.Append(" ");
            document.Append(tweet.CreatedAt.ToShortTimeString());
            document.Append("</span>");

            IUser user = tweet.CreatedBy;
            // Without a user the name spans and their ids are skipped, but the date and text are
            // still written.
            if (user != null)
            {
                document.Append("<span class=\"name\" " + getId() + ">");
                document.Append(WebUtility.HtmlEncode(user.Name));
                document.Append("</span>");

                document.Append("<span class=\"screenName\" " + getId() + ">@");
                document.Append(WebUtility.HtmlEncode(user.ScreenName));
                document.Append("</span>");
            }
            
            document.Append("<br " + getId() + "/>");
            
            String text = tweet.Text;
            document.Append("<span " + getId() + ">");
            document.Append(WebUtility.HtmlEncode(text));
            document.Append("</span></p><br " + getId() + "/>\n");

            StringInfo si = new StringInfo(text);

            RENVETIXTextPosition t = new RENVETIXTextPosition(currentInsertPosition, text.Length, naturalTextIndex, si.LengthInTextElements);

            currentInsertPosition += text.Length;
            naturalTextIndex += si.LengthInTextElements;

            return t;
        }

        public void storeDocument(string fileName)
        {
            
            string htmlPage;

            string head = @"<html>
<head>
<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" />
<meta http-equiv=""Content-Style-Type"" content=""text/css"" />
<style type='text/css'>
p {
margin-top: 0;
margin-bottom: 0;
}
span, .pre-ws {
white-space:pre-wrap;
}
.name {
color:black;
font-size:16px;
}
.screenName {
color:#777777; 
font-size:10px;
}
.dateTime {
color:#777777; 
font-size:8px;
}
</style><title></title>
</head>
<body  style=""font-family: sans-serif; font-size:10pt;"" id=""0"">";

            string body = document.ToString();
            string foot = "</body></html>";
            htmlPage = head + body + foot;
            // WriteAllText replaces any existing file and writes UTF-8, which matches the charset
            // meta tag.
            System.IO.File.WriteAllText(fileName, htmlPage);
        }

        /// <summary>
        /// Each call uses up one id, so the string overload takes three per tweet and the ITweet
        /// overload five, or seven with a user.
        /// </summary>
        private String getId()
        {
            String id = "id=\"" + currentAHTMLId + "\"";
            currentAHTMLId++;
            return id;
        }
    }
}
