/*
 * Holds shared UI state and list helpers. UITools reorders or trims a list of strings in place and
 * returns that same list, leaving it unchanged when an index falls outside the allowed range.
 * CurrentStatus stores the mode, data type, working path and pan/zoom flag. Each setter stores its
 * value first and then raises DataChange or PanZoomChange, so subscribers reading the getters see
 * the new state. The events fire even when the new value equals the old one.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace CyroDor
{
    public static class UITools
    {
        public static List<string> RemoveElement(int Element, List<string> StackReorderValues)
        {
            // Only removes while more than one entry remains, so the list never empties. Remove
            // deletes the first string equal to the one at Element, which with duplicates may be
            // an earlier entry; an Element outside the list throws.
            if(StackReorderValues.Count() > 1){StackReorderValues.Remove(StackReorderValues[Element]);}  
            return StackReorderValues;
        }

        public static List<string> MoveListElementUp(int ElementToMove, List<string> StackReorderCurrentValues)
        {
            // Index 0 has nothing above it to swap with. For example, [a,b,c] with 2 becomes
            // [a,c,b].
            if (ElementToMove>0 && ElementToMove < StackReorderCurrentValues.Count)
            {
                string tmpUp = StackReorderCurrentValues[ElementToMove];
                string tmpDn = StackReorderCurrentValues[ElementToMove - 1];

                StackReorderCurrentValues[ElementToMove - 1] = tmpUp;
                StackReorderCurrentValues[ElementToMove] = tmpDn;
            }

               return StackReorderCurrentValues;
        }

        public static List<string> MoveListElementDown(int ElementToMove, List<string> StackReorderCurrentValues)
        {
            // The last index has nothing below it to swap with. For example, [a,b,c] with 0
            // becomes [b,a,c].
            if (ElementToMove >= 0 && ElementToMove < StackReorderCurrentValues.Count - 1)
            {
                string tmpUp = StackReorderCurrentValues[ElementToMove];
                string tmpDn = StackReorderCurrentValues[ElementToMove + 1];

                StackReorderCurrentValues[ElementToMove + 1] = tmpUp;
                StackReorderCurrentValues[ElementToMove] = tmpDn;
            }

            return StackReorderCurrentValues;
        }
    }

    public enum CurrentMode
    {
        Stitching,
        VolumeViewer,
        ImageProcessing
    }

    public enum CurrentDataType
    {   
        Stack,
        Directory,
        SingleImage
    }

    public delegate void DataChangeEvent();

    public delegate void ImagePanZoomChange();

    public class CurrentStatus
        
    {   
        public event DataChangeEvent DataChange;

        public event ImagePanZoomChange PanZoomChange;

        private CurrentMode mode = CurrentMode.ImageProcessing;
        /// <summary>
        /// Not set until SetWorkingData, so it starts at Stack, the enum's zero value.
        /// </summary>
        CurrentDataType dataType;

        string currentDataDirectory = "";

        private bool EnableImagePanZoom = false;


        public List<string> StackReorderCurrentValues = new List<string>();

        public void SetWorkingData(string Data, CurrentDataType DataType)
        {
            this.currentDataDirectory = Data;
            this.dataType = DataType;

            InvokeDataChange();
        }

        /// <summary>
        /// Raises PanZoomChange after the value is set.
        /// </summary>
        public void SetImagePanAndZoom(bool Pan_Zoom)
        {
            EnableImagePanZoom = Pan_Zoom;
            InvokePanZoomChange();
        }

        public bool GetImagePanAndZoom()
        {
            return EnableImagePanZoom;
        }

        public void ChangeMode(CurrentMode Currentmode)
        {
            mode = Currentmode;
            InvokeDataChange();
        }


        protected virtual void InvokeDataChange()
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            DataChange?.Invoke();
        }

        protected virtual void InvokePanZoomChange()
        {
            PanZoomChange?.Invoke();
        }

        public CurrentMode GetMode()
        {
           return mode;
        }

        public CurrentDataType GetDataType()
        {
            return dataType;
        }

        public string GetCurrentWorkingDirectory()
        {
            return currentDataDirectory;  
        }
    }
}
