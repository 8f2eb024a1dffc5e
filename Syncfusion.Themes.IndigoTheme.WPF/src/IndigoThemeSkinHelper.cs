/*
 * Maps a control type name to the XAML resource dictionary paths that style that control in the
 * Indigo theme, all inside the Syncfusion.Themes.IndigoTheme.WPF assembly. GetDictionaries, an
 * override of the SkinHelper method, does the work with one string switch. The obsolete,
 * misspelled GetDictonaries only forwards to it. Each call builds a fresh list, appends paths in a
 * fixed order and returns it, and a type name that matches no case yields an empty list. No state
 * is kept between calls, so the two methods may be called in any order and any number of times.
 */
namespace Syncfusion.Themes.IndigoTheme.WPF
{
    using Syncfusion.SfSkinManager;
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// Provides the theme's dictionary lookup by overriding the SkinHelper methods. It declares no
    /// fields, so an instance carries no per-call state and only the switch in GetDictionaries
    /// decides the output.
    /// </summary>
    public class IndigoThemeSkinHelper : SkinHelper
    {
        /// <summary>
        /// This method is deprecated. Please use the GetDictionaries method instead. 
        /// </summary>
        [Obsolete("GetDictonaries is deprecated, please use GetDictionaries instead.")]
        public override List<string> GetDictonaries(string type, string style)
        {
            // The call dispatches virtually, so a subclass that overrides GetDictionaries also
            // changes what this obsolete entry returns. Both names give identical lists for the
            // same arguments.
            return GetDictionaries(type, style);
        }

        /// <summary>
        /// Builds each entry by prefixing a relative path with the assembly-qualified base. For
        /// example, type "SfChart3D" gives one entry,
        /// "/Syncfusion.Themes.IndigoTheme.WPF;component/SfChart3D/SfChart3D.xaml". The switch uses
        /// ordinal, case-sensitive string equality, so "sfchart3d" matches nothing. A null type
        /// also matches no case, and because the switch has no default branch the method returns an
        /// empty list rather than throwing.
        /// </summary>
        public override List<string> GetDictionaries(string type, string style)
        {
            // The WPF pack form "/AssemblyShortName;component/" resolves a relative path against
            // resources compiled into the named assembly rather than the calling one. Each
            // relative path below is joined to it by plain concatenation, and none of them starts
            // with a slash, which keeps exactly one separator after "component/".
            string BaseLocalResourceUri = "/Syncfusion.Themes.IndigoTheme.WPF;component/";
            // Despite its name, this list holds resource URI strings, not assemblies. A new list
            // is created on every call, so a caller may add to or clear the result without
            // affecting later lookups.
            List<string> assemblies = new List<string>();
            // Every case appends its paths and then breaks. With no default branch, an
            // unrecognised type leaves the list empty. C# rejects duplicate case labels, so each
            // type string reaches exactly one block, even though several regions share a title
            // such as Editors.
            switch (type)
            {
                #region  MSControls
                // MSControls restyles standard framework controls and is the largest group, with
                // 43 paths. The list keeps the order of the Add calls. If a caller merges the
                // dictionaries into MergedDictionaries in that order, WPF lets a key in a later
                // dictionary shadow the same key in an earlier one, so moving a line here can
                // change which style wins.
                case "MSControls":
                    {

                        // The glyph and flat button variants come first, ahead of ListBox,
                        // ComboBox and the other composite controls. Because of the shadowing rule
                        // above, choose the position of any new entry deliberately.
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphToggleButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ToolTip.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/FlatButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/FlatPrimaryButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphRepeatButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphDropdownExpander.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphEditableDropdownExpander.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ListBox.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/DatePicker.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Calendar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ComboBox.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/TextBox.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Slider.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/TextBlock.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ScrollViewer.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Window.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/PrimaryButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Button.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GroupBox.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Expander.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GridSplitter.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ToggleButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/RepeatButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Menu.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Separator.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ListView.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Label.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphPrimaryToggleButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/CheckBox.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ProgressBar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/RadioButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/TabControl.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/GlyphTreeExpander.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/TreeView.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/FlatToggleButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/Hyperlink.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/StatusBar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/PasswordBox.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ResizeGrip.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/ToolBar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "MSControl/RichTextBox.xaml");
                        // DataGrid closes the group. Under in-order merging, its keys take
                        // precedence over any same-named key in the 42 entries before it.
                        assemblies.Add(BaseLocalResourceUri + "MSControl/DataGrid.xaml");
                    }
                    break;
                #endregion

                #region SfScheduler
                // SfScheduler returns eight dictionaries: the control's own file first, then one
                // file per view or part, such as the agenda view, month view, time-slot view and
                // headers.
                case "SfScheduler":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/SfScheduler.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/AgendaViewStyle.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/AllDayAppointmentPanelStyle.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/AppointmentStyle.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/MonthViewStyle.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/SchedulerHeaderStyle.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/TimeSlotViewStyle.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfScheduler/ViewHeaderStyle.xaml");
                    }
                    break;
                #endregion

