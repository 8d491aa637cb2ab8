using System;
using System.Collections.ObjectModel;
using System.IO;

namespace CALTADEX.ClipGallery
{
    /// <summary>
    /// A gallery of clips, in order. It stores nothing itself: its delegate, when it has one, writes
    /// the content files and the index.
    /// </summary>
    public class Gallery
    {
        public interface IClipGalleryDelegate
        {
            void ClipGalleryDidDeleteItem(Gallery g, ClipItem item);
            void ClipGalleryDidAddItem(Gallery g, ClipItem newItem, Stream img);
            void ClipGalleryMetadataDidChange(Gallery g);
            Stream readStream(Gallery g, ClipItem item);
            Stream writeStream(Gallery g, ClipItem item);
        }

        /// <summary>
        /// Observable, so that a list bound to it shows additions and deletions.
        /// </summary>
        public ObservableCollection<ClipItem> Items { get; } = new ObservableCollection<ClipItem>();

        public IClipGalleryDelegate Delegate { get; set; }

        /// <summary>
        /// Adds the clip; the delegate, if any, stores its content from the stream.
        /// </summary>
        public void Add(ClipItem item, Stream content)
        {
            Items.Add(item);
            if (Delegate != null)
                Delegate.ClipGalleryDidAddItem(this, item, content);
        }

        public void Remove(ClipItem item)
        {
            if (Items.Remove(item) && Delegate != null)
                Delegate.ClipGalleryDidDeleteItem(this, item);
        }

        /// <summary>
        /// Stores the clips' titles and descriptions after they were edited.
        /// </summary>
        public void Save()
        {
            if (Delegate != null)
                Delegate.ClipGalleryMetadataDidChange(this);
        }

        /// <summary>
        /// A new clip, not yet added, with an Id that is safe as a file name.
        /// </summary>
        public ClipItem MakeClipItem(string title, string ext, string kind)
        {
            return new ClipItem(kind) { Id = Guid.NewGuid().ToString("N"), Title = title, FileExtension = ext, Created = DateTime.Now };
        }
    }
}
