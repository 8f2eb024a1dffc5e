/*
 * Code-behind for a WPF window whose displayed text callers replace through SetLoadingText.
 */
using Syncfusion.Windows.Controls.Notification;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalleNo;

public partial class LoadingWindow : Window
{
    public LoadingWindow()
    {
        // This creates the XAML-declared elements, so txbLoading exists only after it runs.
        InitializeComponent();
    }

    private void SfBusyIndicator_Initialized(object sender, EventArgs e)
    {

    }

    public void SetLoadingText(string Text)
    {
        txbLoading.Text = Text;
    }

    private void textblockloadingText_Drop(object sender, DragEventArgs e)
    {

    }
}