                #region Chromeless Window
                // From here on, most cases add exactly one path whose folder and file name both
                // equal the type string. For example, "ChromelessWindow" gives
                // ChromelessWindow/ChromelessWindow.xaml. The exceptions are noted where they
                // occur.
                case "ChromelessWindow":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ChromelessWindow/ChromelessWindow.xaml");
                    }
                    break;
                #endregion

                #region Editors
                // Editors appear as several separate regions. The region blocks only group lines
                // for reading and have no effect on matching, so a new editor case may go in any
                // of them.
                case "DoubleTextBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "DoubleTextBox/DoubleTextBox.xaml");
                    }
                    break;
                case "PercentTextBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "PercentTextBox/PercentTextBox.xaml");
                    }
                    break;
                case "CurrencyTextBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "CurrencyTextBox/CurrencyTextBox.xaml");
                    }
                    break;
                case "UpDown":
                    {
                        assemblies.Add(BaseLocalResourceUri + "UpDown/UpDown.xaml");
                    }
                    break;
                case "MaskedTextBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "MaskedTextBox/MaskedTextBox.xaml");
                    }
                    break;
                // ComboBoxAdv has its own key and folder, separate from ComboBox.xaml in the
                // MSControls group. A request for one never returns the other.
                case "ComboBoxAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ComboBoxAdv/ComboBoxAdv.xaml");
                    }
                    break;
                case "TimeSpanEdit":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TimeSpanEdit/TimeSpanEdit.xaml");
                    }
                    break;
                #endregion

                #region Grid

                case "GridPrintPreviewControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "GridPrintPreviewControl/GridPrintPreviewControl.xaml");
                    }
                    break;
                // SfDataGrid, SfTreeGrid and SfDataPager are separate keys. Asking for SfDataGrid
                // does not also return SfDataPager's dictionary, so a screen that uses both needs
                // one lookup per type.
                case "SfDataGrid":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDataGrid/SfDataGrid.xaml");
                    }
                    break;
                case "SfTreeGrid":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTreeGrid/SfTreeGrid.xaml");
                    }
                    break;
                case "SfDataPager":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDataPager/SfDataPager.xaml");
                    }
                    break;
                #endregion

                #region Charts

                // SfChart is one of the few multi-file entries, with six dictionaries: the control
                // file first and Resizer last. SfChart3D below returns only its own file and none
                // of these six.
                case "SfChart":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfChart/SfChart.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfChart/ChartArea.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfChart/ChartAxis.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfChart/ChartToolBar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfChart/SfChartCommon.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfChart/Resizer.xaml");
                    }
                    break;
                case "SfChart3D":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfChart3D/SfChart3D.xaml");
                    }
                    break;
                #endregion

                #region Pdf Viwer

                // PrintPreview and PrintPreviewControl each add only their own folder's file. The
                // PDF viewer's dictionary comes from the PdfViewerControl case further down.
                case "PrintPreview":
                    {
                        assemblies.Add(BaseLocalResourceUri + "PrintPreview/PrintPreview.xaml");
                    }
                    break;
                case "PrintPreviewControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "PrintPreviewControl/PrintPreviewControl.xaml");
                    }
                    break;
                #endregion

                #region Diagram
                // Stencil and SfDiagram resolve independently. Requesting SfDiagram does not bring
                // in Stencil.xaml.
                case "Stencil":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Stencil/Stencil.xaml");
                    }
                    break;
                case "SfDiagram":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDiagram/SfDiagram.xaml");
                    }
                    break;
                #endregion

                #region Charts & Gauges
                // The gauges, maps, charts and other types in this region each map to one
                // same-named file. Adding another type follows the same pattern: a case label, one
                // Add call, then break.
                case "SfCircularGauge":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfCircularGauge/SfCircularGauge.xaml");
                    }
                    break;
                case "SfLinearGauge":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfLinearGauge/SfLinearGauge.xaml");
                    }
                    break;
                case "SfDigitalGauge":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDigitalGauge/SfDigitalGauge.xaml");
                    }
                    break;
                case "SfKanban":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfKanban/SfKanban.xaml");
                    }
                    break;
                case "SfTreeMap":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTreeMap/SfTreeMap.xaml");
                    }
                    break;
                case "SfMap":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfMap/SfMap.xaml");
                    }
                    break;
                case "SfSmithChart":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfSmithChart/SfSmithChart.xaml");
                    }
                    break;
                case "SfSunburstChart":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfSunburstChart/SfSunburstChart.xaml");
                    }
                    break;
                case "SfBulletGraph":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfBulletGraph/SfBulletGraph.xaml");
                    }
                    break;
                case "SfDateTimeRangeNavigator":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDateTimeRangeNavigator/SfDateTimeRangeNavigator.xaml");
                    }
                    break;
                // Each sparkline kind has its own key and its own file. This switch has no shared
                // sparkline entry that the four cases draw on.
                case "SfAreaSparkline":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfAreaSparkline/SfAreaSparkline.xaml");
                    }
                    break;
                case "SfLineSparkline":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfLineSparkline/SfLineSparkline.xaml");
                    }
                    break;
                case "SfColumnSparkline":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfColumnSparkline/SfColumnSparkline.xaml");
                    }
                    break;
                case "SfWinLossSparkline":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfWinLossSparkline/SfWinLossSparkline.xaml");
                    }
                    break;
                case "SfHeatMap":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfHeatMap/SfHeatMap.xaml");
                    }
                    break;
                #endregion

                #region Editors
                // Matching is exact, so ColorPicker, ColorEdit, SfColorPalette and
                // ColorPickerPalette never pick up one another's dictionary despite their shared
                // prefixes.
                case "ColorPicker":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ColorPicker/ColorPicker.xaml");
                    }
                    break;
                case "ColorEdit":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ColorEdit/ColorEdit.xaml");
                    }
                    break;
                case "IntegerTextBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "IntegerTextBox/IntegerTextBox.xaml");
                    }
                    break;
                case "PropertyGrid":
                    {
                        assemblies.Add(BaseLocalResourceUri + "PropertyGrid/PropertyGrid.xaml");
                    }
                    break;
                case "SfMaskedEdit":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfMaskedEdit/SfMaskedEdit.xaml");
                    }
                    break;
                case "SfColorPalette":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfColorPalette/SfColorPalette.xaml");
                    }
                    break;
                case "ColorPickerPalette":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ColorPickerPalette/ColorPickerPalette.xaml");
                    }
                    break;
                case "SfCalculator":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfCalculator/SfCalculator.xaml");
                    }
                    break;
                #endregion

                #region DateTime
                // Clock is a region of its own with one same-named file. The date and time pickers
                // are separate keys listed elsewhere.
                case "Clock":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Clock/Clock.xaml");
                    }
                    break;
                #endregion

                #region Editors
                case "SfDomainUpDown":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDomainUpDown/SfDomainUpDown.xaml");
                    }
                    break;
                case "SfDateSelector":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDateSelector/SfDateSelector.xaml");
                    }
                    break;
                case "SfTextBoxExt":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTextBoxExt/SfTextBoxExt.xaml");
                    }
                    break;
                // SfDatePicker is distinct from the DatePicker.xaml in MSControls and from
                // DateTimeEdit further down. The "Sf" prefix is part of the matched key.
                case "SfDatePicker":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfDatePicker/SfDatePicker.xaml");
                    }
                    break;
                case "SfTimeSelector":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTimeSelector/SfTimeSelector.xaml");
                    }
                    break;
                case "SfTimePicker":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTimePicker/SfTimePicker.xaml");
                    }
                    break;
                case "SfTextInputLayout":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTextInputLayout/SfTextInputLayout.xaml");
                    }
                    break;
                case "SfRadialSlider":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfRadialSlider/SfRadialSlider.xaml");
                    }
                    break;
                case "SfRangeSlider":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfRangeSlider/SfRangeSlider.xaml");
                    }
                    break;
                case "SfRating":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfRating/SfRating.xaml");
                    }
                    break;
                #endregion

                #region ListBox
                case "PinnableListBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "PinnableListBox/PinnableListBox.xaml");
                    }
                    break;
                #endregion

                #region Calendar
                // CalendarEdit returns only CalendarEdit.xaml. The Calendar.xaml in MSControls is
                // reached only through the MSControls key.
                case "CalendarEdit":
                    {
                        assemblies.Add(BaseLocalResourceUri + "CalendarEdit/CalendarEdit.xaml");
                    }
                    break;
                #endregion

                #region Button
                case "ButtonAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ButtonAdv/ButtonAdv.xaml");
                    }
                    break;
                #endregion

                #region DropDown

                // DropDownButtonAdv and SplitButtonAdv get only their own files. ButtonAdv.xaml
                // from the case above is not included, so each button type must be requested by
                // its own name.
                case "DropDownButtonAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "DropDownButtonAdv/DropDownButtonAdv.xaml");
                    }
                    break;
                case "SplitButtonAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SplitButtonAdv/SplitButtonAdv.xaml");
                    }
                    break;
                case "SfMultiColumnDropDownControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfMultiColumnDropDownControl/SfMultiColumnDropDownControl.xaml");
                    }
                    break;
                #endregion

                #region Editors
                case "CheckListBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "CheckListBox/CheckListBox.xaml");
                    }
                    break;
                case "FontListBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "FontListBox/FontListBox.xaml");
                    }
                    break;
                case "FontListComboBox":
                    {
                        assemblies.Add(BaseLocalResourceUri + "FontListComboBox/FontListComboBox.xaml");
                    }
                    break;
                #endregion

                #region Progress Bar
                // SfBusyIndicator here and BusyIndicator under Misc are different keys with
                // different folders. Each returns only its own file.
                case "SfBusyIndicator":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfBusyIndicator/SfBusyIndicator.xaml");
                    }
                    break;
                case "SfLinearProgressBar":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfLinearProgressBar/SfLinearProgressBar.xaml");
                    }
                    break;
                case "SfCircularProgressBar":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfCircularProgressBar/SfCircularProgressBar.xaml");
                    }
                    break;
                case "SfStepProgressBar":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfStepProgressBar/SfStepProgressBar.xaml");
                    }
                    break;
                #endregion

                #region Tile 
                case "SfHubTile":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfHubTile/SfHubTile.xaml");
                    }
                    break;
                case "SfPulsingTile":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfPulsingTile/SfPulsingTile.xaml");
                    }
                    break;
                #endregion

                #region Misc
                case "BusyIndicator":
                    {
                        assemblies.Add(BaseLocalResourceUri + "BusyIndicator/BusyIndicator.xaml");
                    }
                    break;
                case "NotifyIcon":
                    {
                        assemblies.Add(BaseLocalResourceUri + "NotifyIcon/NotifyIcon.xaml");
                    }
                    break;
                #endregion

                #region Window
                // DocumentContainer, TabControlExt, Gallery and DockingManager each resolve to one
                // file. A request for DockingManager does not include the TabControlExt
                // dictionary, or the reverse.
                case "DocumentContainer":
                    {
                        assemblies.Add(BaseLocalResourceUri + "DocumentContainer/DocumentContainer.xaml");
                    }
                    break;
                case "TabControlExt":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TabControlExt/TabControlExt.xaml");
                    }
                    break;
                case "Gallery":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Gallery/Gallery.xaml");
                    }
                    break;
                case "DockingManager":
                    {
                        assemblies.Add(BaseLocalResourceUri + "DockingManager/DockingManager.xaml");
                    }
                    break;
                #endregion

                #region TreeView
                // TreeViewAdv, SfTreeView under Layout and TreeView.xaml under MSControls are
                // three unrelated keys. Each one yields only its own dictionary.
                case "TreeViewAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TreeViewAdv/TreeViewAdv.xaml");
                    }
                    break;
                #endregion

                #region Ribbon
                // RibbonWindow breaks the folder-per-type pattern: its file lives in the Ribbon
                // folder. Even so, this case returns only RibbonWindow.xaml and none of the Ribbon
                // case's eleven files.
                case "RibbonWindow":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonWindow.xaml");
                    }
                    break;
                // Ribbon returns eleven paths from one folder, with Ribbon.xaml first, followed by
                // the dialog, backstage, gallery, bar, button, menu, tab and item dictionaries. No
                // other case lists these files, so a new Ribbon part must be added here.
                case "Ribbon":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/Ribbon.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/QATCustomizationDialog.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonBackstage.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonGallery.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonBar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonContextMenu.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonItems.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonTab.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonToggleButton.xaml");
                        assemblies.Add(BaseLocalResourceUri + "Ribbon/RibbonDropDownButton.xaml");
                    }
                    break;
                #endregion

                #region Layout
                case "TabSplitter":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TabSplitter/TabSplitter.xaml");
                    }
                    break;
                case "SfGridSplitter":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfGridSplitter/SfGridSplitter.xaml");
                    }
                    break;
                case "HierarchyNavigator":
                    {
                        assemblies.Add(BaseLocalResourceUri + "HierarchyNavigator/HierarchyNavigator.xaml");
                    }
                    break;
                case "SfAccordion":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfAccordion/SfAccordion.xaml");
                    }
                    break;
                case "SfTreeView":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTreeView/SfTreeView.xaml");
                    }
                    break;
                case "WizardControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "WizardControl/WizardControl.xaml");
                    }
                    break;
                case "TaskBar":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TaskBar/TaskBar.xaml");
                    }
                    break;
                #endregion

                #region ToolBar
                // ToolBarAdv returns two files: the control dictionary, then a separate resources
                // dictionary from the same folder.
                case "ToolBarAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "ToolBarAdv/ToolBarAdv.xaml");
                        assemblies.Add(BaseLocalResourceUri + "ToolBarAdv/ToolBarResources.xaml");
                    }
                    break;
                #endregion
                #region RadialMenu
                case "SfRadialMenu":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfRadialMenu/SfRadialMenu.xaml");
                    }
                    break;
                #endregion

                #region Navigation

                case "TabNavigationControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TabNavigationControl/TabNavigationControl.xaml");
                    }
                    break;
                // MenuAdv has its own folder and key, separate from the Menu.xaml included under
                // MSControls.
                case "MenuAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "MenuAdv/MenuAdv.xaml");
                    }
                    break;
                case "SfTreeNavigator":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfTreeNavigator/SfTreeNavigator.xaml");
                    }
                    break;
                case "GroupBar":
                    {
                        assemblies.Add(BaseLocalResourceUri + "GroupBar/GroupBar.xaml");
                    }
                    break;
                #endregion

                #region Card View
                case "TileViewControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "TileViewControl/TileViewControl.xaml");
                    }
                    break;
                case "CardView":
                    {
                        assemblies.Add(BaseLocalResourceUri + "CardView/CardView.xaml");
                    }
                    break;
                #endregion

                #region PDF Viewer
                // PdfViewerControl is the only case that returns the PDF viewer dictionary, and it
                // returns just that one path.
                case "PdfViewerControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "PdfViewerControl/PdfViewerControl.xaml");
                    }
                    break;
                #endregion

                #region RichTextBoxAdv
                // Seventeen dialog and helper type names fall through to one shared block. Each of
                // them, for example "FontDialog" or "ContextMenu", returns only the single
                // SfRichTextBoxAdv.xaml path.
                case "FontDialog":
                case "ParagraphDialog":
                case "HyperlinkDialog":
                case "PasswordDialog":
                case "InsertTableDialog":
                case "FindAndReplaceDialog":
                case "ListDialog":
                case "ShowMessageDialog":
                case "TableDialog":
                case "CellOptionsDialog":
                case "TableOptionsDialog":
                case "BordersAndShadingDialog":
                case "StylesDialog":
                case "StyleDialog":
                case "MiniToolBar":
                case "ContextMenu":
                case "BulletsAndNumberingDialog":
                    {
                        // These names receive the main dictionary only. They do not get the
                        // ContextMenu.xaml or Dialogs.xaml files listed by the SfRichTextBoxAdv
                        // case, not even for the ContextMenu key.
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/SfRichTextBoxAdv.xaml");
                    }
                    break;
                // SfRichTextRibbon uses the SfRichTextBoxAdv folder instead of a folder of its
                // own, another exception to the folder-per-type pattern.
                case "SfRichTextRibbon":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/SfRichTextRibbon.xaml");
                    }
                    break;
                // The full control key returns eight paths: the main dictionary first, then the
                // context menu, dialog, mini toolbar, common and table dictionaries. The result
                // therefore contains everything any single dialog key above returns.
                case "SfRichTextBoxAdv":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/SfRichTextBoxAdv.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/ContextMenu.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/Dialogs.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/FormatDialogs.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/MiniToolBar.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/SfRichTextBoxCommon.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/StyleDialogs.xaml");
                        assemblies.Add(BaseLocalResourceUri + "SfRichTextBoxAdv/TableDialogs.xaml");
                    }
                    break;
                #endregion

                #region Editors
                // FindReplaceControl has an empty label, so it falls through into EditControl's
                // block. Both names return the single EditControl/EditControl.xaml path.
                case "FindReplaceControl":
                case "EditControl":
                    {
                        assemblies.Add(BaseLocalResourceUri + "EditControl/EditControl.xaml");
                    }
                    break;
                case "AutoComplete":
                    {
                        assemblies.Add(BaseLocalResourceUri + "AutoComplete/AutoComplete.xaml");
                    }
                    break;
                case "DateTimeEdit":
                    {
                        assemblies.Add(BaseLocalResourceUri + "DateTimeEdit/DateTimeEdit.xaml");
                    }
                    break;
                #endregion

                #region SfImageEditor
                // SfImageEditor follows the one-file pattern, with folder and file named after the
                // key.
                case "SfImageEditor":
                    {
                        assemblies.Add(BaseLocalResourceUri + "SfImageEditor/SfImageEditor.xaml");
                    }
                    break;
                #endregion

                #region Common
                // Common and Brushes are separate keys that both read from the Common folder.
                // "Common" returns only Common/Common.xaml and "Brushes" returns only
                // Common/Brushes.xaml, so neither lookup includes the other.
                case "Common":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Common/Common.xaml");
                    }
                    break;
                case "Brushes":
                    {
                        assemblies.Add(BaseLocalResourceUri + "Common/Brushes.xaml");
                    }
                    break;
                    #endregion
            }
            // The list is returned even when no case matched, so callers get an empty list rather
            // than null and can iterate the result without a null check.
            return assemblies;
        }
    }
}
