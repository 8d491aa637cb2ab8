using System;
using System.Windows;
using System.Windows.Data;
using CALTADEX.ClipGallery.Serializers;

namespace CALTADEX.ClipGallery.UI
{
    /// <summary>
    /// The gallery window: the clips, a search box that narrows them, and a reload button.
    /// </summary>
    public partial class ClippingGalleryView : Window
    {
        public ClippingGalleryView(Gallery gallery)
        {
            InitializeComponent();
            ReplaceGallery(gallery);
        }

        /// <summary>
        /// Reloads the gallery; set by whoever opened the window.
        /// </summary>
        public Action RefreshData { get; set; }

        public void ReplaceGallery(Gallery gallery)
        {
            _clips.ClipGallery = gallery;
            ApplySearch();
        }

        private void OnReload(object sender, RoutedEventArgs e)
        {
            if (RefreshData != null)
                RefreshData();
        }

        private void OnSearch(object sender, EventArgs e)
        {
            ApplySearch();
        }

        /// <summary>
        /// Shows only the clips whose title or description holds the search text, in any case.
        /// </summary>
        private void ApplySearch()
        {
            var text = _search.Text;
            CollectionViewSource.GetDefaultView(_clips.ClipGallery.Items).Filter = string.IsNullOrEmpty(text) ? null
                : (Predicate<object>)(o => ((ClipItem)o).Title.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || ((ClipItem)o).Description.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Asks for a folder, then exports each clip's content file into it.
        /// </summary>
        public static void Export(Gallery gallery, ClipItem[] clips)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = "Export the clips to" })
            {
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                foreach (var clip in clips)
                    FileSystem.ExportClip(gallery, clip, dlg.SelectedPath);
            }
        }

        public static void DeleteClips(Gallery gallery, ClipItem[] clips)
        {
            foreach (var clip in clips)
                gallery.Remove(clip);
        }
    }
}
