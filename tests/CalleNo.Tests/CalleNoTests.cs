/*
 * Tests the service note PDF maker and the main view model. The PDF tests edit service and expense
 * rows by index and then read back the text that CreatePDF draws into the file, using
 * PdfSharpCore. The view model tests check that the property-changed event fires only on a real
 * change and that the settings properties write into Settings.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CalleNo.Properties;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace CalleNo.Tests
{
    public class CalleNoTests
    {
        #region ServiceNotePDFMaker
        [Fact]
        public void ServiceNoteRowsAreAddedEditedAndRemovedByIndex()
        {
            ServiceNotePDFMaker maker = new ServiceNotePDFMaker();
            // The window's hours and cost boxes edit row 0 before any row exists.
            maker.EditServiceItem(0, "none", 1);
            maker.EditExpenseItem(0, "none", "1");

            maker.AddServiceItem();
            maker.AddServiceItem();
            // After two adds and an edit of row 1, removing row 0 leaves the edited row as the
            // only one.
            maker.EditServiceItem(1, "Replaced blade", 3);
            maker.RemoveServiceItem(0);
            maker.AddExpenseItem();
            maker.AddExpenseItem();
            maker.EditExpenseItem(0, "Travel", "40");
            // Row 0 is edited and row 1 removed, so the edited expense remains; its cost stays the
            // string "40".
            maker.RemoveExpenseItem(1);

            Assert.Single(maker.WorkUnderTakens);
            Assert.Equal("Replaced blade", maker.WorkUnderTakens[0].ServiceDescription);
            Assert.Equal(3, maker.WorkUnderTakens[0].WorkHours);
            Assert.Single(maker.Expenses);
            Assert.Equal("Travel", maker.Expenses[0].Description);
            Assert.Equal("40", maker.Expenses[0].Cost);
        }

        [Fact]
        public void CreatePdfWritesTheWorksheetWhereTheWindowLoadsIt()
        {
            // The path WorkSheetCreator.UpdatePDF loads.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Temp\Main.pdf";
            // Deleting first means the pages read below can only come from this CreatePDF call.
            File.Delete(path);
            ServiceNotePDFMaker maker = new ServiceNotePDFMaker { JobNumber = "JOB-4711", City = "Utrecht", isDigital = true };
            maker.AddServiceItem();
            maker.EditServiceItem(0, "Aligned the Z stage", 7);
            maker.AddExpenseItem();
            maker.EditExpenseItem(0, "Spare blade", "12.50");

            maker.CreatePDF();
            List<string> page1 = ReadPages(path)[0];
            // Assert.Contains on a list compares whole strings, so "7" must be drawn as its own
            // string, not inside a longer one.
            foreach (string text in new[] { "JOB-4711", "Utrecht", "Aligned the Z stage", "7", "Spare blade", "12.50", "Engineer signature" })
            {
                Assert.Contains(text, page1);
            }

            // With SignaturesOnNextPage the signature block moves to a second page and is gone
            // from the first.
            maker.SignaturesOnNextPage = true;
            maker.CreatePDF();
            List<List<string>> pages = ReadPages(path);
            Assert.Equal(2, pages.Count);
            Assert.DoesNotContain("Engineer signature", pages[0]);
            Assert.Contains("Engineer signature", pages[1]);
        }

        /// <summary>
        /// The strings drawn on each page of the PDF.
        /// </summary>
        private static List<List<string>> ReadPages(string path)
        {
            List<List<string>> pages = new List<List<string>>();
            using (PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly))
            {
                foreach (PdfPage page in document.Pages)
                {
                    List<string> texts = new List<string>();
                    // ContentReader parses the page's content stream into a tree of operators and
                    // sequences, which CollectStrings walks.
                    CollectStrings(ContentReader.ReadContent(page), texts);
                    pages.Add(texts);
                }
            }
            return pages;
        }

        /// <summary>
        /// Collects every CString value in stream order, recursing into operator operands and
        /// sequence items; other object types add nothing.
        /// </summary>
        private static void CollectStrings(CObject content, List<string> texts)
        {
            if (content is CString text)
            {
                texts.Add(text.Value);
            }
            else if (content is COperator op)
            {
                foreach (CObject operand in op.Operands)
                {
                    CollectStrings(operand, texts);
                }
            }
            else if (content is CSequence sequence)
            {
                foreach (CObject item in sequence)
                {
                    CollectStrings(item, texts);
                }
            }
        }
        #endregion

        #region MainViewModel
        [Fact]
        public void ViewModelSetterNotifiesOnceAndOnlyOnAChange()
        {
            MainViewModel model = new MainViewModel();
            List<string> names = new List<string>();
            model.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

            // The second X = 5 raises nothing, and BlendMode = 0 raises nothing either, so the
            // only name recorded is X.
            model.X = 5;
            model.X = 5;
            model.BlendMode = 0;

            Assert.Equal(new[] { "X" }, names);
        }

        [Fact]
        public void SettingPropertiesCopyIntoUserSettings()
        {
            MainViewModel model = new MainViewModel();
            // Distinct values 31, 32 and 33 make sure each property writes to its own setting.
            model.SETTING_OpacityImg1 = 31;
            model.SETTING_OpacityImg2 = 32;
            model.SETTING_OpacityOnPress = 33;

            Assert.Equal(31, Settings.Default.CustomStitcherImage1Opacity);
            Assert.Equal(32, Settings.Default.CustomStitcherImage2Opacity);
            Assert.Equal(33, Settings.Default.CustomStitcherSelectedOpacity);
        }
        #endregion
    }
}
