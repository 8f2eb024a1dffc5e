/*
 * Builds a service worksheet as a PDF and shows it in the embedded viewer, refreshing it after
 * every edit. A ServiceNotePDFMaker instance holds the document state. Loaded creates it and seeds
 * it from the form, each text field writes its value into it on losing focus, and every change
 * ends in UpdatePDF, which regenerates the document and reloads the viewer. Work rows and expense
 * rows are edited through an index selector plus shared editors, so each selector's range has to
 * follow its row count.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Drawing.Imaging;


namespace CalleNo
{
    /// <summary>
    /// Interaction logic for WorkSheetCreator.xaml
    /// </summary>
    public partial class WorkSheetCreator : ChromelessWindow
    {
        /// <summary>
        /// Worksheet maker variable
        /// </summary>
        private ServiceNotePDFMaker ServiceNotePDFMaker;

        public WorkSheetCreator()
        {
            InitializeComponent();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }


        private void UpdatePDF()
        {

            // Any exception from generating or loading the PDF is swallowed with no message, so a
            // failed refresh goes unreported. The viewer reads Main.pdf from a Temp subfolder of
            // the user's Personal folder.
            try
            {
                ServiceNotePDFMaker.CreatePDF();

                pdfMan.Load(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Temp\Main.pdf");


            }
            catch (Exception)
            {
            }

        }

        public string CheckBlankString(string Input)
        {

            // Only the empty string becomes "-". A null input is returned as null, and whitespace
            // such as "  " passes through unchanged.
            if (Input == "")
                Input = "-";

            return Input;

        }
        private void dtDate_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            DateTime obj = (DateTime) dtDate.Value;

            // ValueChanged may fire before Loaded has created the maker, hence the null check. The
            // date is formatted with the current culture's short date pattern.
            if (ServiceNotePDFMaker != null)
            {
                ServiceNotePDFMaker.Date = obj.ToShortDateString();

                UpdatePDF();
            }

        }

        /// <summary>
        /// Unlike the value-changed handlers, the LostFocus handlers do not check for null. They
        /// rely on Loaded having created the maker before any field can lose focus.
        /// </summary>
        private void tbJobNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.JobNumber = CheckBlankString(tbJobNumber.Text);
            UpdatePDF();
        }

        private void tbContactName_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.ContactName = CheckBlankString(tbContactName.Text);
            UpdatePDF();
        }

        private void tbAddressLine1_LostFocus(object sender, RoutedEventArgs e)
        {

            ServiceNotePDFMaker.AddressLine1 = CheckBlankString(tbAddressLine1.Text);
            UpdatePDF();

        }

        private void tbAddressLine2_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.AddressLine2 = CheckBlankString(tbAddressLine2.Text);
            UpdatePDF();
        }

        private void tbCity_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.City = CheckBlankString(tbCity.Text);
            UpdatePDF();
        }

        private void tbPostalCode_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.PostalCode = CheckBlankString(tbPostalCode.Text);
            UpdatePDF();
        }

        private void tbCountry_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.Country = CheckBlankString(tbCountry.Text);
            UpdatePDF();
        }

        private void Label_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tbNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.ContactNum = CheckBlankString(tbNumber.Text);
            UpdatePDF();
        }

        private void tbOrderNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.OrderNumber = CheckBlankString(tbOrderNumber.Text);
            UpdatePDF();
        }

        private void tbDepartment_LostFocus(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.Department = CheckBlankString(tbDepartment.Text);
            UpdatePDF();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The digital and Indigo checkboxes are not null-checked either and likewise depend on
            // Loaded having run.
            ServiceNotePDFMaker.isDigital = chxDigital.IsChecked.Value;
            UpdatePDF();
        }

        private void EditWorkUndertakenControls()
        {
            // With no rows there is no valid index, so the selector is disabled. Otherwise its top
            // is the last index: three rows give a range ending at 2.
            if (ServiceNotePDFMaker.WorkUnderTakens.Count() == 0)
            {
                updnCurrentRow.IsEnabled = false;
            }
            else
            {
                updnCurrentRow.MaxValue = ServiceNotePDFMaker.WorkUnderTakens.Count() - 1;
                updnCurrentRow.IsEnabled = true;
            }
        }

        private void EditExpensesControls()
        {
            if (ServiceNotePDFMaker.Expenses.Count() == 0)
            {
                updnCurrentExpensesRow.IsEnabled = false;
            }
            else
            {
                updnCurrentExpensesRow.MaxValue = ServiceNotePDFMaker.Expenses.Count() - 1;
                updnCurrentExpensesRow.IsEnabled = true;
            }
        }

        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.AddServiceItem();
            EditWorkUndertakenControls();
            // Moving the selector to its new maximum raises ValueChanged whenever the value
            // actually changes, and that loads the last row into the editors.
            updnCurrentRow.Value = updnCurrentRow.MaxValue;
            UpdatePDF();
        }

        private void btnRemoveRow_Click(object sender, RoutedEventArgs e)
        {
            // The index comes from the selector. After removal, the maximum shrinks, which keeps
            // the selected value in range, but an unchanged value raises no ValueChanged, so the
            // editors are reloaded from the row now selected, or cleared when none is left.
            ServiceNotePDFMaker.RemoveServiceItem((int)updnCurrentRow.Value);
            EditWorkUndertakenControls();
            if (ServiceNotePDFMaker.WorkUnderTakens.Count() == 0)
            {
                tbWorkTask.Text = "";
                updnHours.Value = 0;
            }
            else
            {
                // The handler ignores its arguments, so a blank event-args object is enough to
                // reload the editors from the selected row.
                updnCurrentRow_ValueChanged(updnCurrentRow, new DependencyPropertyChangedEventArgs());
            }
            UpdatePDF();
        }

        private void TextBlock_LostFocus(object sender, RoutedEventArgs e)
        {
            // The description and the hours are saved together because EditServiceItem replaces
            // the whole selected row at once.
            ServiceNotePDFMaker.EditServiceItem((int)updnCurrentRow.Value, tbWorkTask.Text, (int)updnHours.Value);
            UpdatePDF();
        }

        private void updnHours_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This is also reached when updnCurrentRow_ValueChanged loads a row's hours. Each
            // switch of row therefore writes that row back and regenerates the PDF.
            if(ServiceNotePDFMaker != null)
            {
                ServiceNotePDFMaker.EditServiceItem((int)updnCurrentRow.Value, tbWorkTask.Text, (int)updnHours.Value);
                UpdatePDF();
            }
        }

        private void updnCurrentRow_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (ServiceNotePDFMaker != null)
            {
                // The description must be loaded before the hours. Setting updnHours fires
                // updnHours_ValueChanged, which saves tbWorkTask.Text into the selected row, so
                // the reverse order would copy the previous row's description into this one.
                tbWorkTask.Text = ServiceNotePDFMaker.WorkUnderTakens[(int)updnCurrentRow.Value].ServiceDescription;
                updnHours.Value = ServiceNotePDFMaker.WorkUnderTakens[(int)updnCurrentRow.Value].WorkHours;
            }
            
        }

        private void chxIsForIndigo_Click(object sender, RoutedEventArgs e)
        {
            ServiceNotePDFMaker.isIndigo = chxIsForIndigo.IsChecked.Value;
            UpdatePDF();
        }

        private void ChromelessWindow_Closing(object sender, CancelEventArgs e)
        {
          
        }

        private void ChromelessWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Every field is seeded from the controls here because LostFocus fires only for fields
            // the user actually visits. Without this step, untouched fields would keep the maker's
            // own defaults in the PDF.
            ServiceNotePDFMaker = new ServiceNotePDFMaker();

            if(ServiceNotePDFMaker != null)
            {

                ServiceNotePDFMaker.isDigital = chxDigital.IsChecked.Value;

                ServiceNotePDFMaker.Department = CheckBlankString(tbDepartment.Text);
                ServiceNotePDFMaker.OrderNumber = CheckBlankString(tbOrderNumber.Text);
                ServiceNotePDFMaker.ContactNum = CheckBlankString(tbNumber.Text);
                ServiceNotePDFMaker.Country = CheckBlankString(tbCountry.Text);
                ServiceNotePDFMaker.PostalCode = CheckBlankString(tbPostalCode.Text);
                ServiceNotePDFMaker.City = CheckBlankString(tbCity.Text);
                ServiceNotePDFMaker.AddressLine2 = CheckBlankString(tbAddressLine2.Text);
                ServiceNotePDFMaker.AddressLine1 = CheckBlankString(tbAddressLine1.Text);
                ServiceNotePDFMaker.ContactName = CheckBlankString(tbContactName.Text);
                ServiceNotePDFMaker.JobNumber = CheckBlankString(tbJobNumber.Text);


                DateTime obj = (DateTime) dtDate.Value;


                ServiceNotePDFMaker.Date = obj.ToShortDateString();
            }

            UpdatePDF();


        }

        private void btnGenPDF_Click(object sender, RoutedEventArgs e)
        {

            UpdatePDF();           
        }

        /// <summary>
        /// Copies the selected expense into the cost and description editors. The index is read
        /// from the expense row selector; with no expense at it (none added yet, or all
        /// removed), nothing is copied.
        /// </summary>
        public void  UpdateExpenseControls()
        {
            if (ServiceNotePDFMaker != null && (int)updnCurrentExpensesRow.Value < ServiceNotePDFMaker.Expenses.Count())
            {
                tbExpensesTask.Text = ServiceNotePDFMaker.Expenses[(int)updnCurrentExpensesRow.Value].Description;
                updnExpensesHours.Text = ServiceNotePDFMaker.Expenses[(int)updnCurrentExpensesRow.Value].Cost;
            }
        }
        private void btnAddRowExpenses_Click(object sender, RoutedEventArgs e)
        {
            // The selector is not moved here, so the editors keep showing the expense that was
            // already selected.
            ServiceNotePDFMaker.AddExpenseItem();
            EditExpensesControls();

            UpdatePDF();
        }

        private void updnCurrentExpensesRow_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            if (ServiceNotePDFMaker != null)
            {
                UpdateExpenseControls();
                UpdatePDF();
            }
        }

        private void btnRemoveRowExpenses_Click(object sender, RoutedEventArgs e)
        {
            // As with work rows, the editors are reloaded from the expense now selected, or
            // cleared when none is left.
            ServiceNotePDFMaker.RemoveExpenseItem((int)updnCurrentExpensesRow.Value);
            EditExpensesControls();
            if (ServiceNotePDFMaker.Expenses.Count() == 0)
            {
                tbExpensesTask.Text = "";
                updnExpensesHours.Text = "0";
            }
            // When no expense is left this copies nothing, so the editors cleared just above stay
            // cleared.
            UpdateExpenseControls();

            UpdatePDF();
        }

        private void updnExpensesHours_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            if (ServiceNotePDFMaker != null)
            {
                // The cost is passed as the control's text, not as a number. After the PDF is
                // rebuilt, the editors are reloaded from the stored item.
                ServiceNotePDFMaker.EditExpenseItem((int)updnCurrentExpensesRow.Value, tbExpensesTask.Text, updnExpensesHours.Text);

                UpdatePDF();
                UpdateExpenseControls();
            }
        }

        private void tbExpensesTask_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ServiceNotePDFMaker != null)
            {
                ServiceNotePDFMaker.EditExpenseItem((int)updnCurrentExpensesRow.Value, tbExpensesTask.Text, updnExpensesHours.Text);

                UpdatePDF();
                UpdateExpenseControls();
            }
        }

        private void chxSignatureOnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (ServiceNotePDFMaker != null)
            {

                ServiceNotePDFMaker.SignaturesOnNextPage = chxSignatureOnNextPage.IsChecked.Value;

                UpdatePDF();
            }
        }
    }

}
