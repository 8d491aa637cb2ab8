/*
 * View models for data binding to an image made of several channels. Each
 * MultiplexedImageComponent wraps one image component with an active flag, a thumbnail and a
 * display color, and raises change events for the properties derived from the wrapped value.
 * MultiplexedImage holds the component array, which is never null, and takes its size from the
 * largest channel.
 */
using System.Linq;
using System.Windows.Media;

using CALTADEX;
using System.ComponentModel;
using ImageKit = CALTADEX.ImageKit;

namespace CALTADEX
{
	namespace UIKit
	{
		public sealed class MultiplexedImageComponent : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;
			private void emit(params string[] ps)
			{
				foreach (var p in ps)
					if(PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(p));
			}

			/// <summary>
			/// Setting the component also signals imageMemory and displayColor, because both are
			/// read from it.
			/// </summary>
			public ImageKit.imageComponent_t imageComponent { get { return _image; } set { _image = value; emit("imageComponent", "imageMemory", "displayColor"); } }
			public bool active { get { return _active; } set { _active = value; emit("active"); } }
			public ImageSource thumbnail { get { return _thumbnail; } set { _thumbnail = value; emit("thumbnail"); } }

			public ImageKit.ImageMemory imageMemory { get { return _image.imageMemory; } }
			public string name { get { return _image.name; } }
			public Color displayColor
			{
				get
				{
					// The color comes from the last notch of the spectrum, or white when there is
					// no notches array; alpha is always 255.
					var col = imageComponent.colorSpectrum.notches != null ? imageComponent.colorSpectrum.notches.Last().c : ImageKit.Coloris.white;
					return Color.FromArgb(255, col.r, col.g, col.b);
				}
			}

			private bool _active = true;
			private ImageSource _thumbnail;
			private ImageKit.imageComponent_t _image;
		}

		public sealed class MultiplexedImage : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;
			private void emit(params string[] ps)
			{
				foreach (var p in ps)
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(p));
			}

			public MultiplexedImageComponent[] components
			{
				get { return _channels; }
				set
				{
					if (value == null)
						_channels = new MultiplexedImageComponent[0];
					else
						_channels = value;

					notifyAll();
				}
			}

			void notifyAll()
			{
				// Only replacing the array raises these events; changes inside the existing
				// components do not.
				emit("components", "width", "height", "ismultiplexed", "channelZero");
			}

			public bool ismultiplexed { get { return components.Length > 1; } }
			public MultiplexedImageComponent channelZero { get { return components.FirstOrDefault(); } }

			public int width
			{
				get
				{
					// -1 marks an empty image. Channels may differ in size and the largest wins:
					// widths 512 and 640 give 640.
					if (_channels.Length == 0)
						return -1;
					return _channels.Max(c => c.imageMemory.Width);
				}
			}
			public int height
			{
				get
				{
					if (_channels.Length == 0)
						return -1;
					return _channels.Max(c => c.imageMemory.Height);
				}
			}

			private MultiplexedImageComponent[] _channels = new MultiplexedImageComponent[0];
		}
	}
}
