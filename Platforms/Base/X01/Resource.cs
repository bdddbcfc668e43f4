/*
 * Serves files embedded in the assembly under the X01 folder prefix; every property opens its
 * resource again on each read, and ResourceLoader finds those properties by name through
 * reflection.
 */
using System.Drawing;
using System.IO;

namespace Platforms.Base.X01
{
    /// <summary>
    /// The X01 platform's images (blank placeholders), the door-ajar sound and the controller program,
    /// embedded beside this file.
    /// </summary>
    public class Resource
    {
        private const string Folder = "Platforms/Base/X01/";

        private static Stream Open(string file)
        {
            return typeof(Resource).Assembly.GetManifestResourceStream(Folder + file);
        }

        private static Bitmap Load(string name)
        {
            // A Bitmap built from a stream needs that stream for its whole life, so it is copied
            // into a new Bitmap and both the stream and the first image can be disposed.
            using (var stream = Open(name + ".png"))
            using (var image = new Bitmap(stream))
                return new Bitmap(image);
        }

        /// <summary>
        /// Resources by name, as GetResource hands them out.
        /// </summary>
        public static ResourceLoader ResourceManager { get; } = new ResourceLoader();

        public class ResourceLoader
        {
            public object GetObject(string name)
            {
                // The properties are static, so GetValue takes null; an unknown name makes
                // GetProperty return null, and the method then returns null.
                return typeof(Resource).GetProperty(name)?.GetValue(null);
            }
        }

        /// <summary>
        /// Each read decodes the PNG again and returns a new Bitmap for the caller to dispose.
        /// </summary>
        public static Bitmap profile2 { get { return Load("profile2"); } }
        public static Bitmap monitor { get { return Load("monitor"); } }
        public static Bitmap session { get { return Load("session"); } }
        public static Bitmap connect { get { return Load("connect"); } }
        public static Bitmap terminal2 { get { return Load("terminal2"); } }
        public static Bitmap settings2 { get { return Load("settings2"); } }
        public static Bitmap service { get { return Load("service"); } }
        public static Bitmap debug { get { return Load("debug"); } }
        public static Bitmap p401cr { get { return Load("p401cr"); } }

        /// <summary>
        /// Each read opens a new stream, which the caller owns and disposes.
        /// </summary>
        public static Stream car_door_ajar { get { return Open("car_door_ajar.wav"); } }

        public static string ProgramCode
        {
            get
            {
                using (var reader = new StreamReader(Open("ProgramCode.dmc")))
                    return reader.ReadToEnd();
            }
        }
    }
}
