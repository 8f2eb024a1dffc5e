/*
 * Converts a stitch preset between a working form, which keeps corner translations as Emgu
 * VectorOfPoint lists, and the serializable PresetStitchVariables, and reads and writes that form
 * as XML with DataContractSerializer. Saving runs SaveToStitchVariables, which flattens each
 * vector into a VP of four X and four Y values and copies the plain settings across. Loading
 * deserializes into the private PresetStitchVariables field and runs LoadFromStitchVariables,
 * which rebuilds the vectors and copies the settings back. The private field is the state both
 * directions share: a load replaces it whole, and a save overwrites its translation lists. A file
 * is chosen through the Win32 open and save dialogs, or its path is given directly.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.IO;
using Emgu.CV.Util;
using static IndigoStitcher.Enums;
using Microsoft.Win32;

namespace IndigoStitcher
{
    /// <summary>
    /// Holds four corner points as parallel X and Y arrays, so they can go through the XML
    /// serializer, which cannot write a VectorOfPoint.
    /// </summary>
    public class VP
    {
        /// <summary>
        /// Each array has one slot per corner, and index i of X pairs with index i of Y to form one
        /// point.
        /// </summary>
        public int[] X = new int[4];
        public int[] Y = new int[4];

        public VP()
        {

        }
    }


    /// <summary>
    /// This is the exact shape of the .AqStitch XML file. Renaming or retyping members breaks the
    /// reading of files that were saved earlier.
    /// </summary>
    public class PresetStitchVariables
    {

        public bool[] HorizVertBlending = new bool[2] { true, true };
        public int[] HorizVertBlendingPercentage = new int[2] { 50, 50 };
        public List<List<VP>> RowTranslations = new List<List<VP>>();
        public List<VP> ColTranslations = new List<VP>();
        public List<List<PointF[]>> DestPointsRow = new List<List<PointF[]>>();
        public List<PointF[]> DestPointsCol = new List<PointF[]>();
        /// <summary>
        /// This matches the 0.4 default of PresetStitch.Resize, which is copied to and from it.
        /// </summary>
        public double ResizePercentage = 0.4;
        public bool VerticalReverse = false;
        public bool HorizontalReverse = false;
        public int ImagesPerRow = 3;
        public GrayColours warperColour = GrayColours.White;
        public bool Warping = true;
        public BlendingType BlendingType = BlendingType.Crop;
        public List<List<int>> Rotations = new List<List<int>>();
    }


    /// <summary>
    /// Keeps the working preset with its VectorOfPoint translations and mirrors it to and from
    /// PresetStitchVariables when it is saved or loaded.
    /// </summary>
    public class PresetStitch
    {
        /// <summary>
        /// Being private, this object is reached from outside only through the save and load
        /// methods, so a file is the only way its contents leave the class.
        /// </summary>
        private PresetStitchVariables PresetStitchVariables = new PresetStitchVariables();

        /// <summary>
        /// When saving, only the first four points of each vector are written, so any extra points
        /// are lost on a round trip.
        /// </summary>
        public List<List<Emgu.CV.Util.VectorOfPoint>> RowTranslations = new List<List<Emgu.CV.Util.VectorOfPoint>>();
        public List<Emgu.CV.Util.VectorOfPoint> ColTranslations = new List<Emgu.CV.Util.VectorOfPoint>();
        public double Resize = 0.4;
        public bool[] HorizVertBlending = new bool[2] { true, true };
        public int[] HorizVertBlendingPercentage = new int[2] { 50, 50 };
        public List<List<PointF[]>> DestPointsRow = new List<List<PointF[]>>();
        public List<PointF[]> DestPointsCol = new List<PointF[]>();
        /// <summary>
        /// isReverse has no counterpart in PresetStitchVariables, so it is neither saved nor
        /// restored.
        /// </summary>
        public bool isReverse = false;
        public bool VerticalReverse = false;
        public bool HorizontalReverse = false;
        public int ImagesPerRow = 3;
        public GrayColours warperColour = GrayColours.White;
        public bool Warping = true;
        public BlendingType blendingType = BlendingType.Crop;
        public List<List<int>> Rotations = new List<List<int>>();


        /// <summary>
        /// The vector must hold at least four points; index access beyond its size throws.
        /// </summary>
        VP GetPointsFromVectorArray(Emgu.CV.Util.VectorOfPoint vectorOfPoint)
        {
            // For example, a vector (10,20), (30,40), (50,60), (70,80) gives X = {10, 30, 50, 70}
            // and Y = {20, 40, 60, 80}.
            VP p = new VP();
            p.X[0] = vectorOfPoint[0].X;
            p.X[1] = vectorOfPoint[1].X;
            p.X[2] = vectorOfPoint[2].X;
            p.X[3] = vectorOfPoint[3].X;

            p.Y[0] = vectorOfPoint[0].Y;
            p.Y[1] = vectorOfPoint[1].Y;
            p.Y[2] = vectorOfPoint[2].Y;
            p.Y[3] = vectorOfPoint[3].Y;

            return p;
        }
        Emgu.CV.Util.VectorOfPoint GetVectorArrayFromPoints(VP vP)
        {
            // The result always holds exactly four points, in corner order 0 to 3, whatever the
            // vector held before it was saved.
            Emgu.CV.Util.VectorOfPoint p = new Emgu.CV.Util.VectorOfPoint();
            p.Push(new System.Drawing.Point[]
            {
           new Point( vP.X[0],vP.Y[0]),
           new Point(vP.X[1],vP.Y[1]),
           new Point(vP.X[2],vP.Y[2]),
           new Point(vP.X[3],vP.Y[3])
            }
            );

            return p;
        }
        void ConvertVectorOfPoints()
        {
            // Clearing first makes the stored lists mirror the current vectors exactly; without
            // it, each repeated save would append the translations again after the earlier ones.
            PresetStitchVariables.RowTranslations.Clear();


            foreach (var row in RowTranslations)
            {
                List<VP> pps = new List<VP>();
                foreach (var point in row)
                {
                    pps.Add(GetPointsFromVectorArray(point));
                }
                PresetStitchVariables.RowTranslations.Add(pps);
            }
            PresetStitchVariables.ColTranslations.Clear();
            foreach (var colp in ColTranslations)
            {
                PresetStitchVariables.ColTranslations.Add(GetPointsFromVectorArray(colp));
            }
        }
        void ConvertRowColTrans()
        {
            // The working lists are cleared before filling, so a load replaces the translations
            // rather than merging them with the ones already held.
            RowTranslations.Clear();
            ColTranslations.Clear();
            foreach (var row in this.PresetStitchVariables.RowTranslations)
            {
                List<Emgu.CV.Util.VectorOfPoint> pps = new List<Emgu.CV.Util.VectorOfPoint>();
                foreach (var point in row)
                {
                    pps.Add(GetVectorArrayFromPoints(point));
                }
                RowTranslations.Add(pps);
            }
            foreach (var colp in PresetStitchVariables.ColTranslations)
            {
                ColTranslations.Add(GetVectorArrayFromPoints(colp));
            }
        }
        public void SaveToStitchVariables()
        {
            this.ConvertVectorOfPoints();
            PresetStitchVariables.ResizePercentage = Resize;
            // Arrays and lists are assigned by reference, not copied, so later edits made through
            // this object also change the stored variables.
            PresetStitchVariables.HorizVertBlending = this.HorizVertBlending;
            PresetStitchVariables.HorizVertBlendingPercentage = this.HorizVertBlendingPercentage;
            PresetStitchVariables.DestPointsRow = DestPointsRow;
            PresetStitchVariables.DestPointsCol = DestPointsCol;
            PresetStitchVariables.VerticalReverse = this.VerticalReverse;
            PresetStitchVariables.HorizontalReverse = this.HorizontalReverse;
            PresetStitchVariables.ImagesPerRow = this.ImagesPerRow;
            PresetStitchVariables.warperColour = warperColour;
            PresetStitchVariables.Warping = this.Warping;
            this.PresetStitchVariables.BlendingType = blendingType;
            PresetStitchVariables.Rotations = Rotations;
        }
        public void LoadFromStitchVariables()
        {
            // Like the save, this assigns by reference, so the working arrays and lists become the
            // same instances as the ones in the deserialized object.
            ConvertRowColTrans();
            Resize = PresetStitchVariables.ResizePercentage;
            HorizVertBlending = PresetStitchVariables.HorizVertBlending;
            HorizVertBlendingPercentage = PresetStitchVariables.HorizVertBlendingPercentage;
            DestPointsRow = PresetStitchVariables.DestPointsRow;
            DestPointsCol = PresetStitchVariables.DestPointsCol;
            VerticalReverse = PresetStitchVariables.VerticalReverse;
            HorizontalReverse = PresetStitchVariables.HorizontalReverse;
            ImagesPerRow = PresetStitchVariables.ImagesPerRow;
            warperColour = PresetStitchVariables.warperColour;
            Warping = PresetStitchVariables.Warping;
            blendingType = this.PresetStitchVariables.BlendingType;
            Rotations = PresetStitchVariables.Rotations;
        }
        /// <summary>
        /// Returns true only when both the deserialization and LoadFromStitchVariables complete.
        /// Any exception, such as one from a malformed file or a wrong root element, is caught and
        /// gives false.
        /// </summary>
        public bool LoadFromFileWithoutDialog(string File)
        {
            bool worked = false;
            string TransformationsFilePath = File;
            DataContractSerializer serializer = new DataContractSerializer(typeof(PresetStitchVariables));
            try
            {
                // A new reader opens nothing; a missing or unreadable file throws below and the
                // catch returns false.
                using (XmlTextReader reader = new XmlTextReader(TransformationsFilePath))
                {
                    worked = true;
                }
                if (worked)
                {
                    // FileMode.Open throws when the file does not exist, which also ends in the
                    // catch.
                    using (var tw = new FileStream(TransformationsFilePath, FileMode.Open, FileAccess.Read))
                    {


                        // Once this assignment has run, a later throw in LoadFromStitchVariables
                        // still returns false, but the private field is already replaced and the
                        // working lists may already be cleared.
                        this.PresetStitchVariables = (PresetStitchVariables)serializer.ReadObject(tw);

                        LoadFromStitchVariables();
                    }
                }
            }
            catch
            {
                worked = false;
            }

            return worked;

        }
        /// <summary>
        /// After the user picks a file, this follows the same steps as LoadFromFileWithoutDialog.
        /// Cancelling the dialog returns false and leaves all state untouched.
        /// </summary>
        public bool LoadFromFile()
        {
            bool worked = false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = ".AqStitch|*.AqStitch";
            // ShowDialog returns a nullable bool, and comparing it with true treats null the same
            // as false.
            if (openFileDialog.ShowDialog() == true)
            {
                string TransformationsFilePath = openFileDialog.FileName;
                DataContractSerializer serializer = new DataContractSerializer(typeof(PresetStitchVariables));
                try
                {
                    using (XmlTextReader reader = new XmlTextReader(TransformationsFilePath))
                    {
                        worked = true;
                    }
                    if (worked)
                    {
                        using (var tw = new FileStream(TransformationsFilePath, FileMode.Open, FileAccess.Read))
                        {


                            this.PresetStitchVariables = (PresetStitchVariables)serializer.ReadObject(tw);

                            LoadFromStitchVariables();
                        }
                    }
                }
                catch
                {
                    worked = false;
                }
            }
            return worked;

        }
        /// <summary>
        /// SaveToStitchVariables runs only after a file has been chosen, so cancelling the dialog
        /// leaves the private field unchanged.
        /// </summary>
        public void SaveToFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = ".AqStitch|*.AqStitch";
            if (saveFileDialog.ShowDialog() == true)
            {
                string TransformationsFilePath = saveFileDialog.FileName;
                this.SaveToStitchVariables();
                // The file is deleted before writing, so a failure during serialization leaves no
                // file behind at all.
                if (System.IO.File.Exists(TransformationsFilePath))
                {
                    System.IO.File.Delete(TransformationsFilePath);
                }
                DataContractSerializer serializer = new DataContractSerializer(typeof(PresetStitchVariables));
                // The writer creates the file at the chosen path and writes it as UTF-8.
                using (var tw = new XmlTextWriter(TransformationsFilePath, Encoding.UTF8))
                {
                    tw.Formatting = Formatting.Indented;
                    // The private field is written as the document root. The using block disposes
                    // the writer, which closes the file.
                    serializer.WriteObject(tw, PresetStitchVariables);
                    tw.Flush();
                }
            }
        }

    }
}
