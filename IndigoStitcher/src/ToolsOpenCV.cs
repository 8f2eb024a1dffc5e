/*
 * Stitches grayscale images with Emgu CV. FeatureMatch finds a homography between two images and
 * returns the overlay's four corners mapped through it, in the order bottom-left, bottom-right,
 * top-right, top-left. The shift-based transforms read X from corner 0 and Y from corner 3 to move
 * or warp the first image of a pair onto a canvas that holds the second. ApplyTransfrom picks
 * crop, feather or default compositing by blending type. Crop, feather and matrix variants then
 * fade a seam strip with MergeGradientHorizontal or MergeGradientVertical, which weight two
 * same-sized strips with opposing ramps from GradientMask through BlendLinear. GetContours turns
 * an image into a filled, eroded footprint mask that limits copies and blends, and Minimums and
 * PreviousLength are caller-owned arrays that carry running shift values across successive pair
 * calls.
 */
using BitMiracle.LibTiff.Classic;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Features2D;
using Emgu.CV.Stitching;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using systemIO = System.IO;
using OSTools = SeldeTia.Util.DirectoryTools;

namespace IndigoStitcher
{
    /// <summary>
    /// This class contains all the functionlity for image processing.
    /// </summary>
    public static class ToolsOpenCV
    {
        /// <summary>
        /// This method returns the total number of images to work with.
        /// </summary>
        /// <param name="Path">Path of the project as a string.</param>
        /// <param name="ImagesPerRow">Total images per row per image strip.</param>
        /// <returns>The total number of images to work with as integer.</returns>
        public static int GetTotalImages(string Path, int ImagesPerRow)
        {
            // Passes the row grouping from Tools.GetRowPaths to Tools.GetImageCountFromList and
            // returns that count, so the total follows however those helpers group and count the
            // paths.
            List<List<string>> imagePaths = Tools.GetRowPaths(Path, ImagesPerRow);
            return Tools.GetImageCountFromList(imagePaths);
        }

        /// <summary>
        /// This method returns the list of images to work for the image at hand.
        /// </summary>
        /// <param name="Path">Path of the project as a string.</param>
        /// <returns>The list of images to work with as </returns>
        public static List<string> GetImages(string Path)
        {
            // Hands the project path to Tools.GetImageFiles and returns its list unchanged.
            return Tools.GetImageFiles(Path);
        }

        /// <summary>
        /// This method performs a transfrom operation on the current image.
        /// </summary>
        /// <param name="Image1Size">Size as a <see cref="Size"/> object of the first image.</param>
        /// <param name="Image2Size">Size as a <see cref="Size"/> object of the second image.</param>
        /// <param name="Image0">The orignal image which holds previous transformations as an <see cref="Image{Gray, Byte}"/>.</param>
        /// <param name="Transform">Vector Of points that hold the pixel translations as a <see cref="VectorOfPoint"/> 
        /// with 4 <see cref="Point"/> elements.</param>
        /// <param name="destPts">A <see cref="PointF"/> array that holds the destination point translation as a 
        /// <see cref="PointF[]"/>.</param>
        /// <param name="UsePerspectiveWarping">Whether to perspective warp the image as <see cref="bool"/>.</param>
        /// <param name="grayColours"> <see cref="Enums.GrayColours"/> value that determines the background fill colour as
        /// <see cref="Enums.GrayColours"/>.</param>
        /// <returns>Transformed <paramref name="Image0"/> as an <see cref="Image{Gray, Byte}"/>.</returns>
        public static Image<Gray, byte> ApplyZTransform(Size Image1Size, Size Image2Size, Image<Gray, byte> Image0,
            VectorOfPoint Transform, PointF[] destPts, bool UsePerspectiveWarping, Enums.GrayColours grayColours)
        {
            // The working size starts from the second image and grows to the first image's width
            // or height when that is larger, e.g. Image1Size 1200x800 and Image2Size 1000x900 give
            // 1200x900.
            int Width = Image2Size.Width;
            int Height = Image2Size.Height;
            // first let's figure out what are the new image borders after warp transform
            if (Width < Image1Size.Width)
            {
                Width = Image1Size.Width;
            }
            if(Height < Image1Size.Height)
            {
                Height = Image1Size.Height;
            }

            // Img is reassigned to the warp result further down, so the returned image takes
            // Image1Size, not the Width by Height found above.
            Image<Gray, Byte> Img = new Image<Gray, byte>(Width, Height);
            Matrix<float> TransformationMatrix = new Matrix<float>(3,3);

            // Rows 0 and 1 with the bottom row (0, 0, 1) form a pure translation; e.g.
            // Transform[0].X = 40 and Transform[3].Y = -12 move each pixel of Image0 40 to the
            // right and 12 up.
            TransformationMatrix[0, 0] = 1;
            TransformationMatrix[0, 1] = 0;
            // Only two corners drive the pure shift. X comes from corner 0 (bottom-left) and Y
            // from corner 3 (top-left). Image0 is the base of the match, so the warp moves it by
            // the matched offset into Image1's frame, as the perspective warp below does.
            TransformationMatrix[0, 2] = (float)Transform[0].X;
            TransformationMatrix[1, 0] = 0;
            TransformationMatrix[1, 1] = 1;
            TransformationMatrix[1, 2] = (float)Transform[3].Y;
            TransformationMatrix[2, 0] = 0;
            TransformationMatrix[2, 1] = 0;
            TransformationMatrix[2, 2] = 1;

            Rectangle rectangle = new Rectangle(Point.Empty, Image1Size);

            // Corners go bottom-left, bottom-right, top-right, top-left, the same order
            // FeatureMatch uses for destPts, so each source corner pairs with its matched
            // destination.
            PointF[] scrPts =
            {
                new PointF(rectangle.Left, rectangle.Bottom),
                new PointF(rectangle.Right, rectangle.Bottom),
                new PointF(rectangle.Right, rectangle.Top),
                new PointF(rectangle.Left, rectangle.Top)
            };
            // With perspective warping the whole translation matrix is overwritten by the
            // homography that carries the Image1Size corners onto destPts, so the Transform shift
            // set above no longer applies.
            if(UsePerspectiveWarping)
            {

                Mat tempMatrix = CvInvoke.GetPerspectiveTransform(scrPts, destPts);
                tempMatrix.CopyTo(TransformationMatrix);
            }
            // Warp.Default leaves the matrix as a forward map from Image0 to the output; output
            // areas that no Image0 pixel reaches take the constant colour picked by grayColours.
            Img = Image0.WarpPerspective(TransformationMatrix, Image1Size.Width, Image1Size.Height, Inter.Cubic, Warp.Default,
                BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
            return Img;
        }

        /// <summary>
        /// Turns an image into a mask of its outer shapes: every external outline is drawn and
        /// filled with 255, then the result is eroded so the mask sits slightly inside the real
        /// edges. The input is not changed, since all work is on a copy.
        /// </summary>
        public static Image<Gray, byte> GetContours(Image<Gray, byte> Contour, ChainApproxMethod chainApproxMethod)
        {
            // Work on images cloned from orignal to avoid edit issues of foreach statements
            Image<Gray, byte> image = Contour.Copy();
            Point TopLeft = new Point(0, 0);
            Point BottomRight = new Point(0, 0);
            Point centreTopLeft = new Point(0, 0);        
            Point centreBottomRight = new Point(0, 0);
            // Discover contours in each of the masks.
            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                using (Mat mat = new Mat())
                {
                    try
                    {
                        // RetrType.External keeps only outermost outlines, and FindContours treats
                        // every non-zero pixel as foreground, so any grey level counts, not just
                        // 255.
                        CvInvoke.FindContours(image, contours, mat, RetrType.External, chainApproxMethod);
                        // Index -1 draws all contours at thickness 1, so the outline pixels
                        // themselves are set to 255 before filling.
                        CvInvoke.DrawContours(image, contours, -1, new MCvScalar(255), 1, LineType.EightConnected);
                        foreach (Point[] points in contours.ToArrayOfArray())
                        {
                            // Join the contours using the FillConvexPoly
                            image.FillConvexPoly(points, new Gray(255));
                        }
                        // Eroding by 5 iterations pulls each filled shape in by several pixels on
                        // every side, so thin slivers along the footprint edge drop out of the
                        // mask.
                        image = image.Erode(5);
                    }
                    catch (Exception e)
                    {
                        // On failure the error is printed and the copy is returned in whatever
                        // state it reached, so callers get an image rather than an exception.
                        Console.WriteLine(e);
                    }

                }
            }
            return image;
        }

        /// <summary>
        /// Builds the same mask as the overload above, adds the bounding box of every contour point
        /// written to rectangle, and applies a stronger erosion of 10 iterations.
        /// </summary>
        public static Image<Gray, byte> GetContours(Image<Gray, byte> Contour, ChainApproxMethod chainApproxMethod, ref Rectangle rectangle)
        {
            int maxX = 0;
            int maxY = 0;
            int minX = 0;
            int minY = 0;
            int counter = 0;
            // Work on images cloned from orignal to avoid edit issues of foreach statements
            Image<Gray, byte> image = Contour.Copy();
            // The rectangle is reset first, so a failure or an image with no contours leaves it as
            // an empty rectangle.
            rectangle = new Rectangle();
            // Discover contours in each of the masks.
            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                using (Mat mat = new Mat())
                {
                    try
                    {
                        CvInvoke.FindContours(image, contours, mat, RetrType.External, chainApproxMethod);
                        CvInvoke.DrawContours(image, contours, -1, new MCvScalar(255), 1, LineType.EightConnected);
                        foreach (Point[] points in contours.ToArrayOfArray())
                        {
                            // Join the contours using the FillConvexPoly
                            image.FillConvexPoly(points, new Gray(255));
                            // get our rectangle coordinates
                            foreach (Point point in points)
                            {
                                // The first point seeds only minX and minY; maxX and maxY start at 0.
                                if(counter == 0)
                                {
                                    minX = point.X;
                                    minY = point.Y;
                                    counter++;
                                }
                                // Prints each contour point, so console output grows with the
                                // outline length; ChainApproxNone keeps every boundary pixel.
                                Console.WriteLine("Point= X:" + point.X.ToString() + "  Y=" + point.Y.ToString());
                                if(minY > point.Y)
                                {
                                    minY = point.Y;
                                }
                                if(maxY < point.Y)
                                {
                                    maxY = point.Y;
                                }
                                if(maxX < point.X)
                                {
                                    maxX = point.X;
                                }
                                if(minX > point.X)
                                {
                                    minX = point.X;
                                }

                            }
                        }
                        // For points spanning X 10..110 and Y 5..55, this yields the rectangle (10, 5,
                        // 100, 50).
                        rectangle = new Rectangle(minX, minY, maxX - minX, maxY - minY);
                        // The bounding box was taken from the outlines before this erosion, so it
                        // is larger than the eroded mask that is returned.
                        image = image.Erode(10);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                }
            }
            return image;
        }

