/*
 * Checks the UITools list helpers and the DataChange event of CurrentStatus on small lists and
 * calls with spelled-out results.
 */
using System.Collections.Generic;
using CyroDor;
using Xunit;

namespace CalleNo.Tests
{
    public class CyroDorTests
    {
        [Fact]
        public void RemoveElementKeepsOneItemAndRemovesFirstEqualString()
        {
            // A one-item list comes back unchanged; in a, b, a removing index 2 drops the first
            // equal string, the a at 0, leaving b, a.
            Assert.Equal(new[] { "a" }, UITools.RemoveElement(0, new List<string> { "a" }));
            Assert.Equal(new[] { "b", "a" }, UITools.RemoveElement(2, new List<string> { "a", "b", "a" }));
        }

        [Fact]
        public void MoveElementsFollowTheCommentExamplesAndIgnoreEnds()
        {
            // Up swaps an item with the one before it and Down with the one after it; index 0 for
            // Up, the last index for Down, and indexes outside the list give the list unchanged.
            Assert.Equal(new[] { "a", "c", "b" }, UITools.MoveListElementUp(2, new List<string> { "a", "b", "c" }));
            Assert.Equal(new[] { "b", "a", "c" }, UITools.MoveListElementDown(0, new List<string> { "a", "b", "c" }));
            foreach (int index in new[] { 0, 3, -1 })
            {
                Assert.Equal(new[] { "a", "b", "c" }, UITools.MoveListElementUp(index, new List<string> { "a", "b", "c" }));
            }
            foreach (int index in new[] { 2, 3, -1 })
            {
                Assert.Equal(new[] { "a", "b", "c" }, UITools.MoveListElementDown(index, new List<string> { "a", "b", "c" }));
            }
        }

        [Fact]
        public void CurrentStatusRaisesDataChangeAfterBothValuesAreSet()
        {
            CurrentStatus status = new CurrentStatus();
            List<string> seen = new List<string>();
            status.DataChange += () => seen.Add(status.GetMode() + " " + status.GetDataType() + " " + status.GetCurrentWorkingDirectory());

            // DataChange fires on SetWorkingData and on each ChangeMode, even when the mode is the
            // same, but not on SetImagePanAndZoom: three entries. The first shows the default
            // ImageProcessing mode.
            status.SetWorkingData("folder", CurrentDataType.Stack);
            status.ChangeMode(CurrentMode.Stitching);
            status.ChangeMode(CurrentMode.Stitching);
            status.SetImagePanAndZoom(true);

            Assert.Equal(new[] { "ImageProcessing Stack folder", "Stitching Stack folder", "Stitching Stack folder" }, seen);
            Assert.True(status.GetImagePanAndZoom());
        }
    }
}
