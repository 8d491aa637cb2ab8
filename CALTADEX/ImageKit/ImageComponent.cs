/*
 * Holds the value types that describe how one grey image is shown: an intensity range, a colour
 * spectrum of positioned colours, and a named component that bundles both with its image.
 * FalseColorMapper turns a spectrum into a function from a normalized intensity to a colour by
 * blending the two notches around that intensity. Spectra are compared and hashed by notch
 * contents, not by array identity.
 */
using System;
using System.Linq;

namespace CALTADEX.ImageKit 
{
	public struct histogramRange_t 
	{
		public int hi {get;set;}
		public int lo {get;set;}
	}

	public struct imageComponent_t 
	{
		public histogramRange_t range {get;set;}
		public ImageMemory imageMemory {get;set;}
		public string name {get;set;}
		public colorSpectrum_t colorSpectrum {get;set;}

		public override int GetHashCode()
		{
			// Combines field hashes.
			return range.GetHashCode() ^ imageMemory.GetHashCode() ^ (name ?? "").GetHashCode() ^ colorSpectrum.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Equal when every field is equal; null or another type is not equal.
			return obj is imageComponent_t o && range.Equals(o.range) && imageMemory == o.imageMemory && name == o.name && colorSpectrum.Equals(o.colorSpectrum);
		}
	}

	public struct colorSpectrum_t
	{
		public struct colorNotch_t {
			public Colori c {get;set;}
			public double p {get;set;}
		}
		public static readonly colorSpectrum_t blackZero = new colorSpectrum_t() { notches = new colorNotch_t[] {new colorNotch_t() { p = 0.0, c = Coloris.black },new colorNotch_t() { p = 1.0, c = Coloris.white}}};
		public static readonly colorSpectrum_t whiteZero = new colorSpectrum_t() { notches = new colorNotch_t[] {new colorNotch_t() { p = 0.0, c = Coloris.white },new colorNotch_t() { p = 1.0, c = Coloris.black}}};
		/// <summary>
		/// This is a struct copy, so def and whiteZero refer to the same notch array.
		/// </summary>
		public static readonly colorSpectrum_t def = whiteZero;

		/// <summary>
		/// Positions p run from 0 to 1 in the presets, and the mapper relies on the notches being
		/// in ascending p.
		/// </summary>
		public colorNotch_t[] notches {get;set;}

		public override int GetHashCode()
		{
			// The hash comes from the notches' values, so two spectra with identical notches in
			// separate arrays hash alike.
			return notches.Aggregate(17, (h, n) => h * 31 + n.GetHashCode());
		}

		public override bool Equals(object obj)
		{
			return obj is colorSpectrum_t o && notches.SequenceEqual(o.notches);
		}

		public static colorSpectrum_t simple(Colori a,Colori b)
		{
			return new colorSpectrum_t() {
				notches = new colorNotch_t[]{
					new colorNotch_t() { p = 0.0,c = a},
					new colorNotch_t() { p = 1.0,c = b},
				}	
			};
		}

		public static colorSpectrum_t simple(Colori b)
		{
			return new colorSpectrum_t() {
				notches = new colorNotch_t[]{
					new colorNotch_t() { p = 0.0,c = Coloris.black},
					new colorNotch_t() { p = 1.0,c = b},
				}	
			};
		}
	}

	public static class FalseColorMapper {
		public static Func<double,Colori> mapFromDisplaySettings(colorSpectrum_t disp) {
			if (disp.notches.Length < 2) {
					// Fewer than two notches leave nothing to blend between, so every intensity
					// maps to magenta.
					return (_) =>Coloris.magenta;
			}

			return (intensity) => {
					// Searches from the last segment down for the first notch at or below
					// intensity; an intensity below the first notch's p gets magenta.
					for (int i = disp.notches.Length - 2;i >= 0;i --) {
						if (intensity >= disp.notches[i].p) {
							// This is the fraction across the segment. For notches at 0 and 1,
							// intensity 0.25 gives 75% of the lower colour and 25% of the upper,
							// with each channel truncated to a byte.
							var blend = (intensity - disp.notches[i].p)/(disp.notches[i+1].p - disp.notches[i].p);
							return new Colori(255,
								(byte)(disp.notches[i].c.r * (1.0-blend ) + disp.notches[i+1].c.r * blend),
								(byte)(disp.notches[i].c.g * (1.0-blend) + disp.notches[i+1].c.g * blend),
								(byte)(disp.notches[i].c.b * (1.0-blend) + disp.notches[i+1].c.b * blend)
								);
						}
					}
					return Coloris.magenta;
				};
		}
	}
}
