/*
 * Loads the host's menu images from PNG resources embedded in the assembly.
 */
using System.Drawing;

namespace ForceControl
{
    /// <summary>
    /// The host's images, embedded beside this file (blank placeholders).
    /// </summary>
    internal class Resource1
    {
        private static Bitmap Load(string name)
        {
            // Every property read opens the resource "ForceControl/<name>.png" again and returns a
            // new Bitmap, so each caller gets its own instance.
            using (var stream = typeof(Resource1).Assembly.GetManifestResourceStream("ForceControl/" + name + ".png"))
                return new Bitmap(stream);
        }

        internal static Bitmap BrowseDefinition_5577 { get { return Load("BrowseDefinition_5577"); } }
        internal static Bitmap SingleOutput_8170_16x { get { return Load("SingleOutput_8170_16x"); } }
    }
}
