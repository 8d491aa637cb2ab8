using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;


namespace CALTADEX {
	/// <summary>
	/// The window of TL3DApp: a region of an image as a 3D relief in a TL3DImageView, with controls
	/// for its rotation, tilt, height and the sun that casts its shadows.
	/// </summary>
	public partial class TL3DDefaultWindow: Window {
		readonly DiffuseMaterial _shadow = new DiffuseMaterial();
		TL3DImageView.ZFunc _zfunc;
		int _w, _h;

		public TL3DDefaultWindow() {
			InitializeComponent();
		}

		public void ShowControls(bool show) {
			_controls.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Shows the part of roi that lies in the image, heights from its grey levels (inverted
		/// when asked), the image and its shadows on top.
		/// </summary>
		public void SetImage(BitmapSource image, CALTADEX.Kit.Recti roi, bool invert) {
			int x0 = Math.Max(0, roi.x), y0 = Math.Max(0, roi.y);
			_w = Math.Min(image.PixelWidth, roi.x + roi.width) - x0;
			_h = Math.Min(image.PixelHeight, roi.y + roi.height) - y0;
			var region = new CroppedBitmap(image, new Int32Rect(x0, y0, _w, _h));
			// DefaultZFunc reads the first byte of each pixel, so the heights come from 8-bit grey.
			_zfunc = TL3DImageView.DefaultZFunc(new FormatConvertedBitmap(region, PixelFormats.Gray8, null, 0), invert);

			var surface = new MaterialGroup();
			surface.Children.Add(new DiffuseMaterial(new ImageBrush(region)));
			surface.Children.Add(_shadow);
			UpdateShadow();
			_view.SetData(_view.BuildGeometry(_w, _h, _zfunc, surface, new DiffuseMaterial(Brushes.DimGray), invert));

			// The relief is centred on the origin, which the rotations turn it about, and seen
			// from above its front edge.
			var centre = Matrix3D.Identity;
			centre.Translate(new Vector3D(-_w/2.0, _h/2.0, 0));
			_view.WorldTransform.Matrix = centre;
			double size = Math.Max(_w, _h);
			_view.Camera.Position = new Point3D(0, -size, size);
			_view.Camera.LookDirection = new Vector3D(0, size, -size);
			_view.Camera.UpDirection = new Vector3D(0, 0, 1);
			_view.Camera.FieldOfView = 45;
		}

		void OnSunMoved(object sender, RoutedPropertyChangedEventArgs<double> e) {
			UpdateShadow();
		}

		void UpdateShadow() {
			if(_zfunc != null) {
				_shadow.Brush = new ImageBrush(TL3DImageView.BuildShadowMap(_w, _h, _zfunc, _sun.Value));
			}
		}
	}
}
