using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rain.Extensions;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The lesson pad: the NTWin page (RainPage.QRCODE) shown over the slide show when a lesson
    /// starts, and again when the QR code is called up during the lesson. It shows the lesson's QR
    /// code and invite code; its button takes the teacher into the lesson, and it asks whether to
    /// upload a changed presentation again.
    /// </summary>
    public partial class LessonPad : UserControl
    {
        /// <summary>
        /// The pad is laid out for this size and scaled to the window by AdjustComponent.
        /// </summary>
        private const double BASE_WIDTH = 1366.0;
        private const double BASE_HEIGHT = 768.0;
        private const double QRCODE_ZOOMED_SCALE = 1.6;

        public ContainerVM CVM;

        /// <summary>
        /// True while the pad is in use: from showing it until the teacher leaves it for the
        /// lesson (LaunchPresentation) or the slide show ends. Leaving it also ends the state set
        /// by SetPadState.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                if (!value)
                {
                    _inLesson = false;
                }
            }
        }

        public int SlideShowWndHandle { get; set; }

        private bool _isActive = false;
        private bool _resuming = false;
        private bool _inLesson = false;
        private int _zoomLevel = 0;

        public LessonPad()
        {
            InitializeComponent();
            CVM = new ContainerVM();
            SetLange();
            this.Loaded += LessonPad_Loaded;
        }

        /// <summary>
        /// The background and logo are read each time the pad is put in the window, because the
        /// add-in can switch between the custom and the default images at any time.
        /// </summary>
        private void LessonPad_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                backImg.Source = CResources.Back.BitmapToImageSource();
                logoImg.Source = CResources.NormalLogo.BitmapToImageSource();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Load pad images failed. " + ex.ToString(), Rain.Conf.Config.LogLevel.ERROR);
            }
        }

        public void SetLange()
        {
            LanguageHelper lh = Globals.ThisAddIn.LanguageHelperObj;
            inviteLabelBlk.Text = lh.GetMsgLableValue("invitecode");
            launchBtn.Content = lh.GetMsgLableValue(_resuming ? "resumelesson" : "startlesson");
            confirmBlk.Text = lh.GetMsgLableValue("renewpresconfirm");
            confirmBtn.Content = lh.GetMsgLableValue("confirm");
            cancelBtn.Content = lh.GetMsgLableValue("cancel");
        }

        /// <summary>
        /// Shows the QR code and invite code of the lesson being set (App's ActiveLesson; url and
        /// inviteCode are its own) through its QR code view model, which downloads the picture from
        /// the lesson's QR code address. The QR code text is shown under the picture.
        /// </summary>
        public void ChangeQRCode(string url, string inviteCode, string text)
        {
            qrPanel.DataContext = Globals.ThisAddIn.ActiveLesson.QRCVM;
            qrTextBlk.Text = text;
            qrTextBlk.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Fetches the latest QR code picture; the pad shows it when it arrives.
        /// </summary>
        public void DownloadAndShowQRCode()
        {
            QRCodeVM vm = qrPanel.DataContext as QRCodeVM;
            if (vm != null)
            {
                vm.Download();
            }
        }

        /// <summary>
        /// Level 0 shows the QR code at its normal size; any level above 0 shows it enlarged.
        /// </summary>
        public void ZoomQRCode(int level)
        {
            _zoomLevel = level > 0 ? 1 : 0;
            qrScale.ScaleX = qrScale.ScaleY = _zoomLevel > 0 ? QRCODE_ZOOMED_SCALE : 1.0;
        }

        public void ZoomOut(bool zoomOut)
        {
            ZoomQRCode(zoomOut ? 0 : 1);
        }

        /// <summary>
        /// A click on the QR code switches between normal and enlarged and reports the new level.
        /// </summary>
        private void QRCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ZoomQRCode(_zoomLevel > 0 ? 0 : 1);
            try
            {
                Globals.ThisAddIn.QRCodeZoomed(_zoomLevel);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Report QR code zoom failed. " + ex.ToString(), Rain.Conf.Config.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// The button resumes the presentation the server already knows (true) or starts it
        /// (false).
        /// </summary>
        public void ResumeButton(bool isResuming)
        {
            _resuming = isResuming;
            launchBtn.Content = Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue(_resuming ? "resumelesson" : "startlesson");
        }

        /// <summary>
        /// True while the pad was called up during a running lesson: leaving it then only goes
        /// back to the lesson, without telling the add-in again that the lesson is loaded.
        /// </summary>
        public void SetPadState(bool inLesson)
        {
            _inLesson = inLesson;
        }

        /// <summary>
        /// Scales the pad from its 1366x768 layout to the window, keeping its proportions.
        /// </summary>
        public void AdjustComponent(double width, double height)
        {
            if (width > 0 && height > 0)
            {
                padScale.ScaleX = padScale.ScaleY = Math.Min(width / BASE_WIDTH, height / BASE_HEIGHT);
            }
        }

        public void SelectDefaultButton()
        {
            Button button = confirmGrid.Visibility == Visibility.Visible ? confirmBtn : launchBtn;
            button.Focus();
            Keyboard.Focus(button);
        }

        /// <summary>
        /// The add-in asks whether the changed presentation should be uploaded again: the pad
        /// shows the question until the teacher answers it.
        /// </summary>
        public void ReconnectConfirm()
        {
            qrPanel.IsEnabled = false;
            confirmGrid.Visibility = Visibility.Visible;
            SelectDefaultButton();
        }

        private void HideConfirm()
        {
            confirmGrid.Visibility = Visibility.Collapsed;
            qrPanel.IsEnabled = true;
            SelectDefaultButton();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            HideConfirm();
            Globals.ThisAddIn.RetryUpload();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            HideConfirm();
            Globals.ThisAddIn.StopUpload();
        }

        private void LaunchBtn_Click(object sender, RoutedEventArgs e)
        {
            LaunchPresentation();
        }

        /// <summary>
        /// Leaves the pad for the lesson: the window shows the DanmakuCurtain with the current
        /// slide's buttons, the add-in is told the lesson is loaded (not when the pad was only
        /// called up during the lesson), and the slide show gets the focus back. Nothing happens
        /// while the pad is not in use.
        /// </summary>
        public void LaunchPresentation()
        {
            if (!IsActive)
            {
                return;
            }
            if (confirmGrid.Visibility == Visibility.Visible)
            {
                HideConfirm();
            }
            bool inLesson = _inLesson;
            IsActive = false;
            Globals.ThisAddIn.ShowDanmakuCurtain(true, false);
            if (!inLesson)
            {
                Globals.ThisAddIn.RainPadShown();
            }
            if (Globals.ThisAddIn.ActivePres != null)
            {
                Globals.ThisAddIn.RefreshProblemPad();
            }
            Globals.ThisAddIn.SlideShowWndActivate(SlideShowWndHandle);
        }
    }
}
