using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CALTADEX.ClipGallery.UI
{
    /// <summary>
    /// Edits a clip's title and description in place and previews its content: the picture of an
    /// IMG clip, the text of any other. The content stream is read but left open.
    /// </summary>
    public partial class EditClipItemView : Window
    {
        public EditClipItemView(ClipItem clip, Stream content)
        {
            DataContext = clip;
            InitializeComponent();
            if (content == null)
                return;
            if (clip.Kind == "IMG")
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = content;
                bi.EndInit();
                _image.Source = bi;
            }
            else
            {
                _text.Text = new StreamReader(content, Encoding.UTF8, true, 4096, true).ReadToEnd();
                _text.Visibility = Visibility.Visible;
            }
        }

        public Action AddToClipGalleryClicked { get; set; }

        private void OnAdd(object sender, RoutedEventArgs e)
        {
            if (AddToClipGalleryClicked != null)
                AddToClipGalleryClicked();
        }
    }
}
