/// <summary>
/// These enums have no namespace and default internal access, so only code in this assembly can use
/// them.
/// </summary>
enum ReturnCodes {
    COMPLETED,
    ISPDFNOW
}

/// <summary>
/// Values follow declaration order starting at zero; inserting a member shifts every later value.
/// </summary>
enum OleTypes {
    WORD,SPREADSHEET,PIC
}

/// <summary>
/// The trailing comma after LEAD is allowed in C# and adds no member.
/// </summary>
enum TextStates {
    NORMAL,
    BREAK,
    CARRIAGE,
    CARRIAGEBREAK,
    NEWLINE,
    LEAD,
}

/// <summary>
/// explicit set of states in a parsing state machine
/// </summary>
enum TextParserStates
{
    /// <summary>
    /// a queued tag, normal case
    /// </summary>
    NORMAL,
    /// <summary>
    /// a queued tag, begin tag: &lt;
    /// </summary>
    TAGBEGIN,
    /// <summary>
    /// a queued tag,  inside begin tag: &lt;web
    /// </summary>
    TAGATTRIBUTE,
    /// <summary>
    /// a queued tag,  end tag: &gt; 
    /// </summary>
    TAGEND,
    /// <summary>
    /// a queued tag,  outside  image: &lt;b .... /&gt;
    /// </summary>
    OPENTAGBEGIN,
    /// <summary>
    /// a queued tag,   got as far as: &lt;b .... /&gt;
    /// </summary>
    CLOSETAGBEGIN,
    /// <summary>
    /// an html:img tag,   
    /// </summary>
    IMAGETAG,
    /// <summary>
    /// an html:img tag,  inside: &lt;img   src=... /&gt;
    /// </summary>
    SRCATTRIBUTE,
    /// <summary>
    /// an html:img tag,  inside: &lt;img   width=... /&gt;
    /// </summary>
    WIDTHATTRIBUTE,
    /// <summary>
    /// an html:img tag,  inside: &lt;img   height=... /&gt;
    /// </summary>
    HEIGHTATTRIBUTE,
    /// <summary>
    /// an html:img tag,  inside: &lt;img   unwanted /&gt;
    /// </summary>
    UNWANTEDOPEN,
    /// <summary>
    /// an html:img tag,  inside: &lt;img   src="http://... /&gt;
    /// </summary>
    SRCURL,
    /// <summary>
    /// an html:span tag, outside: &lt;span 
    /// </summary>
    SPANTAG,
    /// <summary>
    /// an html:span tag,  inside: &lt;span style
    /// </summary>
    STYLEATTRIBUTE
}
