using System.IO;
using System.Windows.Media;
using QRCoder;

namespace RainClassroom
{
    /// <summary>
    /// The lesson's invite code and the QR code of its join address.
    /// </summary>
    public class QRCodeVM
    {
        public string InviteCode { get; set; }
        public string JoinUrl { get; set; }

        /// <summary>
        /// A new image of the join address's QR code each time (null without an address).
        /// </summary>
        public ImageSource QRcodeImage
        {
            get
            {
                if (string.IsNullOrEmpty(JoinUrl))
                {
                    return null;
                }
                byte[] png = PngByteQRCodeHelper.GetQRCode(JoinUrl, QRCodeGenerator.ECCLevel.M, 10);
                return Rain.Data.ImageUtils.StreamToImageSource(new MemoryStream(png));
            }
        }
    }
}
