using System;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    /// <summary>
    /// By implementing this interface by the caller, one can receive 
    /// status messages, aborting either just the exiting function, or the whole conversion.
    /// </summary>
    public interface ConverterCallback
    {

        /// <summary>
        /// exceptions during parsing
        /// </summary>
        void exception(Exceptions e);
        /// <summary>
        /// exceptions with info during parsing 
        /// </summary>
        void exception(Exceptions e, String info);
        /// <summary>
        /// set the maximum for a progress bar
        /// </summary>
        void setMaxProgress(int max);
        /// <summary>
        /// signal progress
        /// </summary>
        void done(int done);
        /// <summary>
        /// signal progress: URL of an image
        /// </summary>
        void url(String urlstring);
        /// <summary>
        /// signal returning the status code of a subconversion
        /// </summary>
        void status(int status);
        /// <summary>
        /// warning message: OLE conversion problems
        /// </summary>
        void warning(String warning);
        /// <summary>
        /// signal progress: name of an image
        /// </summary>
        void image(String image);
    }

    /// <summary>
    /// exceptions returned by core functions
    /// </summary>
    public enum Exceptions
    {
        /// <summary>
        /// old version
        /// </summary>
        PRE97,
        /// <summary>
        /// unknown HTML tag 
        /// </summary>
        UNKNOWNFORMAT,
        /// <summary>
        /// tag parser: unknown state
        /// </summary>
        CANTPARSE,
        /// <summary>
        /// clean-up failed (this is irrelevant in C#)
        /// </summary>
        ASSETERROR,
        /// <summary>
        /// clean-up failed (this is irrelevant in C#)
        /// </summary>
        FINALIZEERROR,
        /// <summary>
        /// document contains images
        /// </summary>
        SOMEIMAGES,
        /// <summary>
        /// status message: conversion of all images failed, replaced by placeholders
        /// </summary>
        ALLIMAGES,
        /// <summary>
        /// can not repair malformed XML document (OLE) -- probably never used
        /// </summary>
        XMLMALFORMED,
        /// <summary>
        /// can not convert, protected
        /// </summary>
        PROTECTED,
        /// <summary>
        /// can not convert, multimedia (joint to instead of embedded)
        /// </summary>
        CONTAINSMULTIMEDIA,
        /// <summary>
        /// can not convert, multiple PDFs: link to post converter
        /// </summary>
        CONTAINSPDF,
        /// <summary>
        /// can not convert, link to post converter with information what is wrong
        /// </summary>
        CONTAINSMEDIAANDPDF,
        /// <summary>
        /// can not convert, system ran out of memory
        /// </summary>
        OUTOFMEMORY,
        /// <summary>
        /// can not convert, the message tells why
        /// </summary>
        ERROR,
        /// <summary>
        /// can not read or write the project's document
        /// </summary>
        INVALIDCODESNAPPROJECT,
        /// <summary>
        /// the target file of an export is not usable
        /// </summary>
        UndefinedHtmlTargetfile
    }

    /// <summary>
    /// experimental: user interface outputs for HTML files
    /// </summary>
    public enum RENVETIXExportFormats {
        /// <summary>
        /// like now
        /// </summary>
        AHTML,
        /// <summary>
        /// like AHTML, preserved style in latin8 with all media embedded pretty urls
        /// </summary>
        SURVEY,
        /// <summary>
        /// like now but as Aspose Excel
        /// </summary>
        REPORTEXCEL,
        /// <summary>
        /// like now but as Aspose Word
        /// </summary>
        REPORTWORD,
        /// <summary>
        /// like now but framed
        /// </summary>
        REPORTWORDHTML,
        /// <summary>
        /// save APO files as F4
        /// </summary>
        F4
    }

}
