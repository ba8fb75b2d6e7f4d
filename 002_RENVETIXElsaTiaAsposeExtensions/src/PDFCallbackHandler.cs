/*
 * Forwards each Aspose.Pdf warning message to the ConverterCallback set through
 * setCallbackConverter, if there is one. It always answers Continue, so processing goes on.
 */
using Aspose.Pdf;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class PDFCallbackHandler : IWarningCallback
    {
        ConverterCallback callbackReceiver = null;
        public PDFCallbackHandler() { 
        }

        public void setCallbackConverter(ConverterCallback callback)
        {
            callbackReceiver = callback;
        }

        public ReturnAction Warning(WarningInfo info)
        {
            if (callbackReceiver != null)
            {
                callbackReceiver.warning(info.WarningMessage);
            }
            return ReturnAction.Continue; ;
        }
    }
}
