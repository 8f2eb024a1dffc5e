/*
 * Colour-map choices, with None offsetting the rest, and save file types.
 */
namespace DalriTix.Util;

public enum ColourMaps
{
    None,
    Autumn,
    Bone,
    Jet,
    Winter,
    Rainbow,
    Ocean,
    Summer,
    Spring,
    Cool,
    HSV,
    Pink,
    Hot
}

public enum ImgType
{
    jpg,
    tiff,
    bmp
}