        /// <summary>
        /// Builds an outline image rather than a filled mask. Contours are found on a copy shrunk
        /// to 95 percent, drawn on a blank image of the original size, and thickened by dilation;
        /// rectangle is accepted but not written here.
        /// </summary>
        public static Image<Gray, byte> GetEdges(Image<Gray, byte> Contour, ChainApproxMethod chainApproxMethod, ref Rectangle rectangle)
        {
            // Work on images cloned from orignal to avoid edit issues of foreach statements
            Image<Gray, byte> image = Contour.Copy();
            // Discover contours in each of the masks.
            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                using (Mat mat = new Mat())
                {
                    try
                    {
                        // Inter.Area averages pixels while shrinking; a 1000x800 input becomes
                        // 950x760, and the contour coordinates are in that smaller frame.
                        image = image.Copy().Resize(0.95, Inter.Area);
                        CvInvoke.FindContours(image, contours, mat, RetrType.External, chainApproxMethod);

                        // The blank canvas is the full original size, so the shrunk outlines sit
                        // toward the top-left with an empty band along the right and bottom edges.
                        image = new Image<Gray, byte>(Contour.Size);
                        CvInvoke.DrawContours(image, contours, -1, new MCvScalar(255), 1, LineType.EightConnected);
                        // Dilating by 5 iterations widens each 1-pixel outline into a thicker
                        // band.
                        image = image.Dilate(5);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                }
            }
            return image;
        }

        /// <summary>
        /// Turning by 180 degrees flips the image on both axes, and the turned frame keeps the same
        /// size. Any uncovered pixels become white, and the new image replaces the caller's
        /// reference.
        /// </summary>
        public static void MirrorImage(ref Image<Gray, byte> Image)
        {
            Image = Image.Rotate(180, new Gray(255));
        }

