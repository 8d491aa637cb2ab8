/*
 * Base class whose subclasses call RaisePropertyChanged to tell INotifyPropertyChanged subscribers
 * that a named property changed.
 */
using System.ComponentModel;

namespace CALTADEX.ClipGallery.Internal {
    public class TLRxCompensator : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string p) {
			// With no subscribers the event is null, so nothing is raised.
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(p));
		}
    }
}
