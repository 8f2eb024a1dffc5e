/*
 * Declares the Stitcher3 class, which has no members.
 */
using static IndigoStitcher.Enums;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace IndigoStitcher
{
    public class Stitcher3
    {

    }
}
