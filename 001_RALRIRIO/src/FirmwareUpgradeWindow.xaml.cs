/*
 * Uploads a firmware file chosen by the user to a connected Touch03 device and shows the outcome
 * in the window. ButtonBrowse_Click fills the path box. ButtonProgram_Click reads the file, picks
 * the serial number used to find the device again, and runs the upload on a background task. That
 * task retries a failed upload while a DeviceManager looks for devices, and it posts the status
 * text and the re-enabling of controls back to the UI thread through the dispatcher.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ToneInterface;
using ToneInterface.Touch03;

namespace RALRIRIO
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeWindow.xaml
    /// </summary>
    public partial class FirmwareUpgradeWindow : Window
    {
        private Touch03 ralririo;
        /// <summary>
        /// This is the serial number the retry loop looks for among discovered devices, and it is
        /// set on each Program click.
        /// </summary>
        private string serialNumber;

        public FirmwareUpgradeWindow(Touch03 ralririo)
        {
            InitializeComponent();
            this.ralririo = ralririo;
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
            {
                textBoxFirmwarePath.Text = openFileDialog.FileName;
            }
        }

        private void ButtonProgram_Click(object sender, RoutedEventArgs e)
        {
            byte[] fileBytes;
            string firmwarePath = textBoxFirmwarePath.Text;
            string fileName = Path.GetFileName(firmwarePath);
            try
            {
                fileBytes = File.ReadAllBytes(firmwarePath);
            }
            catch { return; }

            // The pattern matches a standalone five-digit group: "fw-12345.bin" yields "12345",
            // while "fw_12345.bin" yields nothing because the underscore is a word character and
            // removes the boundary.
            string pattern = @"\b\d{5}\b";
            MatchCollection matches = Regex.Matches(fileName, pattern);
            // Exactly one match is written to the device as its serial number. Zero or several
            // matches, as in "fw-12345-67890.bin", keep the device's current serial.
            if (1 == matches.Count)
            {
                serialNumber = matches[0].ToString();
                Console.WriteLine("Setting serial number: " + $"{serialNumber}");
                ralririo.SerialNumber = serialNumber;
            }
            else
            {
                serialNumber = ralririo.SerialNumber;
            }

            // Back and Program are disabled and the line is greyed for the whole upload, so
            // neither button can be pressed while the task runs.
            textBlockFirmwareUpgradeStatus.Text = "Upgrading firmware...";
            buttonBack.IsEnabled = false;
            line.Stroke = Brushes.Gray;
            buttonProgram.IsEnabled = false;

            Task.Run(() =>
            {
                // The manager is started before the first attempt and stopped only after the
                // outcome is known, so its ToneDevices list is there for every retry check.
                var deviceManager = new DeviceManager();
                deviceManager.Start();
                bool firmwareUploaded = false;

                // A return value of 0 counts as success, and any other value leads to up to three
                // further checks.
                if (ralririo.UpgradeFirmware(fileBytes) == 0)
                {
                    firmwareUploaded = true;
                }
                else
                {
                    // Each retry waits one second and uploads again only if a device with the
                    // expected serial is listed. If three checks pass without a successful upload,
                    // the result is reported as failed.
                    for (int i = 0; i < 3; i++)
                    {
                        Thread.Sleep(1000);
                        bool toneFound = false;

                        foreach (var tone in deviceManager.ToneDevices)
                        {
                            if (tone.SerialNumber == serialNumber)
                            {
                                toneFound = true;
                                break;
                            }
                        }

                        if (toneFound)
                        {
                            if (ralririo.UpgradeFirmware(fileBytes) == 0)
                            {
                                firmwareUploaded = true;
                                break;
                            }
                            else
                            {
                                firmwareUploaded = false;
                            }
                        }
                    }
                }

                if (firmwareUploaded)
                {
                    Console.WriteLine("Successfully upgraded firmware");
                    // The task runs off the UI thread, so every control update is marshalled
                    // through the dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        textBlockFirmwareUpgradeStatus.Text = "Upgrading firmware... DONE!";
                    }));
                }
                else
                {
                    Console.WriteLine("Failed to upgraded firmware");
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        textBlockFirmwareUpgradeStatus.Text = "Upgrading firmware... FAILED!";
                    }));
                }

                deviceManager.Stop();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    buttonBack.IsEnabled = true;
                }));
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    buttonProgram.IsEnabled = true;
                }));
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    line.Stroke = Brushes.Black;
                }));
            });
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
