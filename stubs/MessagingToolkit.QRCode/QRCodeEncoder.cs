// Replacement for the MessagingToolkit.QRCode encoder: Encode hands on to the QRCoder package and
// returns its bitmap.
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        /// <summary>
        /// Error correction level M, 4 pixels a module, black on white.
        /// </summary>
        public Bitmap Encode(string content)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (var code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(4);
            }
        }
    }
}
