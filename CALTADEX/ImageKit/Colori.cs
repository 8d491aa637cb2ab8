using System.Globalization;
using System.Linq;

namespace CALTADEX.ImageKit {
	/// <summary>
	/// An 8-bit ARGB colour that needs no UI library.
	/// </summary>
	public struct Colori {
		public byte a,r,g,b;

		public Colori(byte a,byte r,byte g,byte b) {
			this.a = a;
			this.r = r;
			this.g = g;
			this.b = b;
		}

		/// <summary>
		/// Reads "#rgb", "#rrggbb" or "#aarrggbb" (the # is optional); anything else gives transparent black.
		/// </summary>
		public static Colori fromHTML(string html) {
			var s = (html ?? "").TrimStart('#');
			if (s.Length == 3)
				s = string.Concat(s.Select(c => new string(c,2)));
			if (s.Length == 6)
				s = "FF" + s;
			uint v;
			if (s.Length != 8 || !uint.TryParse(s,NumberStyles.HexNumber,CultureInfo.InvariantCulture,out v))
				return new Colori();
			return new Colori((byte)(v >> 24),(byte)(v >> 16),(byte)(v >> 8),(byte)v);
		}

		/// <summary>
		/// "#AARRGGBB", which fromHTML reads back.
		/// </summary>
		public string HTMLString() {
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",a,r,g,b);
		}
	}

	public static class Coloris {
		public static readonly Colori black = new Colori(255,0,0,0);
		public static readonly Colori white = new Colori(255,255,255,255);
		public static readonly Colori magenta = new Colori(255,255,0,255);
		public static readonly Colori red = new Colori(255,255,0,0);
		public static readonly Colori green = new Colori(255,0,255,0);
		public static readonly Colori cyan = new Colori(255,0,255,255);
	}
}
