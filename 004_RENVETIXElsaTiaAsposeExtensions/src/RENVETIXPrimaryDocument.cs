/*
 * Collects one survey case as an HTML document, together with the codes, quotations, links,
 * families and comments tied to it, and writes an HTML file and an XML project file describing
 * them. The caller first calls clear(), which resets the per-case state and writes the HTML
 * header. It then calls append for each cell text, followed by createCode, which records a
 * quotation at the offsets that append just computed; families and comments may be added at any
 * point. export closes the HTML, writes it under a fresh uppercase GUID, hands it to HtmlConverter
 * and the callback, then writes a matching .xml file whose sections refer to one another by the
 * generated ids. The comments dictionary is keyed by comment text and outlives clear(), so
 * identical texts share one id across cases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class RENVETIXPrimaryDocument
    {
        public string name;
        public string author;
        /// <summary>
        /// Holds a comment id set by setPDComment, not the comment text; export writes it as the
        /// primDoc comment attribute, and it matches a dataSources entry.
        /// </summary>
        public string comment;
        /// <summary>
        /// DateTime.MinValue means no date, and export then leaves out the cDate attribute.
        /// </summary>
        public DateTime date;

        /// <summary>
        /// HTML body of the current case; it receives the HTML header only through clear(), so
        /// clear must run before the first append.
        /// </summary>
        private StringBuilder document;
        /// <summary>
        /// Emptied and rebuilt from scratch in each export.
        /// </summary>
        private StringBuilder xml;

        /// <summary>
        /// Keyed by code name, so each name gets one RENVETIXCode with one id per case, while every
        /// createCode call still adds its own quotation.
        /// </summary>
        private Dictionary<string, RENVETIXCode> codes;
        private List<RENVETIXQuotation> quotations;
        private List<RENVETIXLink> links;
        private String header;

        /// <summary>
        /// Offset and length, in text elements, of the content written by the latest append;
        /// createCode copies both into its new quotation.
        /// </summary>
        private int startIndex;
        private int length;


        /// <summary>
        /// Running count of text positions of everything appended since clear(), used as the base
        /// for the next startIndex.
        /// </summary>
        private int naturalTextIndex;

        private ConverterCallback callback;

        public RENVETIXPrimaryDocument(ConverterCallback c)
        {
            document = new StringBuilder();
            xml = new StringBuilder();
            quotations = new List<RENVETIXQuotation>();
            links = new List<RENVETIXLink>();
            families = new Dictionary<string, RENVETIXFamily>();
            codes = new Dictionary<string, RENVETIXCode>();
            comments = new Dictionary<string, RENVETIXComment>();
            date = DateTime.MinValue;

            header = "<html>\n";
            header += "<head>\n";
            header += "    <style type='text/css'>\n";
            header += "    .caseHeader {\n";
            header += "        font-style:italic; font-weight:bold;\n\t\t color:#666666;\n";
            header += "     }\n";
            header += "    </style>\n";
            header += "<title></title>\n";
            header += "</head>\n";
            header += "<body style=\"font-family: sans-serif; font-size:10pt;\"><p>";

            callback = c;
            startIndex = 0;
            length = 0;
            naturalTextIndex = 0;

        }

        /// <summary>
        /// Keyed by family name; a name added twice keeps its first entry.
        /// </summary>
        private Dictionary<string, RENVETIXFamily> families;
        /// <summary>
        /// Keyed by comment text and not emptied by clear(), so every export lists all comments
        /// gathered so far as data sources and reuses their ids.
        /// </summary>
        public Dictionary<string, RENVETIXComment> comments;

        public void export(string outdir)
        {


            // create a container file (for metadata) and document file (for content)
            document.Append("</p></body></html>");
            // The same uppercase GUID names both the .html and the .xml file, and it is the
            // dataSource id that the primDoc loc attribute points at.
            string docId = System.Guid.NewGuid().ToString().ToUpper();
            String docLoc = Path.Combine(outdir, docId + ".html");
            String projectLoc = Path.Combine(outdir, docId + ".xml");
            File.WriteAllText(docLoc, document.ToString());

            // process document through HtmlConverter
            HtmlConverter d = new HtmlConverter();
            d.processResult(docLoc, outdir);

            if (callback != null)
            {
                // The callback receives the HTML path only after HtmlConverter has processed it.
                callback.url(docLoc);
            }


            // Identifies the primDoc and is listed as the item of every family's documentGroup,
            // which ties each family to this case.
            String groupId = "doc_" + System.Guid.NewGuid().ToString().ToUpper();


            xml.Clear();
            // count comments to add to datasources
            int commentSize = comments.Count + 1;
            // One data source per stored comment plus one for the HTML document itself, e.g. 3
            // stored comments give size="4".
            String header = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<survey>\n<dataSources size=\"" + commentSize +"\">\n";

            header += "<dataSource id=\"" + docId + "\" loc=\"" + docLoc + "\" ext=\"html\" mime=\"text/ahtml\" />\n";
            xml.Append(header);

            foreach (KeyValuePair<String, RENVETIXComment> entry in comments)
            {
                RENVETIXComment sComment = entry.Value;
                xml.Append("<dataSource id =\"" + sComment.commentId + "\" loc=\"" + sComment.fileloc + "\" ext=\"txt\" mime=\"text/plain\" />\n");
            }
            xml.Append("</dataSources>\n<primDocs size=\"1\">\n<primDoc name =\"" + WebUtility.HtmlEncode(name) + "\" id=\"" + groupId + "\" loc=\"" + docId + "\"");
            // author is trimmed without a null check, so it must be set; clear() sets it to an
            // empty string, and an author of only spaces is left out.
            if (author.Trim().Length > 0)
            {
                xml.Append( " au=\""+WebUtility.HtmlEncode(author)+"\" ");
            }
            if (date != DateTime.MinValue)
            {
                // The "s" format writes the sortable ISO 8601 pattern yyyy-MM-ddTHH:mm:ss.
                xml.Append(" cDate=\"" + date.ToString("s") + "\"");
            }
            if (comment!=null && comment.Length>0)
            {
                xml.Append(" comment=\"" + WebUtility.HtmlEncode(comment) + "\"");
            }
            xml.Append(">\n");


            // quotations
            if (quotations.Count > 0)
            {
                xml.Append("<quotations size=\"");
                xml.Append(quotations.Count);
                xml.Append("\">\n");
                foreach (RENVETIXQuotation q in quotations)
                {
                    xml.Append("<q id=\"");
                    xml.Append(q.getId());
                    xml.Append("\" name=\"");
                    xml.Append(WebUtility.HtmlEncode(q.name));
                    xml.Append("\" startIndex=\"");
                    xml.Append(q.startIndex);
                    xml.Append("\" length=\"");
                    xml.Append(q.length);
                    xml.Append("\"/>\n");
                }
                xml.Append("</quotations>");
            }
            // codes
            if (codes.Count > 0)
            {
                xml.Append("<codes size=\"");
                xml.Append(codes.Count);
                xml.Append("\">\n");
                foreach (RENVETIXCode code in codes.Values)
                {
                    xml.Append("<code name=\"");
                    xml.Append(WebUtility.HtmlEncode(code.name));
                    xml.Append("\" id=\"");
                    xml.Append(code.getId());
                    // code.comment holds a comment id (see createCode), so this attribute points
                    // at a dataSources entry rather than carrying text.
                    if (code.comment != null && code.comment.Length>0)
                    {
                        xml.Append("\" comment=\"");
                        xml.Append(WebUtility.HtmlEncode(code.comment));
                    }
                    xml.Append("\" />\n");
                }
                xml.Append("</codes>");
            }
            // links
            if (links.Count > 0)
            {
                xml.Append("<links size=\"");
                xml.Append(links.Count);
                xml.Append("\">\n");
                foreach (RENVETIXLink link in links)
                {
                    // target is the quotation id and qRef the code id, in the order createCode
                    // passes them to RENVETIXLink.
                    xml.Append("<ilink target=\"");
                    xml.Append(link.objId);
                    xml.Append("\" qRef=\"");
                    xml.Append(link.qRefId);
                    xml.Append("\" codeName=\"");
                    xml.Append(WebUtility.HtmlEncode(link.codeName));
                    xml.Append("\" />\n");
                }
                xml.Append("</links>");
            }

            // families
            if (families.Count > 0)
            {
                xml.Append("<families size=\"");
                xml.Append(families.Count);
                xml.Append("\">\n");
                // Family ids written here are positions 0, 1, 2 and so on within this export, not
                // the GUID ids the families carry.
                int f = 0;
                foreach (RENVETIXFamily f1 in families.Values)
                {
                    xml.Append("<documentGroup name=\"");
                    xml.Append(WebUtility.HtmlEncode(f1.name));
                    if (f1.comment != null && f1.comment.Length > 0)
                    {
                        xml.Append("\" comment=\"");
                        xml.Append(WebUtility.HtmlEncode(f1.comment));
                    }
                    xml.Append("\" id=\"" + f);
                    xml.Append("\">\n");
                    xml.Append("<item id=\"");
                    xml.Append(groupId);
                    xml.Append("\" />\n</documentGroup>\n");
                    f++;
                }
                xml.Append("</families>\n");
            }

            xml.Append("</primDoc></primDocs></survey>");
            File.WriteAllText(projectLoc, xml.ToString(), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Starts a new case: resets name, author, date, offsets and the per-case collections, and
        /// reseeds document with the HTML header; the comments dictionary is kept.
        /// </summary>
        public void clear()
        {
            name = "";
            author = "";
            date = DateTime.MinValue;
            document.Clear();
            document.Append(header);
            links.Clear();
            quotations.Clear();
            codes.Clear();
            families.Clear();
            xml.Clear();
            startIndex = 0;
            length = 0;
            naturalTextIndex = 0;
        }

        /// <summary>
        /// Writes one headline/content pair as a paragraph and sets startIndex and length to where
        /// the content sits in a count of text elements in which each line break is one position.
        /// Example with naturalTextIndex 0, headline "Age" and content "42": startIndex = 0 + 3 + 2
        /// = 5 and length = 2. naturalTextIndex then becomes 0 + 3 + 2 + 2 + 2 = 9, so a following
        /// headline "Name" gives startIndex 9 + 4 + 2 = 15.
        /// </summary>
        public void append(string headline, string content)
        {
            document.Append("<p><span class=\"caseHeader\">");
            // StringInfo counts text elements rather than UTF-16 chars, so a surrogate pair or a
            // combining sequence counts as one position.
            StringInfo x = new StringInfo(headline);
            startIndex = naturalTextIndex + x.LengthInTextElements + 2;
            document.Append(WebUtility.HtmlEncode(headline));
            document.Append("</span><span><br/>");
            StringBuilder stripped_content = new StringBuilder();
            StringBuilder nat_content = new StringBuilder();
            TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(content);
            // count newlines in content    
            int rufzeichen = 0;
            bool hasNewline = false;
            string lastchar;
            // Each "\n" becomes one <br/> and one counted break. A "\r" only sets hasNewline: a
            // following "\n" clears it, so CR LF yields one break, while a "\r" before ordinary
            // text yields its own break. A trailing "\r" adds nothing.
            while (enumerator.MoveNext())
            {
                lastchar = enumerator.GetTextElement();
                if (lastchar == "\n")
                {
                    Console.WriteLine("found: 10 ");
                    nat_content.Append("<br/>");
                    hasNewline = false;
                    rufzeichen++;
                }
                else if (lastchar == "\r") {
                    Console.WriteLine("found: 13 ");
                    hasNewline = true;
                }
                else
                {
                    if (hasNewline)
                    {
                        nat_content.Append("<br/>");
                        rufzeichen++;
                        hasNewline = false;
                    }
                    // stripped_content keeps only non-break elements for the length count, while
                    // nat_content gets the HTML-encoded text.
                    stripped_content.Append(lastchar);
                    nat_content.Append(WebUtility.HtmlEncode(lastchar));
                }
            }

            // count elements better if we disregard newlines
            StringInfo y = new StringInfo(stripped_content.ToString());
            // E.g. "a\nb": stripped "ab" counts 2, plus 1 break, so length is 3.
            length = y.LengthInTextElements + rufzeichen;

            document.Append(nat_content);
            document.Append("<br/><br/></span></p>");            
            // Adds the headline length, the content length and two fixed steps of 2; the first of
            // these steps matches the +2 used for startIndex above.
            naturalTextIndex += x.LengthInTextElements + length + 2 + 2;
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture; any text it rejects leaves date at MinValue,
        /// which export treats as no date.
        /// </summary>
        public void timestamp(String timestamp)
        {
            if (!DateTime.TryParse(timestamp, out date)) {
                date = DateTime.MinValue;
            }

        }

        /// <summary>
        /// Adds a family once per name; a repeated name reuses the existing entry, and any comment
        /// given with it is ignored. A non-null comment goes through AddComment, so the family
        /// stores the id of the shared comment with that text.
        /// </summary>
        public void createFamily(String familyName, RENVETIXComment comment)
        {
            RENVETIXFamily family;
            if (families.ContainsKey(familyName))
            {
                family = families[familyName];
            } else
            {
                family = new RENVETIXFamily();
                family.name = familyName;
                if (comment!=null)
                {
                    comment = AddComment(comment);
                    family.comment = comment.commentId;
                }
                families.Add(familyName, family);
            }            
        }
        

        // if the code does not exist, add a new one
        // create a quotation and a link
        public void createCode(String code, RENVETIXComment comment, String name)
        {
            RENVETIXCode code1;
            if (codes.ContainsKey(code))
            {
                code1 = codes[code];
            } else
            {
                code1 = new RENVETIXCode();
                code1.name = code;
                if (comment!=null)
                {
                    comment = AddComment(comment);
                    code1.comment = comment.commentId;
                }
                codes.Add(code, code1);
            }

            // now create a quotation
            RENVETIXQuotation q = new RENVETIXQuotation(startIndex, length);
            q.name = name;
            quotations.Add(q);
            // The quotation id goes in objId and the code id in qRefId.
            RENVETIXLink l = new RENVETIXLink(q.getId(), code1.getId(), code);
            links.Add(l);
        }

        //get comment or save into existing

        public RENVETIXComment AddComment(RENVETIXComment comment)
        {
            // check if comment already exists

            Console.WriteLine("add comment:"+comment.comment);
            if (comments.ContainsKey(comment.comment))
            {
                // if codeComment already exists, we'll take the comment id of the old one
                // to make sure we don't end up with multiple text chunks that just differ in the ids
                comment = comments[comment.comment];
            } else
            {   // new codeComment ... we'll just use the new one and create a new comment file that goes into the output
                comments.Add(comment.comment, comment);

            }
            // Callers must use this returned instance, because its commentId is the one registered
            // for export.
            return comment;
        }

        /// <summary>
        /// Stores the id of the shared comment with this text as the case comment, which export
        /// writes as the primDoc comment attribute.
        /// </summary>
        public void setPDComment(RENVETIXComment comment)
        {
            comment = AddComment(comment);

            this.comment = comment.commentId;
        }

    }

    /// <summary>
    /// A span of a case document counted in text elements, identified by "quote_" plus an uppercase
    /// GUID.
    /// </summary>
    public class RENVETIXQuotation : RENVETIXEntity
    {
        public int startIndex;
        public int length;

        public RENVETIXQuotation()
        {
            id = "quote_" + System.Guid.NewGuid().ToString().ToUpper();
        }
        /// <summary>
        /// The second argument is stored as length, not as an end position.
        /// </summary>
        public RENVETIXQuotation(int start, int end) : this()
        {
            startIndex = start;
            length = end;
        }
    }

    /// <summary>
    /// Identified by "code_" plus an uppercase GUID, fixed when the code is first created for a
    /// case.
    /// </summary>
    public class RENVETIXCode : RENVETIXEntity
    {
        public RENVETIXCode()
        {
            id = "code_" + System.Guid.NewGuid().ToString().ToUpper();
        }

    }

    /// <summary>
    /// Holds one quotation-to-code link; when built by createCode, objId is the quotation id and
    /// qRefId the code id.
    /// </summary>
    public class RENVETIXLink
    {
        public string objId;
        public string qRefId;
        public string codeName;
        public RENVETIXLink(string obj, string qRef, String name)
        {
            objId = obj;
            qRefId = qRef;
            codeName = name;
        }
    }

    /// <summary>
    /// Shared fields for the entity types. Subclasses set id in their constructors from a type
    /// prefix and a new GUID; RENVETIXComment sets none and is identified by commentId instead.
    /// </summary>
    public class RENVETIXEntity
    {
        public string name;
        public string author;
        public string comment;

        public string commentId;

        protected string id;

        public RENVETIXEntity() { }

        public string getId()
        {
            return this.id;
        }
    }

    /// <summary>
    /// A parsed column header: its cellType, its title with the prefix and comment removed, and the
    /// comment text after "::", or null when there is none.
    /// </summary>
    public class RENVETIXHeaderCell
    {
        public cellType type;
        public string comment;
        public string title;
        public RENVETIXHeaderCell() { }
    }

    public class RENVETIXFamily : RENVETIXEntity
    {
        public RENVETIXFamily()
        {
            id = "family_" + System.Guid.NewGuid().ToString().ToUpper();
        }
    }

    /// <summary>
    /// fileloc is the path of the .txt file that holds the comment text; export lists it as a
    /// dataSource under commentId.
    /// </summary>
    public class RENVETIXComment : RENVETIXEntity
    {
        public string fileloc;
        public RENVETIXComment() { }
    }
}
