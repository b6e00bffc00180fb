/*
 * A dialog where the user sets a water weight and picks one of six buttons, then exposes both
 * values through read-only properties. The constructor sets the button captions and visibility
 * from the recipe kind, preselects buttonVessel2 and starts the weight at 500 g. Each option click
 * repaints all six backgrounds so only the clicked one is LightSalmon, and copies that button's
 * caption into vesselType, so the selected caption is the value returned. Save and Back both set
 * DialogResult to true. Back first resets the weight to 0 and the option to an empty string, which
 * is how the two can be told apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALRIRIO
{
    public partial class StandardRecipeDefinition : Window
    {
        /// <summary>
        /// Weight in grams shown in LabelBoxWaterVolume. The plus and minus handlers keep it
        /// between 200 and 2000, moving in steps of 10 from the starting 500.
        /// </summary>
        private int waterVolume;
        /// <summary>
        /// Caption of the currently highlighted option button, or an empty string after Back.
        /// </summary>
        private string vesselType;

        /// <summary>
        /// textBaseRecipe is only displayed, while recipeIsCoffee decides which buttons show and
        /// what captions they carry.
        /// </summary>
        public StandardRecipeDefinition(string textBaseRecipe, bool recipeIsCoffee)
        {
            InitializeComponent();
            waterVolume = 500;
            LabelBoxWaterVolume.Content = Convert.ToString(waterVolume) + " g";
            labelBoxBaseRecipe.Content = textBaseRecipe;

            // Only buttons 2 and 3 stay visible here, captioned "v" and "flat". Hidden WPF
            // elements take no clicks, so vesselType can only become one of these two captions.
            if (recipeIsCoffee)
            {
                buttonVessel0.Visibility = Visibility.Hidden;
                buttonVessel1.Visibility = Visibility.Hidden;

                buttonVessel3.Visibility = Visibility.Visible;
                buttonVessel3.BorderBrush = Brushes.Brown;
                buttonVessel3.Content = "flat";
                buttonVessel3.BorderBrush = Brushes.Brown;

                buttonVessel4.Visibility = Visibility.Hidden;
                buttonVessel5.Visibility = Visibility.Hidden;

                buttonVessel2.Visibility = Visibility.Visible;
                buttonVessel2.Background = Brushes.LightSalmon;
                buttonVessel2.Content = "v";
                buttonVessel2.BorderBrush = Brushes.Brown;
                // Matches the LightSalmon highlight set on buttonVessel2 above, so the default
                // selection and the returned value agree before any click.
                vesselType = "v";
            }
            else
            {
                // All six buttons show with the captions below, and buttonVessel2 is again the
                // preselected one.
                buttonVessel0.Visibility = Visibility.Visible;
                buttonVessel0.Content = "94";
                buttonVessel0.BorderBrush = Brushes.Red;

                buttonVessel1.Visibility = Visibility.Visible;
                buttonVessel1.Content = "90";
                buttonVessel1.BorderBrush = Brushes.OrangeRed;

                buttonVessel2.Visibility = Visibility.Visible;
                buttonVessel2.Background = Brushes.LightSalmon;
                buttonVessel2.Content = "85";
                buttonVessel2.BorderBrush = Brushes.Green;

                buttonVessel3.Visibility = Visibility.Visible;
                buttonVessel3.Content = "80";
                buttonVessel3.BorderBrush = Brushes.GreenYellow;

                buttonVessel4.Visibility = Visibility.Visible;
                buttonVessel4.Content = "75";
                buttonVessel4.BorderBrush = Brushes.Yellow;

                buttonVessel5.Visibility = Visibility.Visible;
                buttonVessel5.Content = "70";
                buttonVessel5.BorderBrush = Brushes.LightYellow;

                vesselType = "85";
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            // Both exit buttons return true, so these reset values are the only sign that Back,
            // not Save, closed the dialog.
            waterVolume = 0;
            vesselType = "";
            DialogResult = true;
        }

        private void ButtonPlusVolume_Click(object sender, RoutedEventArgs e)
        {
            // The handler adds first and clamps afterward, so a press at 2000 gives 2010, which is
            // cut back to 2000 before the label updates.
            waterVolume = waterVolume + 10;
            if (waterVolume > 2000)
                waterVolume = 2000;

            LabelBoxWaterVolume.Content = Convert.ToString(waterVolume) + " g";
        }

        private void ButtonMinusVolume_Click(object sender, RoutedEventArgs e)
        {
            // From 200 a press gives 190, which is clamped back to 200, so the label never goes
            // below the floor.
            waterVolume = waterVolume - 10;
            if (waterVolume < 200)
                waterVolume = 200;

            LabelBoxWaterVolume.Content = Convert.ToString(waterVolume) + " g";
        }

        /// <summary>
        /// Every option handler follows this pattern: set all six backgrounds to LightBlue except
        /// its own, then read its own Content. Adding a button means editing every handler.
        /// </summary>
        private void ButtonVessel0_Click(object sender, RoutedEventArgs e)
        {
            buttonVessel0.Background = Brushes.LightSalmon;
            buttonVessel1.Background = Brushes.LightBlue;
            buttonVessel2.Background = Brushes.LightBlue;
            buttonVessel3.Background = Brushes.LightBlue;
            buttonVessel4.Background = Brushes.LightBlue;
            buttonVessel5.Background = Brushes.LightBlue;
            // The stored value is whatever caption the constructor gave this button, so changing a
            // caption there changes what VesselType returns.
            vesselType = buttonVessel0.Content.ToString();
        }

        private void ButtonVessel1_Click(object sender, RoutedEventArgs e)
        {
            buttonVessel0.Background = Brushes.LightBlue;
            buttonVessel1.Background = Brushes.LightSalmon;
            buttonVessel2.Background = Brushes.LightBlue;
            buttonVessel3.Background = Brushes.LightBlue;
            buttonVessel4.Background = Brushes.LightBlue;
            buttonVessel5.Background = Brushes.LightBlue;
            vesselType = buttonVessel1.Content.ToString();
        }

        private void ButtonVessel2_Click(object sender, RoutedEventArgs e)
        {
            buttonVessel0.Background = Brushes.LightBlue;
            buttonVessel1.Background = Brushes.LightBlue;
            buttonVessel2.Background = Brushes.LightSalmon;
            buttonVessel3.Background = Brushes.LightBlue;
            buttonVessel4.Background = Brushes.LightBlue;
            buttonVessel5.Background = Brushes.LightBlue;
            vesselType = buttonVessel2.Content.ToString();
        }

        private void ButtonVessel3_Click(object sender, RoutedEventArgs e)
        {
            buttonVessel0.Background = Brushes.LightBlue;
            buttonVessel1.Background = Brushes.LightBlue;
            buttonVessel2.Background = Brushes.LightBlue;
            buttonVessel3.Background = Brushes.LightSalmon;
            buttonVessel4.Background = Brushes.LightBlue;
            buttonVessel5.Background = Brushes.LightBlue;
            vesselType = buttonVessel3.Content.ToString();
        }

        private void ButtonVessel4_Click(object sender, RoutedEventArgs e)
        {
            buttonVessel0.Background = Brushes.LightBlue;
            buttonVessel1.Background = Brushes.LightBlue;
            buttonVessel2.Background = Brushes.LightBlue;
            buttonVessel3.Background = Brushes.LightBlue;
            buttonVessel4.Background = Brushes.LightSalmon;
            buttonVessel5.Background = Brushes.LightBlue;
            vesselType = buttonVessel4.Content.ToString();
        }

        private void ButtonVessel5_Click(object sender, RoutedEventArgs e)
        {
            buttonVessel0.Background = Brushes.LightBlue;
            buttonVessel1.Background = Brushes.LightBlue;
            buttonVessel2.Background = Brushes.LightBlue;
            buttonVessel3.Background = Brushes.LightBlue;
            buttonVessel4.Background = Brushes.LightBlue;
            buttonVessel5.Background = Brushes.LightSalmon;
            vesselType = buttonVessel5.Content.ToString();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Leaves waterVolume and vesselType as the user set them, readable through the
            // properties below once the dialog closes.
            DialogResult = true;
        }

        /// <summary>
        /// Read-only view. The value changes only through the click handlers above.
        /// </summary>
        public int WaterVolume { get => waterVolume; }

        public string VesselType { get => vesselType; }

        private void buttonPlusVolume_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void buttonPlusVolume_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
    }
}
