/*
 * Prompts for a single name, using a label and button caption supplied by the caller, and strips
 * characters that are invalid in file names or paths as the user types. Save stores the text in
 * name. Back closes without setting it, so name stays null, and because both buttons set
 * DialogResult to true, that null is what sets a cancel apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace RALRIRIO
{
    /// <summary>
    /// Interaction logic for InputName.xaml
    /// </summary>
    public partial class InputName : Window
    {
        public string name;

        public InputName(string typeOfInput, string buttonLabel)
        {
            InitializeComponent();
            labelText.Content = typeOfInput;
            buttonSaveName.Content = buttonLabel;
        }

        private void ButtonSaveName_Click(object sender, RoutedEventArgs e)
        {
            name = textBox.Text;
            this.DialogResult = true;
        }

        private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            String text = tb.Text;

            string invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) +
                   new string(System.IO.Path.GetInvalidPathChars());
            
            foreach (char c in invalidChars)
            {
                text = text.Replace(c.ToString(), "");
            }

            tb.Text = text;
            tb.Select(textBox.Text.Length, 0);

            // Save is enabled only while the cleaned text is non-empty, so a name made only of
            // invalid characters cannot be saved.
            if (String.IsNullOrEmpty(textBox.Text) == true)
            {
                buttonSaveName.IsEnabled = false;
            }
            else
            {
                buttonSaveName.IsEnabled = true;
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// This Name hides the inherited FrameworkElement.Name, so through an InputName reference
        /// it returns the entered text rather than the element name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
