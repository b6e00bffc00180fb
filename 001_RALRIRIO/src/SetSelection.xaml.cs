/*
 * Lists the files of one sets folder in sorted order and returns the chosen file name. It lists
 * the folder by switching the process current directory to it and leaves the directory there. The
 * list's selection handler enables the select button, and each listed name has its leading ".\"
 * removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace RALRIRIO
{
    /// <summary>
    /// Interaction logic for SetSelection.xaml
    /// </summary>
    public partial class SetSelection : Window
    {
        private bool fileSelected = false;
        private string selectedFileName = "";

        public SetSelection(string setsFolder)
        {
            InitializeComponent();
            buttonSelectSet.IsEnabled = false;

            listBoxSetSelection.Items.Clear();

            Directory.SetCurrentDirectory(setsFolder);
            var allfiles = Directory.GetFiles(".").OrderBy(f => f);
            foreach (var file in allfiles)
            {
                listBoxSetSelection.Items.Add(file.Remove(0, 2));
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ButtonSelectSet_Click(object sender, RoutedEventArgs e)
        {
            // A click with no selection does nothing and keeps the dialog open. A selected item
            // always yields FileSelected true, with an empty name if ToString throws.
            if (listBoxSetSelection.SelectedValue != null)
            {
                try
                {
                    fileSelected = true;
                    selectedFileName = listBoxSetSelection.SelectedValue.ToString();
                }
                catch (Exception)
                {
                    fileSelected = true;
                    selectedFileName = "";
                }
                DialogResult = true;
            }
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

        private void OnSelectedSet(object sender, RoutedEventArgs e)
        {
            buttonSelectSet.IsEnabled = true;
        }
    }
}
