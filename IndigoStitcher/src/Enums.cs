using Emgu.CV.Structure;

namespace IndigoStitcher
{
  public static class Enums
  {
    public enum CornerFading { None = 0, Col = 1, Row = 2, }
    public enum GradientType { Left2Right = 0, Right2Left = 1, Bottom2Top = 2, Top2Bottom = 3, }
    public enum BlendingType { Crop = 0, Feather = 1, }
    public enum ImgType { jpg, bmp, tif, }
    public enum GrayColours { Black = 0, White = 1, }

    //Feature Finders used in Emgu CV Stitching Class.
    public enum FeatureFinders { ORB = 0, AKAZE = 2, BRISK = 1, SURF = 3 }

    /// <summary>
    /// Small utility function for converting common Gray object types into their Gray colour counterparts.
    /// </summary>
    /// <param name="grayColours"></param>
    /// <returns></returns>
    public static Gray GetColourFromGrayColourEnum(GrayColours grayColours)
    {
      //Create a default object.
      Gray grayColour = new Gray();

      // Any value outside Black and White, such as a cast integer, matches no case and falls
      // through with the default Gray, whose intensity is 0.
      switch (grayColours)
      {
        case GrayColours.Black: grayColour = new Gray(0); break;
        // 255 is the top of the 8-bit grayscale range, so White maps to full intensity.
        case GrayColours.White: grayColour = new Gray(255); break;
      }

      return grayColour;

    }
  }
}
