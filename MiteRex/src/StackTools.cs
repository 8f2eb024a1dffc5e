/*
 * Splits the images of each subfolder of a root folder into two output sets, working on a
 * background worker. Run copies its arguments into fields and starts a fresh BackgroundWorker
 * whose DoWork calls SplitFolders. SplitFolders walks the subfolders, copies each qualifying
 * folder's images into per-folder directories under SavePath1 or SavePath2, and reports progress,
 * completion or the first error through Events. SplitMode chooses between a fixed head-and-tail
 * split and a repeating cycle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SeldeTia.Util;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace MiteRex
{
    public class StackTools
    {
        public class SplitMontageImages
        {
            public SplitMontageImages()
            {
                this.Events = new Events();
            }
            public Events Events { get; internal set; }
            #region ImageSplit

            /// <summary>
            /// These fields hold copies of the Run arguments, which DoWork reads later on the
            /// worker thread.
            /// </summary>
            private string Path = "";
            private int ImageNumber = 0;
            private int ImageNumber2 = 1;
            private string StorePath = "";
            private string SavePath1 = "";
            private string SavePath2 = "";
            private string Prefix1 = "";
            private string Prefix2 = "";
            private SplitMode SplitMode = SplitMode.TOP_BOTTOM;
            private BackgroundWorker backgroundWorker = new BackgroundWorker();
            public bool Run(string Path, int ImageNumber, int ImageNumber2, string StorePath, string SavePath1, string SavePath2, string Prefix1, string Prefix2, SplitMode SplitMode)
            {
                // Returns false without changing anything while a run is in progress. A new worker
                // is created each time, so DoWork is subscribed only once per worker.
                if (!backgroundWorker.IsBusy)
                {
                    this.Path = Path;
                    this.ImageNumber = ImageNumber;
                    this.StorePath = StorePath;
                    this.SavePath1 = SavePath1;
                    this.SavePath2 = SavePath2;
                    this.Prefix1 = Prefix1;
                    this.Prefix2 = Prefix2;
                    this.SplitMode = SplitMode;
                    this.ImageNumber2 = ImageNumber2;
                    backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += BackgroundWorker_DoWork;
                    backgroundWorker.RunWorkerAsync();
                    return true;
                }
                else
                    return false;
            }
            private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // Runs on a thread-pool thread, so Events handlers fire there and must marshal any
                // UI work themselves.
                SplitFolders(Path, ImageNumber, ImageNumber2, SavePath1, SavePath2, Prefix1, Prefix2, SplitMode);
            }
            /// <summary>
            /// Always returns null; results are reported only through Events. Any exception ends
            /// the whole run with an Error event carrying its message instead of Complete.
            /// </summary>
            public List<List<string>> SplitFolders(string Path, int ImageNumber, int ImageNumber2, string SavePath1, string SavePath2, string Prefix1, string Prefix2, SplitMode SplitMode)
            {
                List<List<string>> ReturnList = null;
                try
                {

                    // A missing root folder raises neither Complete nor Error, while a root with
                    // no subfolders still raises Complete.
                    if (Directory.Exists(Path))
                    {
                        List<string> Folders = DirectoryTools.GetFolders(Path);
                        int FolderCount = Folders.Count();
                        if (FolderCount > 0)
                        {

                            int Folderindex = 0;
                            foreach (String Folder in Folders)
                            {
                                List<string> Images = DirectoryTools.GetImageFiles(Folder);
                                int ImageCount = Images.Count();
                                if (ImageCount > 0)
                                {
                                    // Only folders with more than ImageNumber images are copied.
                                    // Other folders are skipped without advancing Folderindex, so
                                    // output folder numbers stay consecutive.
                                    if (ImageCount > ImageNumber)
                                    {
                                        int index2 = 0;
                                        int index3 = 0;
                                        int index4 = 0;
                                        for (int i = 0; i < ImageCount; i++)
                                        {
                                            // Extension.Remove(0, 1) drops the leading dot; an
                                            // image with no extension makes Remove throw, which
                                            // ends the run with an Error event.
                                            FileInfo file = new FileInfo(Images[i]);

                                            switch (SplitMode)
                                            {
                                                // The first ImageNumber images go to set 1, numbered
                                                // by position. The rest go to set 2, numbered from 0
                                                // as i - ImageNumber; for example, ImageNumber 3
                                                // with 5 images gives 0,1,2 and 0,1.
                                                case SplitMode.TOP_BOTTOM:
                                                    // Output directories follow
                                                    // SavePath\Prefix_\Prefix_NNNNNN\ with the folder
                                                    // index padded to six digits; for example, prefix A
                                                    // and folder 3 give A_\A_000003\ and the name prefix
                                                    // A000003__. File.Copy does not overwrite, so an
                                                    // existing target ends the run with an Error event.
                                                    if (i < ImageNumber)
                                                        File.Copy(Images[i], DirectoryTools.ImageSavePathCreator(SavePath1 + @"\" + Prefix1 + "_" + @"\" + Prefix1 + "_" + Folderindex.ToString().PadLeft(6, '0') + @"\", Prefix1 + Folderindex.ToString().PadLeft(6, '0') + "__", i, file.Extension.Remove(0, 1), true));
                                                    else
                                                        File.Copy(Images[i], DirectoryTools.ImageSavePathCreator(SavePath2 + @"\" + Prefix2 + "_" + @"\" + Prefix2 + "_" + Folderindex.ToString().PadLeft(6, '0') + @"\", Prefix2 + Folderindex.ToString().PadLeft(6, '0') + "__", i - ImageNumber, file.Extension.Remove(0, 1), true));

                                                    break;
                                                // index2 counts through a cycle of ImageNumber2
                                                // images: the first ImageNumber go to set 1 and the
                                                // rest to set 2, with index3 and index4 numbering
                                                // each set. For example, ImageNumber 2 and
                                                // ImageNumber2 5 give A A B B B A A B B B, because
                                                // the reset branch counts as the cycle's first set-1
                                                // image. If ImageNumber2 is not above ImageNumber,
                                                // every image goes to set 1.
                                                case SplitMode.LEFT_RIGHT:
                                                    if (index2 < ImageNumber)
                                                    {
                                                        File.Copy(Images[i], DirectoryTools.ImageSavePathCreator(SavePath1 + @"\" + Prefix1 + "_" + @"\" + Prefix1 + "_" + Folderindex.ToString().PadLeft(6, '0') + @"\", Prefix1 + Folderindex.ToString().PadLeft(6, '0') + "__", index3, file.Extension.Remove(0, 1), true));
                                                        index3++;
                                                    }
                                                    else
                                                    {
                                                        if (index2 < ImageNumber2)
                                                        {
                                                            File.Copy(Images[i], DirectoryTools.ImageSavePathCreator(SavePath2 + @"\" + Prefix2 + "_" + @"\" + Prefix2 + "_" + Folderindex.ToString().PadLeft(6, '0') + @"\", Prefix2 + Folderindex.ToString().PadLeft(6, '0') + "__", index4, file.Extension.Remove(0, 1), true));
                                                            index4++;
                                                        }
                                                        else
                                                        {
                                                            index2 = 0;
                                                            File.Copy(Images[i], DirectoryTools.ImageSavePathCreator(SavePath1 + @"\" + Prefix1 + "_" + @"\" + Prefix1 + "_" + Folderindex.ToString().PadLeft(6, '0') + @"\", Prefix1 + Folderindex.ToString().PadLeft(6, '0') + "__", index3, file.Extension.Remove(0, 1), true));
                                                            index3++;
                                                        }
                                                    }
                                                    index2++;
                                                    break;
                                            }

                                        }

                                        // The fraction of folders done before this one.
                                        double progress = (double)Folderindex / FolderCount;
                                        Console.WriteLine(progress);
                                        // Reports the folders finished before this one out of all
                                        // subfolders, skipped ones included; for example, four
                                        // folders with one skipped end at "Progress: 2/4" before
                                        // Complete.
                                        Events.UpdateInvoke("Progress: " + Folderindex.ToString() + "/" + FolderCount);
                                        Folderindex++;

                                    }
                                    else
                                        // Do Nothing Don't Store images in this Folder
                                        continue;

                                }
                            }

                        }
                        Events.CompleteInvoke("Complete");
                    }



                }
                catch (Exception E)
                {
                    // Only the message is passed on; the run stops at the failing file and leaves
                    // earlier copies in place.
                    Events.ErrorInvoke(E.Message);
                }
                return ReturnList;
            }
            #endregion


        }





    }
}
