/*
 * Holds a stitch run's row and column translations, destination points and image count, and moves
 * them to and from a JSON file through JSONTools. Save stores the caller's lists in its fields and
 * passes the whole object to CreateStitcherJSON. Load reads a fresh instance through
 * CollectStitcherJSON, copies that instance's fields over its own, and then returns them through
 * the ref parameters.
 */
using Emgu.CV.Util;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace IndigoStitcher
{
    public class IndigoStitchingDetails
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft write and restore these private fields; without it they
        /// would be left out of the file.
        /// </summary>
        [JsonProperty] private List<List<VectorOfPoint>> RowTranslations = new List<List<VectorOfPoint>>();
        [JsonProperty] private List<List<PointF[]>> DestPointsRow = new List<List<PointF[]>>();
        [JsonProperty] private List<PointF[]> DestPointsCol = new List<PointF[]>();
        [JsonProperty] private List<VectorOfPoint> ColTranslations = new List<VectorOfPoint>();

        /// <summary>
        /// These rotation lists have no JsonProperty, so they are neither written to nor read from
        /// the file.
        /// </summary>
        private List<int> ColRotations = new List<int>();
        private List<List<int>> RowRotations = new List<List<int>>();
        /// <summary>
        /// Being public, this is serialized without an attribute.
        /// </summary>
        public int ImageCount = 0;

        public IndigoStitchingDetails()
        {
        }

        public bool Save(string Path, List<List<VectorOfPoint>> RowTranslationsList, List<List<PointF[]>> DestPointsRowList, List<PointF[]> DestPointsColList, List<VectorOfPoint> ColTranslationsList, int ImgCount)
        {
            bool _bReturn = false;

            // The lists are stored by reference and are not copied.
            RowTranslations = RowTranslationsList;
            ColTranslations = ColTranslationsList;
            DestPointsRow = DestPointsRowList;
            DestPointsCol = DestPointsColList;
            ImageCount = ImgCount;

            // A null RowTranslations skips writing and returns false.
            if (RowTranslations != null)
                _bReturn = JSONTools.CreateStitcherJSON(this, Path);


            return _bReturn;
        }

        public bool Load(string FilePath, ref List<List<VectorOfPoint>> RowTranslationsList, ref List<List<PointF[]>> DestPointsRowList, ref List<PointF[]> DestPointsColList, ref List<VectorOfPoint> ColTranslationsList, ref int ImgCount)
        {
            bool _bReturn = false;
            // CollectStitcherJSON replaces this reference with the deserialized object through its
            // ref parameter.
            IndigoStitchingDetails _stitchData = new IndigoStitchingDetails();

            // The fields and the ref outputs below are overwritten even when reading fails. In
            // that case they take the values of the fresh instance: empty lists and a count of
            // zero.
            _bReturn = JSONTools.CollectStitcherJSON(ref _stitchData, FilePath);
            RowTranslations = _stitchData.RowTranslations;
            ColTranslations = _stitchData.ColTranslations;
            DestPointsRow = _stitchData.DestPointsRow;
            DestPointsCol = _stitchData.DestPointsCol;
            ImageCount = _stitchData.ImageCount;

            // The ref outputs end up sharing the same list instances as the fields, so a change
            // made through either is seen by both.
            RowTranslationsList = RowTranslations;
            DestPointsRowList = DestPointsRow;
            ColTranslationsList = ColTranslations;
            DestPointsColList = DestPointsCol;
            ImgCount = ImageCount;

            return _bReturn;
        }
    }
}
