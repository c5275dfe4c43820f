/*
 * Each property read loads a PNG embedded under the resource name "GarveRex.Properties." plus the
 * file name and returns it as a new Bitmap, so every read yields a separate image.
 */
using System.Drawing;

namespace GarveRex.Properties
{
    /// <summary>
    /// The images embedded in GarveRex.exe (Properties/*.png)
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap key_icon { get { return Load("key_icon.png"); } }

        internal static Bitmap remove_icon { get { return Load("remove_icon.png"); } }

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("GarveRex.Properties." + name));
        }
    }
}
