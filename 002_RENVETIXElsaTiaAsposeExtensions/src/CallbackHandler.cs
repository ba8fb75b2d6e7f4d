/*
 * Relays Aspose.Words save and load events to an optional ConverterCallback. Each saved image
 * reports done(10), each saved document part reports done(2), and each warning passes its
 * description text on. Until setCallbackConverter supplies a receiver, every event is dropped
 * except the console line for images. HandleDocumentsWarning is a warning callback that discards
 * every warning.
 */
using System;
using Aspose.Words.Saving;
using Aspose.Words;
using System.IO;

namespace RENVETIX.ElsaTia.AsposeExtensions{
    public class CallbackHandler : IImageSavingCallback, IDocumentPartSavingCallback, IWarningCallback
    {
        ConverterCallback callbackReceiver = null;

        public CallbackHandler() { }

        /// <summary>
        /// Explicit interface implementation, so Aspose reaches it only through
        /// IImageSavingCallback. It logs the image file name without its extension.
        /// </summary>
        void IImageSavingCallback.ImageSaving(ImageSavingArgs e)
        {
            string dummy = Path.GetFileNameWithoutExtension(e.ImageFileName);
            Console.WriteLine("image callback " + dummy);
            if (callbackReceiver != null)
            {
                callbackReceiver.done(10);
            }
        }

        public void setCallbackConverter(ConverterCallback callback){
            callbackReceiver = callback;
        }

        public void DocumentPartSaving(DocumentPartSavingArgs args)
        {
            if (callbackReceiver != null)
            {
                callbackReceiver.done(2);
            }
        }

        public void Warning(WarningInfo info)
        {
            Warning(info.Description);
        }

        public void Warning(string info)
        {
            if (callbackReceiver != null)
            {
                callbackReceiver.warning(info);
            }
        }
        
    }

    public class HandleDocumentsWarning : IWarningCallback
    {
        public HandleDocumentsWarning() { }

        public void Warning(WarningInfo info)
        {
            
        }
    }
}
