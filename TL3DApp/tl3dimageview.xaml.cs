/*
 * Turns an image into a solid 3D height field. DefaultZFunc reads the first byte of each pixel as
 * a height. BuildGeometry samples that function over the pixel grid to make a textured top
 * surface, plus a second model of side walls and a bottom face at z=0. SetData replaces whatever
 * models the XAML container holds. BuildShadowMap is independent of the mesh: for each pixel it
 * marches a ray toward a fixed sun and writes a black BGRA image whose alpha is the shadow
 * strength. The properties expose the XAML camera and transforms so callers can move the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;


namespace CALTADEX {
	public partial class TL3DImageView: UserControl {
		/// <summary>
		/// Returns the height at an integer grid position; callers pass x in 0..w-1 and y in
		/// 0..h-1.
		/// </summary>
		public delegate double ZFunc(int x, int y);

		public TL3DImageView() {
			// Required to initialize variables
			InitializeComponent();
		}

		public Viewport3D Viewport3D  { get { return this._viewport; } }
		public PerspectiveCamera Camera { get { return this._camera; } }
		public MatrixTransform3D WorldTransform { get { return this._worldTransform; } }
		public RotateTransform3D Rot100_XF { get { return this._rot100_xf; } }
		public RotateTransform3D Rot001_XF { get { return this._rot001_xf; } }
		public AxisAngleRotation3D Rot100 { get { return this._rot100; } }
		public AxisAngleRotation3D Rot001 { get { return this._rot001; } }
		public ScaleTransform3D Scale { get { return this._scaleTransform; } }
		public TranslateTransform3D Offset { get { return this._yOffsetTransform; } }

		public void SetData(GeometryModel3D[] models) {
			this._geometryContainer.Children.Clear();

			foreach (GeometryModel3D model in models) {
				this._geometryContainer.Children.Add(model);
			}
		}

		public GeometryModel3D[] BuildGeometry(BitmapSource image, Material surfaceMaterial, Material edgeMaterial, bool invert = false) {
			ZFunc zfunc = DefaultZFunc(image, invert);

			return this.BuildGeometry(image.PixelWidth, image.PixelHeight, zfunc, surfaceMaterial, edgeMaterial, invert);
		}

		public static ZFunc DefaultZFunc(BitmapSource image, bool invert=false) {
			// An image of fewer than 8 bits per pixel (a 1-, 2- or 4-bit palette) is read as 8-bit
			// grey, so that each pixel has a byte of its own.
			if (image.Format.BitsPerPixel < 8) image = new FormatConvertedBitmap(image, PixelFormats.Gray8, null, 0);
			// Only the first byte of each pixel is used, which for Bgra32 is the blue channel.
			int channels = image.Format.BitsPerPixel / 8;
			
			var data = new byte[image.PixelWidth*image.PixelHeight*channels];

			// Rows are packed with no padding, matching the buffer size above.
			int stride = image.PixelWidth*channels;
			image.CopyPixels(data, stride, 0);

			int w = image.PixelWidth;
			int h = image.PixelHeight;

			if( invert ) {
				// Heights run from 0 to 51. A byte of 100 gives 20, or 31 when inverted.
				return (xx, yy) => (255 - data[yy*(w*channels) + xx*channels])/5.0;
			}
			return (xx, yy) => data[yy*(w*channels) + xx*channels]/5.0;
		}

		/// <summary>
		/// With no textureRect, the texture coordinates span the whole 0..1 texture.
		/// </summary>
		public GeometryModel3D[] BuildGeometry(int w, int h, ZFunc zfunc, Material surfaceMaterial, Material edgeMaterial, bool invert = false, Rect? textureRect = default(Rect?)) {
			var result = new GeometryModel3D[2];

			// Terrain
			var mesh = new MeshGeometry3D();
			// Vertex (xx,yy) is stored at index yy*w+xx. Image rows run down the negative y axis,
			// and z is the height.
			mesh.Positions = new Point3DCollection(w*h);

			Rect subRect;
			if(!textureRect.HasValue) {
				subRect = new Rect(0, 0, 1, 1);
			}else {
				subRect = textureRect.Value;
			}

			for(int yy=0 ; yy<h ; ++yy) {
				for(int xx=0 ; xx<w ; ++xx) {
					double z = zfunc(xx, yy);
					mesh.Positions.Add(new Point3D(
						xx,
						-yy,
						z
					));
					mesh.TextureCoordinates.Add(new Point(
						subRect.X + (double)xx/w * subRect.Width,
						subRect.Y + (double)yy/h * subRect.Height
					));
				}
			}
			// Each grid cell becomes two triangles. With w=3, cell (0,0) gives indices 0,3,4 and
			// 4,1,0. A grid only one pixel wide or high therefore has no top triangles.
			for(int y=0 ; y<h-1 ; ++y) {
				for(int x=0 ; x<w-1 ; ++x) {
					mesh.TriangleIndices.Add(y*w + x);
					mesh.TriangleIndices.Add((y+1)*w + x);
					mesh.TriangleIndices.Add((y+1)*w + (x+1));

					mesh.TriangleIndices.Add((y+1)*w + (x+1));
					mesh.TriangleIndices.Add(y*w + (x+1));
					mesh.TriangleIndices.Add(y*w + x);
				}
			}
			mesh.Freeze();

			var model = new GeometryModel3D();
			model.Geometry = mesh;
			model.Material = surfaceMaterial;
			result[0] = model;

			// Sides
			mesh = new MeshGeometry3D();
			// No TriangleIndices are set here, so WPF reads every three consecutive positions as
			// one triangle.
			mesh.Positions = new Point3DCollection();

			double z0, z1;
			// +y row edge
			for(int x=0 ; x<w-1 ; ++x) {
				z0 = zfunc(x, 0);
				z1 = zfunc(x+1, 0);

				mesh.Positions.Add(new Point3D(x+1.0, 0.0, z1));
				mesh.Positions.Add(new Point3D(x+1.0, 0.0, 0.0));
				mesh.Positions.Add(new Point3D(x, 0.0, 0.0));

				mesh.Positions.Add(new Point3D(x, 0.0, 0.0));
				mesh.Positions.Add(new Point3D(x, 0.0, z0));
				mesh.Positions.Add(new Point3D(x+1.0, 0.0, z1));
			}
			// -y row edge
			for(int x=0 ; x<w-1 ; ++x) {
				z0 = zfunc(x, h-1);
				z1 = zfunc(x+1, h-1);

				mesh.Positions.Add(new Point3D(x, -(h-1), 0.0));
				mesh.Positions.Add(new Point3D(x+1.0, -(h-1), 0.0));
				mesh.Positions.Add(new Point3D(x+1.0, -(h-1), z1));

				mesh.Positions.Add(new Point3D(x+1.0, -(h-1), z1));
				mesh.Positions.Add(new Point3D(x, -(h-1), z0));
				mesh.Positions.Add(new Point3D(x, -(h-1), 0.0));
			}
			// -x column edge
			for(int y=0 ; y<h-1 ; ++y) {
				z0 = zfunc(0, y);
				z1 = zfunc(0, y+1);

				mesh.Positions.Add(new Point3D(0.0, -y, 0.0));
				mesh.Positions.Add(new Point3D(0.0, -(y+1), 0.0));
				mesh.Positions.Add(new Point3D(0.0, -(y+1), z1));

				mesh.Positions.Add(new Point3D(0.0, -(y+1), z1));
				mesh.Positions.Add(new Point3D(0.0, -y, z0));
				mesh.Positions.Add(new Point3D(0.0, -y, 0.0));
			}
			// +x column edge
			for(int y=0 ; y<h-1 ; ++y) {
				z0 = zfunc(w-1, y);
				z1 = zfunc(w-1, y+1);

				mesh.Positions.Add(new Point3D(w-1, -(y+1), z1));
				mesh.Positions.Add(new Point3D(w-1, -(y+1), 0.0));
				mesh.Positions.Add(new Point3D(w-1, -y, 0.0));

				mesh.Positions.Add(new Point3D(w-1, -y, 0.0));
				mesh.Positions.Add(new Point3D(w-1, -y, z0));
				mesh.Positions.Add(new Point3D(w-1, -(y+1), z1));
			}
			// Bottom face
			mesh.Positions.Add(new Point3D(w-1, -(h-1), 0.0));
			mesh.Positions.Add(new Point3D(0.0, -(h-1), 0.0));
			mesh.Positions.Add(new Point3D(0.0, 0.0, 0.0));

			mesh.Positions.Add(new Point3D(0.0, 0.0, 0.0));
			mesh.Positions.Add(new Point3D(w-1, 0.0, 0.0));
			mesh.Positions.Add(new Point3D(w-1, -(h-1), 0.0));

			mesh.Freeze();

			model = new GeometryModel3D();
			model.Geometry = mesh;
			model.Material = edgeMaterial;
			result[1] = model;

			return result;
		}

		/// <summary>
		/// This uses different axes from the mesh: X is the column, Y is the height from zfunc, and
		/// Z is the row. The sun sits far off the grid's low corner at the given height.
		/// </summary>
		public static BitmapSource BuildShadowMap(int w, int h, ZFunc zfunc, double sunPosY) {
			Vector3D sunPos = new Vector3D(-1000, sunPosY, -1000);

			var shadowMap = new byte[w*h*4];
			System.Action<int, int, byte, byte> SetPixelInMap = (px, py, pv, pa) => {
				shadowMap[py*(w*4) + px*4] = pv;
				shadowMap[py*(w*4) + px*4+1] = pv;
				shadowMap[py*(w*4) + px*4+2] = pv;
				shadowMap[py*(w*4) + px*4+3] = pa;
			};
			// Rounds halves up for non-negative inputs, so 2.5 gives 3 and 2.4 gives 2.
			System.Func<double, int> Round = (n) => {
				if( (n - (int)n) >= 0.5 ) {
					return ((int)n) + 1;
				}
				return (int)n;
			};

			for(int yy=0 ; yy<h ; ++yy) {
				for(int xx=0 ; xx<w ; ++xx) {
					Vector3D fragPos = new Vector3D(xx, zfunc(xx, yy), yy);

					Vector3D lightDir = sunPos - fragPos;
					lightDir.Normalize();

					// Border pixels keep a straight-up normal. Interior pixels take the cross
					// product of the vectors to their left and upper neighbours.
					Vector3D normal = new Vector3D(0.0, 1, 0.0);
					if( xx > 0 && xx < w-1 && yy > 0 && yy < h-1 ) {
						var d0 = new Vector3D(xx-1, zfunc(xx-1, yy), yy) - fragPos;
						var d1 = new Vector3D(xx, zfunc(xx, yy-1), yy-1) - fragPos;
						normal = Vector3D.CrossProduct(d1, d0);
						normal.Normalize();
					}

					// A surface facing the sun squarely gets alpha 0. One facing sideways or away
					// gets 0.2*255 = 51.
					double lightAccum = Math.Max(0, Vector3D.DotProduct(normal, lightDir));
					lightAccum = (1.0-lightAccum)*0.2;
					lightAccum *= 255.0;

					// Steps one unit toward the sun until the ray leaves the grid or reaches
					// height 255. If it passes at or below the terrain first, the pixel gets the
					// fixed shadow alpha of 0.4*255 = 102.
					while(fragPos.X >= 0.0
						&& fragPos.X < w
						&& fragPos.Z >= 0.0
						&& fragPos.Z < h
						&& fragPos != sunPos
						&& fragPos.Y < 255) {
						fragPos += lightDir;

						int xxx = Round(fragPos.X);
						int yyy = Round(fragPos.Z);

						if(fragPos.Y <= zfunc(xxx, yyy)) {
							lightAccum = 255*0.4;
							break;
						}
					}

					// The colour channels stay 0, so when overlaid the image darkens by its alpha
					// alone.
					SetPixelInMap(xx, yy, 0, (byte)lightAccum);
				}
			}

			var bmpdat = BitmapSource.Create(
				w, h,
				96.0, 96.0,
				PixelFormats.Bgra32,
				null,
				shadowMap, w*4);
			// Frozen so the bitmap can be used from a thread other than the one that built it.
			bmpdat.Freeze();
			return bmpdat;
		}
	}
}
