/*
 * Collects a description, extraction volume and vessel type for saving an expert recipe, and
 * returns them through read-only properties after the dialog closes. The constructor prefills the
 * volume and preselects the vessel. The shared text-changed handler strips file-name and path
 * characters and turns the save button on or off. Both Back and Save set DialogResult to true, so
 * only ValidRecipe tells a save from a cancel, and the other properties hold empty strings unless
 * Save was pressed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace RALRIRIO
{
    /// <summary>
    /// Interaction logic for ExpertRecipeSave.xaml
    /// </summary>
    public partial class ExpertRecipeSave : Window
    {
        /// <summary>
        /// These backing fields stay empty, and validRecipe stays false, until
        /// ButtonSaveExpertRecipe_Click copies the control values in.
        /// </summary>
        private string recipeDescription = "";
        private string recipeVolume = "";
        private string recipeVessel = "";
        private bool validRecipe = false;
        public ExpertRecipeSave(string totalExtractionVolume, string recipeVessel)
        {
            InitializeComponent();
            textBoxRecipeExtractionVolume.Text = totalExtractionVolume;
            // Adding variable options for recipe vessel type
            System.Windows.Controls.ComboBoxItem comboBoxItemOption1 = new System.Windows.Controls.ComboBoxItem();
            comboBoxItemOption1.Content = "flat";
            comboBoxVessel.Items.Add(comboBoxItemOption1);
            System.Windows.Controls.ComboBoxItem comboBoxItemOption2 = new System.Windows.Controls.ComboBoxItem();
            comboBoxItemOption2.Content = "v";
            comboBoxVessel.Items.Add(comboBoxItemOption2);
            System.Windows.Controls.ComboBoxItem comboBoxItemOption3 = new System.Windows.Controls.ComboBoxItem();
            comboBoxItemOption3.Content = "tea recipe";
            comboBoxVessel.Items.Add(comboBoxItemOption3);
            // The incoming vessel name is matched to its item index exactly and case-sensitively,
            // so "Flat" or any unknown value leaves SelectedIndex at -1 and falls through to the
            // default below.
            if (recipeVessel == "flat")
            {
                comboBoxVessel.SelectedIndex = 0;
            }
            if (recipeVessel == "v")
            {
                comboBoxVessel.SelectedIndex = 1;
            }
            if (recipeVessel == "tea recipe")
            {
                comboBoxVessel.SelectedIndex = 2;
            }
            if (comboBoxVessel.SelectedIndex < 0)
            {
                comboBoxVessel.SelectedIndex = 0;
            }

            // Save starts disabled and only textBox_textChanged enables it, so a prefilled volume
            // alone does not allow saving until a text field changes.
            buttonSaveExpertRecipe.IsEnabled = false;
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            recipeDescription = "";
            recipeVolume = "";
            recipeVessel = "";
            validRecipe = false;
            this.DialogResult = true;
        }

        private void ButtonSaveExpertRecipe_Click(object sender, RoutedEventArgs e)
        {
            recipeDescription = textBoxRecipeDescription.Text;
            recipeVolume = textBoxRecipeExtractionVolume.Text;
            // For these ComboBoxItems the combo box Text is the selected item's content, for
            // example "v".
            recipeVessel = comboBoxVessel.Text;
            validRecipe = true;
            this.DialogResult = true;
        }

        private void textBox_textChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            String text = tb.Text;
            // Both invalid-character sets are joined and every occurrence of each character is
            // removed, so typing "a/b" leaves "ab".
            string invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) +
                new string(System.IO.Path.GetInvalidPathChars());
            foreach (char c in invalidChars)
            {
                text = text.Replace(c.ToString(), "");
            }
            // Writing the cleaned text back raises TextChanged again, but the second pass finds
            // nothing to strip. The caret is then put at the end so typing continues after the
            // last character.
            tb.Text = text;
            tb.Select(tb.Text.Length, 0);

            // Save is enabled only while the description, volume and vessel text are all
            // non-empty.
            if (String.IsNullOrEmpty(textBoxRecipeDescription.Text) == true ||
                String.IsNullOrEmpty(textBoxRecipeExtractionVolume.Text) == true ||
                String.IsNullOrEmpty(comboBoxVessel.Text) == true)
            {
                buttonSaveExpertRecipe.IsEnabled = false;
            }
            else
            {
                buttonSaveExpertRecipe.IsEnabled = true;
            }
        }

        public string RecipeDescription
        {
            get
            {
                return recipeDescription;
            }
        }

        public string RecipeVolume
        {
            get
            {
                return recipeVolume;
            }
        }

        public string RecipeVessel
        {
            get
            {
                return recipeVessel;
            }
        }

        public bool ValidRecipe
        {
            get
            {
                return validRecipe;
            }
        }
    }
}
