// Stand-in for Syncfusion's PdfViewerControl: a plain stand-in for the PDF viewer. Load takes a
// file and keeps its path; it renders nothing.
using System.IO;
using System.Windows.Controls;

namespace Syncfusion.Windows.PdfViewer
{
    public class PdfViewerControl : Control
    {
        /// <summary>
        /// The path of the document last loaded.
        /// </summary>
        public string DocumentPath { get; private set; }

        /// <summary>
        /// Takes the document at the path; a missing file throws FileNotFoundException.
        /// </summary>
        public void Load(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("PDF document not found.", filePath);
            }
            DocumentPath = filePath;
        }
    }
}
