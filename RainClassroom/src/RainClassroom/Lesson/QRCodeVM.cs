using System.ComponentModel;
using System.Threading;
using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// The lesson's QR code picture and invite code, for the pages that show them. The picture is
    /// downloaded in the background and announced when it arrives.
    /// </summary>
    public class QRCodeVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly string _url;

        private ImageSource _qrcodeImage;
        public ImageSource QRcodeImage
        {
            get { return _qrcodeImage; }
            private set
            {
                _qrcodeImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(QRcodeImage)));
            }
        }

        public string InviteCode { get; private set; }

        public QRCodeVM(string inviteCode, string qrcodeUrl)
        {
            InviteCode = inviteCode;
            _url = qrcodeUrl;
        }

        /// <summary>
        /// Fetches the picture again from the lesson's QR code URL; a failed download keeps the old
        /// one.
        /// </summary>
        public void Download()
        {
            if (string.IsNullOrEmpty(_url))
            {
                return;
            }
            new Thread(() =>
            {
                ImageSource image = RainClassroom.Utils.LoadImage(_url);
                if (image != null)
                {
                    QRcodeImage = image;
                }
            }) { IsBackground = true }.Start();
        }
    }
}
