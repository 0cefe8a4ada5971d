/*
 * Implements a WPF options window for text output settings: a layout index from 0 to 3, a date
 * format index from 0 to 4, and three on/off flags for white-on-black text, larger text and moon
 * display. Either constructor copies the starting values into the public fields and checks the
 * matching controls. LayoutClicked keeps the moon option consistent with the chosen layout.
 * ConfirmClicked reads every control back into the fields and sets DialogResult, so a caller reads
 * the fields after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace Melvovia
{
    public partial class OptionsTextOutput : Window
    {
        /// <summary>
        /// These public fields are both the input and the result. They hold the starting values
        /// until ConfirmClicked overwrites them from the controls.
        /// </summary>
        public int layout;
        public int dateformat;
        public bool whiteonblack;
        public bool largertext;
        public bool showmoons;


        /// <summary>
        /// Default settings are index 0 for both layout and date format, with all three flags off.
        /// Only the first layout and first date controls are checked here.
        /// </summary>
        public OptionsTextOutput()
        {
            InitializeComponent();
            layout = 0;
            dateformat = 0;
            whiteonblack = false;
            largertext = false;
            showmoons = false;
            xLayout1.IsChecked = true;
            xDate1.IsChecked = true;
        }

        public OptionsTextOutput(int _layout, int _dateformat, bool _whiteonblack, bool _largertext, bool _showmoons)
        {
            InitializeComponent();
            layout = _layout;
            dateformat = _dateformat;
            whiteonblack = _whiteonblack;
            largertext = _largertext;
            showmoons = _showmoons;

            // A layout outside 0 to 3 matches no case and leaves the layout controls as they are.
            // For example, a layout of 7 checks nothing, and ConfirmClicked then keeps 7 unless
            // the user picks a layout.
            switch (layout)
            {
                case 0:
                    xLayout1.IsChecked = true;
                    xLayout2.IsChecked = false;
                    xLayout3.IsChecked = false;
                    xLayout4.IsChecked = false;
                    break;
                case 1:
                    xLayout1.IsChecked = false;
                    xLayout2.IsChecked = true;
                    xLayout3.IsChecked = false;
                    xLayout4.IsChecked = false;
                    break;
                case 2:
                    xLayout1.IsChecked = false;
                    xLayout2.IsChecked = false;
                    xLayout3.IsChecked = true;
                    xLayout4.IsChecked = false;
                    break;
                case 3:
                    xLayout1.IsChecked = false;
                    xLayout2.IsChecked = false;
                    xLayout3.IsChecked = false;
                    xLayout4.IsChecked = true;
                    break;
            }

            // The date format works the same way: values 0 to 4 map to xDate1 through xDate5, and
            // any other value changes no control.
            switch (dateformat)
            {
                case 0:
                    xDate1.IsChecked = true;
                    xDate2.IsChecked = false;
                    xDate3.IsChecked = false;
                    xDate4.IsChecked = false;
                    xDate5.IsChecked = false;
                    break;
                case 1:
                    xDate1.IsChecked = false;
                    xDate2.IsChecked = true;
                    xDate3.IsChecked = false;
                    xDate4.IsChecked = false;
                    xDate5.IsChecked = false;
                    break;
                case 2:
                    xDate1.IsChecked = false;
                    xDate2.IsChecked = false;
                    xDate3.IsChecked = true;
                    xDate4.IsChecked = false;
                    xDate5.IsChecked = false;
                    break;
                case 3:
                    xDate1.IsChecked = false;
                    xDate2.IsChecked = false;
                    xDate3.IsChecked = false;
                    xDate4.IsChecked = true;
                    xDate5.IsChecked = false;
                    break;
                case 4:
                    xDate1.IsChecked = false;
                    xDate2.IsChecked = false;
                    xDate3.IsChecked = false;
                    xDate4.IsChecked = false;
                    xDate5.IsChecked = true;
                    break;
            }

            // Each flag is only ever set to checked here. A false value leaves its control in
            // whatever state the window's markup gives it.
            if (whiteonblack == true)
            {   
                InvertText.IsChecked = true;
            }
            if (largertext == true)
            {
                LargerText.IsChecked = true;
            }

            if (showmoons == true)
            {
                ShowMoons.IsChecked = true;
            }

        }

        /// <summary>
        /// When the fourth layout is chosen, the moon option is greyed out and cleared, so
        /// ConfirmClicked reports showmoons as false. Picking any of the first three layouts
        /// enables it again but leaves it unchecked.
        /// </summary>
        private void LayoutClicked(object sender, RoutedEventArgs e)
        {
            if (xLayout1.IsChecked == true)
            {
                ShowMoons.IsEnabled = true;
            }
            if (xLayout2.IsChecked == true)
            {
                ShowMoons.IsEnabled = true;
            }
            if (xLayout3.IsChecked == true)
            {
                ShowMoons.IsEnabled = true;
            }
            if (xLayout4.IsChecked == true)
            {
                ShowMoons.IsEnabled = false;
                ShowMoons.IsChecked = false;
            }
        }

        private void DateFormatClicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The checks run in order, so if more than one layout or date control were checked, the
        /// last one would win. If none is checked, the field keeps its previous value.
        /// </summary>
        private void ConfirmClicked(object sender, RoutedEventArgs e)
        {
            if (xLayout1.IsChecked == true)
            {
                layout = 0;
            }
            if (xLayout2.IsChecked == true)
            {
                layout = 1;
            }
            if (xLayout3.IsChecked == true)
            {
                layout = 2;
            }
            if (xLayout4.IsChecked == true)
            {
                layout = 3;
            }

            if (xDate1.IsChecked == true)
            {
                dateformat = 0;
            }
            if (xDate2.IsChecked == true)
            {
                dateformat = 1;
            }
            if (xDate3.IsChecked == true)
            {
                dateformat = 2;
            }
            if (xDate4.IsChecked == true)
            {
                dateformat = 3;
            }
            if (xDate5.IsChecked == true)
            {
                dateformat = 4;
            }

            // Unlike layout and date, each flag is always written, either true or false, so it
            // matches the control's final state.
            if (InvertText.IsChecked == true)
            {
                whiteonblack = true;
            }
            else
            {
                whiteonblack = false;
            }

            if (LargerText.IsChecked == true)
            {
                largertext = true;
            }
            else
            {
                largertext = false;
            }

            if (ShowMoons.IsChecked == true)
            {
                showmoons = true;
            }
            else
            {
                showmoons = false;
            }

            // In WPF, setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true. Setting it on a window that was not opened as a dialog
            // throws.
            DialogResult = true;
        }
    }
}
