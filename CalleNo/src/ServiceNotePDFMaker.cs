/*
 * Holds a service worksheet (header fields, two tick marks, lists of work and expense rows) and
 * draws it as an A4 PDF that it saves in a Temp folder under the user's Personal folder. The row
 * methods edit the lists in place and ignore out-of-range indices. CreatePDF lays the page out
 * from the top down, with a running Y position shared by the drawing helpers. NewPage resets that
 * position on a fresh page, and Reserve calls NewPage when the next block would cross the bottom
 * margin. NewPage must run before any drawing, since Graphics is null until it does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace CalleNo
{
    /// <summary>
    /// Holds the service worksheet that WorkSheetCreator edits and writes it as a PDF to
    /// Temp\Main.pdf under the user's Personal folder, the file the window previews.
    /// </summary>
    public class ServiceNotePDFMaker
    {
        #region Worksheet fields
        /// <summary>
        /// Header values default to a dash, so an unfilled field still prints a mark; only empty
        /// strings are left blank.
        /// </summary>
        public string Date = "-";
        public string JobNumber = "-";
        public string ContactName = "-";
        public string AddressLine1 = "-";
        public string AddressLine2 = "-";
        public string City = "-";
        public string PostalCode = "-";
        public string Country = "-";
        public string ContactNum = "-";
        public string OrderNumber = "-";
        public string Department = "-";

        public bool isDigital = false;
        public bool isIndigo = false;
        public bool SignaturesOnNextPage = false;

        /// <summary>
        /// Each entry becomes one table row, in list order.
        /// </summary>
        public List<WorkUnderTaken> WorkUnderTakens = new List<WorkUnderTaken>();
        public List<Expense> Expenses = new List<Expense>();
        #endregion

        #region Row types
        public class WorkUnderTaken
        {
            public string ServiceDescription = "";
            public int WorkHours = 0;
        }

        public class Expense
        {
            public string Description = "";
            /// <summary>
            /// Kept as text and printed as typed, without any numeric formatting.
            /// </summary>
            public string Cost = "0";
        }
        #endregion

        #region Rows
        // An index outside the rows is ignored: the window's row selectors start at 0 and call
        // these before any row exists.
        public void AddServiceItem()
        {
            WorkUnderTakens.Add(new WorkUnderTaken());
        }

        public void RemoveServiceItem(int index)
        {
            if (index >= 0 && index < WorkUnderTakens.Count)
            {
                WorkUnderTakens.RemoveAt(index);
            }
        }

        public void EditServiceItem(int index, string description, int hours)
        {
            if (index >= 0 && index < WorkUnderTakens.Count)
            {
                WorkUnderTakens[index].ServiceDescription = description;
                WorkUnderTakens[index].WorkHours = hours;
            }
        }

        public void AddExpenseItem()
        {
            Expenses.Add(new Expense());
        }

        public void RemoveExpenseItem(int index)
        {
            if (index >= 0 && index < Expenses.Count)
            {
                Expenses.RemoveAt(index);
            }
        }

        public void EditExpenseItem(int index, string description, string cost)
        {
            if (index >= 0 && index < Expenses.Count)
            {
                Expenses[index].Description = description;
                Expenses[index].Cost = cost;
            }
        }
        #endregion

        #region PDF
        /// <summary>
        /// All sizes are in points; A4 is about 595 by 842, so the usable width is about 515.
        /// </summary>
        private const double Margin = 40;
        private const double LineHeight = 14;

        private PdfDocument Document;
        private XGraphics Graphics;
        private double PageWidth;
        private double PageHeight;
        /// <summary>
        /// Top of the next line to draw: NewPage sets it to Margin and each drawing step moves it
        /// down.
        /// </summary>
        private double Y;

        // Arial on Windows; elsewhere DejaVu Sans (Debian's fonts-dejavu-core).
        private static readonly string FontFamily = Environment.OSVersion.Platform == PlatformID.Win32NT ? "Arial" : "DejaVu Sans";
        /// <summary>
        /// WinAnsi is the text encoding used for the fonts in the PDF.
        /// </summary>
        private readonly XFont TitleFont = new XFont(FontFamily, 16, XFontStyle.Bold, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        private readonly XFont BoldFont = new XFont(FontFamily, 10, XFontStyle.Bold, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        private readonly XFont TextFont = new XFont(FontFamily, 10, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));

        /// <summary>
        /// Writes the worksheet to Temp\Main.pdf under the Personal folder, creating the folder:
        /// the header fields, the digital and Indigo marks, the work and expense tables and the
        /// signature block, on a new page when SignaturesOnNextPage is set.
        /// </summary>
        public void CreatePDF()
        {
            // CreateDirectory does nothing if the folder already exists, and Main.pdf is
            // overwritten on every call.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Temp");
            Directory.CreateDirectory(folder);

            Document = new PdfDocument();
            // Opens the first page and its Graphics, which every later drawing call needs.
            NewPage();

            // The title is drawn at Y + 16 because DrawString with a point uses the baseline, not
            // the top.
            Graphics.DrawString("Service Note", TitleFont, XBrushes.Black, Margin, Y + 16);
            Y += 32;

            // Header: two columns of label and value.
            string[,] header =
            {
                { "Date", Date, "Job Number", JobNumber },
                { "Contact Name", ContactName, "Order Number", OrderNumber },
                { "Contact Number", ContactNum, "Department", Department },
                { "Address", AddressLine1, "", "" },
                { "", AddressLine2, "", "" },
                { "City", City, "Postal Code", PostalCode },
                { "Country", Country, "", "" },
            };
            // Splits the usable width into two columns; on A4, (595 - 80) / 2 is about 257, so the
            // second label starts about 297 points from the left edge.
            double half = (PageWidth - 2 * Margin) / 2;
            for (int i = 0; i < header.GetLength(0); i++)
            {
                // Values sit 100 points right of their labels, and empty cells such as the address
                // continuation label are skipped by DrawText.
                DrawText(header[i, 0], BoldFont, Margin, Y);
                DrawText(header[i, 1], TextFont, Margin + 100, Y);
                DrawText(header[i, 2], BoldFont, Margin + half, Y);
                DrawText(header[i, 3], TextFont, Margin + half + 100, Y);
                Y += LineHeight;
            }
            Y += LineHeight / 2;

            DrawMark("Digital", isDigital, Margin);
            DrawMark("Indigo", isIndigo, Margin + 100);
            // Moves down two lines, clearing the 12-point-high marks with a gap before the first
            // table.
            Y += 2 * LineHeight;

            List<string[]> work = new List<string[]>();
            foreach (WorkUnderTaken item in WorkUnderTakens)
            {
                work.Add(new[] { item.ServiceDescription, item.WorkHours.ToString() });
            }
            DrawTable("Work Undertaken", "Hours", work);

            List<string[]> expenses = new List<string[]>();
            foreach (Expense item in Expenses)
            {
                expenses.Add(new[] { item.Description, item.Cost });
            }
            DrawTable("Expenses", "Cost", expenses);

            // With the flag unset the signatures follow the expenses, moving to a new page only if
            // Reserve finds no room.
            if (SignaturesOnNextPage)
            {
                NewPage();
            }
            DrawSignatures();

            // The document is saved and disposed, and the next call builds a new one.
            Document.Save(Path.Combine(folder, "Main.pdf"));
            Document.Dispose();
        }

        private void NewPage()
        {
            // Only one XGraphics is kept; the previous page's is disposed before the new page gets
            // its own.
            Graphics?.Dispose();
            PdfPage page = Document.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            Graphics = XGraphics.FromPdfPage(page);
            PageWidth = page.Width.Point;
            PageHeight = page.Height.Point;
            Y = Margin;
        }

        /// <summary>
        /// Starts a new page when the next block of the given height does not fit.
        /// </summary>
        private void Reserve(double height)
        {
            // For example, with Y at 800 and a 32-point block, 832 exceeds 842 - 40 = 802, so the
            // block starts at Y = 40 on a new page.
            if (Y + height > PageHeight - Margin)
            {
                NewPage();
            }
        }

        private void DrawText(string text, XFont font, double x, double y)
        {
            // Null and empty text are skipped, so blank header cells draw nothing.
            if (!string.IsNullOrEmpty(text))
            {
                // The box runs from x to the right margin with top-left alignment, so y is the top
                // of the text line.
                Graphics.DrawString(text, font, XBrushes.Black, new XRect(x, y, PageWidth - Margin - x, LineHeight), XStringFormats.TopLeft);
            }
        }

        private void DrawMark(string label, bool isSet, double x)
        {
            // A 10-point box set 2 points below Y; a set mark adds two diagonals, drawing an X.
            Graphics.DrawRectangle(XPens.Black, x, Y + 2, 10, 10);
            if (isSet)
            {
                Graphics.DrawLine(XPens.Black, x, Y + 2, x + 10, Y + 12);
                Graphics.DrawLine(XPens.Black, x + 10, Y + 2, x, Y + 12);
            }
            DrawText(label, TextFont, x + 16, Y);
        }

        /// <summary>
        /// Splits text into lines that fit the width, breaking between words.
        /// </summary>
        private List<string> WrapText(string text, double width)
        {
            List<string> lines = new List<string>();
            // Null is treated as empty and carriage returns are dropped, so each newline starts a
            // paragraph and each paragraph gives at least one line, even if empty.
            foreach (string paragraph in (text ?? "").Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line == "" ? word : line + " " + word;
                    // A word never goes on a line by itself early: when line is empty it is taken
                    // whole, even if wider than the width, and is never split.
                    if (line != "" && Graphics.MeasureString(candidate, TextFont).Width > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// A two-column table: a heading row, then one row per entry, the first column wrapped.
        /// </summary>
        private void DrawTable(string heading, string valueHeading, List<string[]> rows)
        {
            double left = Margin;
            // The value column is a fixed 80 points wide at the right edge, and the description
            // column takes the rest.
            double valueLeft = PageWidth - Margin - 80;
            double right = PageWidth - Margin;

            // Reserves the 18-point heading plus one more line, so a heading is not left alone at
            // the foot of a page.
            Reserve(2 * LineHeight + 4);
            Graphics.DrawRectangle(XPens.Black, XBrushes.LightGray, left, Y, right - left, LineHeight + 4);
            DrawText(heading, BoldFont, left + 4, Y + 2);
            DrawText(valueHeading, BoldFont, valueLeft + 4, Y + 2);
            Y += LineHeight + 4;

            foreach (string[] row in rows)
            {
                // Subtracts 8 for the 4-point padding on both sides of the text.
                List<string> lines = WrapText(row[0], valueLeft - left - 8);
                // For example, three wrapped lines give 3 * 14 + 4 = 46 points, and Reserve moves
                // the whole row to a new page if that does not fit.
                double height = lines.Count * LineHeight + 4;
                Reserve(height);
                Graphics.DrawRectangle(XPens.Black, left, Y, valueLeft - left, height);
                Graphics.DrawRectangle(XPens.Black, valueLeft, Y, right - valueLeft, height);
                for (int i = 0; i < lines.Count; i++)
                {
                    DrawText(lines[i], TextFont, left + 4, Y + 2 + i * LineHeight);
                }
                DrawText(row[1], TextFont, valueLeft + 4, Y + 2);
                Y += height;
            }
            // An empty list draws just the heading row, followed by the one-line gap.
            Y += LineHeight;
        }

        private void DrawSignatures()
        {
            // Reserves the full 70-point block drawn below, so the two signature areas stay
            // together.
            Reserve(5 * LineHeight);
            Y += LineHeight;
            double half = (PageWidth - 2 * Margin) / 2;
            string[] parties = { "Engineer", "Customer" };
            for (int i = 0; i < parties.Length; i++)
            {
                double x = Margin + i * half;
                DrawText(parties[i] + " signature", BoldFont, x, Y);
                // The signing line is 3 lines below the caption and stops 20 points short of the
                // column's end, leaving a gap between the two parties.
                Graphics.DrawLine(XPens.Black, x, Y + 3 * LineHeight, x + half - 20, Y + 3 * LineHeight);
                DrawText("Name / Date", TextFont, x, Y + 3 * LineHeight + 2);
            }
            Y += 5 * LineHeight;
        }
        #endregion
    }
}
