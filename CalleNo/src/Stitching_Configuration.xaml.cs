/*
 * Presents four mutually exclusive stitch orientation choices: Init shows and focuses the window
 * and clears both flags, and each button sets InvertHorizontal and InvertVertical to one of the
 * four true/false pairs before closing. The flags are public fields, so they can still be read on
 * the instance after Close.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for Stitching_Configuration.xaml
    /// </summary>
    public partial class Stitching_Configuration : ChromelessWindow
    {
        /// <summary>
        /// Both start false, and closing the window without a button leaves whatever Init or the
        /// last click set.
        /// </summary>
        public bool InvertHorizontal = false;
        public bool InvertVertical = false;

        #region User Functions

        // Initialize the window
        public void Init()
        {
            this.Show();
            this.Activate();
            // Clears any earlier choice so each Init starts from no inversion.
            InvertVertical = InvertHorizontal = false;
        }
        #endregion

        #region Constructors

        public Stitching_Configuration()
        {
            InitializeComponent();
        }

        #endregion

        #region ButtonClick


        private void btnStitchInvertBoth_Click(object sender, RoutedEventArgs e)
        {
            InvertHorizontal = true;
            InvertVertical = true;
            this.Close();
        }

        private void btnStitchInvertHorizontal_Click(object sender, RoutedEventArgs e)
        {
            InvertVertical = false;
            InvertHorizontal = true;
            this.Close();
        }

        private void btnStitchNone_Click(object sender, RoutedEventArgs e)
        {
            InvertHorizontal = false;
            InvertVertical = false;
            this.Close();
        }

        private void btnStitchInvertVertical_Click(object sender, RoutedEventArgs e)
        {
            InvertVertical = true;
            InvertHorizontal = false;
            this.Close();
        }
        #endregion
    }
}