        /// <summary>
        /// Replaces image with a version where the region covered by both imgA and imgB is a
        /// vertical blend of the two; outside that region the caller's image is kept. The three
        /// images must share one size for the And and masked copies to work.
        /// </summary>
        public static void MaskHorizontalBlend(Image<Gray, byte> imgA, Image<Gray, byte> imgB, ref Image<Gray, byte> image)
        {
            try
            {
                // Apply contours
                Image<Gray, byte> ContoursA = GetContours(imgA, ChainApproxMethod.ChainApproxNone);
                Image<Gray, byte> ContoursB = GetContours(imgB, ChainApproxMethod.ChainApproxNone);
                // Pixels are 255 only where both eroded footprints are 255, that is, where the two
                // images overlap.
                Image<Gray, byte> contoursAB = ContoursA.And(ContoursB);
                Image<Gray, byte> maskA = image.Copy();
                // A copy with a mask keeps each source pixel inside the overlap and leaves 0
                // elsewhere, so the blend below only sees overlapping content.
                Image<Gray, byte> tempA = imgA.Copy(contoursAB);
                Image<Gray, byte> tempB = imgB.Copy(contoursAB);
                Rectangle rect = new Rectangle();
                // Assigning an empty rectangle as ROI means the whole image, so both copies stay
                // full size.
                tempA.ROI = rect;
                tempB.ROI = rect;
                GetContours(contoursAB, ChainApproxMethod.ChainApproxNone, ref rect);
                Image<Gray, byte> temp2 = image.Copy();
                // MergeGradientVertical weights tempA toward the top rows and tempB toward the
                // bottom rows.
                Image<Gray, byte> Blend = MergeGradientVertical(tempA, tempB);
                // The blend is written into the copy of image where both outlines overlap, and
                // image takes that copy.
                Blend.Copy(temp2, contoursAB);
                image = temp2.Copy();
                image.ROI = Rectangle.Empty;
            }
            catch (Exception e)
            {
                // image is only assigned after the blend succeeds, so on any exception the
                // caller's image is left as passed in.
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Composites a pair on a canvas big enough for both. The second image sits at the origin,
        /// and the first is optionally rotated, then shifted or perspective-warped by the match.
        /// Wherever the first image's footprint mask is set it overwrites the second, and for row
        /// fading the seam strip is then replaced by a horizontal blend.
        /// </summary>
        public static Image<Gray, byte> ApplyFeatherTransform(Image<Gray, byte>[] InputImage, VectorOfPoint Transform, ref int[] Minimums,
            ref int[] PreviousLength, Enums.CornerFading CornerFadingType, PointF[] destPts, bool UsePerspectiveWarping,
            bool AddRowBlending, bool AddColBlending, int Percentage, Enums.GrayColours grayColours, int Rotation = 0)
        {
            //Axis values relating to image location for measuring shift in images.
            int MinimumsX = Math.Abs(Transform[0].X);
            // The canvas width adds the absolute X shift to the first image's width, and the
            // height adds the absolute Y shift; e.g. a 1000x800 first image with Transform[0].X =
            // -400 and Transform[3].Y = 30 gives 1400x830 before the second image is considered.
            int Width = MinimumsX + InputImage[0].Width;
            int Height = InputImage[0].Height + Math.Abs(Transform[3].Y);
            int ImageWidth = InputImage[0].Width;
            int ImageHeight = InputImage[1].Height;

            // Need to make sure that our empty image is wide enough to fit the edges of the new image.
            if (InputImage[1].Width > InputImage[0].Width)
            {
                Width = MinimumsX + InputImage[1].Width;
                ImageWidth = InputImage[0].Width;
            }
            else
            {
                ImageWidth = InputImage[1].Width;
            }
            // A taller second image sets the height from its own height plus the same Y shift, so
            // the canvas holds whichever image is larger.
            if (InputImage[1].Height > InputImage[0].Height)
            {
                Height = InputImage[1].Height + Math.Abs(Transform[3].Y);
                ImageHeight = InputImage[0].Height;
            }
            //We create an empty image.
            Image<Gray, byte> Img = new Image<Gray, byte>(Width, Height);
            Image<Gray, byte> WarpPerspective = new Image<Gray, byte>(Width, Height);
            Image<Gray, byte> WarpPerspectiveG = new Image<Gray, byte>(Width, Height);
            Image<Gray, byte> AdjustedMask = new Image<Gray, byte>(InputImage[0].Width, InputImage[0].Height, new Gray(255));
            Image<Gray, byte> AdjustedMask2 = new Image<Gray, byte>(InputImage[1].Width, InputImage[1].Height, new Gray(255));
            Image<Gray, byte> TransformedImageContour = new Image<Gray, byte>(InputImage[1].Width, InputImage[1].Height, new Gray(255));
            // Matrix to hold our warp transformations for the transformation, in 3 by 3 format, where we are Only concerned about x and y shifting.
            Matrix<float> TransformationMatrix = new Matrix<float>(3, 3);

            // Unlike ApplyZTransform, the offsets are negated, so a corner 0 X of -400 becomes a
            // shift of 400 to the right.
            TransformationMatrix[0, 0] = 1;
            TransformationMatrix[0, 1] = 0;
            TransformationMatrix[0, 2] = (float)-Transform[0].X;
            TransformationMatrix[1, 0] = 0;
            TransformationMatrix[1, 1] = 1;
            TransformationMatrix[1, 2] = (float)-Transform[3].Y;
            TransformationMatrix[2, 0] = 0;
            TransformationMatrix[2, 1] = 0;
            TransformationMatrix[2, 2] = 1;

            Console.WriteLine("X = " + (-Transform[0].X).ToString());

            Rectangle rectangle = new Rectangle(Point.Empty, InputImage[0].Size);

            PointF[] scrPts =
            {
                new PointF(rectangle.Left, rectangle.Bottom),
                new PointF(rectangle.Right, rectangle.Bottom),
                new PointF(rectangle.Right, rectangle.Top),
                new PointF(rectangle.Left, rectangle.Top)
            };
            // Take our translation points, transforms them to the new image points, being destination points.
            Console.WriteLine("DEST POINTS");
            foreach (PointF dest in destPts)
            {
                Console.WriteLine("Point : X=" + dest.X.ToString() + " Y=" + dest.Y.ToString());
            }
            Console.WriteLine("DEST POINTS 2 ");
            foreach (PointF dest in destPts)
            {
                Console.WriteLine("Point : X=" + dest.X.ToString() + " Y=" + dest.Y.ToString());
            }
            if (UsePerspectiveWarping)
            {
                // Here the homography goes from destPts to the first image's own corners, the
                // reverse of the direction in ApplyZTransform, and it replaces the translation
                // entirely.
                Mat tempMatrix = CvInvoke.GetPerspectiveTransform(destPts, scrPts);
                tempMatrix.CopyTo(TransformationMatrix);
            }
            // Establish warp perspectives for the images which will use the rectangular coordinates as a source, creating a rectangle
            // on the new image where the contours are. This approach allows for fading in each axis. The contours peak being the translations.
            // Store the peaks of our translations from our transformations in our width and height variables for the next phase of fading.
            Minimums[0] = Math.Abs((int)TransformationMatrix[0, 2]);
            // Minimums[0] above is replaced by this pair's X shift, while Minimums[1] adds this
            // pair's Y shift to its running value; with perspective warping both read the
            // homography's translation terms.
            Minimums[1] = Math.Abs((int)TransformationMatrix[1, 2]) + Minimums[1];
            // The rotated image is stored back into InputImage[0], so the caller's array also
            // holds the rotated image after the call; areas uncovered by the turn become black.
            InputImage[0] = InputImage[0].Rotate(Rotation, new Gray(0));
            // BorderType.Transparent leaves output pixels untouched where no source pixel maps,
            // and the output covers the full Width by Height canvas.
            WarpPerspective = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Linear, Warp.Default,
                BorderType.Transparent, Enums.GetColourFromGrayColourEnum(Enums.GrayColours.Black));
            // This is the filled, eroded footprint of the warped first image, used as the copy
            // mask that decides where it replaces the second image.
            AdjustedMask = GetContours(WarpPerspective, ChainApproxMethod.ChainApproxNone);
            // Get our contour from the SECOND image in the pair and add it to the new image we have created, all shifted and ready to go +
            // an empty image with the same mask from our first image in the pair.
            // This will make sure that the new image will fade its borders correctly for the blend.
            AdjustedMask2.ROI = new Rectangle(0, 0, InputImage[1].Width, InputImage[1].Height);
            Image<Gray, byte> temp = new Image<Gray, byte>(InputImage[1].Width, InputImage[1].Height);
            temp.Copy(AdjustedMask2);
            AdjustedMask2.ROI = Rectangle.Empty;
            temp.Dispose();
            // The second image is pasted unshifted at the canvas origin; the ROI limits CopyTo to
            // that region and is cleared right after.
            Img.ROI = new Rectangle(0, 0, InputImage[1].Width, InputImage[1].Height);
            InputImage[1].CopyTo(Img);
            Img.ROI = Rectangle.Empty;
            // WarpPerspectiveG keeps a canvas holding only the second image, taken before the
            // first is laid over it, for the seam blend.
            Img.CopyTo(WarpPerspectiveG);
            Console.WriteLine(WarpPerspective.Width.ToString() + " " + WarpPerspective.Height.ToString());
            Console.WriteLine(Img.Width.ToString() + " " + Img.Height.ToString());
            Console.WriteLine(AdjustedMask.Width.ToString() + " " + AdjustedMask.Height.ToString());
            // The first image overwrites the second wherever its footprint mask is set, so in the
            // overlap the first image wins before any blending.
            WarpPerspective.Copy(Img, AdjustedMask);
            Console.WriteLine("Height Change = " + Minimums[1].ToString());
            Console.WriteLine("Width Change = " + Minimums[0].ToString());

            // X and Y undo the negation above, so without a perspective warp they equal
            // Transform[0].X and Transform[3].Y.
            int X = (int)-TransformationMatrix[0, 2];
            int Y = (int)-TransformationMatrix[1, 2];
            Image<Gray, byte> ContoursG = WarpPerspectiveG.Copy();
            Image<Gray, byte> WarpPerspectiveEdge = WarpPerspective.Copy();
            // EdgesB holds the second image's filled footprint at the origin of a black canvas the
            // size of Img.
            Image<Gray, byte> EdgesB = new Image<Gray, byte>(Width, Height, new Gray(0));
            EdgesB.ROI = new Rectangle(0, 0, InputImage[1].Width, InputImage[1].Height);
            GetContours(InputImage[1], ChainApproxMethod.ChainApproxNone).CopyTo(EdgesB);
            EdgesB.ROI = new Rectangle();
            Image<Gray, byte> Intersection = AdjustedMask.And(EdgesB);
            EdgesB.Copy(AdjustedMask, EdgesB);
            int Length = 20;
            // Update  our previous length variables for the next iteration of ApplyTransform where source for transformation is in a differnt compared to the destination image.
            // The minimums value was the x and y values from the transform vector.
            PreviousLength[0] = (int)-TransformationMatrix[0, 2] + PreviousLength[0];
            // PreviousLength[0] adds the signed X while PreviousLength[1] adds the absolute Y, so
            // the X total can shrink when shifts alternate in direction.
            PreviousLength[1] = Math.Abs((int)-TransformationMatrix[1, 2]) + PreviousLength[1];
            switch (CornerFadingType)
            {
                case Enums.CornerFading.Row:
                    // Length is the share of the X shift to blend, computed with integer division:
                    // Percentage 25 and X = -400 give 100 columns, and Percentage 0 or no X shift
                    // gives a zero-width strip.
                    Length = Percentage * Math.Abs(X) / 100;
                    if (AddRowBlending)
                    {
                        // Make sure that both images are in the right position before the blend takes effect.
                        ContoursG.ROI = new Rectangle(Img.Width - InputImage[0].Width, 0, Length, InputImage[0].Height);
                        // The strip starts where the first image's left column would be if it were
                        // right-aligned in the canvas. A canvas 1400 wide with a first image 1000
                        // wide starts it at 400; the strip is Length columns wide and as tall as
                        // the first image.
                        WarpPerspectiveEdge.ROI = new Rectangle(Img.Width - InputImage[0].Width, 0, Length, InputImage[0].Height);
                        // The first image's strip fades out from left to right while the second
                        // image's strip fades in, through the opposing ramps in
                        // MergeGradientHorizontal.
                        Image<Gray, byte> Blend = MergeGradientHorizontal(WarpPerspectiveEdge, ContoursG);
                        Img.ROI = Rectangle.Empty;
                        Img.ROI = new Rectangle(Img.Width - InputImage[0].Width, 0, Blend.Width, Blend.Height);
                        Image<Gray, byte> EdgeContours = GetContours(WarpPerspectiveEdge, ChainApproxMethod.ChainApproxNone);
                        Image<Gray, byte> GContours = GetContours(ContoursG, ChainApproxMethod.ChainApproxNone);
                        // The blend is written only where both strips have content after their
                        // contours are filled and eroded, so the strip edges keep the composited
                        // pixels.
                        Blend.Copy(Img, GContours.And(EdgeContours));
                        Img.ROI = Rectangle.Empty;
                        Blend.Dispose();
                    }
                    break;
                case Enums.CornerFading.Col:
                    // Column fading sets the strip length and positions these copies but writes
                    // nothing back into Img, so the composite above is returned as is.
                    Length = Percentage * Math.Abs(Y) / 100;
                    if (AddColBlending)
                    {
                        ContoursG.ROI = new Rectangle(0, Math.Abs(Y), InputImage[0].Width, Length);
                        WarpPerspectiveEdge.ROI = new Rectangle(0, Math.Abs(Y), InputImage[0].Width, Length);
                    }
                    break;
            }

            // Only these two working copies are disposed here.
            WarpPerspectiveEdge.Dispose();
            ContoursG.Dispose();
            return Img;
        }
        /// <summary>
        /// Composites a pair like ApplyFeatherTransform, but the warped first image fills the
        /// canvas and the second is pasted over its top-left, so in the overlap the second image
        /// wins. Row or column fading then replaces a seam strip with a gradient blend, and
        /// Perspective picks WarpPerspective or WarpAffine for the re-warp used by the blends.
        /// </summary>
        public static Image<Gray, byte> ApplyCropTransform(Image<Gray, byte>[] InputImage, VectorOfPoint Transform, ref int[] Minimums,
            ref int[] PreviousLength, Enums.CornerFading CornerFadingType, PointF[] destPts, bool UsePerspectiveWarping,
            bool AddRowBlending, bool AddColBlending, int Percentage, Enums.GrayColours grayColours, bool Perspective)
        {
            //Axis values relating to image location for measuring shift in images.
            int MinimumsX = Math.Abs(Transform[0].X);
            int Width = MinimumsX + InputImage[0].Width;
            int Height = InputImage[0].Height + Math.Abs(Transform[3].Y);
            int ImageWidth = InputImage[0].Width;
            int ImageHeight = InputImage[1].Height;

            // Need to make sure that our empty image is wide enough to fit the edges of the new image.
            if (InputImage[1].Width > InputImage[0].Width)
            {
                Width = MinimumsX + InputImage[1].Width;
                ImageWidth = InputImage[0].Width;
            }
            else
            {
                ImageWidth = InputImage[1].Width;
            }
            if (InputImage[1].Height > InputImage[0].Height)
            {
                Height = InputImage[1].Height + Math.Abs(Transform[3].Y);
                ImageHeight = InputImage[0].Height;
            }
            //We create an empty image.
            Image<Gray, byte> Img = new Image<Gray, byte>(Width, Height, Enums.GetColourFromGrayColourEnum(grayColours));

            // Matrix to hold our warp transformations for the transformation, in 3 by 3 format, where we are Only concerned about x and y shifting.
            Matrix<float> TransformationMatrix = new Matrix<float>(3, 3);

            // This is a pure translation by minus corner 0's X and minus corner 3's Y, as in
            // ApplyFeatherTransform.
            TransformationMatrix[0, 0] = 1;
            TransformationMatrix[0, 1] = 0;
            TransformationMatrix[0, 2] = (float)-Transform[0].X;
            TransformationMatrix[1, 0] = 0;
            TransformationMatrix[1, 1] = 1;
            TransformationMatrix[1, 2] = (float)-Transform[3].Y;
            TransformationMatrix[2, 0] = 0;
            TransformationMatrix[2, 1] = 0;
            TransformationMatrix[2, 2] = 1;

            Console.WriteLine("X = " + (-Transform[0].X).ToString());

            Rectangle rectangle = new Rectangle(Point.Empty, InputImage[0].Size);

            PointF[] scrPts =
            {
                new PointF(rectangle.Left, rectangle.Bottom),
                new PointF(rectangle.Right, rectangle.Bottom),
                new PointF(rectangle.Right, rectangle.Top),
                new PointF(rectangle.Left, rectangle.Top)
            };
            // tempMatrix stays an empty Mat unless UsePerspectiveWarping is set; the WarpAffine
            // calls below read it.
            Mat tempMatrix = new Mat();
            // Take our translation points, transforms them to the new image points, being destination points.
            if (UsePerspectiveWarping)
            {
                tempMatrix = CvInvoke.GetPerspectiveTransform(destPts, scrPts);
                tempMatrix.CopyTo(TransformationMatrix);
            }

            // Establish warp perspectives for the images which will use the rectangular coordinates as a source, creating a rectangle
            // on the new image where the contours are. This approach allows for fading in each axis. The contours peak being the translations.
            if (UsePerspectiveWarping)
            {
                // Both branches make the same call. What differs is the matrix, which is either
                // the translation or, with perspective warping, the homography, and areas outside
                // the first image take the grayColours fill.
                Img = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Cubic, Warp.Default,
                BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
            }
            else
            {
                Img = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Cubic, Warp.Default,
                BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
            }

            // Store the peaks of our translations from our transformations in our width and height variables for the next phase of fading.
            Minimums[0] = Math.Abs((int)TransformationMatrix[0, 2]) + Minimums[0];
            // Here Minimums[0] and Minimums[1] both add this pair's shift, unlike
            // ApplyFeatherTransform, where the X entry is replaced.
            Minimums[1] = Math.Abs((int)TransformationMatrix[1, 2]) + Minimums[1];
            // Get our contour from the SECOND image in the pair and add it to the new image we have created, all shifted and ready to go +
            // an empty image with the same mask from our first image in the pair.
            // This will make sure that the new image will fade its borders correctly for the blend.
            Img.ROI = new Rectangle(0, 0, InputImage[1].Width, InputImage[1].Height);
            // The second image is pasted at the origin over the warp, so wherever the two overlap
            // the second image's pixels replace the first.
            InputImage[1].CopyTo(Img);
            Img.ROI = Rectangle.Empty;

            Console.WriteLine("Height Change = " + Minimums[1].ToString());
            Console.WriteLine("Width Change = " + Minimums[0].ToString());
            int X = (int)-TransformationMatrix[0, 2];
            int Y = (int)-TransformationMatrix[1, 2];
            // Test and Test2 are untouched copies of the inputs; ROIs set on them below cut the
            // seam strips without altering InputImage.
            Image<Gray, byte> Test = InputImage[0].Copy();
            Image<Gray, byte> Test2 = InputImage[1].Copy();
            int Length = 20;
            // Update              our previous length variables for the next iteration of ApplyTransform where source for transformation is in a differnt compared to the destination image.
            // The minimums value        was the x and y values from the transform vector.

            PreviousLength[0] = (int)-TransformationMatrix[0, 2] + PreviousLength[0];
            // Both totals are updated before the strips are placed, so the Test ROI below already
            // includes this pair's X.
            PreviousLength[1] = Math.Abs((int)-TransformationMatrix[1, 2]) + PreviousLength[1];
            switch (CornerFadingType)
            {
                case Enums.CornerFading.Row:
                    // Length uses integer division, so Percentage 10 with X = 350 gives 35
                    // columns.
                    Length = Percentage * Math.Abs(X) / 100;
                    if (AddRowBlending)
                    {
                        // If our top value image has a peak value.
                        if (TransformationMatrix[1, 2] > 0)
                        {
                            // In the translation case a positive [1, 2] moves the first image down
                            // by that many rows, so Y is negative and the strips are cut to the
                            // rows both images share.
                            if (!UsePerspectiveWarping)
                            {
                                // Worked case with 1000-wide inputs, Transform[0].X = -400,
                                // Percentage 25 and PreviousLength[0] starting at 0. Length is 100
                                // and PreviousLength[0] is now -400, so the first-image strip
                                // starts at column 500. The 400-pixel shift places that column at
                                // canvas column 900, where the second-image strip below also
                                // starts.
                                Test.ROI = new Rectangle(InputImage[0].Width + PreviousLength[0] - Length, 0, Length, InputImage[1].Height + Y);
                                // The second-image strip skips its top |Y| rows so its rows line
                                // up with the first image's rows from 0, which the shift moved
                                // down by |Y|.
                                Test2.ROI = new Rectangle(InputImage[1].Width - Length, -Y, Test.Width, InputImage[1].Height + Y);
                                Image<Gray, byte> Shift = MergeGradientHorizontal(Test2, Test);
                                Img.ROI = Rectangle.Empty;
                                // The blend goes back at y = h1 - Shift.Height, which is |Y| when
                                // the strips kept their full height, matching the skipped rows.
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, InputImage[1].Height - Shift.Height, Shift.Width, Shift.Height);
                                Shift.CopyTo(Img);
                                Img.ROI = Rectangle.Empty;
                                Shift.Dispose();
                            }
                            else
                            {
                                // With perspective warping the strip spans the second image's
                                // right edge from the top, and the first image is warped again to
                                // supply the matching canvas strip.
                                Test2.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, InputImage[1].Height + Y);

                                Image<Gray, byte> WarpPerspective = new Image<Gray, byte>(0, 0);
                                // ApplyTransfrom passes true, so through that path this re-warp
                                // repeats the WarpPerspective that built Img.
                                if (Perspective)
                                {
                                    WarpPerspective = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                    BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
                                }
                                else
                                {
                                    WarpPerspective = InputImage[0].WarpAffine(tempMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                    BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
                                }

                                Image<Gray, byte> RampUpMask = WarpPerspective.Copy();

                                // RampUpMask covers the same canvas region as the second-image
                                // strip, because both images are now in canvas coordinates.
                                RampUpMask.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, Test2.Height);

                                // The second image's edge fades out across the strip as the warped
                                // first image fades in, and the result is pasted back over the
                                // same canvas columns.
                                Image<Gray, byte> Blend = MergeGradientHorizontal(Test2, RampUpMask);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, 0, Blend.Width, Blend.Height);
                                Blend.CopyTo(Img);

                                Img.ROI = Rectangle.Empty;
                                Blend.Dispose();
                                WarpPerspective.Dispose();
                                RampUpMask.Dispose();
                            }
                        }
                        else
                        {
                            if (!UsePerspectiveWarping)
                            {
                                // Here the first image moved up by Y rows (Y is 0 or more), so its
                                // strip starts Y rows down. Both strips lose Y rows at the bottom,
                                // and the blend is pasted at the canvas top.
                                Test.ROI = new Rectangle(InputImage[0].Width + PreviousLength[0] - Length, Math.Abs(Y), Length, InputImage[1].Height - Y);
                                Test2.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, InputImage[1].Height - Y);
                                Image<Gray, byte> Shift = MergeGradientHorizontal(Test2, Test);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, 0, Shift.Width, Shift.Height);
                                Shift.CopyTo(Img);
                                Img.ROI = Rectangle.Empty;
                                Shift.Dispose();
                            }
                            else
                            {

                                // As in the branch above, the strip covers the second image's
                                // right edge, here trimmed by Y rows at the bottom.
                                Test2.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, InputImage[1].Height - Y);
                                Image<Gray, byte> RampDownMask = MergeGradientVertical(Test2, Test2);

