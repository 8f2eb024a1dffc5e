/*
 * Static filesystem helpers for ImageProcessor and callers: folder checks and creation, counting
 * and listing images by extension, diffing path lists, building numbered save paths and reading
 * free space. CheckIfFolderExists reports existence before it creates anything, so other helpers
 * that call it with Create true may create an empty folder and then find nothing in it.
 */
using MiteRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalriTix.Util;

public static class DirectoryTools
{
    


    public static long GetHardDriveFreeSpace(string FilePath)
    {
        var freeSize = 0L;
        // A missing folder is created here, but this call still returns 0 because isValid holds
        // the state before creation.
        var isValid = CheckIfFolderExists(FilePath, true);

        if (isValid)
        {
            var dir = new DirectoryInfo(FilePath);
            var drive = new DriveInfo(dir.Root.FullName);
            freeSize = drive.TotalFreeSpace;
        }

        return freeSize;
    }

    /// <summary>
    ///     Compare 2 lists with common entries and return the difference
    /// expects UpdatedList to be an enumerated list of the directory and LastList should be the last cached footage
    /// </summary>
    /// <param name="UpdatedList"></param>
    /// <param name="LastList"></param>
    /// <returns></returns>
    public static List<string> CompareLists(List<string> UpdatedList, List<string> LastList)
    {
        var tempList = new List<string>();

        // Keeps the order of UpdatedList and any duplicates it holds; each Contains call scans
        // LastList in full.
        foreach (var item in UpdatedList)
            if (!LastList.Contains(item))
                tempList.Add(item);

        return tempList;
    }

    public static int GetNumberofFiles(string Folder)
    {
        var tempList = new List<string>();
        try
        {
            // Creates the folder if it is missing, which then gives a count of 0; exceptions also
            // give 0.
            CheckIfFolderExists(Folder, true);

            // Searches every subfolder, and the EndsWith tests are case-sensitive and leave out
            // .png, unlike GetImageFiles.
            var files = Directory.EnumerateFiles(Folder, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".jpg") || s.EndsWith(".bmp") || s.EndsWith(".tif") || s.EndsWith(".jpeg") ||
                            s.EndsWith(".tiff"));
            tempList = files.ToList();
        }
        catch
        {
            // ignored
        }

        return tempList.Count();
    }

    public static List<string> GetImageFiles(string Folder, bool EnemurateDirectory = false)
    {
        var tempList = new List<string>();
        try
        {
            // Top-level files are listed first; when EnemurateDirectory is set, the full recursive
            // listing replaces this list.
            tempList = Directory.EnumerateFiles(Folder, "*.*", SearchOption.TopDirectoryOnly)
                .Where(s => s.EndsWith(".jpg") || s.EndsWith(".bmp") || s.EndsWith(".tif") || s.EndsWith(".jpeg") ||
                            s.EndsWith(".tiff") || s.EndsWith(".png")).ToList();

            if (EnemurateDirectory)
                tempList = Directory.EnumerateFiles(Folder, "*.*", SearchOption.AllDirectories).Where(s =>
                    s.EndsWith(".jpg") || s.EndsWith(".bmp") || s.EndsWith(".tif") || s.EndsWith(".jpeg") ||
                    s.EndsWith(".tiff") || s.EndsWith(".png")).ToList();
        }
        catch
        {
            // ignored
        }

        return tempList;
    }

    public static List<string> GetFolders(string Folder)
    {
        CheckIfFolderExists(Folder, true);

        return Directory.GetDirectories(Folder).ToList();
    }

    public static bool ConditionalImageCount(string Folder, int NumberOfImages)
    {
        return GetNumberofFiles(Folder) >= NumberOfImages;
    }

    public static string ImageSavePathCreator(string BaseDirectory, string ImagePrefix, int ImageNumber,
        ImgType imgType, bool Create = false, bool isJPEG = false)
    {
        // For folder "out", prefix "img", number 42 and bmp this gives "out\img000042.bmp";
        // numbers longer than six digits are not cut.
        var ImageName = BaseDirectory + "\\" + ImagePrefix + ImageNumber.ToString().PadLeft(6, '0') + "." +
                        Enum.GetName(typeof(ImgType), imgType);

        // isJPEG replaces the ImgType extension with ".jpeg".
        if (isJPEG)
            ImageName = BaseDirectory + "\\" + ImagePrefix + ImageNumber.ToString().PadLeft(6, '0') + ".jpeg";
        if (!Directory.Exists(BaseDirectory + "\\") & Create)
            Directory.CreateDirectory(BaseDirectory + "\\");
        return ImageName;
    }

    public static bool CheckIfFolderExists(string Folder, bool Create)
    {
        var exists = Directory.Exists(Folder);
        // Returns whether the folder existed before this call, so a folder created here still
        // reports false.
        if (!exists & Create)
            Directory.CreateDirectory(Folder);
        return exists;
    }
}
