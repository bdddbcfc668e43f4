/*
 * Loads the shared images for the dialogs and pages from PNG resources embedded in this assembly,
 * decoding a fresh bitmap on each property read.
 */
using System.Drawing;

namespace PlatformCommon
{
    /// <summary>
    /// Images shared by the dialogs and pages, embedded beside this file (blank placeholders).
    /// </summary>
    public static class ResourceCommon
    {
        /// <summary>
        /// The decoded image is copied so the resource stream and the first bitmap can be disposed
        /// at once. Each call returns a new Bitmap that belongs to the caller.
        /// </summary>
        private static Bitmap Load(string name)
        {
            using (var stream = typeof(ResourceCommon).Assembly.GetManifestResourceStream("PlatformCommon/" + name + ".png"))
            using (var image = new Bitmap(stream))
                return new Bitmap(image);
        }

        /// <summary>
        /// Every read decodes the resource again and returns a separate bitmap.
        /// </summary>
        public static Bitmap platform { get { return Load("platform"); } }
        public static Bitmap Security_Shields_Critical_32xLG_color { get { return Load("Security_Shields_Critical_32xLG_color"); } }
        public static Bitmap StatusAnnotations_Complete_and_ok_32xLG_color { get { return Load("StatusAnnotations_Complete_and_ok_32xLG_color"); } }
        public static Bitmap StatusAnnotations_Critical_32xLG_color { get { return Load("StatusAnnotations_Critical_32xLG_color"); } }
        public static Bitmap StatusAnnotations_Help_and_inconclusive_32xLG_color { get { return Load("StatusAnnotations_Help_and_inconclusive_32xLG_color"); } }
        public static Bitmap StatusAnnotations_Information_32xLG_color { get { return Load("StatusAnnotations_Information_32xLG_color"); } }
    }
}
