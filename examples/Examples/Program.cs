// One short example for each library, chosen by the first argument (see README.md).
using System;
using System.Collections.Generic;
using CyroDor;
using Syncfusion.Themes.IndigoTheme.WPF;

namespace Examples
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string job = args.Length > 0 ? args[0] : "";
            switch (job)
            {
                case "theme":
                    foreach (string uri in new IndigoThemeSkinHelper().GetDictionaries(args.Length > 1 ? args[1] : "", ""))
                    {
                        Console.WriteLine(uri);
                    }
                    return 0;
                case "ui":
                    return Ui();
                default:
                    Console.WriteLine("usage: Examples theme KEY | ui");
                    return 1;
            }
        }

        static int Ui()
        {
            List<string> list = new List<string> { "a", "b", "c" };
            Console.WriteLine("up 2:   " + string.Join(",", UITools.MoveListElementUp(2, list)));
            Console.WriteLine("down 0: " + string.Join(",", UITools.MoveListElementDown(0, list)));
            Console.WriteLine("remove 1: " + string.Join(",", UITools.RemoveElement(1, list)));

            CurrentStatus status = new CurrentStatus();
            status.DataChange += () => Console.WriteLine("DataChange: " + status.GetMode() + " " + status.GetDataType() + " '" + status.GetCurrentWorkingDirectory() + "'");
            status.ChangeMode(CurrentMode.Stitching);
            status.SetWorkingData("images", CurrentDataType.Directory);
            status.ChangeMode(CurrentMode.VolumeViewer);
            return 0;
        }
    }
}
