/*
 * Forwards each Aspose.Slides warning description to the ConverterCallback set through
 * setCallbackConverter, if there is one. It always returns Continue, so loading or saving
 * proceeds.
 */
using Aspose.Slides.Warnings;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class SlidesCallbackHandler : IWarningCallback
    {
        ConverterCallback callbackReceiver = null;

        public SlidesCallbackHandler() { 
            
        }

        public void setCallbackConverter(ConverterCallback callback)
        {
            callbackReceiver = callback;
        }

        public ReturnAction Warning(IWarningInfo info)
        {
            if (callbackReceiver != null)
            {
                callbackReceiver.warning(info.Description);
            }
            return ReturnAction.Continue;;
        }
    }
}
