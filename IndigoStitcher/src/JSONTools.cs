/*
 * Saves an IndigoStitchingDetails object to a file as JSON and reads it back. Each method reports
 * success as a bool and shows a message box when any step throws.
 */
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using static System.Diagnostics.Debug;

namespace IndigoStitcher
{
    public static class JSONTools
    {
        public static bool CreateStitcherJSON(IndigoStitchingDetails Class, string SavePath)
        {
            bool _bReturn = false;
            try
            {
                // The old file is removed first because the writer below opens in append mode.
                // Without this, a second save would leave two JSON documents in one file.
                if (File.Exists(SavePath))
                    File.Delete(SavePath);

                // The details are serialized as they are, the shape CollectStitcherJSON reads.
                var json = JsonConvert.SerializeObject(Class);
                using (StreamWriter sw = new StreamWriter(SavePath, true))
                {
                    sw.WriteLine(json);
                    sw.Close();
                }
                _bReturn = true;
            }
            catch
            {
                MessageBox.Show("Error creating file", "Error");
                _bReturn = false;
            }
            return _bReturn;
        }

        public static bool CollectStitcherJSON(ref IndigoStitchingDetails Class, string ReadPath)
        {
            bool _bReturn = false;
            try
            {
                string json = File.ReadAllText(ReadPath);
                // The ref argument is replaced only when reading and parsing succeed. If either
                // throws, the caller's object keeps its earlier value.
                Class = JsonConvert.DeserializeObject<IndigoStitchingDetails>(json);
                _bReturn = true;
            }
            catch
            {
                MessageBox.Show("Error collecting stitch data", "Error");
                _bReturn = false;
            }
            return _bReturn;
        }
    }
}
