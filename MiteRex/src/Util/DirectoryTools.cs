/*
 * Checks and empties folders, and saves or loads experiment settings as JSON. ExperimentFile
 * writes an ExperimentProperties object as a single JSON line and reads it back.
 */
using System;
using System.IO;
using System.Linq;
using MiteRex.Properties;
using Newtonsoft.Json;

namespace MiteRex.Util{
    public static class DirectoryTools{
        /// <summary>
        /// Returns true when the path does not exist or holds no files or subfolders; it returns
        /// false only for an existing folder that is not empty.
        /// </summary>
        public static bool CheckDirectory(string Path){
            bool val = true;
            if(Directory.Exists(Path)){
                string[] Dirs  = Directory.GetDirectories(Path);
                string[] Files = Directory.GetFiles(Path);
                if(Dirs.Count() !=0 || Files.Count()!=0){
                    val = false;
                }else{
                    val = true;
                }
            }
            return val;
        }
        public static void ClearDirectory(string Path){
            if(Directory.Exists(Path)){
                var di = new DirectoryInfo(Path);
                foreach(var file in di.GetFiles()){
                    // Each failed delete is swallowed, so items that cannot be removed stay in
                    // place and the loop goes on.
                    try{
                        file.Delete();
                    }catch{
                    }
                }
                foreach(var dir in di.GetDirectories()){
                    try{
                        // Passing true removes each subfolder together with all of its contents.
                        dir.Delete(true);
                    }catch{
                    }
                }
            }
        }

        public static class ExperimentFile{
            public static void CreateExperimentJSON(ExperimentProperties Class, string SavePath){
                // Deleting first means the append-mode writer below starts from an empty file
                // instead of adding to old content.
                if(File.Exists(SavePath)){
                    File.Delete(SavePath);
                }
                
                string json = JsonConvert.SerializeObject(Class);
                using(StreamWriter sw = new StreamWriter(SavePath,true)){
                    sw.WriteLine(json);
                    sw.Close();
                }
            }
            /// <summary>
            /// Replaces the caller's object with a newly deserialized instance rather than filling
            /// in the existing one.
            /// </summary>
            public static void CollectExperimentJSON(ref ExperimentProperties Class, string ReadPath){
                string input = File.ReadAllText(ReadPath);
                Class = JsonConvert.DeserializeObject<ExperimentProperties>(input);
            }
        }
    }
}
