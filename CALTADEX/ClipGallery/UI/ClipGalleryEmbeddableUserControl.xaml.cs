/*
 * Lists a gallery's clips inside a larger window and offers per-clip actions from a context menu.
 * The gallery arrives through the ClipGallery dependency property. Edit opens an editor window for
 * one clip, while Export and Delete act on the list selection through static helpers on
 * ClippingGalleryView.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace CALTADEX.ClipGallery.UI
{
    /// <summary>
    /// Interaction logic for ClipGalleryEmbeddableUserControl.xaml
    /// </summary>
    public partial class ClipGalleryEmbeddableUserControl : UserControl
    {


        public static readonly DependencyProperty ClipGalleryProperty = DependencyProperty.Register("ClipGallery", typeof(Gallery), typeof(ClipGalleryEmbeddableUserControl));
                                                                                  

        public ClipGalleryEmbeddableUserControl()
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this control,
            // including ClipGallery.
            this.DataContext = this;
            InitializeComponent();
        }

        public Gallery ClipGallery
        {
            get { return (Gallery)GetValue(ClipGalleryProperty); }
            set { SetValue(ClipGalleryProperty, value); }
        }


        private void OnShowActionsMenu(object sender, RoutedEventArgs e)
        {
            // The menu belongs to the sender's direct visual parent; if that parent is not a
            // FrameworkElement, nothing opens.
            var menuHost = VisualTreeHelper.GetParent(sender as DependencyObject) as FrameworkElement;
            if (menuHost != null)
            {
                this._focusItem = CALTADEX.UIKit.TLEXT_DependencyObject.tag<ClipItem>(sender);
                menuHost.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Set only by OnShowActionsMenu. Edit takes the clip its menu belongs to, whether the menu
        /// was opened by the actions button or by a right-click; Export and Delete use the list
        /// selection.
        /// </summary>
        private ClipItem _focusItem;

        private void OnDoubleClickItem(object sender, MouseButtonEventArgs e)
        {
            

        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is taken as the clip to edit.
            this.openItem((ClipItem)((FrameworkElement)sender).DataContext);
        }

        private void openItem(ClipItem clipItem)
        {
            // The editor gets the content stream read through the gallery's delegate, which the
            // file-based delegate returns as null when the clip has no file.
            var wnd = new CALTADEX.ClipGallery.UI.EditClipItemView(clipItem, CALTADEX.ClipGallery.Serializers.FileSystem.Clip_GetContentStream(this.ClipGallery, clipItem));

            wnd.Owner = CALTADEX.UIKit.TLEXT_FrameworkElement.findParentWindow(this);
            wnd.AddToClipGalleryClicked = delegate()
            {
                // This saves the whole gallery. Show does not block, so several editors can be
                // open at once.
                this.ClipGallery.Save();
                wnd.Close();
            };

            wnd.Show();
        }

        private ClipItem[] selectedItems
        {
            get
            {
                var items = new List<ClipItem>();
                foreach (var c in _list.SelectedItems)
                {
                    // Throws InvalidCastException if the list holds anything other than ClipItem.
                    items.Add((ClipItem)c);
                }
                return items.ToArray();
            }
        }


        private void OnExport(object sender, RoutedEventArgs e)
        {

            var selected = selectedItems;

            if (selected.Length > 0)
            {
                ClippingGalleryView.Export(this.ClipGallery, selected);
            }


        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            var selected = selectedItems;


            // Unlike export, no empty-selection check is made here; an empty array is passed on as
            // is.
            ClippingGalleryView.DeleteClips(this.ClipGallery, selected);


        }
    }
}
