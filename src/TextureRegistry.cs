/*
 * Links an image to a 20-pixel preview grid, a set of three or four UV points and a cropped copy
 * of the image, and defines small mutable UV and 2D vector types. Each TextureRegistry constructor
 * loads the image into a Texture and fills the preview from the same source. It then computes UVs
 * at once, and again when the bitmap's DownloadCompleted event fires. Default UVs are placed
 * around the image centre as percentages of its pixel size, while preset UVs are kept as given and
 * only converted back to pixel coordinates. Both paths end in cropToUV, which posts work to the
 * image's dispatcher that stores a crop centred on the UVs' bounding box into the Texture's
 * cropped field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;

namespace Vector_Functions_3D
{


    //Parameters for texture inputs
    public class TextureRegistry
    {
        /// <summary>
        /// The Texture whose image supplies the pixel sizes for every UV computation and whose
        /// cropped field receives the result of cropToUV; the constructor taking a ref Texture
        /// shares it with the caller.
        /// </summary>
        private Texture m_textureObj = null;
        /// <summary>
        /// Holds -1 for instances built by the noId and preset constructors; otherwise an explicit
        /// id or one issued from the shared counter.
        /// </summary>
        private int m_textureId = 0;

        private string m_update = "Update";
        private string m_delete = "Delete";
        /// <summary>
        /// Next id handed out by the auto-numbering constructor; being static it is shared by every
        /// instance, and the constructor taking an explicit id also moves it.
        /// </summary>
        public static int THREE_TextureRegistryCount = 1;

        /// <summary>
        /// A 20 by 20 grid whose background is the image stretched to fill it, built from the image
        /// source separately from m_textureObj's bitmap.
        /// </summary>
        private Grid m_imageSample = null;

        /// <summary>
        /// Normalised UVs where u is x over width and v is 1 minus y over height, so v grows upward
        /// while pixel y grows downward.
        /// </summary>
        private List<UV> m_uvs = new List<UV>();
        /// <summary>
        /// The same points in pixel coordinates, with y measured down from the top of the image.
        /// </summary>
        private List<UV> m_uvsNoTranslate = new List<UV>();

        /// <summary>
        /// Point count of the UV polygon; the UV setup handles 3 and 4, and cropToUV treats any
        /// value other than 3 as 4.
        /// </summary>
        private int m_uvsSides = 3;

        /// <summary>
        /// The setter stores the list reference itself, so later changes to the caller's list show
        /// up here; cropToUV reads entries 0 to 2 or 0 to 3 from it.
        /// </summary>
        public List<UV> Uvs
        {
            get
            {
                return m_uvs;
            }
            set
            {
                this.m_uvs = value;
            }
        }

        public List<UV> UvsNoTranslate
        {
            get
            {
                return m_uvsNoTranslate;
            }
            set
            {
                this.m_uvsNoTranslate = value;
            }
        }

        public int UvsSides
        {
            get
            {
                return m_uvsSides;
            }
            set
            {
                this.m_uvsSides = value;
            }
        }

        public int TextureId
        {
            get
            {
                return m_textureId;
            }
            set
            {
                this.m_textureId = value;
            }
        }

        public Grid ImageSample
        {
            get
            {
                return m_imageSample;
            }
            set
            {
                m_imageSample = value;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no texture, the local path when IsLocalPath
        /// accepts the absolute URI, and the absolute URI otherwise.
        /// </summary>
        public string ImageSource
        {
            get
            {
                string strToReturn = "";
                if (m_textureObj != null)
                {
                    strToReturn = m_textureObj.image.UriSource.AbsoluteUri;
                }

                if (m_textureObj != null && IsLocalPath(strToReturn))
                {
                    strToReturn = m_textureObj.image.UriSource.LocalPath;
                }
                return strToReturn;
            }
            set
            {
                // Only the texture's bitmap is replaced: no DownloadCompleted handler is attached
                // to the new bitmap here, and the preview grid, UVs and crop keep their values
                // until a recompute method runs; a null texture throws here.
                m_textureObj.image = new BitmapImage(new Uri(value));
            }
        }

        public string Update
        {
            get
            {
                return m_update;
            }
            set
            {
                this.m_update = value;
            }
        }

        public string Delete
        {
            get
            {
                return m_delete;
            }
            set
            {
                this.m_delete = value;
            }
        }

        public Texture TextureObj
        {
            get
            {
                return m_textureObj;
            }
            set
            {
                this.m_textureObj = value;
            }
        }

        /// <summary>
        /// Uses the given id and sets the shared counter to id + 1 whatever its current value, so
        /// with the counter at 5 and id 2 the next auto-numbered instance gets 3. The image is
        /// loaded twice from imgSrc, once for the texture and once for the preview brush.
        /// </summary>
        public TextureRegistry(int id, string imgSrc, int polSides)
        {
            this.m_textureId = id;
            THREE_TextureRegistryCount = id + 1;
            this.m_textureObj = new Texture(new BitmapImage(new Uri(imgSrc)));

            this.m_imageSample = new Grid();
            this.m_imageSample.Width = 20;
            this.m_imageSample.Height = 20;
            ImageBrush Image3DImageSampleBrush = new ImageBrush(new BitmapImage(new Uri(imgSrc)));
            Image3DImageSampleBrush.Stretch = Stretch.Fill;
            this.m_imageSample.Background = Image3DImageSampleBrush;

            this.UvsSides = polSides;
            // The immediate call uses whatever pixel size the bitmap reports now; the handler
            // repeats the work after a download finishes.
            m_textureObj.image.DownloadCompleted += image_DownloadCompleted;
            recomputeValues();
        }

        public TextureRegistry(string imgSrc, int polSides)
        {
            // Post-increment: this instance takes the counter's current value and the counter
            // moves one past it, so with the initial value the first instance gets 1.
            this.m_textureId = THREE_TextureRegistryCount++;
            this.m_textureObj = new Texture(new BitmapImage(new Uri(imgSrc)));

            this.m_imageSample = new Grid();
            this.m_imageSample.Width = 20;
            this.m_imageSample.Height = 20;
            ImageBrush Image3DImageSampleBrush = new ImageBrush(new BitmapImage(new Uri(imgSrc)));
            Image3DImageSampleBrush.Stretch = Stretch.Fill;
            this.m_imageSample.Background = Image3DImageSampleBrush;

            this.UvsSides = polSides;
            m_textureObj.image.DownloadCompleted += image_DownloadCompleted;
            recomputeValues();
        }

        //with noId
        public TextureRegistry(string imgSrc, int polSides, bool noId)
        {
            // Id -1 leaves the shared counter untouched; the noId flag's value is never read.
            this.m_textureId = -1;
            this.m_textureObj = new Texture(new BitmapImage(new Uri(imgSrc)));

            this.m_imageSample = new Grid();
            this.m_imageSample.Width = 20;
            this.m_imageSample.Height = 20;
            ImageBrush Image3DImageSampleBrush = new ImageBrush(new BitmapImage(new Uri(imgSrc)));
            Image3DImageSampleBrush.Stretch = Stretch.Fill;
            this.m_imageSample.Background = Image3DImageSampleBrush;

            this.UvsSides = polSides;
            m_textureObj.image.DownloadCompleted += image_DownloadCompleted;
            recomputeValues();
        }

        //for presets
        public TextureRegistry(string imgSrc, int polSides, List<UV> uvs)
        {
            // Preset UVs are kept and only converted to pixel coordinates; the preselection
            // handler redoes that conversion after a download instead of replacing the UVs with
            // defaults.
            this.m_textureId = -1;
            this.m_textureObj = new Texture(new BitmapImage(new Uri(imgSrc)));

            this.m_imageSample = new Grid();
            this.m_imageSample.Width = 20;
            this.m_imageSample.Height = 20;
            ImageBrush Image3DImageSampleBrush = new ImageBrush(new BitmapImage(new Uri(imgSrc)));
            Image3DImageSampleBrush.Stretch = Stretch.Fill;
            this.m_imageSample.Background = Image3DImageSampleBrush;

            this.UvsSides = polSides;
            // uvs must hold at least two points, and three or four to match polSides, because
            // configurePreselectUVS and cropToUV index them directly.
            this.Uvs = uvs;
            m_textureObj.image.DownloadCompleted += image_DownloadCompletedWithPreselection;
            recomputePreselectValues();
        }

        //for presets
        public TextureRegistry(string imgSrc, int polSides, List<UV> uvs, ref Texture thisTX)
        {
            this.m_textureId = -1;
            // The caller's Texture object is shared rather than copied, so the crop written later
            // lands in the caller's object and the handler is added to its bitmap; the preview
            // brush still loads a fresh bitmap from imgSrc.
            this.m_textureObj = thisTX;

            this.m_imageSample = new Grid();
            this.m_imageSample.Width = 20;
            this.m_imageSample.Height = 20;
            ImageBrush Image3DImageSampleBrush = new ImageBrush(new BitmapImage(new Uri(imgSrc)));
            Image3DImageSampleBrush.Stretch = Stretch.Fill;
            this.m_imageSample.Background = Image3DImageSampleBrush;

            this.UvsSides = polSides;
            this.Uvs = uvs;
            m_textureObj.image.DownloadCompleted += image_DownloadCompletedWithPreselection;
            recomputePreselectValues();
        }

        /// <summary>
        /// Rebuilds the default UVs from the downloaded size, replacing the ones set earlier.
        /// </summary>
        private void image_DownloadCompleted(object sender, EventArgs e)
        {
            recomputeValues();
        }

        private void image_DownloadCompletedWithPreselection(object sender, EventArgs e)
        {
            recomputePreselectValues();
        }

        /// <summary>
        /// Places default UV points using integer percentages of the image size; 40 * w / 100
        /// divides as integers before widening to double, so w = 257 gives 102, not 102.8.
        /// </summary>
        public void configureUVS()
        {
            int w = m_textureObj.image.PixelWidth;
            int h = m_textureObj.image.PixelHeight;


            // Bottom edge of the shape sits 60% down the image and spans 40% to 60% across.
            double x1 = 40 * w / 100;
            double y1 = h - 40 * h / 100;
            double x2 = 60 * w / 100;
            double y2 = h - 40 * h / 100;

            double x3 = 0;
            double y3 = 0;

            double x4 = 0;
            double y4 = 0;

            // Triangle apex at 50% across and 40% down; a 100x100 image gives pixel points
            // (40,60), (60,60), (50,40) and UVs (0.4,0.4), (0.6,0.4), (0.5,0.6).
            if (m_uvsSides == 3)
            {
                x3 = 50 * w / 100;
                y3 = h - 60 * h / 100;

                Uvs = new List<UV>() {
                    new UV(    translateToU( x1, w),   translateToV( y1, h )), 
                    new UV(    translateToU( x2, w),   translateToV( y2, h )),
                    new UV(    translateToU( x3, w),   translateToV( y3, h ))
                    };

                UvsNoTranslate = new List<UV>() {
                    new UV(  x1, y1 ), 
                    new UV(  x2, y2 ),
                    new UV( x3 , y3 )
                    };
            }

            // Square from 40% to 60% on both axes, listed bottom-left, bottom-right, top-right,
            // top-left on screen. Side counts other than 3 or 4 leave both lists unchanged before
            // the crop.
            if (m_uvsSides == 4)
            {
                x3 = 60 * w / 100;
                y3 = h - 60 * h / 100;

                x4 = 40 * w / 100;
                y4 = h - 60 * h / 100;
                Uvs = new List<UV>() {
                    
                    new UV(    translateToU( x1, w),   translateToV( y1, h )), 
                    new UV(    translateToU( x2, w),   translateToV( y2, h )),
                    new UV(    translateToU( x3, w),   translateToV( y3, h )),
                    new UV(    translateToU( x4, w),   translateToV( y4, h ))
                    };

                UvsNoTranslate = new List<UV>() {
                    new UV(  x1, y1 ), 
                    new UV(  x2, y2 ),
                    new UV( x3 , y3 ),
                    new UV( x4 , y4 )
                };
            }
            // The crop is refreshed from the new Uvs, but it runs later on the dispatcher, not
            // before this method returns.
            cropToUV();
        }

        /// <summary>
        /// Inverse of translateToU and translateToV: turns the stored Uvs into pixel coordinates
        /// with y from the top, so u = 0.5, v = 0.25 on a 200x100 image gives (100, 75). Uvs itself
        /// is left unchanged.
        /// </summary>
        public void configurePreselectUVS()
        {
            int w = m_textureObj.image.PixelWidth;
            int h = m_textureObj.image.PixelHeight;


            // The first two points are read before the side count is checked, so a list with fewer
            // than two entries throws ArgumentOutOfRangeException, which nothing here catches.
            double x1 = this.Uvs[0].u * w;
            double y1 = h - this.Uvs[0].v * h;
            double x2 = this.Uvs[1].u * w;
            double y2 = h - this.Uvs[1].v * h;

            double x3 = 0;
            double y3 = 0;

            double x4 = 0;
            double y4 = 0;

            if (m_uvsSides == 3)
            {
                x3 = this.Uvs[2].u * w;
                y3 = h - this.Uvs[2].v * h;
                UvsNoTranslate = new List<UV>() {
                    new UV(  x1, y1 ), 
                    new UV(  x2, y2 ),
                    new UV( x3 , y3 )
                    };
            }

            if (m_uvsSides == 4)
            {
                x3 = this.Uvs[2].u * w;
                y3 = h - this.Uvs[2].v * h;

                x4 = this.Uvs[3].u * w;
                y4 = h - this.Uvs[3].v * h;
                UvsNoTranslate = new List<UV>() {
                    new UV(  x1, y1 ), 
                    new UV(  x2, y2 ),
                    new UV( x3 , y3 ),
                    new UV( x4 , y4 )
                };
            }
            cropToUV();
        }

        public void recomputeValues()
        {
            configureUVS();
        }
        public void recomputePreselectValues()
        {
            configurePreselectUVS();
        }

        /// <summary>
        /// Pixel x becomes a fraction of the width; with a zero width, double division yields NaN
        /// or infinity rather than an exception.
        /// </summary>
        private double translateToU(double thisvalue, double width)
        {
            return (thisvalue * 1.0 / width);
        }

        /// <summary>
        /// Flips the axis, so y = 0 at the top maps to v = 1 and y = height maps to v = 0.
        /// </summary>
        private double translateToV(double thisvalue, double height)
        {
            return (1 - thisvalue * 1.0 / height);
        }
        public bool IsLocalPath(string p)
        {
            try
            {
                if (p.ToLower().StartsWith(@"http:\") ||
                    p.ToLower().StartsWith(@"https:\"))
                {
                    return false;
                }
                Uri uri = new Uri(p);
                return uri.IsFile;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Does nothing when there is no texture to store into.
        /// </summary>
        public void setCroppedImage(ImageSource thisSrc)
        {
            if (m_textureObj != null)
            {
                m_textureObj.cropped = thisSrc;
            }
        }

        /// <summary>
        /// Queues the crop on the image's dispatcher at Normal priority, so it runs on that thread
        /// later and reads Uvs as they are at that moment. Failures inside the queued work are
        /// swallowed and leave the previous crop in place; the outer catch covers failures in
        /// reaching the dispatcher, such as a null texture.
        /// </summary>
        public void cropToUV()
        {
            try
            {
                this.m_textureObj.image.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        try
                        {
                            // Triangle branch; the else branch handles every other side count and
                            // reads four points.
                            if (this.m_uvsSides == 3)
                            {
                                double avgX = 0;
                                double avgY = 0;
                                // Pixel coordinates with y measured from the top, the same
                                // convention as UvsNoTranslate.
                                List<double> xCoords = new List<double>()
                                {
                                    Uvs[0].u * this.m_textureObj.image.PixelWidth,
                                    Uvs[1].u * this.m_textureObj.image.PixelWidth,
                                    Uvs[2].u * this.m_textureObj.image.PixelWidth
                                };
                                List<double> yCoords = new List<double>()
                                {
                                    this.m_textureObj.image.PixelHeight -Uvs[0].v * this.m_textureObj.image.PixelHeight,
                                    this.m_textureObj.image.PixelHeight - Uvs[1].v * this.m_textureObj.image.PixelHeight,
                                    this.m_textureObj.image.PixelHeight -Uvs[2].v * this.m_textureObj.image.PixelHeight
                                };
                                // Sorting ascending and taking the first element gives the
                                // minimum; the descending sorts give the maximum.
                                double minX = xCoords.OrderBy(x => x).ToArray()[0];
                                double minY = yCoords.OrderBy(y => y).ToArray()[0];
                                double maxX = xCoords.OrderByDescending(x => x).ToArray()[0];
                                double maxY = yCoords.OrderByDescending(y => y).ToArray()[0];
                                double width = maxX - minX;
                                double height = maxY - minY;
                                // Centre of the bounding box around the points.
                                avgX = minX + width / 2;
                                avgY = minY + height / 2;
                                // halfwidthRight is the centre's distance to the left edge and
                                // halfwidthLeft its distance to the right edge; the shorter
                                // becomes half the crop width, so the crop is centred on the box
                                // and touches the nearer edge.
                                double halfwidthRight = avgX;
                                double halfwidthLeft = this.m_textureObj.image.PixelWidth - avgX;
                                double halfheightUp = avgY;
                                double halfheightDown = this.m_textureObj.image.PixelHeight - avgY;
                                double x = 0;
                                double crWidth = 0;
                                // With width 100 and centre 30, distances 30 and 70 give x = 0 and
                                // width 60; with centre 80, distances 80 and 20 give x = 60 and
                                // width 40. A tie takes this branch and covers the full width.
                                if (halfwidthRight <= halfwidthLeft)
                                {
                                    x = 0;
                                    crWidth = halfwidthRight * 2;
                                }
                                if (halfwidthLeft < halfwidthRight)
                                {
                                    x = avgX - halfwidthLeft;
                                    crWidth = halfwidthLeft * 2;
                                }
                                double y = 0;
                                double crHeight = 0;
                                // Same rule vertically; the default 100x100 triangle has its
                                // centre at (50, 50), so its crop covers the whole image.
                                if (halfheightUp <= halfheightDown)
                                {
                                    y = 0;
                                    crHeight = halfheightUp * 2;
                                }
                                if (halfheightDown < halfheightUp)
                                {
                                    y = avgY - halfheightDown;
                                    crHeight = halfheightDown * 2;
                                }

                                // Each bound is floored before conversion, so a width of 59.6
                                // becomes 59 pixels.
                                CroppedBitmap crop = new CroppedBitmap(this.m_textureObj.image, new Int32Rect(Convert.ToInt32(Math.Floor(x)), Convert.ToInt32(Math.Floor(y)), Convert.ToInt32(Math.Floor(crWidth)), Convert.ToInt32(Math.Floor(crHeight))));
                                setCroppedImage(crop);
                            }
                            else
                            {
                                // Quadrilateral branch, reached for any side count other than 3,
                                // applying the same centring rule over four points.
                                double avgX = 0;
                                double avgY = 0;
                                List<double> xCoords = new List<double>()
                                {
                                    Uvs[0].u * this.m_textureObj.image.PixelWidth,
                                    Uvs[1].u * this.m_textureObj.image.PixelWidth,
                                    Uvs[2].u * this.m_textureObj.image.PixelWidth,
                                    Uvs[3].u * this.m_textureObj.image.PixelWidth
                                };
                                List<double> yCoords = new List<double>()
                                {
                               this.m_textureObj.image.PixelHeight -    Uvs[0].v * this.m_textureObj.image.PixelHeight,
                               this.m_textureObj.image.PixelHeight -    Uvs[1].v * this.m_textureObj.image.PixelHeight,
                               this.m_textureObj.image.PixelHeight -    Uvs[2].v * this.m_textureObj.image.PixelHeight,
                               this.m_textureObj.image.PixelHeight -    Uvs[3].v * this.m_textureObj.image.PixelHeight
                                };
                                double minX = xCoords.OrderBy(x => x).ToArray()[0];
                                double minY = yCoords.OrderBy(y => y).ToArray()[0];
                                double maxX = xCoords.OrderByDescending(x => x).ToArray()[0];
                                double maxY = yCoords.OrderByDescending(y => y).ToArray()[0];
                                double width = maxX - minX;
                                double height = maxY - minY;
                                avgX = minX + width / 2;
                                avgY = minY + height / 2;
                                double halfwidthRight = avgX;
                                double halfwidthLeft = this.m_textureObj.image.PixelWidth- avgX;
                                double halfheightUp = avgY;
                                double halfheightDown = this.m_textureObj.image.PixelHeight-avgY;
                                double x = 0;
                                double crWidth = 0;
                                if (halfwidthRight <= halfwidthLeft)
                                {
                                    x = 0;
                                    crWidth = halfwidthRight * 2;
                                }
                                if (halfwidthLeft < halfwidthRight)
                                {
                                    x = avgX - halfwidthLeft;
                                    crWidth = halfwidthLeft * 2;
                                }
                                double y = 0;
                                double crHeight = 0;
                                if (halfheightUp <= halfheightDown)
                                {
                                    y = 0;
                                    crHeight = halfheightUp * 2;
                                }
                                if (halfheightDown < halfheightUp)
                                {
                                    y = avgY - halfheightDown;
                                    crHeight = halfheightDown * 2;
                                }

                                CroppedBitmap crop = new CroppedBitmap(this.m_textureObj.image, new Int32Rect(Convert.ToInt32(Math.Floor(x)), Convert.ToInt32(Math.Floor(y)), Convert.ToInt32(Math.Floor(crWidth)), Convert.ToInt32(Math.Floor(crHeight))));
                                setCroppedImage(crop);
                            }


                        }
                        catch (Exception)
                        {
                        }

                    }));

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Shallow copy: the clone shares the Texture, preview grid and both UV lists with this
        /// instance, and keeps the same id without touching the counter.
        /// </summary>
        public TextureRegistry clone()
        {
            return (TextureRegistry)this.MemberwiseClone();

        }
    }

    /// <summary>
    /// Mutable texture coordinate pair; in TextureRegistry, u runs across from the left and v up
    /// from the bottom, both as fractions.
    /// </summary>
    public class UV
    {
        public UV() : this(0, 0)
        {

        }

        public double u = 0, v = 0;

        public UV(double u, double v)
        {
            this.u = u;
            this.v = v;
        }

        public void set(double u, double v)
        {

            this.u = u;
            this.v = v;
        }

        public void copy(UV uv)
        {
            this.u = uv.u;
            this.v = uv.v;

        }

        /// <summary>
        /// Moves this point toward uv by the fraction alpha: from (0,0) toward (1,2) with alpha
        /// 0.25 gives (0.25, 0.5); alpha 1 lands on uv, and values outside 0 to 1 extrapolate.
        /// </summary>
        public void lerpSelf(UV uv, double alpha)
        {
            this.u += (uv.u - this.u) * alpha;
            this.v += (uv.v - this.v) * alpha;

        }

        /// <summary>
        /// Both fields are doubles, so this memberwise copy is fully independent of the source.
        /// </summary>
        public UV clone()
        {
            return (UV)this.MemberwiseClone();

        }
    }

    /// <summary>
    /// Mutable 2D vector whose methods write their result into this instance; only set returns the
    /// instance for chaining.
    /// </summary>
    public class Vector2
    {
        public Vector2() : this(0, 0)
        {

        }
        public double x = 0, y = 0;
        public Vector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
        public Vector2 set(double x, double y)
        {

            this.x = x;
            this.y = y;
            return this;
        }
        public void setX(double x)
        {

            this.x = x;

        }
        public void setY(double y)
        {
            this.y = y;

        }
        public void copy(Vector2 thisV)
        {
            this.x = thisV.x;
            this.y = thisV.y;

        }
        /// <summary>
        /// Overwrites this with a + b; this may also be one of the operands.
        /// </summary>
        public void add(Vector2 a, Vector2 b)
        {
            this.x = a.x + b.x;
            this.y = a.y + b.y;

        }
        public void addSelf(Vector2 v)
        {
            this.x += v.x;
            this.y += v.y;

        }
        public void addScalar(double s)
        {
            this.x += s;
            this.y += s;

        }
        public void sub(Vector2 a, Vector2 b)
        {
            this.x = a.x - b.x;
            this.y = a.y - b.y;

        }
        public void subSelf(Vector2 v)
        {
            this.x -= v.x;
            this.y -= v.y;

        }
        public void multiply(Vector2 a, Vector2 b)
        {
            this.x = a.x * b.x;
            this.y = a.y * b.y;

        }
        public void multiplySelf(Vector2 v)
        {
            this.x *= v.x;
            this.y *= v.y;

        }

        public void multiplyScalar(double s)
        {
            this.x *= s;
            this.y *= s;

        }
        /// <summary>
        /// There is no zero check here, so a zero component gives infinity or NaN under double
        /// division, unlike divideScalar.
        /// </summary>
        public void divideSelf(Vector2 v)
        {
            this.x /= v.x;
            this.y /= v.y;

        }

        /// <summary>
        /// The two comparisons test for a nonzero divisor; zero, and NaN since it fails both, set
        /// the vector to (0,0) instead of dividing.
        /// </summary>
        public void divideScalar(double s)
        {
            if (s > 0 || s < 0)
            {
                this.x /= s;
                this.y /= s;

            }
            else
            {
                this.x = 0;
                this.y = 0;

            }

        }
        public void negate()
        {
            multiplyScalar(-1);
        }

        public double dot(Vector2 v)
        {
            return this.x * v.x + this.y * v.y;

        }
        public double lengthSq()
        {
            return this.x * this.x + this.y * this.y;

        }
        public double length()
        {
            return Math.Sqrt(lengthSq());

        }
        /// <summary>
        /// A zero-length vector stays (0,0) through divideScalar's zero branch.
        /// </summary>
        public void normalize()
        {
            divideScalar(length());

        }
        public double distanceTo(Vector2 v)
        {
            return Math.Sqrt(distanceToSquared(v));

        }
        /// <summary>
        /// Allocates a temporary vector for the difference, leaving both operands unchanged.
        /// </summary>
        public double distanceToSquared(Vector2 v)
        {
            Vector2 dVect = new Vector2();
            dVect.sub(this, v);
            return dVect.lengthSq();

        }
        /// <summary>
        /// Normalises then scales: (3,4) with l = 10 becomes (0.6,0.8) and then (6,8); a zero
        /// vector stays zero.
        /// </summary>
        public void setLength(double l)
        {
            normalize();
            multiplyScalar(l);

        }
        public void lerpSelf(Vector2 v, double alpha)
        {
            this.x += (v.x - x) * alpha;
            this.y += (v.y - y) * alpha;

        }
        /// <summary>
        /// Compares exactly with no tolerance, so values reached by different arithmetic paths may
        /// compare unequal.
        /// </summary>
        public bool equals(Vector2 v)
        {
            return ((v.x == this.x) && (v.y == this.y));

        }
        /// <summary>
        /// The threshold applies to the squared length, meaning a length under 0.01, so (0.007,
        /// 0.007) counts as zero.
        /// </summary>
        public bool isZero()
        {
            return lengthSq() < 0.0001;

        }
        /// <summary>
        /// Both fields are doubles, so the copy is independent of this instance.
        /// </summary>
        public Vector2 clone()
        {
            return (Vector2)this.MemberwiseClone();

        }
    }


}
