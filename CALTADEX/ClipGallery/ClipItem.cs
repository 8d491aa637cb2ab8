using System;
using CALTADEX.ClipGallery.Internal;

namespace CALTADEX.ClipGallery
{
    /// <summary>
    /// One clip: its kind (IMG, CSV or DNA) and what the index says of it. Its strings are never
    /// null, since the index keeps them in XML attributes.
    /// </summary>
    public class ClipItem : TLRxCompensator
    {
        string _id = "", _title = "", _description = "", _fileExtension = "";

        public ClipItem(string kind)
        {
            Kind = kind;
        }

        public string Kind { get; private set; }

        public DateTime Created { get; set; }

        public string Id
        {
            get { return _id; }
            set { _id = value ?? ""; RaisePropertyChanged("Id"); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value ?? ""; RaisePropertyChanged("Title"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value ?? ""; RaisePropertyChanged("Description"); }
        }

        public string FileExtension
        {
            get { return _fileExtension; }
            set { _fileExtension = value ?? ""; RaisePropertyChanged("FileExtension"); }
        }
    }
}
