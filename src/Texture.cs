using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Vector_Functions_3D
{
    /// <summary>
    /// An image for a material's map. cropped is the part of image that the UVs select; the
    /// renderer fills a face with cropped when it is set, else with image.
    /// </summary>
    public class Texture
    {
        public BitmapImage image = null;
        public ImageSource cropped = null;
        public int TextureId = 0;
        public List<UV> UVApply = new List<UV>();

        public Texture()
        {
        }

        public Texture(BitmapImage image)
        {
            this.image = image;
        }
    }
}
