using System.Collections.Generic;

namespace CALTADEX.ImageKit {
	/// <summary>
	/// The TIFF tags an image carries besides its pixels: tag number to the tag's values.
	/// </summary>
	public sealed class ImageTags : Dictionary<int,object[]> {
		public void AddRange(ImageTags tags) {
			foreach (var t in tags)
				this[t.Key] = t.Value;
		}

		public bool Contains(int tag) {
			return ContainsKey(tag);
		}
	}
}

namespace CALTADEX.ImageKit.Internal {
	public static class CustomTags {
		public const int ResolutionUnit = 296;
	}
}
