/*
 * Edits three short labels (place, site and name), starting from the values passed in and limiting
 * each text box to 20 characters. The shared text-changed handler truncates input and tracks
 * whether all three fields are non-empty. Save copies the boxes into the public fields. Back also
 * sets DialogResult to true but leaves the fields at their constructor values, so reading them
 * after a cancel gives back the inputs.
 */
using System;
using System.Linq;
using System.Windows;

namespace RALRIRIO
{
    /// <summary>
    /// Interaction logic for InputSiteInformation.xaml
    /// </summary>
    public partial class InputSiteInformation : Window
    {
        public string namePlace = "";
        public string nameSite = "";
        public string nameTone = "";
        public bool inputValide = false;

        public InputSiteInformation(string name, string site, string place)
        {
            InitializeComponent();
            namePlace = place;
            nameSite = site;
            nameTone = name;

            textBoxPlace.Text = namePlace;
            textBoxSite.Text = nameSite;
            textBoxName.Text = nameTone;
        }

        private void ButtonSaveName_Click(object sender, RoutedEventArgs e)
        {
            namePlace = textBoxPlace.Text;
            nameSite = textBoxSite.Text;
            nameTone = textBoxName.Text;
            this.DialogResult = true;
        }

        private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            String text = ((System.Windows.Controls.TextBox)sender).Text;
            // Longer input, such as a 25-character paste, is cut to its first 20 characters, and
            // the caret is then moved to the end.
            if(text.Length>20)
            {
                text = text.Substring(0, 20);
            }

            ((System.Windows.Controls.TextBox)sender).Text = text;
            ((System.Windows.Controls.TextBox)sender).Select(((System.Windows.Controls.TextBox)sender).Text.Length, 0);
            // inputValide mirrors the save button: it is true only when all three boxes hold text,
            // it starts false, and it changes only on a text edit.
            if ((textBoxSite.Text.Length > 0) && (textBoxPlace.Text.Length > 0) && (textBoxName.Text.Length > 0))
            {
                buttonSaveName.IsEnabled = true;
                inputValide = true;
            }
            else
            {
                buttonSaveName.IsEnabled = false;
                inputValide = false;
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public string NamePlace
        {
            get
            {
                return namePlace;
            }
        }
        public string NameSite
        {
            get
            {
                return nameSite;
            }
        }
        public string NameTone
        {
            get
            {
                return nameTone;
            }
        }
        public bool InputValide
        {
            get
            {
                return inputValide;
            }
        }
    }
}
