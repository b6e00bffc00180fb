/*
 * Lists recipe files from a standard folder and an expert folder in one list box and returns the
 * chosen file name. It lists each folder by switching the process current directory to it in turn,
 * so after construction the current directory is left at the expert folder. FileSelected becomes
 * true only when Select is pressed with an item selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace RALRIRIO
{
    /// <summary>
    /// Interaction logic for RecipeSelection.xaml
    /// </summary>
    public partial class RecipeSelection : Window
    {
        private bool fileSelected = false;
        private string selectedFileName = "";

        public RecipeSelection(string standardRecipeFolder, string expertRecipeFolder)
        {
            InitializeComponent();
            buttonSelectRecipe.IsEnabled = false;

            listBoxRecipeSelection.Items.Clear();

            // An empty standard folder path skips that folder, while the expert folder is always
            // listed.
            if (standardRecipeFolder != "")
            {
                Directory.SetCurrentDirectory(standardRecipeFolder);
                var allfiles = Directory.GetFiles(".").OrderBy(f => f);
                foreach (var file in allfiles)
                {
                    // GetFiles(".") returns paths like ".\a.txt", and removing the first two
                    // characters leaves "a.txt".
                    listBoxRecipeSelection.Items.Add(file.Remove(0, 2));
                }
            }

            Directory.SetCurrentDirectory(expertRecipeFolder);
            var expertfiles = Directory.GetFiles(".").OrderBy(f => f);
            foreach (var expertFile in expertfiles)
            {
                listBoxRecipeSelection.Items.Add(expertFile.Remove(0, 2));
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ButtonSelectRecipe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, SelectedValue is null and the call throws. The catch then
                // leaves fileSelected false, but the dialog still closes.
                selectedFileName = listBoxRecipeSelection.SelectedValue.ToString();
                fileSelected = true;
            }
            catch (Exception)
            { }

            this.DialogResult = true;
        }

        public string SelectedFileName
        {
            get
            {
                return selectedFileName;
            }
        }

        public bool FileSelected
        {
            get
            {
                return fileSelected;
            }
        }

        private void OnSelectedRecipe(object sender, RoutedEventArgs e)
        {
            buttonSelectRecipe.IsEnabled = true;
        }
    }
}
