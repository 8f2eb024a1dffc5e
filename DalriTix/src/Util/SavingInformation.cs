/*
 * Bundles the output folder, file type and name prefix that ProcessStack hands to the save worker.
 */
using MiteRex;

namespace DalriTix.Util;

public class SavingInformation
{
    public string SaveFolder = "";
    public MiteRex.Properties.ImgType SaveImgType = MiteRex.Properties.ImgType.bmp;
    public string SaveImgPrefix = "";

    public SavingInformation(string Folder, MiteRex.Properties.ImgType ImgType, string ImgPrefix)
    {
        SaveFolder = Folder;
        SaveImgType = ImgType;
        SaveImgPrefix = ImgPrefix;
    }
}
