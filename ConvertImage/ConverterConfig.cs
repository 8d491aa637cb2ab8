using CALTADEX.Kit;

namespace ConvertImage
{
    /// <summary>
    /// Whether the converter inverts an image.
    /// </summary>
    public enum interp_t
    {
        /// <summary>Inverts a negative (an image with a bright background).</summary>
        AUTO,
        ALWAYS,
        NEVER,
    }

    /// <summary>
    /// What the converter makes of a colour image.
    /// </summary>
    public enum rgb_t
    {
        /// <summary>One grey channel.</summary>
        NO,
        /// <summary>One grey plane per colour channel.</summary>
        YES,
    }

    /// <summary>
    /// The converter's policies, kept in the per-application defaults of ConvertImage, which the
    /// converter reads at every start. Each setter saves at once; unset, they are AUTO and NO.
    /// </summary>
    public static class ConverterConfig
    {
        public const string appName = "ConvertImage";

        public static interp_t interp
        {
            get { return (interp_t)TLDefaultsDict.loadAppDefaults(appName).valueOrDefault("interp", (int)interp_t.AUTO); }
            set { save("interp", (int)value); }
        }

        public static rgb_t rgb
        {
            get { return (rgb_t)TLDefaultsDict.loadAppDefaults(appName).valueOrDefault("rgb", (int)rgb_t.NO); }
            set { save("rgb", (int)value); }
        }

        static void save(string key, int value)
        {
            var defaults = TLDefaultsDict.loadAppDefaults(appName);
            defaults[key] = value;
            TLDefaultsDict.saveAppDefaults(defaults, appName);
        }
    }
}