                                Image<Gray, byte> WarpPerspective = new Image<Gray, byte>(0, 0);
                                if (Perspective)
                                {
                                    WarpPerspective = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                    BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
                                }
                                else
                                {
                                    WarpPerspective = InputImage[0].WarpAffine(tempMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                    BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));
                                }

                                Image<Gray, byte> RampUpMask = WarpPerspective.Copy();

                                RampUpMask.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, Test2.Height);

                                Image<Gray, byte> Blend = MergeGradientHorizontal(Test2, RampUpMask);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, 0, Blend.Width, Blend.Height);
                                Blend.CopyTo(Img);

                                Img.ROI = Rectangle.Empty;
                                Blend.Dispose();
                                WarpPerspective.Dispose();
                                RampUpMask.Dispose();
                            }
                        }

                    }
                    break;

                case Enums.CornerFading.Col:
                    if (AddColBlending)
                    {
                        // Column fading uses the Y shift: Percentage 20 with Y = 150 gives a strip
                        // 30 rows tall at the bottom of the second image.
                        Length = Percentage * Math.Abs(Y) / 100;
                        // A positive X translation means the first image sits |X| columns to the
                        // right. The strip starts at that column and runs up to ImageWidth, the
                        // smaller of the two image widths.
                        if (TransformationMatrix[0, 2] > 0)
                        {
                            Test2.ROI = new Rectangle(Math.Abs(X), InputImage[1].Height - Length, ImageWidth - Math.Abs(X), Length);
                            // This first blend of the strip with itself only sizes RampUpMask
                            // below, and it is replaced after.
                            Image<Gray, byte> RampDownMask = MergeGradientVertical(Test2, Test2);
                            Image<Gray, byte> WarpPerspective = new Image<Gray, byte>(0, 0);
                            if (Perspective)
                            {
                                // Column re-warps use a white border instead of the grayColours
                                // fill, so canvas areas outside the first image enter the blend as
                                // 255.
                                WarpPerspective = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                BorderType.Constant, new Gray(255));
                            }
                            else
                            {
                                WarpPerspective = InputImage[0].WarpAffine(tempMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                BorderType.Constant, new Gray(255));
                            }
                            Image<Gray, byte> RampUpMask = WarpPerspective.Copy();
                            RampUpMask.ROI = new Rectangle(Math.Abs(X), InputImage[1].Height - Length, RampDownMask.Width, Length);
                            // The strip fades vertically from the second image at its top rows to
                            // the warped first image at its bottom rows, then is pasted over the
                            // same canvas rows.
                            RampDownMask = MergeGradientVertical(Test2, RampUpMask);
                            Img.ROI = Rectangle.Empty;
                            Img.ROI = new Rectangle(Math.Abs(X), InputImage[1].Height - Length, RampDownMask.Width, Length);
                            RampDownMask.CopyTo(Img);
                            Img.ROI = Rectangle.Empty;
                            RampDownMask.Dispose();
                            WarpPerspective.Dispose();
                            RampUpMask.Dispose();
                        }
                        else
                        {
                            // With no positive X shift the strip starts at column 0 and is as wide
                            // as the first image.
                            Test2.ROI = new Rectangle(0, InputImage[1].Height - Length, Test.Width, Length);
                            Image<Gray, byte> RampDownMask = MergeGradientVertical(Test2, Test2);
                            Image<Gray, byte> WarpPerspective = new Image<Gray, byte>(0, 0);
                            if (Perspective)
                            {
                                WarpPerspective = InputImage[0].WarpPerspective(TransformationMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                BorderType.Constant, new Gray(255));
                            }
                            else
                            {
                                WarpPerspective = InputImage[0].WarpAffine(tempMatrix, Width, Height, Inter.Cubic, Warp.Default,
                                BorderType.Constant, new Gray(255));
                            }
                            Image<Gray, byte> RampUpMask = WarpPerspective.Copy();
                            // RampDownMask.Height equals Length here, so this ROI is the same
                            // bottom band of rows as the second-image strip.
                            RampUpMask.ROI = new Rectangle(0, InputImage[1].Height - RampDownMask.Height, RampDownMask.Width, Length);
                            RampDownMask = MergeGradientVertical(Test2, RampUpMask);
                            Img.ROI = Rectangle.Empty;
                            Img.ROI = new Rectangle(0, InputImage[1].Height - RampDownMask.Height, RampDownMask.Width, Length);
                            RampDownMask.CopyTo(Img);
                            Img.ROI = Rectangle.Empty;
                            RampDownMask.Dispose();
                            WarpPerspective.Dispose();
                            RampUpMask.Dispose();
                        }
                    }
                    break;
            }
            Test.Dispose();
            Test2.Dispose();
            return Img;
        }
        /// <summary>
        /// Picks the compositing by blendingType. Crop calls ApplyCropTransform with Perspective
        /// true, Feather calls ApplyFeatherTransform with Rotation, and any other value uses
        /// ApplyAITransfrom.
        /// </summary>
        public static Image<Gray, byte> ApplyTransfrom(Image<Gray, byte>[] InputImage, VectorOfPoint Transform, ref int[] Minimums, 
            ref int[] PreviousLength, Enums.CornerFading CornerFadingType, PointF[] destPts, bool UsePerspectiveWarping, 
            bool AddRowBlending, bool AddColBlending, int Percentage, Enums.GrayColours grayColours, Enums.BlendingType blendingType, int Rotation = 0)
        {
            Image<Gray, byte> Img = null;
            switch (blendingType)
            {
                case Enums.BlendingType.Crop:
                    Img = ApplyCropTransform(InputImage, Transform, ref Minimums, ref PreviousLength, CornerFadingType, destPts, 
                        UsePerspectiveWarping, AddRowBlending, AddColBlending, Percentage, grayColours, true);
                    break;
                case Enums.BlendingType.Feather:
                    Img = ApplyFeatherTransform(InputImage, Transform, ref Minimums, ref PreviousLength, CornerFadingType, destPts,
                        UsePerspectiveWarping, AddRowBlending, AddColBlending, Percentage, grayColours, Rotation);
                    break;
                default:
                    // This path leaves Minimums and PreviousLength untouched and does not use the
                    // perspective, blending, percentage or colour arguments.
                    Img = ApplyAITransfrom(InputImage, Transform, destPts, CornerFadingType);
                    break;
            }
            return Img;
        }

        /// <summary>
        /// For Crop blending, returns a copy whose ROI keeps the top rows at full width: vertical
        /// strips keep every row, and horizontal ones drop 2 * minY rows from the bottom. Any other
        /// blendingType returns the passed image itself, not a copy.
        /// </summary>
        public static Image<Gray, byte> Crop2Min(Image<Gray, byte> Crop, int minX, int minY, bool isVertical,
            Image<Gray, byte> OriginalImage = null, Enums.BlendingType blendingType = Enums.BlendingType.Crop)
        {
            Image<Gray, byte> Temp = Crop.Copy();
            if (blendingType == Enums.BlendingType.Crop)
            {
                int x = 0;
                int width = 0;
                int y = 0;
                int height = 0;
                if (isVertical)
                {
                    minX = 0;
                    width = Temp.Width;
                    y = 0;
                    height = Crop.Height;
                }

                else
                {
                    minX = 0;
                    width = Temp.Width;
                    y = 0;
                    // For a 1000x900 image with minY = 50 the ROI is 1000x800 from the top-left
                    // corner; minX has no effect, since x stays 0.
                    height = Crop.Height - minY * 2;
                }
                try
                {
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(x, y, width, height);
                    // Emgu operations on Temp see only this region, so the caller gets the cropped
                    // size. If the assignment throws, the catch swallows it and the copy comes
                    // back uncropped.
                    Temp.ROI = rect;
                }
                catch
                {
                    minX = 0;
                    width = Temp.Width;
                    y = 0;
                    height = Crop.Height;
                }

            }
            else
            {
                return Crop;
            }

            return Temp;
        }
        /// <summary>
        /// This function returns the homography matrix by using various steps to find shift positions on images.
        /// </summary>
        /// <param name="BaseImage">The base image in this relationship as an input array.</param>
        /// <param name="OverlayImage">The overlay image in this relationship as an input array.</param>
        /// <param name="featureDetector">An emgu cv Feature2D algorithm used to set up keypoints.</param>
        /// <param name="bFMatcher">An emgu cv BruteForceMatcher object which detects matching descriptors.</param>
        /// <param name="destPoints">destination points as a refrence on where the corners are on the new image</param>
        public static VectorOfPoint FeatureMatch(IInputArray BaseImage, IInputArray OverlayImage, Feature2D featureDetector, BFMatcher bFMatcher, 
            ref PointF[] destPoints)
        {
            // Returns the overlay's corners mapped through the match homography as rounded points,
            // with the same corners as floats in destPoints. When no homography is found it
            // returns null and leaves destPoints unchanged.
            VectorOfPoint transferPoints = null;
            VectorOfKeyPoint BaseImageKeyPoints = new VectorOfKeyPoint();
            VectorOfKeyPoint OverlayImageKeyPoints = new VectorOfKeyPoint();
            VectorOfVectorOfDMatch matchIndices = new VectorOfVectorOfDMatch();
            UMat BaseImageDescriptors = new UMat(UMat.Usage.Default);
            UMat OverlayImageDescriptors = new UMat(UMat.Usage.Default);
            Mat uniqueness = new Mat();
            Mat homographyMatrix = null;

            // This is the ratio used by VoteForUniqueness: a match stays only when its best
            // distance is at most 0.8 times the second-best.
            double ratioAmount = 0.8;

            featureDetector.DetectAndCompute(BaseImage, null, BaseImageKeyPoints, BaseImageDescriptors, false);
            featureDetector.DetectAndCompute(OverlayImage, null, OverlayImageKeyPoints, OverlayImageDescriptors, false);
            bFMatcher.Clear();
            // The matcher is cleared and trained on the base descriptors alone, so each overlay
            // descriptor is matched against the base image, with its two nearest neighbours kept
            // for the ratio test.
            bFMatcher.Add(BaseImageDescriptors);
            bFMatcher.KnnMatch(OverlayImageDescriptors, matchIndices, 2);

            //Unique descriptors and voting scheme
            uniqueness = new Mat(matchIndices.Size, 1, DepthType.Cv8U, 1);
            // Every match starts as kept (255); the votes below set rejected rows to 0.
            uniqueness.SetTo(new MCvScalar(255), null);
            Features2DToolbox.VoteForUniqueness(matchIndices, ratioAmount, uniqueness);

            // The remaining matches are also voted on consistent scale, in steps of 1.5, and
            // rotation, in 20 bins, and the count of survivors is returned.
            int nonZeroCount = Features2DToolbox.VoteForSizeAndOrientation(BaseImageKeyPoints, OverlayImageKeyPoints, matchIndices, uniqueness, 1.5, 20);
            // A homography needs at least four point pairs, so fewer survivors skip estimation.
            // The RANSAC step uses a reprojection threshold of 5 pixels and may still return null.
            if (!(nonZeroCount < 4))
            {
                //Obtain the homography matrix considering the number of images to match (forward & Backward only in this case = 2).
                homographyMatrix = Features2DToolbox.GetHomographyMatrixFromMatchedFeatures(BaseImageKeyPoints, OverlayImageKeyPoints, matchIndices, uniqueness, 5);
            }
            if (homographyMatrix != null)
            {
                //Below we are creating the points with X and Y shifts from Homography Matrix
                Rectangle rectangle = new Rectangle(Point.Empty, OverlayImage.GetInputArray().GetSize());
                PointF[] Homography = new PointF[]
                {
                    new PointF(rectangle.Left, rectangle.Bottom),
                    new PointF(rectangle.Right, rectangle.Bottom),
                    new PointF(rectangle.Right, rectangle.Top),
                    new PointF(rectangle.Left, rectangle.Top)
                };
                // The corners run bottom-left, bottom-right, top-right, top-left. For a homography
                // that only shifts by (120, -30) on an 800x600 overlay they become (120, 570),
                // (920, 570), (920, -30) and (120, -30), so callers read Transform[0].X as 120 and
                // Transform[3].Y as -30.
                Homography = CvInvoke.PerspectiveTransform(Homography, homographyMatrix);

                // Point.Round rounds each float coordinate to the nearest integer for the returned
                // vector, while destPoints keeps the unrounded values for the perspective
                // transforms.
                Point[] transfrom = Array.ConvertAll(Homography, Point.Round);
                destPoints = Homography;
                transferPoints = new VectorOfPoint(transfrom);

                //Cleaning up of unused resources.
                featureDetector.Clear();
                bFMatcher.Clear();
            }
            // A full garbage collection runs on every call, whether or not a match was found.
            GC.Collect();
            return transferPoints;
        }

        /// <summary>
        /// Lays the first image, warped through the matched corners, onto a canvas sized by
        /// DetermineMaximumSize. It then fills in the second image at the shift offset wherever the
        /// warped first image is empty.
        /// </summary>
        public static Image<Gray, byte> ApplyAITransfrom(Image<Gray, byte>[] InputImage, VectorOfPoint homographyPoints, PointF[] destPts,
            Enums.CornerFading CornerFadingType)
        {
            Image<Gray, byte> Image2 = InputImage[1];
            Image<Gray, byte> Image1 = InputImage[0];
            int shiftY = 0;
            int shiftX = 0;

            // shiftY is set for Row fading and shiftX otherwise, from corner coordinates in
            // destPts that are positive; both stay 0 when no corner qualifies.
            Size sizeMax = DetermineMaximumSize(InputImage[0], InputImage[1], CornerFadingType, ref destPts, ref shiftY, ref shiftX);
            int image1Width = (Math.Max(InputImage[1].Width, InputImage[0].Width));
            int image1Height = (Math.Max(InputImage[1].Height, InputImage[0].Height));
            Image<Gray, byte> image1Background = new Image<Gray, byte>(sizeMax);
            // scrPts are the corners of a first-image-sized rectangle at (shiftX, shiftY), in the
            // same corner order as destPts.
            Rectangle rect = new Rectangle(new Point(shiftX, shiftY), InputImage[0].Size);
            PointF[] scrPts =
            {
                new PointF(rect.Left, rect.Bottom),
                new PointF(rect.Right, rect.Bottom),
                new PointF(rect.Right, rect.Top),
                new PointF(rect.Left, rect.Top)
            };
            Matrix<float> TransformationMatrix = new Matrix<float>(3, 3);
            // The homography carries each destPts corner onto the matching scrPts corner, and the
            // warps below apply it to whole images.
            Mat tempMatrix = CvInvoke.GetPerspectiveTransform(destPts, scrPts);
            tempMatrix.CopyTo(TransformationMatrix);
            Image<Gray, byte> image2Red = new Image<Gray, byte>(InputImage[0].Width, InputImage[0].Height, new Gray(255));
            // The output is enlarged by the shifts on top of sizeMax, with black wherever the
            // first image does not reach.
            image1Background = Image1.WarpPerspective(TransformationMatrix, sizeMax.Width + shiftX, sizeMax.Height + shiftY, Inter.Linear, Warp.Default,
                BorderType.Constant, new Gray(0));
            image2Red = image2Red.WarpPerspective(TransformationMatrix, sizeMax.Width + shiftX, sizeMax.Height + shiftY, Inter.Linear, Warp.Default,
                BorderType.Constant, new Gray(0));
            // The ROI selects where the second image goes: a region of its own size at (shiftX,
            // shiftY).
            image1Background.ROI = new Rectangle(new Point(shiftX, shiftY), Image2.Size);
            Image<Gray, byte> GradientHorizontal = image1Background.Copy();
            // ThresholdBinary sets each pixel above 1 to 255 and the rest to 0, so pixels of 0 or
            // 1 in the warped first image count as empty.
            Image<Gray, byte> HorizGramp = GradientHorizontal.Convert<Gray, byte>().ThresholdBinary(new Gray(1), new Gray(255));
            // Eroding the footprint by 2 iterations and inverting it keeps second-image pixels
            // outside the first image plus a thin band just inside its edge; the And also drops
            // second-image pixels that are 0.
            Image<Gray, byte> Image2Masked = Image2.And(~HorizGramp.Erode(2));
            // cvCopy writes Image2 into the ROI only where Image2Masked is non-zero, so everywhere
            // else the warped first image stays.
            CvInvoke.cvCopy(Image2, image1Background, Image2Masked);
            image1Background.ROI = Rectangle.Empty;
            // Clearing the ROI first makes the returned copy cover the whole canvas, not just the
            // second image's region.
            return image1Background.Convert<Gray, byte>();
        }
        /// <summary>
        /// Reads the nine values row by row into a 3x3 float matrix; e.g. {1, 0, 40, 0, 1, -12, 0,
        /// 0, 1} is a shift of 40 right and 12 up. The array needs at least nine entries.
        /// </summary>
        public static Matrix<float> ConvertDoubleArraytoMatrix(double[] matrixArray)
        {
            Matrix<float> temp = new Matrix<float>(3, 3);
            temp[0, 0] = (float)matrixArray[0];
            temp[0, 1] = (float)matrixArray[1];
            temp[0, 2] = (float)matrixArray[2];
            temp[1, 0] = (float)matrixArray[3];
            temp[1, 1] = (float)matrixArray[4];
            temp[1, 2] = (float)matrixArray[5];
            temp[2, 0] = (float)matrixArray[6];
            temp[2, 1] = (float)matrixArray[7];
            temp[2, 2] = (float)matrixArray[8];
            return temp;

        }

        /// <summary>
        /// Applies the same compositing and seam blending as ApplyCropTransform, but driven by a
        /// ready-made 3x3 matrix. The first image is warped by it and the second pasted at the
        /// origin over it, while the translation terms [0, 2] and [1, 2] supply the shifts and
        /// running totals.
        /// </summary>
        public static Image<Gray, byte> ApplyTransfromUsingMatrix(Image<Gray, byte>[] InputImage, Matrix<float> matrix, ref int[] Minimums,
            ref int[] PreviousLength, Enums.CornerFading CornerFadingType, bool UsePerspectiveWarping, bool AddRowBlending,
            bool AddColBlending, int Percentage, Enums.GrayColours grayColours)
        {
            OSTools.GetAvaliableMemory();
            //Axis values relating to image location for measuring shift in images.
            int MinimumsX = Math.Abs((int)matrix[0, 2]);
            int Width = MinimumsX + InputImage[0].Width;
            // The canvas height adds four times the Y translation, truncated before multiplying:
            // [1, 2] = 12.7 gives 12 * 4 = 48 extra rows.
            int Height = InputImage[0].Height + Math.Abs((int)matrix[1, 2] * 4);

            int ImageWidth = InputImage[0].Width;
            int ImageHeight = InputImage[1].Height;

            // Need to make sure that our empty image is wide enough to fit the edges of the new image.
            if (InputImage[1].Width > InputImage[0].Width)
            {
                Width = MinimumsX + InputImage[1].Width;
                ImageWidth = InputImage[0].Width;
            }
            else
            {
                ImageWidth = InputImage[1].Width;
            }

            //We create an empty image.
            Image<Gray, byte> Img = new Image<Gray, byte>(Width, Height);

            // Establish warp perspectives for the images which will use the rectangular coordinates as a source, creating a rectangle
            // on the new image where the contours are. This approach allows for fading in each axis. The contours peak being the translations.
            Img = InputImage[0].WarpPerspective(matrix, Width, Height, Inter.Cubic, Warp.Default,
            BorderType.Constant, Enums.GetColourFromGrayColourEnum(grayColours));

            // Get our contour from the SECOND image in the pair and add it to the new image we have created, all shifted and ready to go +
            // an empty image with the same mask from our first image in the pair.
            // This will make sure that the new image will fade its borders correctly for the blend.
            Img.ROI = new Rectangle(0, 0, InputImage[1].Width, InputImage[1].Height);
            // Pasting the second image after the warp means it replaces the first image in the
            // overlap, as in ApplyCropTransform.
            InputImage[1].CopyTo(Img);
            Img.ROI = Rectangle.Empty;

            // Store the peaks of our translations from our transformations in our width and height variables for the next phase of fading.
            Minimums[0] = Math.Abs((int)matrix[0, 2]) + Minimums[0];
            // Both totals add the absolute translation, and X and Y below are the negated terms.
            Minimums[1] = Math.Abs((int)matrix[1, 2]) + Minimums[1];
            int X = (int)-matrix[0, 2];
            int Y = (int)-matrix[1, 2];
            Image<Gray, byte> Temp1 = InputImage[0].Copy();
            Image<Gray, byte> Temp2 = InputImage[1].Copy();
            int Length = 20;
            // Update              our previous length variables for the next iteration of ApplyTransform where source for transformation is in a differnt compared to the destination image.
            // The minimums value        was the x and y values from the transform vector.

            PreviousLength[0] = (int)-matrix[0, 2] + PreviousLength[0];
            PreviousLength[1] = Math.Abs((int)-matrix[1, 2]) + PreviousLength[1];
            switch (CornerFadingType)
            {
                case Enums.CornerFading.Row:
                    // This is the row fading strip width; e.g. Percentage 50 with matrix[0, 2] =
                    // 240 gives 120 columns.
                    Length = Percentage * Math.Abs(X) / 100;
                    if (AddRowBlending)
                    {
                        // If our top value image has a peak value.
                        if (matrix[1, 2] > 0)
                        {
                            // The strip cutting mirrors ApplyCropTransform. Without perspective
                            // warping both strips come from the untouched input copies; otherwise
                            // the second image's edge blends with a fresh warp of the first made
                            // with matrix.
                            if (!UsePerspectiveWarping)
                            {
                                Temp1.ROI = new Rectangle(InputImage[0].Width + PreviousLength[0] - Length, 0, Length, InputImage[1].Height + Y);
                                Temp2.ROI = new Rectangle(InputImage[1].Width - Length, -Y, Temp1.Width, InputImage[1].Height + Y);
                                Image<Gray, byte> Shift = MergeGradientHorizontal(Temp2, Temp1);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, InputImage[1].Height - Shift.Height, Shift.Width, Shift.Height);
                                Shift.CopyTo(Img);
                                Img.ROI = Rectangle.Empty;
                                Shift.Dispose();
                            }
                            else
                            {
                                Temp2.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, InputImage[1].Height + Y);
                                Image<Gray, byte> RampDownMask = MergeGradientVertical(Temp2, Temp2);

                                // This blend warp uses a white border, where the initial warp used
                                // the grayColours fill.
                                Image<Gray, byte> WarpPerspective = InputImage[0].WarpPerspective(matrix, Width, Height, Inter.Cubic, Warp.Default,
                                BorderType.Constant, new Gray(255));

                                Image<Gray, byte> RampUpMask = WarpPerspective.Copy();

                                RampUpMask.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, Temp2.Height);

                                Image<Gray, byte> Blend = MergeGradientHorizontal(Temp2, RampUpMask);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, 0, Blend.Width, Blend.Height);
                                Blend.CopyTo(Img);

                                Img.ROI = Rectangle.Empty;
                                Blend.Dispose();
                                WarpPerspective.Dispose();
                                RampUpMask.Dispose();
                            }
                        }
                        else
                        {
                            // This branch is reached when matrix[1, 2] is zero or negative, so a
                            // purely sideways shift takes it.
                            Console.WriteLine("less than 0");
                            if (!UsePerspectiveWarping)
                            {
                                Temp1.ROI = new Rectangle(InputImage[0].Width + PreviousLength[0] - Length, Math.Abs(Y), Length, InputImage[1].Height - Y);
                                Temp2.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, InputImage[1].Height - Y);
                                Image<Gray, byte> Shift = MergeGradientHorizontal(Temp2, Temp1);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, 0, Shift.Width, Shift.Height);
                                Shift.CopyTo(Img);
                                Img.ROI = Rectangle.Empty;
                                Shift.Dispose();
                            }
                            else
                            {

                                Temp2.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, InputImage[1].Height - Y);
                                Image<Gray, byte> RampDownMask = MergeGradientVertical(Temp2, Temp2);

                                Image<Gray, byte> WarpPerspective = InputImage[0].WarpPerspective(matrix, Width, Height, Inter.Cubic, Warp.Default,
                                BorderType.Constant, new Gray(255));

                                Image<Gray, byte> RampUpMask = WarpPerspective.Copy();

                                RampUpMask.ROI = new Rectangle(InputImage[1].Width - Length, 0, Length, Temp2.Height);

                                Image<Gray, byte> Blend = MergeGradientHorizontal(Temp2, RampUpMask);
                                Img.ROI = Rectangle.Empty;
                                Img.ROI = new Rectangle(InputImage[1].Width - Length, 0, Blend.Width, Blend.Height);
                                Blend.CopyTo(Img);

                                Img.ROI = Rectangle.Empty;
                                Blend.Dispose();
                                WarpPerspective.Dispose();
                                RampUpMask.Dispose();
                            }
                        }

                    }
                    break;

                case Enums.CornerFading.Col:
                    if (AddColBlending)
                    {
                        // The column strip height is a share of the Y translation, cut from the
                        // bottom rows of the second image.
                        Length = Percentage * Math.Abs(Y) / 100;

                        // A positive X translation starts the strip at column |X| and limits it to
                        // the narrower image's width, as in ApplyCropTransform.
                        if (matrix[0, 2] > 0)
                        {
                            Temp2.ROI = new Rectangle(Math.Abs(X), InputImage[1].Height - Length, ImageWidth - Math.Abs(X), Length);
                            Image<Gray, byte> RampDownMask = MergeGradientVertical(Temp2, Temp2);
                            Image<Gray, byte> WarpPerspective = InputImage[0].WarpPerspective(matrix, Width, Height, Inter.Cubic, Warp.Default,
                            BorderType.Constant, new Gray(255));
                            Image<Gray, byte> RampUpMask = WarpPerspective.Copy();
                            RampUpMask.ROI = new Rectangle(Math.Abs(X), InputImage[1].Height - Length, RampDownMask.Width, Length);
                            RampDownMask = MergeGradientVertical(Temp2, RampUpMask);
                            Img.ROI = Rectangle.Empty;
                            Img.ROI = new Rectangle(Math.Abs(X), InputImage[1].Height - Length, RampDownMask.Width, Length);
                            RampDownMask.CopyTo(Img);
                            Img.ROI = Rectangle.Empty;
                            RampDownMask.Dispose();
                            WarpPerspective.Dispose();
                            RampUpMask.Dispose();
                        }
                        else
                        {
                            Temp2.ROI = new Rectangle(0, InputImage[1].Height - Length, Temp1.Width, Length);
                            Image<Gray, byte> RampDownMask = MergeGradientVertical(Temp2, Temp2);
                            Image<Gray, byte> WarpPerspective = InputImage[0].WarpPerspective(matrix, Width, Height, Inter.Cubic, Warp.Default,
                            BorderType.Constant, new Gray(255));
                            Image<Gray, byte> RampUpMask = WarpPerspective.Copy();
                            RampUpMask.ROI = new Rectangle(0, InputImage[1].Height - RampDownMask.Height, RampDownMask.Width, Length);
                            RampDownMask = MergeGradientVertical(Temp2, RampUpMask);
                            Img.ROI = Rectangle.Empty;
                            Img.ROI = new Rectangle(0, InputImage[1].Height - RampDownMask.Height, RampDownMask.Width, Length);
                            RampDownMask.CopyTo(Img);
                            Img.ROI = Rectangle.Empty;
                            RampDownMask.Dispose();
                            WarpPerspective.Dispose();
                            RampUpMask.Dispose();
                        }
                    }
                    break;
            }
            Temp1.Dispose();
            Temp2.Dispose();
            return Img;
        }
        /// <summary>
        /// Shows a resized copy in a HighGUI window when Show is set, leaving image unchanged;
        /// Resize 0.25 gives a preview at a quarter of each side. The window repaints only when the
        /// GUI event loop runs, for example through CvInvoke.WaitKey.
        /// </summary>
        public static void ShowMiniImage(Image<Gray, byte> image, double Resize, bool Show, string Title = "Transform")
        {
            if (Show)
            {
                Image<Gray, byte> miniImage = image.Copy();
                miniImage = miniImage.Resize(Resize, Inter.Area);
                CvInvoke.Imshow(Title, miniImage);
            }
        }

        /// <summary>
        /// Returns the angle in radians of the line from corner 0 to corner 1, the bottom edge in
        /// FeatureMatch's order: (0, 600) to (800, 610) gives atan2(10, 800), about 0.0125. With y
        /// pointing down, a positive angle means the right end is lower.
        /// </summary>
        public static double GetRotation(VectorOfPoint vp)
        {
            double[] p1 = new double[] { vp[0].X, vp[0].Y };
            double[] p2 = new double[] { vp[1].X, vp[1].Y };
            double[] p3 = new double[] { vp[2].X, vp[2].Y };
            double[] p4 = new double[] { vp[3].X, vp[3].Y};
            double dy = p2[1] - p1[1];
            double dx = p2[0] - p1[0];
            return Math.Atan2(dy, dx);
        }

        /// <summary>
        /// Walks index y from Mask.Height - 1 down to 1 in the second Data dimension of row rows
        /// and returns the first y whose value is 0. Index 0 is never tested, and Mask.Height comes
        /// back when no zero is found.
        /// </summary>
        private static int GetLineHeight(Image<Gray, byte> Mask, int rows)
        {
            int colHeight = Mask.Height;
            for (int y = Mask.Height - 1; y > 0; y--)
            {
                if (Mask.Data[rows, y, 0] == 0)
                {
                    return y;
                }
            }
            return colHeight;
        }

        /// <summary>
        /// Fills each row with one value that falls from 255 at row 0 toward about 2.55 at the last
        /// row, in whole-percent steps.
        /// </summary>
        private static void Top2Bottom(ref Image<Gray, byte> Mask)
        {
            for (int i = 0; i < Mask.Rows; i++)
            {
                // Integer division snaps the row to a whole percent before scaling by 100: with
                // 200 rows, row 50 gives 2500 and a value of 255 - 63.75 = 191.25.
                float factorDivRows = ((i * 100 / Mask.Rows) * 100);
                for (int J = 0; J < Mask.Cols; J++)
                {
                    double value = (255 - factorDivRows * 0.0255f);
                    Mask[i, J] = new Gray(value);

                }
            }
        }

        /// <summary>
        /// Fills rows with a rising ramp, from 0 at the top toward about 252 at the bottom; when a
        /// Contour is given, each row's value comes from GetLineHeight instead.
        /// </summary>
        private static void Bottom2Top(ref Image<Gray, byte> Mask, Image<Gray, byte> Contour = null)
        {
            for (int i = 0; i < Mask.Rows; i++)
            {
                //Get the row as a float
                float newVal = ((i * 100 / Mask.Rows) * 100);
                if (Contour != null)
                {
                    int height = GetLineHeight(Contour, i);
                    // height * 100 / height is 100 for any non-zero height, so every row in this
                    // path gets 10000 * 0.0255 = 255.
                    newVal = ((height * 100 / height) * 100);
                }
                for (int J = 0; J < Mask.Cols; J++)
                {
                    // Rows get newVal * 0.0255, so 10000 maps to 255 and row 0 to 0.
                    double value = ((newVal * 0.0255f));
                    Mask[i, J] = new Gray(value);

                }
            }
        }

        /// <summary>
        /// Column values fall from 255 at the left edge to about 2.55 at the right edge, in the
        /// same steps as Top2Bottom turned sideways.
        /// </summary>
        private static void Left2RightGradient(ref Image<Gray, byte> Mask)
        {
            for (int i = 0; i < Mask.Cols; i++)
            {
                float newVal = ((i * 100 / Mask.Cols) * 100);
                for (int J = 0; J < Mask.Rows; J++)
                {
                    // Updated float greyscale value determining grad type
                    double value = (255 - newVal * 0.0255f);
                    Mask[J, i] = new Gray(value);
                }
            }
        }

        /// <summary>
        /// Column values rise from 0 at the left edge to about 252 at the right edge; paired with
        /// Left2RightGradient, the two weights sum to 255 in every column.
        /// </summary>
        private static void Right2LeftGradient(ref Image<Gray, byte> Mask)
        {
            for (int i = 0; i < Mask.Cols; i++)
            {
                float newVal = ((i * 100 / Mask.Cols) * 100);
                for (int J = 0; J < Mask.Rows; J++)
                {
                    double value = (newVal * 0.0255f);
                    Mask[J, i] = new Gray(value);
                }
            }
        }

        /// <summary>
        /// Returns RampDown itself, the same instance passed in, and RampUp has no effect on the
        /// result.
        /// </summary>
        public static Image<Gray, byte> FeatherEdges(Image<Gray, byte> RampDown, Image<Gray, byte> RampUp)
        {
            MultiBandBlender cv = new MultiBandBlender(false, 5, DepthType.Cv32F);
            Blender blender = cv;
            FeatherBlender featherBlender = new FeatherBlender(0.02f);
            Blender multiBandB = new MultiBandBlender(true, 5, DepthType.Cv32F);
            return RampDown;
        }

        /// <summary>
        /// Blends two same-sized images with vertical ramps through BlendLinear, which computes (w1
        /// * a + w2 * b) / (w1 + w2) per pixel. RampDown is weighted by the falling ramp, limited
        /// to RampUp's filled footprint, and RampUp by the rising ramp, so RampDown shows at the
        /// top rows and RampUp at the bottom.
        /// </summary>
        public static Image<Gray, byte> MergeGradientVertical(Image<Gray, byte> RampDown, Image<Gray, byte> RampUp)
        {
            Image<Gray, byte> ContoursA = GetContours(RampDown, ChainApproxMethod.ChainApproxNone);
            Image<Gray, byte> Mask2 = null;
            Image<Gray, float> Mask = GradientMask(RampDown, Enums.GradientType.Bottom2Top, null).Convert<Gray, float>();
            // GradientMask passes the contour argument only to Bottom2Top, so this Top2Bottom ramp
            // is built from the size of RampUp alone.
            Image<Gray, float> Mask1 = GradientMask(RampUp, Enums.GradientType.Top2Bottom, GetContours(RampUp, ChainApproxMethod.ChainApproxNone)).Convert<Gray, float>();
            Image<Gray, byte> Blend = new Image<Gray, byte>(RampDown.Width, RampDown.Height);
            Mask2 = Mask1.Convert<Gray, byte>();
            // The masked copy sets the falling ramp to 0 outside RampUp's eroded footprint, so
            // there the output is RampUp alone, or 0 where both weights are 0.
            Mask2 = Mask2.Copy(GetContours(RampUp, ChainApproxMethod.ChainApproxNone));
            Mask1 = Mask2.Convert<Gray, float>();
            // As a worked row, with 200 rows at row 100 inside the footprint both weights are
            // about 127.5, so the pixel is an even mix of the two images.
            CvInvoke.BlendLinear(RampDown, RampUp, Mask1, Mask, Blend);
            return Blend;
        }

        /// <summary>
        /// Uses the same BlendLinear scheme across columns: RampDown takes the weight falling from
        /// 255 at the left, RampUp the weight rising from 0, and the two sum to 255 in each column.
        /// With 100 columns, column 0 is all RampDown, column 50 an even mix and column 99 about 99
        /// percent RampUp. Both images must have the same size.
        /// </summary>
        public static Image<Gray, byte> MergeGradientHorizontal(Image<Gray, byte> RampDown, Image<Gray, byte> RampUp)
        {
            Image<Gray, float> Mask = GradientMask(RampDown, Enums.GradientType.Right2Left, null).Convert<Gray, float>();
            Image<Gray, float> Mask1 = GradientMask(RampUp, Enums.GradientType.Left2Right, null).Convert<Gray, float>();
            Image<Gray, byte> Blend = new Image<Gray, byte>(RampDown.Width, RampDown.Height);
            CvInvoke.BlendLinear(RampDown, RampUp, Mask1, Mask, Blend);
            return Blend;
        }

        /// <summary>
        /// Creates a mask the size of RefrenceImage and fills it with the chosen ramp, so
        /// RefrenceImage only supplies the size. Any other GradType leaves the mask as created, and
        /// Mask2 reaches only the Bottom2Top fill.
        /// </summary>
        public static Image<Gray, byte> GradientMask(Image<Gray, byte> RefrenceImage, Enums.GradientType GradType, Image<Gray, byte> Mask2 = null)
        {
            Image<Gray, byte> mask = new Image<Gray, byte>(RefrenceImage.Width, RefrenceImage.Height);
            switch (GradType)
            {
                case Enums.GradientType.Left2Right:
                    Left2RightGradient(ref mask);
                    break;
                case Enums.GradientType.Right2Left:
                    Right2LeftGradient(ref mask);
                    break;
                case Enums.GradientType.Top2Bottom:
                    Top2Bottom(ref mask);
                    break;
                case Enums.GradientType.Bottom2Top:
                    Bottom2Top(ref mask, Mask2);
                    break;
            }
            return mask;
        }

        /// <summary>
        /// Returns the size of the box that holds destinationPoints, the origin and image1's
        /// extent. For Row fading it may set ShiftY from the top corners, otherwise ShiftX from the
        /// left corners, and at least four points are read.
        /// </summary>
        public static Size DetermineMaximumSize(Image<Gray, byte> image1, Image<Gray, byte> image2, 
            Enums.CornerFading CornerFadingType, ref PointF[] destinationPoints, ref int ShiftY, ref int ShiftX)
        {
            // An empty array leaves the MaxValue and MinValue seeds in place, and the index reads
            // further down then throw.
            Size sizeMax = image1.Size;
            // The seeds start at the opposite extremes, so the first point sets all four bounds.
            float minimumPointX = Single.MaxValue;
            float minimumPointY = Single.MaxValue;
            float maximumPointX = Single.MinValue;
            float maximumPointY = Single.MinValue;
            int counter = 0;
            foreach (PointF point in destinationPoints)
            {
                Console.WriteLine("Point [" + counter.ToString() + "] " + point.ToString());
                counter++;
                if (point.X < minimumPointX) minimumPointX = point.X;
                if (point.X > maximumPointX) maximumPointX = point.X;
                if (point.Y < minimumPointY) minimumPointY = point.Y;
                if (point.Y > maximumPointY) maximumPointY = point.Y;
            }
            
            // In FeatureMatch order these are bottom-left, bottom-right, top-right and top-left.
            PointF point1 = destinationPoints[0];
            PointF point2 = destinationPoints[1];
            PointF point3 = destinationPoints[2];
            PointF point4 = destinationPoints[3];

            float X1 = Math.Abs(point1.X - point2.X);
            float X2 = Math.Abs(point4.X - point3.X);
            float Y1 = Math.Abs(point2.Y - point3.Y);
            float Y2 = Math.Abs(point1.Y - point4.Y);
            Console.WriteLine("X1 :" + X1.ToString());
            Console.WriteLine("X2 :" + X2.ToString());
            Console.WriteLine("Y1 :" + Y1.ToString());
            Console.WriteLine("Y2 :" + Y2.ToString());
            bool Perspective = false;// If we do have a perspective skew.
            if (X1 > Y1 || X2 > Y2)
            {
                Perspective = true;
            }

            if (CornerFadingType == Enums.CornerFading.Row)
            {
                Console.WriteLine("Detected Sideways");
                if (point3.Y > 0 || point4.Y > 0)
                {
                    // ShiftY is the larger of the two top-corner Y values, truncated toward zero:
                    // top-right at 12.6 and top-left at 30.2 give 30. When neither is positive,
                    // ShiftY keeps the caller's value.
                    ShiftY = (int)Math.Max(point3.Y, point4.Y);
                }
                if (point3.Y > 0)
                {
                    point2.Y = point2.Y + point3.Y;
                    point3.Y = 0;
                }
                if (point4.Y > 0)
                {
                    point1.Y = point1.Y + point4.Y;
                    point4.Y = 0;
                }
            }
            else
            {
                if (point1.X > 0 || point4.X > 0)
                {
                    // ShiftX is the larger X of the bottom-left and top-left corners under the
                    // same rule, and it is only written when one of them is positive.
                    ShiftX = (int)Math.Max(point1.X, point4.X);
                }
                if (point1.X > 0)
                {
                    point2.X = point2.X + point1.X;
                    point1.X = 0;
                }
                if (point4.X > 0)
                {
                    point3.X = point1.Y + point4.X;
                    point4.X = 0;
                }
            }
            // The box always includes image1's full extent from the origin: points spanning X -50
            // to 950 and Y 20 to 640 with a 1000x600 image1 give maxWidth 1000, maxHeight 640,
            // minWidth -50 and minHeight 0.
            int maxWidth = (int)Math.Max(maximumPointX, image1.Width);
            int maxHeight = (int)Math.Max(maximumPointY, image1.Height);

            int minWidth = (int)Math.Min(minimumPointX, 0);
            int minHeight = (int)Math.Min(minimumPointY, 0);

            // For that example the size is 1050x640; the casts truncate toward zero, so -50.7
            // counts as -50.
            int width = maxWidth - minWidth;
            int height = maxHeight - minHeight;

            return new Size(width, height);
        }
    }
}
