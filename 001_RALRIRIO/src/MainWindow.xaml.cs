/*
 * Main window of a desktop tool that builds timed water-delivery recipes for networked brewers,
 * stores them as text files, groups four of them into named sets, sends them to a chosen brewer
 * and edits that brewer's service settings. A standard recipe comes from a fixed parameter table
 * and the water volume chosen in a dialog; an expert recipe is edited by dragging markers on a
 * flow-over-time graph. Both paths write the same shared fields (times, flows, temperatures, pulse
 * counts), which SaveRecipeToFile writes out and readRecipeFromFile reads back into those fields
 * and recipeDataArray, which SendRecipe then sends. A background worker rebuilds the brewer list
 * every two seconds, a one-shot timer writes pending service edits, and a one-second timer keeps a
 * DHCP server running while the fixed server address is on a network interface. Every reader of
 * the recipe fields uses whatever the last read or edit left there, so the read of a file must
 * come directly before its send or display.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using ToneInterface.Touch03;
using ToneInterface;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using CodePlex.JPMikkers.DHCP;


namespace RALRIRIO
{
    
    public partial class MainWindow : Window
    {
        //directory for standard recipe files
        public string standardRecipeFolder = @"C:\Users\Public\Documents\RALRIRIO\Standard_Recipe";
        //directory for expert recipe files
        public string expertRecipeFolder = @"C:\Users\Public\Documents\RALRIRIO\Expert_Recipe";
        //directory for recipe sets
        public string setsFolder = @"C:\Users\Public\Documents\RALRIRIO\Sets";

        /// <summary>
        /// Set by the standard recipe buttons; DefineStandardRecipe compares it with exact texts to
        /// choose a parameter table, then uses it as the recipe name and as the start of the file
        /// name.
        /// </summary>
        public string textBaseRecipe;
        /// <summary>
        /// Decides how DefineStandardRecipe reads the dialog result: for coffee vesselType is a
        /// vessel shape, for tea it is a water temperature written as text.
        /// </summary>
        public bool recipeIsCoffee;
        /// <summary>
        /// Total water in grams from the standard recipe dialog. A cancelled dialog leaves the
        /// value from the previous dialog, and the starting zero keeps DefineStandardRecipe from
        /// building anything until a dialog has given a positive value.
        /// </summary>
        public int waterVolume;
        /// <summary>
        /// For coffee "flat" picks the flat table and any other text the tall one; for tea it holds
        /// one of the texts "70", "75", "80", "85", "90" or "94", which pick the tea table with
        /// that temperature.
        /// </summary>
        public string vesselType;

        // selected recipe file for loading in GUI controller
        public string selectedRecipeFolder;
        /// <summary>
        /// File name, without folder, that SaveRecipeToFile creates inside selectedRecipeFolder;
        /// DefineStandardRecipe and SaveRecipe_Click build it just before each save.
        /// </summary>
        public string fileName;

        // listbox item selected for deleting in standardrecipe area
        public ListBoxItem selectedListBoxItem;

        // selected recipe by user in GUI controller
        public string selectedRecipeFileName;

        /// <summary>
        /// Becomes true at the end of readRecipeFromFile once a file was found and parsed;
        /// SelectRecipe clears it before its dialog, and the send paths act only when it is true.
        /// </summary>
        public bool newRecipeLoadedFromFile;

        //user selected a recipe file
        public bool fileSelected;

        //how many step points in recipe
        public string recipeName;
        /// <summary>
        /// Number of data rows in the current recipe, from the "recipLength=" header. It bounds how
        /// many rows readRecipeFromFile keeps and sizes the recipe SendRecipe builds; a file
        /// written here holds 1 + 2 × pulses + 2 × development pulses rows, e.g. 7 for two pulses
        /// and one development pulse.
        /// </summary>
        public int recipeLength;

        /// <summary>
        /// The four text lines shown on a recipe button: name, volume, vessel or tea temperature,
        /// and beverage type; readRecipeFromFile sets all four to "_" before each read.
        /// </summary>
        public string firstLine;
        public string secondLine;
        public string thirdLine;
        public string fourthLine;

        /// <summary>
        /// File name within setsFolder of the set picked in the set dialog or in the set list.
        /// </summary>
        public string selectedSetFileName;
        /// <summary>
        /// Set only from the set dialog result; SelectSet clears it before the dialog so an earlier
        /// pick cannot carry over.
        /// </summary>
        public bool setSelected;
        /// <summary>
        /// SelectSet keeps the text after "=" of the set file's second line and SendRecipe stores
        /// it in the brewer's state while a set is being sent.
        /// </summary>
        public string selectedSetName;
        public string firstRecipe;
        public string secondRecipe;
        public string thirdRecipe;
        public string fourthRecipe;
        /// <summary>
        /// Name typed for a new set; null until the first name dialog and left at its old value
        /// when that dialog is cancelled.
        /// </summary>
        public string newSetName;

        /// <summary>
        /// File names of the four recipes of a set, slot 1 to 4. They are filled from a set file or
        /// by the set buttons, and ButtonNewSet_Click writes them into a new set file.
        /// </summary>
        public string fileNameSetButton1;
        public string fileNameSetButton2;
        public string fileNameSetButton3;
        public string fileNameSetButton4;
        public string fileNameToneButton1;
        public string fileNameToneButton2;
        public string fileNameToneButton3;
        public string fileNameToneButton4;

        //recipe information from tone
        public int recipeNumber;
      

        /// <summary>
        /// True only while SelectSet sends its four recipes; SendRecipe then stores the set name in
        /// the brewer's state instead of "undefined".
        /// </summary>
        public bool recipeSetActive;

        /// <summary>
        /// Together with selectedToneLost and nameOfSelectedToneInListbox it decides in
        /// ShowSetAndRecipeInWindow whether the brewer is read again.
        /// </summary>
        public bool listBoxItemSelected;
        /// <summary>
        /// Each service value comes as a pair: the Read value is what the brewer last reported or
        /// was last given, the Set value is what the user has edited. The save timer writes to the
        /// brewer only when some pair differs, then makes them equal again.
        /// </summary>
        public double flowCorrectionReadValue;
        public double flowCorrectionSetValue;
        /// <summary>
        /// Temperature correction in whole steps, kept between -5 and 5 by its buttons.
        /// </summary>
        public int temperatureCorrectionReadValue;
        public int temperatureCorrectionSetValue;
        /// <summary>
        /// Location place and site, edited in the location dialog and written with the other
        /// service values.
        /// </summary>
        public string locationReadValuePlace;
        public string locationSetValuePlace;
        public string locationReadValueSite;
        public string locationSetValueSite;
        /// <summary>
        /// The brewer's name; a changed name is written to the brewer and shows up in the lists
        /// after the next scan.
        /// </summary>
        public string nameToneReadValue;
        public string nameToneSetValue;
        /// <summary>
        /// Set whenever the service tab is chosen; the next tab change uses it to run the save at
        /// once.
        /// </summary>
        public bool serviceTabSelected;
        /// <summary>
        /// Becomes true after one correct password and nothing in this window sets it back, so the
        /// service controls stay usable for the rest of the session.
        /// </summary>
        public bool loginAsService;
        // data text ind tone
        public string recipeVessel = "";
        /// <summary>
        /// Water temperature in °C as text for tea recipes, empty for coffee; readRecipeFromFile
        /// takes it from the bloom row and shows it on the third button line when there is no
        /// vessel.
        /// </summary>
        public string teaTemperature = "";
        /// <summary>
        /// "coffee" or "tea"; it goes into the file and the brewer recipe, and
        /// ShowSetAndRecipeInWindow shows the vessel for "coffee" and the first temperature for any
        /// other type.
        /// </summary>
        public string beverageType = "";
        /// <summary>
        /// True only during loadRecipe_Click, so the recipe dialog gets an empty standard folder
        /// and offers expert recipes only.
        /// </summary>
        public bool loadExpertRecipeOnly;
        /// <summary>
        /// Name of the brewer whose data is shown; after each list rebuild the brewer with this
        /// name is selected again.
        /// </summary>
        public string nameOfSelectedToneInListbox;
        /// <summary>
        /// Keeps the password dialog from opening a second time while the service tab stays
        /// selected; cleared when another tab is chosen.
        /// </summary>
        public bool inputBoxOpen;
        /// <summary>
        /// Cleared by the first failing read from the brewer, which then makes
        /// ShowSetAndRecipeInWindow clear the window and mark the brewer lost.
        /// </summary>
        public bool readDataSuccessful;
        /// <summary>
        /// True while the brewer lists are rebuilt; clearing them fires selection events, and
        /// OnSelectedTone ignores them while this is set.
        /// </summary>
        public bool listBoxUpdateInProgress;
        /// <summary>
        /// Starts true so the first selection reads the brewer; while it stays true every list
        /// refresh reads the brewer again.
        /// </summary>
        public bool selectedToneLost = true;
        /// <summary>
        /// Marks service edits not yet written; OnSelectedTone writes them before the selection
        /// moves, because the save matches the brewer by the name still shown.
        /// </summary>
        public bool newServiceDataForSaving;

        public event SelectionChangedEventHandler SelectionChanged;

        //Ellipse objects climer
        public const int objectRadiusEllipse = 80;
        // square of the distance within which the mouse hits an ellipse
        public const int over_dist_squared = objectRadiusEllipse * objectRadiusEllipse;

        // Values apply for both bloom, pulses and development
        private double endTimeBloom = 21.95;
        /// <summary>
        /// Bloom water in grams; DrawMultiblePulsesLines replaces it with endTimeBloom × bloomFlow,
        /// e.g. 21.95 s × 4.8 g/s ≈ 105.4 g at start.
        /// </summary>
        private double volumeBloom = 100;
        /// <summary>
        /// Flow during bloom in g/s; the graph keeps it between 1 and 8 g/s while dragging.
        /// </summary>
        private double bloomFlow = 4.8;
        /// <summary>
        /// Bloom temperature in °C, 1 to 99 through its buttons; files hold it as kelvin, °C + 273.
        /// </summary>
        private int temperatureBloom = 90;

        /// <summary>
        /// Second at which the first turbulence pulse starts; the pause after bloom is
        /// startTimePulse − endTimeBloom, 54.88 − 21.95 = 32.93 s here.
        /// </summary>
        private double startTimePulse = 54.88;
        /// <summary>
        /// Length of one turbulence pulse in seconds; every turbulence pulse has the same length
        /// and flow.
        /// </summary>
        private double pulseDuration = 10.97;
        /// <summary>
        /// Pause between two turbulence pulses; it only matters with two or more pulses.
        /// </summary>
        private double pulseDelay = 5.49;
        private double pulseFlow = 4.8;
        /// <summary>
        /// Count of turbulence pulses held as a double; the plus and minus buttons keep it between
        /// 1 and 20 and mirror it into labelNumberOfPulses, which the graph code reads.
        /// </summary>
        private double numberOfPulses = 2;
        /// <summary>
        /// End of the first turbulence pulse only: 54.88 + 10.97 = 65.85 s; later pulses are
        /// derived from start, duration and delay.
        /// </summary>
        private double endTimePulse = 65.85;
        /// <summary>
        /// Grams of one turbulence pulse, recomputed as pulseDuration × pulseFlow, e.g. 10.97 × 4.8
        /// ≈ 52.7 g.
        /// </summary>
        private double volumeOnePulse = 52;
        /// <summary>
        /// Turbulence temperature in °C, 1 to 99.
        /// </summary>
        private int temperaturePulse = 90;

        /// <summary>
        /// Start of the first development pulse: end of the first turbulence pulse, plus (pulse +
        /// delay) for each further pulse, plus the pause; 65.85 + 16.46 + 27.45 = 109.76 s here.
        /// </summary>
        private double startTimeDevelopmentPulse = 109.76;
        /// <summary>
        /// Length of one development pulse; DrawMultiblePulsesLines shortens or lengthens it so the
        /// recipe meets its volume target, never below minimumPulseDuration.
        /// </summary>
        private double developmentPulseDuration = 10.97;
        private double developmentPulseDelay = 5.49;
        private double developmentPulseFlow = 4.8;
        /// <summary>
        /// Count of development pulses, 1 to 20 through its buttons, mirrored into
        /// labelNumberOfDevelopmentPulses.
        /// </summary>
        private double numberOfDevelopmentPulses = 2;
        /// <summary>
        /// End of the first development pulse, startTimeDevelopmentPulse +
        /// developmentPulseDuration.
        /// </summary>
        private double endTimeDevelopmentPulse = 120.73;
        private double volumeOneDevelopmentPulse = 52;
        /// <summary>
        /// Development temperature in °C, 1 to 99.
        /// </summary>
        private int temperatureDevelopment = 90;


        /// <summary>
        /// Second at which the last development pulse ends, computed by DrawMultiblePulsesLines;
        /// ScaleGraphInDisplay sizes the time axis from it.
        /// </summary>
        private double totalExtractionTime;
        /// <summary>
        /// Grams the drawn recipe delivers: bloom plus all turbulence pulses plus all development
        /// pulses.
        /// </summary>
        private double totalExtractionVolume;
        /// <summary>
        /// Grams the recipe should deliver; changed in 10 g steps and kept between 200 and 2000 g
        /// by the volume buttons.
        /// </summary>
        private double totalExtractionVolumeTarget = 320;
        double totalExtractionVolumeTargetMax = 2000;
        double totalExtractionVolumeTargetMin = 200;

        /// <summary>
        /// Shortest pulse and shortest pause in seconds, enforced while dragging and when
        /// development pulses are shortened.
        /// </summary>
        private double minimumPulseDuration = 3;
        private double minimumPauseDuration = 3;
        /// <summary>
        /// Latest second a recipe may end; dragging and the plus volume button keep the total
        /// within it.
        /// </summary>
        private double maximumRecipeeTime = 1200;
        /// <summary>
        /// Lowest development flow in g/s that the minus volume button may produce.
        /// </summary>
        private double minimumFlow = 1.0;

        /// <summary>
        /// Grams that may still be added to bloom or turbulence: what the development pulses can
        /// give up before they reach minimumPulseDuration, plus the gap to the volume target, never
        /// below 0. An edit adding more than this is refused.
        /// </summary>
        private double potentialReductionVolume;
        /// <summary>
        /// Grams a pending edit adds to the recipe; the next DrawMultiblePulsesLines takes them
        /// from the development pulses and resets it to 0. Example: +52.7 g at 4.8 g/s over 2
        /// pulses makes each pulse 5.49 s shorter.
        /// </summary>
        private double volumeIncrease;

        /// <summary>
        /// Seconds shown across the full graph width; x = seconds × 1640 / maxDisplayTime, so at
        /// 200 s one second is 8.2 px. ScaleGraphInDisplay adapts it, never below 200.
        /// </summary>
        double maxDisplayTime = 200;
        /// <summary>
        /// Graph width in pixels that maxDisplayTime is spread over.
        /// </summary>
        double maximumAmountPixelsInX = 1640;
        /// <summary>
        /// Flow at the top of the graph; only the snapping in the drag handler uses it, with the
        /// 500 px span between y 100 and y 600.
        /// </summary>
        double maxDisplayFlow = 8;
        /// <summary>
        /// Flow axis: y = maximumAmountPixelsInY - flow * 62.5. So 0 g/s sits at y 600 and
        /// maxDisplayFlow, 8 g/s, at y 100 (500 px for 8 g/s).
        /// </summary>
        double maximumAmountPixelsInY = 600;

        // machine spout yield (gram product per liter of delivered water)
        public double recipeProductPerLiter;

        // ratio used for determining the amount of bloom water
        public double bloomWaterRatio;

        // pause after the bloom phase (seconds)
        public double bloomDelay;

        // water volume ratio to deliver in pulsations (of the water remaining after bloom)
        public double turbulenceWaterRatio;

        /// <summary>
        /// Pause in seconds between the last turbulence pulse and the first development pulse; only
        /// DefineStandardRecipe reads it.
        /// </summary>
        public double developmentDelay;


        public string toneBButto1Filename;
        public string toneBButto2Filename;
        public string toneBButto3Filename;
        public string toneBButto4Filename;

        public string toneCButto1Filename;
        public string toneCButto2Filename;
        public string toneCButto3Filename;
        public string toneCButto4Filename;

       
        public string toneA = "ralririo bar left";
        public string toneASetName = "coffee spring season";
        public string toneAButto1Filename = "coffee mild 300ml chemex";
        public string toneAButto2Filename = "coffee mild 500ml chemex";
        public string toneAButto3Filename = "coffee bold 300ml chemex";
        public string toneAButto4Filename = "coffee bold 500ml chemex";

        public string toneB = "ralririo bar right";
        public string toneC = "ralririo upper level";
        /// <summary>
        /// Created at start-up by CheckForFolders together with the recipe and set folders.
        /// </summary>
        public string tempFolder = @"C:\Users\Public\Documents\RALRIRIO\temp";

        /// <summary>
        /// One-shot save timer: each service edit arms it for 10 s, and its handler stops it and
        /// writes pending values to the brewer.
        /// </summary>
        private DispatcherTimer serviceParameterSavingTimer = new DispatcherTimer();
        /// <summary>
        /// Starts brewer scans; its first tick comes at once and sets the 2 s interval for all
        /// later ticks.
        /// </summary>
        private DispatcherTimer searchForNewToneDevicesTimer = new DispatcherTimer();
        private TimeSpan timeSpanServiceParameterSavingTimer = new TimeSpan(0, 0, 10);
        private TimeSpan timeSpanSearchForNewToneDevicesTimer = new TimeSpan(0, 0, 2);

        /// <summary>
        /// Collects brewers off the UI thread; its completion handler copies the result into
        /// tone03List and the list boxes on the UI thread.
        /// </summary>
        private BackgroundWorker backgroundWorkerToneConnection = new BackgroundWorker();





        /// <summary>
        /// The brewer list used by the UI thread for sending, reading and saving; rebuilt after
        /// every completed scan.
        /// </summary>
        private List<Touch03> tone03List = new List<Touch03>();
        /// <summary>
        /// Filled by the worker thread under mLock and copied into tone03List by the completion
        /// handler, so the UI list is never changed while the worker runs.
        /// </summary>
        private List<Touch03> tone03ListTemp = new List<Touch03>();
        /// <summary>
        /// Finds brewers on the network; its ToneDevices collection is read by each scan.
        /// </summary>
        private DeviceManager toneDeviceManager;

        // DHCP Server
        DHCPServer dhcpServer;
        /// <summary>
        /// Every second re-checks the network interface, so the DHCP server starts once the server
        /// address appears and stops when it is gone.
        /// </summary>
        private DispatcherTimer dhcpServerTimer = new DispatcherTimer();

        // lines drawn for the repeated pulses in the graph
        private Line pulseLines1;
        /// <summary>
        /// These three fields only hold the lines of the last drawn repeat; every repeat creates
        /// new Line objects, found again by their "pulseLine" Uid.
        /// </summary>
        private Line pulseLines2;
        private Line pulseLines3;



        /// <summary>
        /// Start-up order matters: the XAML controls must exist before anything touches them, the
        /// folders must exist before the list boxes are filled, and the graph is drawn once so its
        /// totals and potentialReductionVolume are set before the first edit.
        /// </summary>
        public MainWindow()
        {
            // Creates the named XAML controls that every later step uses.
            InitializeComponent();

            // start a tonedevicemanager and search for tone locals

                toneDeviceManager = new DeviceManager();
                // Starts the device search that each background scan then reads from.
                toneDeviceManager.Start();
                // Configures the DHCP server before the first start attempt.
                DhcpServerInit();
                // A failed first start is not final; the timer below tries again every second.
                DhcpServerStart();
                dhcpServerTimer.Tick += DhcpServerTimerCallback;
                dhcpServerTimer.Interval = TimeSpan.FromSeconds(1);
                // Setting IsEnabled and calling Start both start the timer; the first check comes
                // after one second.
                dhcpServerTimer.IsEnabled = true;
                dhcpServerTimer.Start();

            // if not directory exist then create
                CheckForFolders();

            // sorting and display standard recipes in listbox
            SortingAndDisplayStandardRecipe();
            // sorting and display sets in listbox
            SortingAndDisplaySets();


            // hide labels for pulses in graph
            labelFlow.Visibility = Visibility.Hidden;
            // The pulse labels only show while the mouse is over a graph marker.
            labelStartTime.Visibility = Visibility.Hidden;
            labelDuration.Visibility = Visibility.Hidden;
            labelVolume.Visibility = Visibility.Hidden;
            labelPhaseVolume.Visibility = Visibility.Hidden;

            // Draws the graph from the field values and computes totalExtractionTime,
            // totalExtractionVolume and potentialReductionVolume, which the first edits rely on.
            DrawMultiblePulsesLines();




            // DoWork runs on a thread-pool thread; RunWorkerCompleted comes back on the UI thread
            // because the worker is started from a UI timer.
            backgroundWorkerToneConnection.DoWork += backgroundWorkerToneConnection_DoWork;
            backgroundWorkerToneConnection.RunWorkerCompleted += backgroundWorkerToneConnection_RunWorkerCompleted;

            // The save timer is set up but left stopped; only an edit starts it.
            serviceParameterSavingTimer.Tick += ServiceParameterSavingTimer;
            serviceParameterSavingTimer.Interval = timeSpanServiceParameterSavingTimer;
            serviceParameterSavingTimer.IsEnabled = true;
            // Setting IsEnabled above starts the timer, so Stop is needed to leave it idle.
            serviceParameterSavingTimer.Stop();

            searchForNewToneDevicesTimer.Tick += SearchForNewToneDevicesTimer;

            // Zero interval makes the first scan run at once; the tick handler then sets the 2 s
            // interval.
            searchForNewToneDevicesTimer.Interval = TimeSpan.FromSeconds(0);
            searchForNewToneDevicesTimer.IsEnabled = true;
            searchForNewToneDevicesTimer.Start();
          
        
        }

        // standard recipe send to device
        #region buttons tone
        // send standard or expert recipe to button 1
        private void Button1Tone_Click(object sender, RoutedEventArgs e)
        {
            // SendRecipe finds the brewer by the selected name, so nothing is sent without a
            // selection.
            if (listBoxToneFound.SelectedItem != null)
            {
                // SelectRecipe clears it too; here it makes sure no earlier read counts as a new
                // pick.
                newRecipeLoadedFromFile = false;
              
                // Opens the recipe dialog and reads the chosen file into the shared recipe fields
                // and recipeDataArray.
                SelectRecipe();

               
                    // Only true after a file was read, so a cancelled dialog sends nothing.
                    if (newRecipeLoadedFromFile)
                    {
                        // Button slot 0 to 3; SendRecipe stores it as the recipe number on the
                        // brewer.
                        recipeNumber = 0;
                        // The button keeps its recipe when the brewer did not take the new one.
                        if (!SendRecipe())
                        {
                            return;
                        }

                        // WPF treats a single "_" in button text as an access-key marker and hides
                        // it, so each "_" is doubled to be shown as typed; e.g. "coffee_mild"
                        // becomes "coffee__mild".
                        button1Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                        // After a single-button send the buttons no longer match one set.
                        buttonSetSelected.Content = ("_______________");
                        recipeSetActive = false;
                        // Only slot 1 keeps the file name of what it was given.
                        fileNameToneButton1 = selectedRecipeFileName;
                    }
                
            }
        }

        // send standard or expert recipe to button 2
        private void Button2Tone_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as slot 1 for slot 2; SelectRecipe clears newRecipeLoadedFromFile before
            // its dialog.
            if (listBoxToneFound.SelectedItem != null)
            {
                
                // Reads the chosen file into the shared fields before the check below.
                SelectRecipe();
                

                    if (newRecipeLoadedFromFile)
                    {
                        // Slot index 1 on the brewer.
                        recipeNumber = 1;
                        // On a failed send the button keeps its old text.
                        if (!SendRecipe())
                        {
                            return;
                        }
                        // Doubled underscores for WPF access-key text.
                        button2Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                        // The buttons no longer form a known set.
                        buttonSetSelected.Content = ("_______________");
                        recipeSetActive = false;
                    }
                
            }
        }

        // send standard or expert recipe to button 3
        private void Button3Tone_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxToneFound.SelectedItem != null)
            {
               
                // Same flow as slot 1 for slot 3.
                SelectRecipe();
                

                    if (newRecipeLoadedFromFile)
                    {
                        // Slot index 2 on the brewer.
                        recipeNumber = 2;
                        if (!SendRecipe())
                        {
                            return;
                        }
                        // Doubled underscores for WPF access-key text.
                        button3Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                        buttonSetSelected.Content = ("_______________");
                        recipeSetActive = false;
                    }
                
            }
        }

        // send standard or expert recipe to button 4
        private void Button4Tone_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxToneFound.SelectedItem != null)
            {
               
                // Same flow as slot 1 for slot 4.
                SelectRecipe();
               

                    if (newRecipeLoadedFromFile)
                    {
                        // Slot index 3 on the brewer.
                        recipeNumber = 3;
                        if (!SendRecipe())
                        {
                            return;
                        }
                        // Doubled underscores for WPF access-key text.
                        button4Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                        buttonSetSelected.Content = ("_______________");
                        recipeSetActive = false;
                    }
                
            }
        }

        // send recipe to selected tone; true once the tone has taken the recipe
        bool SendRecipe()
        {
            // Stays false unless SetRecipe returned without an exception for a brewer with the
            // selected name; a failure writing the set state afterwards still returns true.
            bool recipeSent = false;
          
            // Any exception while building the recipe, such as a row whose text is not a whole
            // number, lands in the outer catch and returns false.
            try
            {
                // The brewer recipe is sized by recipeLength, which must match the number of rows
                // filled in recipeDataArray.
                ToneInterface.Touch03Recipe recipe = new ToneInterface.Touch03Recipe(recipeLength);

                recipe.Number = recipeNumber;
                    recipe.Name = recipeName;
                    // Twelve-digit local time stamp, two digits each for year, month, day, hour,
                    // minute and second.
                    recipe.TimeStamp = DateTime.Now.ToString("yyMMddHHmmss");
                    recipe.VesselType = recipeVessel;
                    recipe.BeverageType = beverageType;
                    // Target volume in grams as an integer; Convert.ToInt32 rounds a fraction to
                    // the nearest whole number.
                    recipe.Volume = System.Convert.ToInt32(totalExtractionVolumeTarget);


                    // Rows are copied in file order; the brewer gets the same raw integers the
                    // file holds.
                    DataPoint[] dataPoints = new DataPoint[recipeLength];
                    for (int index = 0; index < recipeLength; index++)
                    {
                        // Raw units from the file: tenths of a second, tenths of a g/s and kelvin.
                        // Example row "67;80;364;bloom" gives time 67 (6.7 s), flow 80 (8 g/s),
                        // temperature 364 (91 °C).
                        dataPoints[index].time = System.Convert.ToInt32(recipeDataArray[index, 0]);
                        dataPoints[index].flow = System.Convert.ToInt32(recipeDataArray[index, 1]);
                        dataPoints[index].temperature = System.Convert.ToInt32(recipeDataArray[index, 2]);
                        // Phase text is "bloom", "turbulence" or "extraction", as written by
                        // SaveRecipeToFile.
                        dataPoints[index].phase = recipeDataArray[index, 3];
                    }
                    recipe.DataPoints = dataPoints;

                    // Every brewer in the list with the selected name gets the recipe, not only
                    // the first.
                    foreach (var tone in tone03List)
                    {
                        // The label shows doubled underscores, so they are turned back into single
                        // ones before comparing with the real name.
                        if (tone.Name == System.Convert.ToString(labelSelectedTone.Content).Replace("__", "_"))
                        {
                            try
                            {
                                // send recipe to tone
                                tone.SetRecipe(recipe);
                                // Marked before the state write, so the send counts as done even
                                // if that write fails.
                                recipeSent = true;

                                // save setname in tone state
                                var state = tone.Set;
                                // The state gets the same time stamp format as the recipe.
                                state.timeStamp = DateTime.Now.ToString("yyMMddHHmmss");

                                // SelectSet sets recipeSetActive before its sends, so the brewer
                                // state names the set; single-button sends store "undefined".
                                if (recipeSetActive)
                                {
                                    state.name = selectedSetName;
                                    buttonSetSelected.Content = (selectedSetName);
                                }
                                else
                                {
                                    state.name = "undefined";
                                    buttonSetSelected.Content = ("_______________");
                                }

                                // The edited copy of the state is written back to the brewer
                                // through the Set property.
                                tone.Set = state;

                            }
                            catch (Exception ex)
                            {
                                // not able to store in memory of tone
                            }




                        }
                    }
              
            }
            catch
            {
                // invalid recipe for tone
            }
            // Callers use the result to decide whether to change the button text.
            return recipeSent;
        }
    #endregion buttons tone


        //select a recipe file
        void SelectRecipe()
        {
            // Cleared before the dialog so only a file read after this pick can count as new.
            newRecipeLoadedFromFile = false;
            // A dialog closed without a choice leaves no file to read.
            selectedRecipeFileName = "";

            // The dialog lists files from both folders unless only expert recipes are wanted.
            string filepathStandardRecipe = standardRecipeFolder;
            if (loadExpertRecipeOnly == true)
            {
                // An empty standard folder path makes the dialog offer expert recipes only.
                filepathStandardRecipe = "";
            }


            // The dialog gets both folders and reports which file was picked.
            RecipeSelection recipeSelection = new RecipeSelection(filepathStandardRecipe, expertRecipeFolder);

            // Owner and Topmost keep the dialog above this window.
            recipeSelection.Owner = this;
            recipeSelection.Topmost = true;

            // ShowDialog returns true only when the dialog closes with an accepted result.
            if (recipeSelection.ShowDialog() == true)
            {
                //mark that user selected a file
                selectedRecipeFileName = recipeSelection.SelectedFileName;
                fileSelected = recipeSelection.FileSelected;
            }

            // After Back or a cancelled dialog selectedRecipeFileName is empty, so the read leaves
            // the placeholder lines and loads nothing.
            readRecipeFromFile();
        }

    #region buttons set
        //button set get recipe 1
        private void ButtonSetSelected_Click(object sender, RoutedEventArgs e)
        {
            // Sends all four recipes of a chosen set to the selected brewer.
            SelectSet();
        }
#endregion set buttons

        // select recipe set
        void SelectSet()
        {
            // A set needs a selected brewer to be sent to.
            if (listBoxToneFound.SelectedItem != null)
            {
                //exist standard recipe files
                SetSelection setSelection = new SetSelection(setsFolder);

                // Owner and Topmost keep the dialog above this window.
                setSelection.Owner = this;
                setSelection.Topmost = true;

                // Cleared so only this dialog can select a set.
                setSelected = false;
                if (setSelection.ShowDialog() == true)
                {
                    //mark that user selected a file
                    selectedSetFileName = setSelection.SelectedFileName;
                    setSelected = setSelection.FileSelected;
                }

                // Back chooses no set, and nothing is sent.
                if (!setSelected)
                {
                    return;
                }
                // From here SendRecipe writes the set name into the brewer state.
                recipeSetActive = true;

                // Any exception while reading the set file, such as a missing file or too few
                // lines, is swallowed and the slot names keep their earlier values.
                try
                {
                    // The set file holds "Set", then "setName=…", then one
                    // "recipeButtonNFileName=…" line for each of the four slots, as
                    // ButtonNewSet_Click writes it.
                    StreamReader sr = new StreamReader(new FileStream(setsFolder + "\\" + selectedSetFileName, FileMode.Open));

                    // The first line is the "Set" header and is skipped.
                    string strHeader = sr.ReadLine();

                    string strSelectedSetName = sr.ReadLine();
                    // Keeps the text after the first "="; e.g. "setName=spring" gives "spring".
                    // Without "=" IndexOf gives -1 and the whole line is kept.
                    selectedSetName = strSelectedSetName.Substring(strSelectedSetName.IndexOf("=") + 1);

                    string strfileNameSetButton1 = sr.ReadLine();
                    // Same "key=value" split for the slot 1 file name, e.g.
                    // "recipeButton1FileName=coffee mild 300g flat" gives "coffee mild 300g flat".
                    fileNameSetButton1 = strfileNameSetButton1.Substring(strfileNameSetButton1.IndexOf("=") + 1);

                    string strfileNameSetButton2 = sr.ReadLine();
                    fileNameSetButton2 = strfileNameSetButton2.Substring(strfileNameSetButton2.IndexOf("=") + 1);

                    string strfileNameSetButton3 = sr.ReadLine();
                    fileNameSetButton3 = strfileNameSetButton3.Substring(strfileNameSetButton3.IndexOf("=") + 1);

                    string strfileNameSetButton4 = sr.ReadLine();
                    fileNameSetButton4 = strfileNameSetButton4.Substring(strfileNameSetButton4.IndexOf("=") + 1);

                    // Closing the reader releases the file for later writes.
                    sr.Close();


                }
                catch
                {

                }


                // From here on, each slot is read from file and sent in turn. Every
                // readRecipeFromFile overwrites the shared recipe fields, so each read must be
                // followed directly by its own SendRecipe. A slot whose file is missing, or that
                // the brewer does not take, keeps its button as it was.
                buttonSetSelected.Content = (selectedSetName);

                //recipe1

                selectedRecipeFileName = fileNameSetButton1;
                // Reads slot 1's file into the shared fields that SendRecipe reads next.
                readRecipeFromFile();

                // Slot indexes run 0 to 3 for set positions 1 to 4.
                recipeNumber = 0;
                // The send runs only after a read, and the button changes only after the brewer
                // took it.
                if (newRecipeLoadedFromFile && SendRecipe())
                {
                    // Doubled underscores for WPF access-key text.
                    button1Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                }


                //recipe2

                selectedRecipeFileName = fileNameSetButton2;
                // Slot 2 is read directly before its own send.
                readRecipeFromFile();

                recipeNumber = 1;
                // Send slot 2 only after its read.
                if (newRecipeLoadedFromFile && SendRecipe())
                {
                    button2Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                }


                //recipe3

                selectedRecipeFileName = fileNameSetButton3;
                // Slot 3 is read directly before its own send.
                readRecipeFromFile();

                recipeNumber = 2;
                if (newRecipeLoadedFromFile && SendRecipe())
                {
                    button3Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                }


                //recipe4

                selectedRecipeFileName = fileNameSetButton4;
                // Slot 4 is read directly before its own send.
                readRecipeFromFile();

                recipeNumber = 3;
                if (newRecipeLoadedFromFile && SendRecipe())
                {
                    button4Tone.Content = ((firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine)).Replace("_", "__");
                }

                // Cleared so no later read picks up the last set file by mistake.
                selectedRecipeFileName = "";
                // Later single-button sends store "undefined" again.
                recipeSetActive = false;
            }
        }

        #region connected tone
        /// <summary>
        /// Mirrors the service list's selection into the main list, whose handler then does the
        /// reading.
        /// </summary>
        private void OnSelectedToneService(object sender, RoutedEventArgs e)
        {
            // Setting the main list fires OnSelectedTone, which shows the brewer's data.
            listBoxToneFound.SelectedItem = listBoxToneFoundService.SelectedItem;
        }

        /// <summary>
        /// Shows the data of the newly selected brewer and keeps both lists on the same item.
        /// </summary>
        private void OnSelectedTone(object sender, RoutedEventArgs e)
        {
            // Setting the same item again raises no further change, so the two handlers do not
            // call each other in a loop.
            listBoxToneFoundService.SelectedItem = listBoxToneFound.SelectedItem;
            
            // Cleared so ShowSetAndRecipeInWindow decides afresh whether to read.
            listBoxItemSelected = false;

            // While the lists are rebuilt, clearing and refilling them fires selection events that
            // must not read a brewer.
            if (!listBoxUpdateInProgress)
            {
                // Pending edits belong to the brewer still named in labelSelectedTone, which
                // ShowSetAndRecipeInWindow is about to overwrite, so they are written first.
                if (newServiceDataForSaving == true)
                {
                    ServiceParameterSavingTimer(null, null);
                }

                // Reads the brewer's recipes and service values into the window.
                ShowSetAndRecipeInWindow();
            }
        }

        /// <summary>
        /// Reads the four recipe slots and the service values of the selected brewer; any failed
        /// read clears the window and marks the brewer lost so the next list refresh tries again.
        /// </summary>
        void ShowSetAndRecipeInWindow()
        {
            // In effect the brewer is read again when selectedToneLost is true or the selected
            // name differs from the last one shown; otherwise nothing is read.
            if (((!listBoxItemSelected) && selectedToneLost) || (nameOfSelectedToneInListbox != Convert.ToString(listBoxToneFound.SelectedItem)) || selectedToneLost == true)
            {
                // Both lists need a selection; otherwise the window is cleared.
                if (listBoxToneFound.SelectedValue != null && listBoxToneFoundService.SelectedValue != null)
                {
                    try
                    {
                        // Marks that a read has started for this selection.
                        listBoxItemSelected = true;
                        // Remembered so the list refresh can select this brewer again.
                        nameOfSelectedToneInListbox = Convert.ToString(listBoxToneFound.SelectedItem);
                        // Doubled underscores for WPF access-key text.
                        labelSelectedTone.Content = listBoxToneFound.SelectedValue.ToString().Replace("_", "__");

                        // Every brewer in the list with the selected name is read in turn.
                        foreach (var tone in tone03List)
                        {

                            // Undoes the doubled underscores before comparing names.
                            if (tone.Name == System.Convert.ToString(labelSelectedTone.Content).Replace("__", "_"))
                            {
                                // Set first and cleared by the first failing read.
                                readDataSuccessful = true;
                                // The brewer has four recipe slots, 0 to 3.
                                for (int index = 0; index < 4; index++)
                                {
                                    try
                                    {
                                        // Reads one stored recipe from the brewer; an exception
                                        // here ends the loop.
                                        var recipeRead = tone.GetRecipe(index);
                                        var dataPoints = recipeRead.DataPoints;
                                        // Coffee shows its vessel; any other beverage shows the
                                        // first data point's temperature, kelvin − 273, e.g. 363 →
                                        // 90 °C.
                                        if (recipeRead.BeverageType == "coffee")
                                        {
                                            // Name, volume in grams, vessel and beverage, with
                                            // doubled underscores.
                                            if (index == 0) { button1Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + recipeRead.VesselType + "\n" + recipeRead.BeverageType).Replace("_", "__"); }
                                            if (index == 1) { button2Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + recipeRead.VesselType + "\n" + recipeRead.BeverageType).Replace("_", "__"); }
                                            if (index == 2) { button3Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + recipeRead.VesselType + "\n" + recipeRead.BeverageType).Replace("_", "__"); }
                                            if (index == 3) { button4Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + recipeRead.VesselType + "\n" + recipeRead.BeverageType).Replace("_", "__"); }

                                        }
                                        else
                                        {
                                            // Data point 0 is the bloom row, so its temperature is
                                            // the recipe's water temperature.
                                            if (index == 0) { button1Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + (dataPoints[0].temperature - 273).ToString() + " °C" + "\n" + recipeRead.BeverageType).Replace("_", "__"); }
                                            if (index == 1) { button2Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + (dataPoints[0].temperature - 273).ToString() + " °C" + "\n" + recipeRead.BeverageType).Replace("_", "__"); }
                                            if (index == 2) { button3Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + (dataPoints[0].temperature - 273).ToString() + " °C" + "\n" + recipeRead.BeverageType).Replace("_", "__"); }
                                            if (index == 3) { button4Tone.Content = (recipeRead.Name + "\n" + recipeRead.Volume.ToString() + " g" + "\n" + (dataPoints[0].temperature - 273).ToString() + " °C" + "\n" + recipeRead.BeverageType).Replace("_", "__"); }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Later slots are not read; the whole window is cleared
                                        // below.
                                        readDataSuccessful = false;
                                        break;
                                    }
                                }

                                // Any exception while reading the service values marks the read as
                                // failed.
                                try
                                {
                                    // Service values are only shown when all four slots were read.
                                    if (readDataSuccessful == true)
                                    {
                                        // The state's name field holds a set name or "undefined",
                                        // as SendRecipe writes it.
                                        var toneState = tone.Set;
                                        // for setservice
                                        buttonSetSelected.Content = toneState.name;
                                        // Brewer identity values, shown only.
                                        labelSerialNumber.Content = tone.SerialNumber;
                                        labelSoftwareVersion.Content = tone.SoftwareVersion;
                                        labelBootloaderVersion.Content = tone.BootloaderVersion;

                                        // Counters and calibration values, shown only.
                                        labelVolumeCounter.Content = tone.VolumeCounter;
                                        labelDrinkCounter.Content = tone.DrinkCounter;
                                        labelEfastCalibration.Content = tone.EFastCalibrationValue;
                                        labelIpAddress.Content = tone.IpAddress;

                                        // Flow control settings, shown only.
                                        FlowControlSetting toneFlowControl = tone.FlowControlSetting;
                                        labelFlowControlKp.Content = toneFlowControl.Kp;
                                        labelFlowControlKi.Content = toneFlowControl.Ki;
                                        labelFlowControlKd.Content = toneFlowControl.Kd;

                                        // Temperature control settings, shown only.
                                        TemperatureControlSetting toneTemperatureControl = tone.TemperatureControlSetting;
                                        labelTemperatureControlKp.Content = toneTemperatureControl.kp;
                                        labelTemperatureControlKi.Content = toneTemperatureControl.ki;
                                        labelTemperatureControlKd.Content = toneTemperatureControl.kd;
                                        labelTemperatureControlKu.Content = toneTemperatureControl.ku;

                                        // for flow calibration
                                        flowCorrectionReadValue = tone.FlowCorrection;
                                        // Set equals read, so the save timer sees no change until
                                        // the user edits.
                                        flowCorrectionSetValue = flowCorrectionReadValue;
                                        // Three decimals, matching the 0.001 steps of the buttons.
                                        labelFlowCorrection.Content = flowCorrectionSetValue.ToString("0.000");

                                        // for temperature correction
                                        temperatureCorrectionReadValue = tone.TemperatureCorrection;
                                        // Set equals read for the temperature correction as well.
                                        temperatureCorrectionSetValue = temperatureCorrectionReadValue;
                                        // Shown as a whole number.
                                        labelTemperatureCorrection.Content = temperatureCorrectionSetValue;

                                        // for serviceScreen
                                        Location toneLocation = tone.Location;
                                        // Place and site start equal to what the brewer reported.
                                        locationReadValuePlace = toneLocation.place;
                                        locationSetValuePlace = locationReadValuePlace;
                                        labelLocationInformationPlace.Content = locationSetValuePlace;

                                        locationReadValueSite = toneLocation.site;
                                        locationSetValueSite = locationReadValueSite;
                                        labelLocationInformationSite.Content = locationSetValueSite;

                                        // Read and set names start equal, so only a rename is
                                        // written back.
                                        nameToneReadValue = tone.Name;
                                        nameToneSetValue = tone.Name;
                                        // Doubled underscores for WPF access-key text.
                                        labelNameInformationTone.Content = tone.Name.Replace("_", "__");

                                        // Descaling values, shown only.
                                        Descaling toneDescale = tone.Descaling;
                                        labelNuberOfDecacifyCycles.Content = toneDescale.count;
                                        labelVolumeSinceDecalcify.Content = toneDescale.currentVolume;
                                        labelVolumeBetweenDecalcify.Content = toneDescale.maxVolume;
                                        // Stops further reads on each list refresh until the
                                        // selection changes or a read fails.
                                        selectedToneLost = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    readDataSuccessful = false;
                                }

                                // A failed read leaves no partial data on screen.
                                if (readDataSuccessful == false)
                                {
                                    ClearValuesInGUI();
                                    // The next list refresh reads the brewer again.
                                    selectedToneLost = true;
                                }


                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Any failure in the reading block clears the window.
                        ClearValuesInGUI();
                        // Marked lost so the next refresh retries.
                        selectedToneLost = true;
                    }
                }
                else
                {
                    // Without a selection in both lists there is nothing to show.
                    ClearValuesInGUI();
                    selectedToneLost = true;
                }
            }
            else
            {
                // No read happened for this selection.
                listBoxItemSelected = false;
            }
        }

        /// <summary>
        /// Puts every brewer field back to empty and sets each service read and set pair equal, so
        /// no save can fire for a brewer that is no longer shown.
        /// </summary>
        void ClearValuesInGUI()
        {
            // Empty marks on the four brewer buttons.
            button1Tone.Content = "_\n_\n_\n_";
            button2Tone.Content = "_\n_\n_\n_";
            button3Tone.Content = "_\n_\n_\n_";
            button4Tone.Content = "_\n_\n_\n_";
            // Empty mark for the set name.
            buttonSetSelected.Content = "______________";
            // An empty label means no brewer matches, so sends and saves find nothing.
            labelSelectedTone.Content = "";
            labelSerialNumber.Content = "";
            labelSoftwareVersion.Content = "";
            labelBootloaderVersion.Content = "";

            labelVolumeCounter.Content = "";
            labelDrinkCounter.Content = "";
            labelEfastCalibration.Content = "";
            labelIpAddress.Content = "";

            labelFlowControlKp.Content = "";
            labelFlowControlKi.Content = "";
            labelFlowControlKd.Content = "";

            labelTemperatureControlKp.Content = "";
            labelTemperatureControlKi.Content = "";
            labelTemperatureControlKd.Content = "";
            labelTemperatureControlKu.Content = "";

            // Read and set both zero leave no pending difference.
            flowCorrectionReadValue = 0;
            flowCorrectionSetValue = 0;
            labelFlowCorrection.Content = "";

            // Same for the temperature correction.
            temperatureCorrectionReadValue = 0;
            temperatureCorrectionSetValue = 0;
            labelTemperatureCorrection.Content = "";

            // Same for place and site.
            locationReadValuePlace = "";
            locationSetValuePlace = "";
            labelLocationInformationPlace.Content = "";

            locationReadValueSite = "";
            locationSetValueSite = "";
            labelLocationInformationSite.Content = "";

            // Same for the brewer name.
            nameToneReadValue = "";
            nameToneSetValue = "";
            labelNameInformationTone.Content = "";

            labelNuberOfDecacifyCycles.Content = "";
            labelVolumeSinceDecalcify.Content = "";
            labelVolumeBetweenDecalcify.Content = "";

        
        }
        #endregion connected tone




        #region buttons standard recipes
        // select coffee mild for making a standard coffee mild recipe
        private void ButtonCoffeeMild_Click(object sender, RoutedEventArgs e)
        {
            // This text must equal the table key in DefineStandardRecipe and starts the recipe's
            // file name.
            textBaseRecipe = "coffee mild";
            recipeIsCoffee = true;
            DefineStandardRecipe();
        }

        // select coffee medium for making a standard coffee medium recipe
        private void ButtonCoffeeMedium_Click(object sender, RoutedEventArgs e)
        {
            // Coffee key texts are "coffee mild", "coffee medium", "coffee bold" and "coffee
            // xbold".
            textBaseRecipe = "coffee medium";
            recipeIsCoffee = true;
            DefineStandardRecipe();
        }

        // select coffee bold for making a standard coffee bold recipe
        private void ButtonCoffeeBold_Click(object sender, RoutedEventArgs e)
        {
            // Key for the coffee bold table.
            textBaseRecipe = "coffee bold";
            recipeIsCoffee = true;
            DefineStandardRecipe();
        }

        // select coffee extra-bold for making a standard coffee extra-bold recipe
        private void ButtonCoffeeXBold_Click(object sender, RoutedEventArgs e)
        {
            // Key for the coffee xbold table.
            textBaseRecipe = "coffee xbold";
            recipeIsCoffee = true;
            DefineStandardRecipe();
        }

        // select tea mild for making a standard black tea recipe
        private void ButtonBlackTea_Click(object sender, RoutedEventArgs e)
        {
            // With recipeIsCoffee false the dialog's vessel value is read as a water temperature.
            textBaseRecipe = "tea mild";
            recipeIsCoffee = false;
            DefineStandardRecipe();
        }

        // select tea medium for making a standard green tea recipe
        private void ButtonGreenTea_Click(object sender, RoutedEventArgs e)
        {
            // Key for the tea medium table.
            textBaseRecipe = "tea medium";
            recipeIsCoffee = false;
            DefineStandardRecipe();
        }

        // select tea bold for making a standard red tea recipe
        private void ButtonRedTea_Click(object sender, RoutedEventArgs e)
        {
            // Key for the tea bold table.
            textBaseRecipe = "tea bold";
            recipeIsCoffee = false;
            DefineStandardRecipe();
        }

        /// <summary>
        /// Asks for water volume and vessel or temperature, picks the matching parameter table,
        /// computes phase times from the volume, saves the recipe in the standard folder if no file
        /// of that name exists, then refreshes the list.
        /// </summary>
        void DefineStandardRecipe()
        {
            // set vessel type and total water in standard recipe
            StandardRecipeDefinition standardrecipeDefinition = new StandardRecipeDefinition(textBaseRecipe, recipeIsCoffee);

            // Owner and Topmost keep the dialog above this window.
            standardrecipeDefinition.Owner = this;
            standardrecipeDefinition.Topmost = true;

            // When the dialog is cancelled, waterVolume and vesselType keep the values of the
            // previous dialog.
            if (standardrecipeDefinition.ShowDialog() == true)
            {
                // Grams of water the recipe must deliver in total.
                waterVolume = standardrecipeDefinition.WaterVolume;
                vesselType = standardrecipeDefinition.VesselType;
            }

            // Beverage type follows the button that was pressed.
            beverageType = "tea";
            if(recipeIsCoffee == true)
            {
                beverageType = "coffee";
            }

            // Nothing is built until a dialog has given a positive volume and a non-empty vessel
            // or temperature.
            if (waterVolume > 0 && vesselType != "")
            {
                // set standard calculation variables based on base recipe

                #region proven recipes
                // in this section place recipes that have been proven to result in 
                // the indicated TDS for different vessels

                // 
                if (textBaseRecipe == "coffee mild")
                {
                    // Any vessel text other than "flat" uses the tall-vessel values below.
                    if (vesselType == "flat")
                        //standard recipe to be used for coffee mild using a flat vessel
                    {
                        // These values feed the formulas after the tables: grams of product per
                        // litre and bloomWaterRatio give the bloom water, turbulenceWaterRatio
                        // splits the rest between turbulence and development, and each flow turns
                        // grams into seconds.
                        recipeProductPerLiter = 60;

                        // Bloom water is 3 × 60 / 1000 = 0.18 of the total water, e.g. 54 g of 300
                        // g.
                        bloomWaterRatio = 3;

                        bloomFlow = 8;

                        temperatureBloom = 91;
                        bloomDelay = 20;

                        // Half of the water left after bloom goes into the turbulence pulses, the
                        // rest into development.
                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 91;
                        pulseDelay = 8;
                        numberOfPulses = 2;


                        developmentDelay = 10;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 89;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }
                    else
                        //standard recipe to be used for coffee mild using a tall vessel
                    {
                        // Tall vessel: less bloom water, longer pause after bloom and more pulses
                        // than the flat table.
                        recipeProductPerLiter = 60;

                        bloomWaterRatio = 2.7;

                        bloomFlow = 8;

                        temperatureBloom = 91;
                        bloomDelay = 25;

                        turbulenceWaterRatio = 0.55;

                        pulseFlow = 8;
                        temperaturePulse = 91;
                        pulseDelay = 10;
                        numberOfPulses = 3;


                        developmentDelay = 10;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 89;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }
                }

                // 
                if (textBaseRecipe == "coffee medium")
                {
                    // Medium tables raise temperatures by one degree over mild and use more
                    // pulses.
                    if (vesselType == "flat")
                    {
                        recipeProductPerLiter = 60;

                        bloomWaterRatio = 2.9;

                        bloomFlow = 8;

                        temperatureBloom = 92;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.55;

                        pulseFlow = 8;
                        temperaturePulse = 92;
                        pulseDelay = 8;
                        numberOfPulses = 4;




                        developmentDelay = 8;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 90;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }
                    else
                    {
                        recipeProductPerLiter = 60;

                        bloomWaterRatio = 2.6;

                        bloomFlow = 8;

                        temperatureBloom = 92;
                        bloomDelay = 25;

                        turbulenceWaterRatio = 0.6;

                        pulseFlow = 8;
                        temperaturePulse = 92;
                        pulseDelay = 10;
                        numberOfPulses = 5;




                        developmentDelay = 8;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 90;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }

                }

                // 
                if (textBaseRecipe == "coffee bold")
                {
                    // Bold tables raise temperatures again and send more of the remaining water
                    // into turbulence.
                    if (vesselType == "flat")
                    {
                        recipeProductPerLiter = 60;
                        bloomWaterRatio = 2.8;

                        bloomFlow = 8;
                        temperatureBloom = 93;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.6;



                        pulseFlow = 8;
                        temperaturePulse = 93;
                        pulseDelay = 8;
                        numberOfPulses = 6;


                        developmentDelay = 6;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 91;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }
                    else
                    {
                        recipeProductPerLiter = 60;

                        bloomWaterRatio = 2.5;

                        bloomFlow = 8;

                        temperatureBloom = 93;
                        bloomDelay = 25;

                        turbulenceWaterRatio = 0.65;

                        pulseFlow = 8;
                        temperaturePulse = 93;
                        pulseDelay = 10;
                        numberOfPulses = 7 ;


                        developmentDelay = 6;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 91;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }

                }

                // 
                if (textBaseRecipe == "coffee xbold")
                {
                    // Extra-bold tables use the hottest coffee temperatures and the most
                    // turbulence pulses.
                    if (vesselType == "flat")
                    {
                        recipeProductPerLiter = 60;

                        bloomWaterRatio = 2.7;

                        bloomFlow = 8;

                        temperatureBloom = 94;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.65;

                        pulseFlow = 8;
                        temperaturePulse = 94;
                        pulseDelay = 10;
                        numberOfPulses = 7;


                        developmentDelay = 14;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 92;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }
                    else
                    {
                        recipeProductPerLiter = 60;

                        bloomWaterRatio = 2.4;

                        bloomFlow = 8;

                        temperatureBloom = 94;
                        bloomDelay = 25;

                        turbulenceWaterRatio = 0.7;

                        pulseFlow = 8;
                        temperaturePulse = 94;
                        pulseDelay = 12;
                        numberOfPulses = 8;


                        developmentDelay = 4;

                        developmentPulseFlow = 5;
                        temperatureDevelopment = 92;
                        developmentPulseDelay = 0;
                        numberOfDevelopmentPulses = 1;
                    }

                }

                // 
                if (textBaseRecipe == "tea mild")
                {
                    // For tea vesselType is the water temperature; each of the six known texts
                    // sets all three phase temperatures to that value, and any other text leaves
                    // the previous parameters in place.
                    if (vesselType == "70")
                    {
                        // At 15 g per litre and ratio 10, bloom water is 15% of the total, e.g. 75
                        // g of 500 g.
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 70;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 70;
                        pulseDelay = 6;
                        numberOfPulses = 2;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 70;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 2;
                    }
                    // Same as the 70 table apart from the 75 °C temperatures.
                    if (vesselType == "75")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 75;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 75;
                        pulseDelay = 6;
                        numberOfPulses = 2;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 75;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 2;
                    }
                    if (vesselType == "80")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 80;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 80;
                        pulseDelay = 6;
                        numberOfPulses = 2;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 80;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 2;

                    }
                    if (vesselType == "85")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 85;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 85;
                        pulseDelay = 6;
                        numberOfPulses = 2;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 85;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 2;
                    }
                    if (vesselType == "90")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 90;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 90;
                        pulseDelay = 6;
                        numberOfPulses = 2;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 90;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 2;

                    }
                    if (vesselType == "94")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 94;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 94;
                        pulseDelay = 6;
                        numberOfPulses = 2;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 94;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 2;

                    }
                }

                // 
                if (textBaseRecipe == "tea medium")
                {
                    // Tea medium differs from tea mild only by four pulses in each phase instead
                    // of two.
                    if (vesselType == "70")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 70;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 70;
                        pulseDelay = 6;
                        numberOfPulses = 4;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 70;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 4;

                    }
                    if (vesselType == "75")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 75;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 75;
                        pulseDelay = 6;
                        numberOfPulses = 4;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 75;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 4;


                    }
                    if (vesselType == "80")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;

                        temperatureBloom = 80;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 80;
                        pulseDelay = 6;
                        numberOfPulses = 4;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 80;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 4;

                    }
                    if (vesselType == "85")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 85;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 85;
                        pulseDelay = 6;
                        numberOfPulses = 4;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 85;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 4;

                    }
                    if (vesselType == "90")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 90;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 90;
                        pulseDelay = 6;
                        numberOfPulses = 4;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 90;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 4;

                    }
                    if (vesselType == "94")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 94;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 94;
                        pulseDelay = 6;
                        numberOfPulses = 4;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 94;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 4;

                    }
                }

                // 
                if (textBaseRecipe == "tea bold")
                {
                    // Tea bold uses six pulses in each phase.
                    if (vesselType == "70")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 70;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 70;
                        pulseDelay = 6;
                        numberOfPulses = 6;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 70;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 6;

                    }
                    if (vesselType == "75")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 75;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 75;
                        pulseDelay = 6;
                        numberOfPulses = 6;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 75;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 6;

                    }
                    if (vesselType == "80")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 80;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 80;
                        pulseDelay = 6;
                        numberOfPulses = 6;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 80;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 6;

                    }
                    if (vesselType == "85")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 85;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 85;
                        pulseDelay = 6;
                        numberOfPulses = 6;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 85;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 6;

                    }
                    if (vesselType == "90")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 90;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 90;
                        pulseDelay = 6;
                        numberOfPulses = 6;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 90;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 6;

                    }
                    if (vesselType == "94")
                    {
                        recipeProductPerLiter = 15;

                        bloomWaterRatio = 10;

                        bloomFlow = 8;
                        temperatureBloom = 94;
                        bloomDelay = 20;

                        turbulenceWaterRatio = 0.5;

                        pulseFlow = 8;
                        temperaturePulse = 94;
                        pulseDelay = 6;
                        numberOfPulses = 6;

                        developmentDelay = 6;

                        developmentPulseFlow = 8;
                        temperatureDevelopment = 94;
                        developmentPulseDelay = 6;
                        numberOfDevelopmentPulses = 6;

                    }
                }

                #endregion proven recipes

                //    Bloomfase
                //    calculate amount of bloom water and the time needed to deliver it
                double bloomvolume = (bloomWaterRatio * recipeProductPerLiter / 1000) * waterVolume;
               
                // Bloom runs from 0 s at bloomFlow. Coffee mild, flat, 300 g: bloom water 0.18 ×
                // 300 = 54 g, so bloom ends at 54 / 8 = 6.75 s and the first pulse starts at 6.75
                // + 20 = 26.75 s.
                endTimeBloom = bloomvolume / bloomFlow;
                // The pause after bloom is bloomDelay seconds.
                startTimePulse = endTimeBloom + bloomDelay;


                // calculate the water to be delivered in the turbulence pulses based on water remaining
                double turbulencevolume = (waterVolume - bloomvolume) * turbulenceWaterRatio;
  
                //    Turbulence fase
                pulseDuration = turbulencevolume / pulseFlow / numberOfPulses;
                // Example: (300 − 54) × 0.5 = 123 g over 2 pulses at 8 g/s gives 7.6875 s per
                // pulse, so the first pulse ends at 34.4375 s.
                endTimePulse = startTimePulse + pulseDuration;



                //    ==>    calculate the amount of seconds for development extraction phase
                //        based on the number of milliliters that need to deliver
                startTimeDevelopmentPulse = endTimePulse + (pulseDuration + pulseDelay) * (numberOfPulses - 1) + developmentDelay;
                // Development gets whatever water is left. Example: the first development pulse
                // starts at 34.4375 + (7.6875 + 8) × 1 + 10 = 60.125 s, and 300 − 54 − 123 = 123 g
                // remain.
                double developmentPulseVolume = waterVolume - bloomvolume - turbulencevolume;
                // Example: 123 g at 5 g/s in one pulse lasts 24.6 s, so it ends at 84.725 s.
                developmentPulseDuration = developmentPulseVolume / developmentPulseFlow / numberOfDevelopmentPulses;
                endTimeDevelopmentPulse = startTimeDevelopmentPulse + developmentPulseDuration;


                //save recipe whit name and number etc
                recipeName = textBaseRecipe;
                // The chosen water volume becomes the target that the graph and the file use.
                totalExtractionVolumeTarget = waterVolume;

              
                if (recipeIsCoffee == true)
                {
                    // Coffee keeps the vessel and has no tea temperature.
                    recipeVessel = vesselType;
                    teaTemperature = "";
                    // Example file name: "coffee mild 300g flat".
                    fileName = textBaseRecipe + " " + waterVolume.ToString() + "g" + " " + vesselType;
                }
                else
                {
                    // Tea stores the temperature text and leaves the vessel empty.
                    teaTemperature = vesselType;
                    recipeVessel = "";
                    // Example file name: "tea mild 500g 70°C".
                    fileName = textBaseRecipe + " " + waterVolume.ToString() + "g" + " " + teaTemperature + "°C";
                }

                // An existing standard recipe with the same name is kept and not overwritten.
                if (!File.Exists(standardRecipeFolder + "\\" + fileName))
                {
                    // SaveRecipeToFile writes into whatever this field names.
                    selectedRecipeFolder = standardRecipeFolder;
                    SaveRecipeToFile();
                }

                //sorting and display standard recipes in listbox
                SortingAndDisplayStandardRecipe();
            }

        }

        /// <summary>
        /// Fills one list with the files of the standard folder followed by those of the expert
        /// folder, each group sorted by name; nothing in the list tells which folder a name came
        /// from.
        /// </summary>
        void SortingAndDisplayStandardRecipe()
        {
            // The list is rebuilt from the disk each time.
            listBoxStandardRecipe.Items.Clear();
            // Changes the process-wide current directory and throws if the folder is missing,
            // which is why the constructor creates the folders first.
            Directory.SetCurrentDirectory(standardRecipeFolder);
            // GetFiles(".") returns names such as ".\coffee mild 300g flat".
            foreach (string file in Directory.GetFiles(".").OrderBy(f => f))
            {
                // Removes the leading ".\" so only the file name is listed.
                listBoxStandardRecipe.Items.Add(file.Remove(0, 2));
            }

            // Expert files follow the standard ones in the same list.
            Directory.SetCurrentDirectory(expertRecipeFolder);
            foreach (string file in Directory.GetFiles(".").OrderBy(f => f))
            {
                listBoxStandardRecipe.Items.Add(file.Remove(0, 2));
            }
        }

        // delete standard recipe
        private void ButtonDeleteListBoxStandardRecipe_Click(object sender, RoutedEventArgs e)
        {
            // The list merges both folders, so deletion is tried in both; File.Delete does not
            // throw for a file that does not exist.
            try
            {
                File.Delete(standardRecipeFolder + "\\" + listBoxStandardRecipe.SelectedValue);
            }
            catch
            {

            }

            try
            {
                File.Delete(expertRecipeFolder + "\\" + listBoxStandardRecipe.SelectedValue);
            }
            catch
            {

            }
            try
            {
                // With nothing selected SelectedIndex is -1; the exception is swallowed and the
                // list stays as it was.
                listBoxStandardRecipe.Items.Remove(listBoxStandardRecipe.Items[listBoxStandardRecipe.SelectedIndex]);
            }
            catch
            {

            }


        }
        #endregion buttons standard recipe

        #region button manage set
        // select recipe 1 to save within set
        private void Button1Set_Click(object sender, RoutedEventArgs e)
        {

            // Reads the picked file so the button can show it; after a cancelled pick all four
            // lines are "_" and the file name is empty.
            SelectRecipe();
            // "_" lines become "__\n__\n__\n__" here, the text CheckButtonContent treats as an
            // empty slot.
            button1Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");
            // The slots no longer match a saved set.
            labelSelectedSet.Content = ("_______________");
            // Remembered for writing a new set file.
            fileNameSetButton1 = selectedRecipeFileName;

            // A new set can only be saved once all four slots hold a recipe.
            CheckButtonContent();

        }

        // select recipe 2 to save within set
        private void Button2Set_Click(object sender, RoutedEventArgs e)
        {

            // Same as slot 1, for set slot 2.
            SelectRecipe();
            button2Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");
            labelSelectedSet.Content = ("_______________");
            fileNameSetButton2 = selectedRecipeFileName;
            CheckButtonContent();
        }

        // select recipe 3 to save within set
        private void Button3Set_Click(object sender, RoutedEventArgs e)
        {

            // Same as slot 1, for set slot 3.
            SelectRecipe();
            button3Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");
            labelSelectedSet.Content = ("_______________");
            fileNameSetButton3 = selectedRecipeFileName;
            CheckButtonContent();
        }

        // select recipe 4 to save within set
        private void Button4Set_Click(object sender, RoutedEventArgs e)
        {

            // Same as slot 1, for set slot 4.
            SelectRecipe();
            button4Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");
            labelSelectedSet.Content = "_______________";
            fileNameSetButton4 = selectedRecipeFileName;
            CheckButtonContent();
        }

        // sorting sets by alfabet
        void SortingAndDisplaySets()
        {
            // Set files are listed by name from the sets folder.
            listBoxManageSets.Items.Clear();
            // Process-wide current directory; throws if the folder is missing.
            Directory.SetCurrentDirectory(setsFolder);
            foreach (string file in Directory.GetFiles(".").OrderBy(f => f))
            {
                // Removes the leading ".\" from each name.
                listBoxManageSets.Items.Add(file.Remove(0, 2));
            }
        }

        // display selected set
        void OnSelected(object sender, RoutedEventArgs e)
        {
            // Indicate there is no file in use
            selectedSetFileName = "";

            //display set in manage set frame
            try
            {
                // A null selection throws here and the outer catch skips the file read.
                selectedSetFileName = listBoxManageSets.SelectedValue.ToString();
                // Shows the chosen set's file name.
                labelSelectedSet.Content = (listBoxManageSets.SelectedValue.ToString());

                try
                {
                    // Same file layout as in SelectSet: header, name line, four slot lines.
                    StreamReader sr = new StreamReader(new FileStream(setsFolder + "\\" + selectedSetFileName, FileMode.Open));

                    string strHeader = sr.ReadLine();

                    string strSelectedSetName = sr.ReadLine();
                    // The whole "setName=…" line is kept here.
                    selectedSetName = strSelectedSetName;

                    string strfileNameSetButton1 = sr.ReadLine();
                    // Text after the first "=" is the slot's recipe file name.
                    fileNameSetButton1 = strfileNameSetButton1.Substring(strfileNameSetButton1.IndexOf("=") + 1);

                    string strfileNameSetButton2 = sr.ReadLine();
                    fileNameSetButton2 = strfileNameSetButton2.Substring(strfileNameSetButton2.IndexOf("=") + 1);

                    string strfileNameSetButton3 = sr.ReadLine();
                    fileNameSetButton3 = strfileNameSetButton3.Substring(strfileNameSetButton3.IndexOf("=") + 1);

                    string strfileNameSetButton4 = sr.ReadLine();
                    fileNameSetButton4 = strfileNameSetButton4.Substring(strfileNameSetButton4.IndexOf("=") + 1);

                    // Closing releases the file for later writes or deletes.
                    sr.Close();

                    // Each slot is read directly before its button is drawn, because every read
                    // overwrites the same four lines.
                    selectedRecipeFileName = fileNameSetButton1;
                    readRecipeFromFile();


                    button1Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");

                    selectedRecipeFileName = fileNameSetButton2;
                    readRecipeFromFile();


                    button2Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");

                    selectedRecipeFileName = fileNameSetButton3;
                    readRecipeFromFile();


                    button3Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");

                    selectedRecipeFileName = fileNameSetButton4;
                    readRecipeFromFile();


                    button4Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");

                }
                catch
                {

                }

            }
            catch
            {

            }

            //recipe1

            selectedRecipeFileName = fileNameSetButton1;
            // These reads run even when the set file could not be read, using the slot names left
            // from earlier.
            readRecipeFromFile();


            // Doubled underscores for WPF access-key text.
            button1Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");


            //recipe2

            selectedRecipeFileName = fileNameSetButton2;
            readRecipeFromFile();


            button2Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");


            //recipe3

            selectedRecipeFileName = fileNameSetButton3;
            readRecipeFromFile();


            button3Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");


            //recipe4

            selectedRecipeFileName = fileNameSetButton4;
            readRecipeFromFile();


            button4Set.Content = (firstLine + "\n" + secondLine + "\n" + thirdLine + "\n" + fourthLine).Replace("_", "__");

            // The new-set button depends on all four slots having content.
            CheckButtonContent();
            // Cleared so no later read loads this slot file by mistake.
            selectedRecipeFileName = "";
        }

        /// <summary>
        /// Enables "new set" only when no set button shows the empty-slot text produced by a failed
        /// or cancelled read.
        /// </summary>
        void CheckButtonContent()
        {
            buttonNewSet.IsEnabled = true;
            // What four "_" lines become after underscore doubling.
            string buttontKnopIsEmpty = "__\n__\n__\n__";
            if (button1Set.Content.ToString() == buttontKnopIsEmpty)
            {
                buttonNewSet.IsEnabled = false;
            }
            if (button2Set.Content.ToString() == buttontKnopIsEmpty)
            {
                buttonNewSet.IsEnabled = false;
            }
            if (button3Set.Content.ToString() == buttontKnopIsEmpty)
            {
                buttonNewSet.IsEnabled = false;
            }
            if (button4Set.Content.ToString() == buttontKnopIsEmpty)
            {
                buttonNewSet.IsEnabled = false;
            }
        }

        // Make a new set
        private void ButtonNewSet_Click(object sender, RoutedEventArgs e)
        {
            // Cleared until a name has been saved.
            labelSelectedSet.Content = ("_______________");
            // The first text is the prompt, the second the button caption of the name dialog.
            InputName inputUserWindow = new InputName("input name for new set :", "save name");

            inputUserWindow.Owner = this;
            inputUserWindow.Topmost = true;

            if (inputUserWindow.ShowDialog() == true)
            {
                //mark that user selected a file
                newSetName = inputUserWindow.Name;
            }

            // Null until the first name dialog; a cancelled dialog keeps the previous name.
            if (newSetName != null)
            {
                // An existing set of that name is not overwritten, and an empty name writes
                // nothing.
                if (!File.Exists(setsFolder + "\\" + newSetName) && newSetName != "")
                {

                    // FileMode.Create makes a new file; the existence check above keeps it from
                    // replacing one.
                    StreamWriter sw = new StreamWriter(new FileStream(setsFolder + "\\" + newSetName, FileMode.Create));



                    // Header line that readers skip.
                    sw.WriteLine("Set");
                    // Read back with the text after "=".
                    sw.WriteLine("setName=" + newSetName);
                    // One line per slot, in slot order 1 to 4.
                    sw.WriteLine("recipeButton1FileName=" + fileNameSetButton1);
                    sw.WriteLine("recipeButton2FileName=" + fileNameSetButton2);
                    sw.WriteLine("recipeButton3FileName=" + fileNameSetButton3);
                    sw.WriteLine("recipeButton4FileName=" + fileNameSetButton4);

                    sw.Close();
                
                    // Shows the newly saved set.
                    labelSelectedSet.Content = newSetName;
                }

                //sorting and display sets in listbox
                SortingAndDisplaySets();
            }
        }



        // Delete set selected
        private void ButtonDeleteSet_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected set file.
            if (listBoxManageSets.SelectedValue != null)
            {
                //delete set in programm and file
                try
                {
                    // Deletes the file, then removes it from the list; any failure leaves both as
                    // they were.
                    File.Delete(setsFolder + "\\" + listBoxManageSets.SelectedValue);
                    listBoxManageSets.Items.Remove(listBoxManageSets.Items[listBoxManageSets.SelectedIndex]);

                }
                catch
                {

                }

                // No set is selected after a delete.
                labelSelectedSet.Content = ("_______________");

                //indicate buts has no selected recipe
                button1Set.Content = "_____";
                // The set buttons are emptied as well.
                button2Set.Content = "_____";
                button3Set.Content = "_____";
                button4Set.Content = "_____";
            
            }
            
        }
        #endregion button manage set


        #region graph
        //here is the graph where the user can modify the water delivery curve
        //the scenario is:
        //when the mouse is moved on one of the ellipse MouseIsOverEllipse  becomes true
        //the user holds down the mouse button and moves the endpoint
        //while the mouse is moving the pulsation curve will change
        //if the recipe gets longer than the graph, the graph end time will be longer
        //if the user releases the mouse the pulsation endpoints the coordinates will be changed and the graph will be redrawed
        //at the bottom of the screen the end time and end volume of the peak flow will be displayed

        // Select the object that was picked on mouse down.
        private Ellipse SelectedEllipse;
        /// <summary>
        /// Difference between the marker's Canvas.Left/Top and the mouse at press time, so the
        /// marker keeps its grab point while dragged. Each marker's Left/Top is its reference point
        /// for hits and for time and flow.
        /// </summary>
        private double OffsetX;
        private double OffsetY;

        // show a hand cursor when the mouse is over an ellipse
        private void canDrawing_MouseMove_NotDown(object sender, MouseEventArgs e)
        {
            // Cross everywhere, hand over a marker.
            Cursor newCursor = Cursors.Cross;
            Point mousePoint = e.MouseDevice.GetPosition(canDrawing);
            // Also fills and shows the value labels for the marker under the mouse.
            if (MouseIsOverEllipse(mousePoint, out SelectedEllipse))
            {
                newCursor = Cursors.Hand;
            }

            // The cursor is only set when it changes.
            if (canDrawing.Cursor != newCursor)
            {
                canDrawing.Cursor = newCursor;
            }
        }

        // start moving the ellipse under the mouse
        private void canDrawing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses away from every marker do nothing.
            Point mousePoint = e.MouseDevice.GetPosition(canDrawing);
            if (MouseIsOverEllipse(mousePoint, out SelectedEllipse))
            {
                // Swaps the hover handler for the drag handlers until the mouse button is
                // released.
                canDrawing.MouseMove -= canDrawing_MouseMove_NotDown;
                canDrawing.MouseMove += canDrawing_MouseMove_MovingEllipse;
                canDrawing.MouseUp += canDrawing_MouseUp_MovingEllipse;

                // Offsets are kept so the drag moves the marker relative to where it was grabbed.
                OffsetX = Canvas.GetLeft(SelectedEllipse) - mousePoint.X;
                OffsetY = Canvas.GetTop(SelectedEllipse) - mousePoint.Y;
            }
        }

        // move the selected ellipse and change the recipe accordingly
        private void canDrawing_MouseMove_MovingEllipse(object sender, MouseEventArgs e)
        {
            // Null when the press was not on a marker.
            if (SelectedEllipse != null)
            {
                Point mousePoint = e.MouseDevice.GetPosition(canDrawing);
                // Marker position under the mouse, keeping the grab offset.
                double newX = mousePoint.X + OffsetX;
                double newY = mousePoint.Y + OffsetY;
                double flow;

                // snap to the selected resolution
                if (Convert.ToString(labelDisplayResolution.Content) == "1.0")
                {
                    // Snaps to whole seconds and whole g/s. Example at 200 s width: x 100 px is
                    // 12.2 s, cut to 12 s, back to 98.4 px; y 320 is 3.52 steps below 8 g/s, cut
                    // to 3, giving y 287.5 and a flow of 5 g/s.
                    int timeSteps = (int)(newX * maxDisplayTime / maximumAmountPixelsInX);
                    int flowSteps = (int)((newY - 100) * maxDisplayFlow / 500);
                    newX = timeSteps * maximumAmountPixelsInX / maxDisplayTime;
                    // Flow steps count down from y 100, which is 8 g/s, at 62.5 px per g/s.
                    newY = flowSteps * 500.0 / maxDisplayFlow + 100;
                }
                else
                {
                    // Same snapping in tenths: 12.19 s becomes 12.1 s.
                    int timeSteps = (int)(newX * maxDisplayTime / maximumAmountPixelsInX * 10);
                    int flowSteps = (int)((newY - 100) * maxDisplayFlow / 500 * 10);
                    newX = timeSteps * maximumAmountPixelsInX / maxDisplayTime / 10;
                    newY = flowSteps * 500.0 / maxDisplayFlow / 10 + 100;
                }

                // limit flow between maximum and minimum
                if (newY < 100)
                {
                    // y 100 is 8 g/s, the highest flow.
                    newY = 100;
                }
                // y 537.5 is (600 − 537.5) / 62.5 = 1 g/s, the lowest flow while dragging.
                if (newY > 537.5)
                {
                    newY = 537.5;
                }

                // limit the position of each ellipse
                try
                {
                    // Each marker has its own limits; the checks below use the field values from
                    // before this move, because the fields are only updated after the marker has
                    // been placed.
                    if (SelectedEllipse.Name == "ellipseBloomEnd")
                    {
                        // Bloom lasts at least minimumPulseDuration, 3 s.
                        if (newX < minimumPulseDuration * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = minimumPulseDuration * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        // Grams bloom would gain: new seconds × new flow − current bloom volume.
                        // Example: 12 s at 5 g/s against 105.4 g gives −45.4 g, a decrease.
                        volumeIncrease = newX * maxDisplayTime / maximumAmountPixelsInX * (maximumAmountPixelsInY - newY) / 62.5 - volumeBloom;
                        // A gain larger than the development pulses can give up puts the marker
                        // back at the current bloom end and flow.
                        if (potentialReductionVolume < volumeIncrease)
                        {
                            // Back to the current bloom end and flow.
                            newX = endTimeBloom * maximumAmountPixelsInX / maxDisplayTime;
                            newY = maximumAmountPixelsInY - bloomFlow * 62.5;
                            // No volume change is pending after the reset.
                            volumeIncrease = 0;
                        }

                        // Moving the bloom end shifts both later phases by the same number of
                        // seconds, so the pause after bloom keeps its length. Example: moving the
                        // end from 11.25 s to 13.25 s moves both starts and the pulse end 2 s later.
                        startTimePulse = startTimePulse + newX * maxDisplayTime / maximumAmountPixelsInX - endTimeBloom;
                        // The first pulse keeps its length after the shift.
                        endTimePulse = startTimePulse + pulseDuration;
                        startTimeDevelopmentPulse = startTimeDevelopmentPulse + newX * maxDisplayTime / maximumAmountPixelsInX - endTimeBloom;
                    }

                    // The first pulse starts at least minimumPauseDuration after bloom ends.
                    if (SelectedEllipse.Name == "ellipseStartPulse")
                    {
                        if (newX < (endTimeBloom + minimumPauseDuration) * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = (endTimeBloom + minimumPauseDuration) * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        // startTimePulse still holds the old start here, so development moves by
                        // the same number of seconds as the pulse start.
                        startTimeDevelopmentPulse = startTimeDevelopmentPulse + newX * maxDisplayTime / maximumAmountPixelsInX - startTimePulse;
                    }

                    // A pulse lasts at least minimumPulseDuration.
                    if (SelectedEllipse.Name == "ellipseEndPulse")
                    {
                        if (newX < (startTimePulse + minimumPulseDuration) * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = (startTimePulse + minimumPulseDuration) * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        // Change of one pulse's grams times the pulse count. Example: 12 s at 5
                        // g/s = 60 g against 52.7 g, × 2 pulses, adds 14.7 g.
                        volumeIncrease = ((newX * maxDisplayTime / maximumAmountPixelsInX - startTimePulse) * (maximumAmountPixelsInY - newY) / 62.5 - volumeOnePulse) * Convert.ToInt32(labelNumberOfPulses.Content);
                        // If the development pulses cannot give up that much, the marker goes back
                        // to the current pulse end and flow.
                        if (potentialReductionVolume < volumeIncrease)
                        {
                            newX = endTimePulse * maximumAmountPixelsInX / maxDisplayTime;
                            newY = maximumAmountPixelsInY - pulseFlow * 62.5;
                            volumeIncrease = 0;
                        }

                        // Every pulse gets longer by the same seconds, so development moves by
                        // that change times the pulse count.
                        startTimeDevelopmentPulse += (newX * maxDisplayTime / maximumAmountPixelsInX - (startTimePulse + pulseDuration)) * Convert.ToInt32(labelNumberOfPulses.Content);
                    }

                    if (SelectedEllipse.Name == "ellipsePulseDelay")
                    {
                        // The pause between pulses is at least minimumPauseDuration.
                        if (newX < (startTimePulse + pulseDuration + minimumPauseDuration) * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = (startTimePulse + pulseDuration + minimumPauseDuration) * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        // Each of the pulse count − 1 pauses changes, so development moves by the
                        // change times that count.
                        startTimeDevelopmentPulse += (newX * maxDisplayTime / maximumAmountPixelsInX - (startTimePulse + pulseDuration + pulseDelay)) * (Convert.ToInt32(labelNumberOfPulses.Content) - 1);
                    }

                    if (SelectedEllipse.Name == "ellipseStartDevelopmentPulse")
                    {
                        // Development may not start before the last turbulence pulse ends plus the
                        // minimum pause. Example with the starting values: 54.88 + 5.49 + 21.94 +
                        // 3 = 85.31 s.
                        int pulses = Convert.ToInt16(labelNumberOfPulses.Content);
                        double earliestStart = startTimePulse + (pulses - 1) * pulseDelay + pulses * pulseDuration + minimumPauseDuration;
                        if (newX < earliestStart * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = earliestStart * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        int developmentPulses = Convert.ToInt16(labelNumberOfDevelopmentPulses.Content);
                        // Development must still end by maximumRecipeeTime, so its start is at
                        // most 1200 s minus its pulses and pauses.
                        double latestStart = maximumRecipeeTime - ((developmentPulses - 1) * developmentPulseDelay + developmentPulses * developmentPulseDuration);
                        if (newX > latestStart * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = latestStart * maximumAmountPixelsInX / maxDisplayTime;
                        }
                    }

                    // Dragging this marker keeps the grams of one development pulse: the height
                    // sets the flow and the end moves to start + grams / flow. Example: 52.7 g at
                    // 8 g/s ends 6.6 s after the start, at 1 g/s 52.7 s after it.
                    if (SelectedEllipse.Name == "ellipseEndDevelopmentPulse")
                    {
                        // keep the volume of one development pulse
                        newX = (startTimeDevelopmentPulse + volumeOneDevelopmentPulse / ((maximumAmountPixelsInY - newY) / 62.5)) * maximumAmountPixelsInX / maxDisplayTime;
                        // The pulse lasts at least minimumPulseDuration.
                        if (newX < (startTimeDevelopmentPulse + minimumPulseDuration) * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = (startTimeDevelopmentPulse + minimumPulseDuration) * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        int developmentPulses = Convert.ToInt16(labelNumberOfDevelopmentPulses.Content);
                        // The first pulse must end early enough that all later pulses and pauses
                        // still end by 1200 s.
                        double latestEnd = maximumRecipeeTime - ((developmentPulses - 1) * developmentPulseDelay + (developmentPulses - 1) * developmentPulseDuration);
                        if (newX > latestEnd * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = latestEnd * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        // The height is recomputed from the clamped end so the pulse still holds
                        // the same grams.
                        newY = maximumAmountPixelsInY - volumeOneDevelopmentPulse / (newX * maxDisplayTime / maximumAmountPixelsInX - startTimeDevelopmentPulse) * 62.5;
                    }

                    if (SelectedEllipse.Name == "ellipseDevelopmentPulseDelay")
                    {
                        // The pause between development pulses is at least minimumPauseDuration.
                        if (newX < (startTimeDevelopmentPulse + developmentPulseDuration + minimumPauseDuration) * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = (startTimeDevelopmentPulse + developmentPulseDuration + minimumPauseDuration) * maximumAmountPixelsInX / maxDisplayTime;
                        }

                        int developmentPulses = Convert.ToInt16(labelNumberOfDevelopmentPulses.Content);
                        // The first pause must end early enough that the remaining pulses and
                        // pauses still end by 1200 s.
                        double latestDelay = maximumRecipeeTime - ((developmentPulses - 2) * developmentPulseDelay + (developmentPulses - 1) * developmentPulseDuration);
                        if (newX > latestDelay * maximumAmountPixelsInX / maxDisplayTime)
                        {
                            newX = latestDelay * maximumAmountPixelsInX / maxDisplayTime;
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Places the marker at the limited position.
                    Canvas.SetLeft(SelectedEllipse, newX);
                    Canvas.SetTop(SelectedEllipse, newY);
                }
                catch (Exception ex)
                {

                }

                // show pulse values
                labelFlow.Visibility = Visibility.Visible;
                // Value labels are shown while dragging.
                labelStartTime.Visibility = Visibility.Visible;
                labelDuration.Visibility = Visibility.Visible;
                labelVolume.Visibility = Visibility.Visible;
                labelPhaseVolume.Visibility = Visibility.Visible;

                // Flow from height: (600 − y) / 62.5, e.g. y 287.5 gives 5 g/s.
                flow = (maximumAmountPixelsInY - newY) / 62.5;
                labelFlow.Content = flow.ToString("0.0") + " g/s";

                // store the new values in the recipe
                try
                {
                    // Bloom starts at 0 s, so its end time is also its length.
                    if (SelectedEllipse.Name == "ellipseBloomEnd")
                    {
                        labelStartTime.Content = "0.0 s";
                        // Seconds from x: x × maxDisplayTime / 1640.
                        double duration = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelDuration.Content = duration.ToString("0.0") + " s";
                        double volume = duration * flow;
                        labelVolume.Content = volume.ToString("0") + " g";
                        labelPhaseVolume.Content = volume.ToString("0") + " g";

                        // The bloom fields follow the dragged marker.
                        endTimeBloom = duration;
                        volumeBloom = volume;
                        bloomFlow = flow;
                        // Redraws everything from the new bloom values.
                        DrawMultiblePulsesLines();
                    }

                    if (SelectedEllipse.Name == "ellipseStartPulse")
                    {
                        // Start markers sit on the baseline at y 575, since a start has no flow of
                        // its own.
                        Canvas.SetTop(SelectedEllipse, 575);
                        labelFlow.Visibility = Visibility.Hidden;
                        labelVolume.Visibility = Visibility.Hidden;
                        labelPhaseVolume.Visibility = Visibility.Hidden;

                        // Length of the pause after bloom.
                        double pause = newX * maxDisplayTime / maximumAmountPixelsInX - endTimeBloom;
                        labelDuration.Content = pause.ToString("0.0") + " s";
                        double startTime = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelStartTime.Content = startTime.ToString("0.0") + " s";

                        // The first pulse moves without changing its length.
                        endTimePulse = startTime + pulseDuration;
                        startTimePulse = startTime;
                        // Redraws from the new start time.
                        DrawMultiblePulsesLines();
                    }

                    if (SelectedEllipse.Name == "ellipseEndPulse")
                    {
                        // End of the first turbulence pulse in seconds.
                        double endTime = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelStartTime.Content = endTime.ToString("0.0") + " s";
                        // Length of one pulse, which all pulses share.
                        double duration = newX * maxDisplayTime / maximumAmountPixelsInX - startTimePulse;
                        labelDuration.Content = duration.ToString("0.0") + " s";
                        double volume = duration * flow;
                        labelVolume.Content = volume.ToString("0") + " g";
                        // Phase grams are one pulse times the pulse count.
                        labelPhaseVolume.Content = (volume * numberOfPulses).ToString("0") + " g";

                        // The pulse fields follow the dragged marker.
                        pulseDuration = duration;
                        endTimePulse = endTime;
                        pulseFlow = flow;
                        volumeOnePulse = volume;
                        // Redraws, which also takes volumeIncrease from the development pulses.
                        DrawMultiblePulsesLines();
                    }

                    if (SelectedEllipse.Name == "ellipsePulseDelay")
                    {
                        // Delay markers also sit on the baseline.
                        Canvas.SetTop(SelectedEllipse, 575);
                        labelFlow.Visibility = Visibility.Hidden;
                        labelVolume.Visibility = Visibility.Hidden;
                        labelPhaseVolume.Visibility = Visibility.Hidden;

                        // Pause = marker time − first pulse end.
                        double delay = newX * maxDisplayTime / maximumAmountPixelsInX - pulseDuration - startTimePulse;
                        labelDuration.Content = delay.ToString("0.0") + " s";
                        double startTime = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelStartTime.Content = startTime.ToString("0.0") + " s";

                        // Every pause between pulses gets this length.
                        pulseDelay = delay;
                        DrawMultiblePulsesLines();
                    }

                    if (SelectedEllipse.Name == "ellipseStartDevelopmentPulse")
                    {
                        // Baseline again for the development start marker.
                        Canvas.SetTop(SelectedEllipse, 575);
                        labelFlow.Visibility = Visibility.Hidden;
                        labelVolume.Visibility = Visibility.Hidden;
                        labelPhaseVolume.Visibility = Visibility.Hidden;

                        // Pause between the end of the last turbulence pulse and development.
                        double pause = newX * maxDisplayTime / maximumAmountPixelsInX - startTimePulse - (Convert.ToInt32(labelNumberOfPulses.Content) - 1) * pulseDelay - Convert.ToInt32(labelNumberOfPulses.Content) * pulseDuration;
                        labelDuration.Content = pause.ToString("0.0") + " s";
                        double startTime = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelStartTime.Content = startTime.ToString("0.0") + " s";

                        // Development starts at the marker.
                        startTimeDevelopmentPulse = startTime;
                        DrawMultiblePulsesLines();
                    }

                    if (SelectedEllipse.Name == "ellipseEndDevelopmentPulse")
                    {
                        // End of the first development pulse.
                        double endTime = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelStartTime.Content = endTime.ToString("0.0") + " s";
                        // Length of one development pulse.
                        double duration = newX * maxDisplayTime / maximumAmountPixelsInX - startTimeDevelopmentPulse;
                        labelDuration.Content = duration.ToString("0.0") + " s";
                        double volume = duration * flow;
                        labelVolume.Content = volume.ToString("0") + " g";
                        // Phase grams are one pulse times the development pulse count.
                        labelPhaseVolume.Content = (volume * numberOfDevelopmentPulses).ToString("0") + " g";

                        // The development fields follow the dragged marker.
                        developmentPulseDuration = duration;
                        endTimeDevelopmentPulse = endTime;
                        developmentPulseFlow = flow;
                        volumeOneDevelopmentPulse = volume;
                        DrawMultiblePulsesLines();
                    }

                    if (SelectedEllipse.Name == "ellipseDevelopmentPulseDelay")
                    {
                        // Baseline for the development delay marker.
                        Canvas.SetTop(SelectedEllipse, 575);
                        labelFlow.Visibility = Visibility.Hidden;
                        labelVolume.Visibility = Visibility.Hidden;
                        labelPhaseVolume.Visibility = Visibility.Hidden;

                        // Pause = marker time − first development pulse end.
                        double delay = newX * maxDisplayTime / maximumAmountPixelsInX - developmentPulseDuration - startTimeDevelopmentPulse;
                        labelDuration.Content = delay.ToString("0.0") + " s";
                        double startTime = newX * maxDisplayTime / maximumAmountPixelsInX;
                        labelStartTime.Content = startTime.ToString("0.0") + " s";

                        // Every pause between development pulses gets this length.
                        developmentPulseDelay = delay;
                        DrawMultiblePulsesLines();
                    }
                }
                catch (Exception ex)
                {

                }
            }

            // Redraws on every move, also when no marker was grabbed.
            DrawMultiblePulsesLines();
        }

        // draws the flow graph including all lines
        private void DrawMultiblePulsesLines()
        {
            // remove the lines of the repeated pulses
            for (int index = canDrawing.Children.Count - 1; index >= 0; index--)
            {
                // Repeat lines carry the Uid "pulseLine" and are removed before redrawing; going
                // backwards keeps the remaining indexes valid, and the fixed XAML lines are kept
                // and moved.
                UIElement child = canDrawing.Children[index];
                if (child.Uid == "pulseLine")
                {
                    canDrawing.Children.Remove(child);
                }
            }

            // Seconds map to x as t / maxDisplayTime × 1640 and flow to y as 600 − flow × 62.5.
            // Example: the pulse end 65.85 s at 200 s width lands at x 540, 4.8 g/s at y 300.
            Canvas.SetLeft(ellipseEndPulse, (startTimePulse + pulseDuration) / maxDisplayTime * maximumAmountPixelsInX);
            Canvas.SetTop(ellipseEndPulse, maximumAmountPixelsInY - pulseFlow * 62.5);
            // The delay marker sits where the second pulse starts.
            Canvas.SetLeft(ellipsePulseDelay, (startTimePulse + pulseDuration + pulseDelay) / maxDisplayTime * maximumAmountPixelsInX);

            // bloom phase
            Canvas.SetLeft(ellipseBloomEnd, endTimeBloom * maximumAmountPixelsInX / maxDisplayTime);
            // The bloom marker sits at bloom end and bloom flow height.
            Canvas.SetTop(ellipseBloomEnd, maximumAmountPixelsInY - bloomFlow * 62.5);

            // Bloom is drawn as a flat line from 0 s at bloom flow, then a drop to the baseline.
            lineBloomHorizontal.X1 = 0;
            lineBloomHorizontal.Y1 = maximumAmountPixelsInY - bloomFlow * 62.5;
            lineBloomHorizontal.X2 = endTimeBloom * maximumAmountPixelsInX / maxDisplayTime;
            lineBloomHorizontal.Y2 = maximumAmountPixelsInY - bloomFlow * 62.5;

            lineBloomVertical.X1 = endTimeBloom * maximumAmountPixelsInX / maxDisplayTime;
            lineBloomVertical.Y1 = maximumAmountPixelsInY - bloomFlow * 62.5;
            lineBloomVertical.X2 = endTimeBloom * maximumAmountPixelsInX / maxDisplayTime;
            lineBloomVertical.Y2 = maximumAmountPixelsInY;

            // first turbulence pulse
            lineStartPulseHorizontal.X1 = startTimePulse * maximumAmountPixelsInX / maxDisplayTime;
            // The first turbulence pulse is a box: top line, rising edge, falling edge.
            lineStartPulseHorizontal.X2 = startTimePulse * maximumAmountPixelsInX / maxDisplayTime + pulseDuration * maximumAmountPixelsInX / maxDisplayTime;
            lineStartPulseHorizontal.Y1 = maximumAmountPixelsInY - pulseFlow * 62.5;
            lineStartPulseHorizontal.Y2 = maximumAmountPixelsInY - pulseFlow * 62.5;

            // Rising edge of the first pulse.
            lineStartPulseVertical.X1 = startTimePulse * maximumAmountPixelsInX / maxDisplayTime;
            lineStartPulseVertical.X2 = startTimePulse * maximumAmountPixelsInX / maxDisplayTime;
            lineStartPulseVertical.Y1 = maximumAmountPixelsInY - pulseFlow * 62.5;
            lineStartPulseVertical.Y2 = maximumAmountPixelsInY;

            // Falling edge of the first pulse.
            lineEndPulseVertical.X1 = startTimePulse * maximumAmountPixelsInX / maxDisplayTime + pulseDuration * maximumAmountPixelsInX / maxDisplayTime;
            lineEndPulseVertical.X2 = startTimePulse * maximumAmountPixelsInX / maxDisplayTime + pulseDuration * maximumAmountPixelsInX / maxDisplayTime;
            lineEndPulseVertical.Y1 = maximumAmountPixelsInY - pulseFlow * 62.5;
            lineEndPulseVertical.Y2 = maximumAmountPixelsInY;

            // keep the turbulence controls next to the pulses
            double pulseControlsLeft = startTimePulse * maximumAmountPixelsInX / maxDisplayTime + 20;
            // Turbulence controls sit 20 px right of the first pulse, the temperature controls 150
            // px further.
            double pulseTemperatureControlsLeft = startTimePulse * maximumAmountPixelsInX / maxDisplayTime + 20 + 150;
            // The controls are kept no further left than x 170.
            if (startTimePulse * maximumAmountPixelsInX / maxDisplayTime < 170)
            {
                pulseControlsLeft = 170;
                pulseTemperatureControlsLeft = 320;
            }

            // Turbulence controls stay at least 300 px left of the development controls; that
            // margin is the one from the previous draw, since the development controls are placed
            // further down.
            double pulseControlsMaximumLeft = labelNumberOfDevelopmentPulses.Margin.Left - 300;
            if (startTimePulse * maximumAmountPixelsInX / maxDisplayTime > pulseControlsMaximumLeft)
            {
                pulseControlsLeft = pulseControlsMaximumLeft;
                pulseTemperatureControlsLeft = pulseControlsMaximumLeft + 150;
            }

            // The margins place each control at its column and fixed height.
            labelNumberOfPulses.Margin = new Thickness(pulseControlsLeft, 227, 0, 0);
            buttonPlusPulses.Margin = new Thickness(pulseControlsLeft, 170, 0, 0);
            buttonMinusPulses.Margin = new Thickness(pulseControlsLeft, 290, 0, 0);
            labelTitelNumberOfPulses.Margin = new Thickness(pulseControlsLeft, 115, 0, 0);
            labelCategoryTurbulence.Margin = new Thickness(pulseControlsLeft, 75, 0, 0);

            labelTemperaturePulses.Margin = new Thickness(pulseTemperatureControlsLeft, 227, 0, 0);
            buttonPlusTemperaturePulses.Margin = new Thickness(pulseTemperatureControlsLeft, 170, 0, 0);
            buttonMinusTemperaturePulses.Margin = new Thickness(pulseTemperatureControlsLeft, 290, 0, 0);
            labelTitelTemperaturePulses.Margin = new Thickness(pulseTemperatureControlsLeft, 115, 0, 0);

            // The start marker follows the first pulse start.
            Canvas.SetLeft(ellipseStartPulse, startTimePulse * maximumAmountPixelsInX / maxDisplayTime);

            // correct the development pulses for the changed volume
            double newDevelopmentPulseDuration = developmentPulseDuration - volumeIncrease / developmentPulseFlow / Convert.ToInt16(labelNumberOfDevelopmentPulses.Content);
            // Pending grams are taken from the development pulses: each gets volumeIncrease / flow
            // / count seconds shorter, never below minimumPulseDuration. Example: +52.7 g at 4.8
            // g/s over 2 pulses shortens 10.97 s to 5.49 s.
            if (newDevelopmentPulseDuration < minimumPulseDuration)
            {
                newDevelopmentPulseDuration = minimumPulseDuration;
            }
            // Cleared so the same change is applied only once.
            volumeIncrease = 0;
            developmentPulseDuration = newDevelopmentPulseDuration;
            // The first development pulse's end follows its new length.
            endTimeDevelopmentPulse = startTimeDevelopmentPulse + developmentPulseDuration;

            // first development pulse
            lineStartDevelopmentPulseHorizontal.X1 = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime;
            // The first development pulse is drawn as a box like the turbulence pulse.
            lineStartDevelopmentPulseHorizontal.X2 = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime + developmentPulseDuration * maximumAmountPixelsInX / maxDisplayTime;
            lineStartDevelopmentPulseHorizontal.Y1 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
            lineStartDevelopmentPulseHorizontal.Y2 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;

            // Rising edge of the first development pulse.
            lineStartDevelopmentPulseVertical.X1 = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime;
            lineStartDevelopmentPulseVertical.X2 = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime;
            lineStartDevelopmentPulseVertical.Y1 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
            lineStartDevelopmentPulseVertical.Y2 = maximumAmountPixelsInY;

            // Falling edge of the first development pulse.
            lineEndDevelopmentPulseVertical.X1 = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime + developmentPulseDuration * maximumAmountPixelsInX / maxDisplayTime;
            lineEndDevelopmentPulseVertical.X2 = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime + developmentPulseDuration * maximumAmountPixelsInX / maxDisplayTime;
            lineEndDevelopmentPulseVertical.Y1 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
            lineEndDevelopmentPulseVertical.Y2 = maximumAmountPixelsInY;

            // keep the development controls next to the pulses
            double developmentControlsLeft = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime + 20;
            // Development controls follow the first development pulse like the turbulence ones.
            double developmentTemperatureControlsLeft = startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime + 20 + 150;

            // At least 300 px right of the turbulence controls placed above.
            double developmentControlsMinimumLeft = labelNumberOfPulses.Margin.Left + 300;
            if (startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime < developmentControlsMinimumLeft)
            {
                developmentControlsLeft = developmentControlsMinimumLeft;
                developmentTemperatureControlsLeft = developmentControlsMinimumLeft + 150;
            }

            // At most 1640 − 255 − 180 = 1205 px from the left.
            double developmentControlsMaximumLeft = maximumAmountPixelsInX - 255 - 180;
            if (startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime > developmentControlsMaximumLeft)
            {
                developmentControlsLeft = developmentControlsMaximumLeft;
                developmentTemperatureControlsLeft = developmentControlsMaximumLeft + 150;
            }

            // The margins place each development control at its column.
            labelNumberOfDevelopmentPulses.Margin = new Thickness(developmentControlsLeft, 227, 0, 0);
            buttonPlusDevelopmentPulses.Margin = new Thickness(developmentControlsLeft, 170, 0, 0);
            buttonMinusDevelopmentPulses.Margin = new Thickness(developmentControlsLeft, 290, 0, 0);
            labelTitelNumberOfDevelopmentPulses.Margin = new Thickness(developmentControlsLeft, 115, 0, 0);
            labelCategoryExtraction.Margin = new Thickness(developmentControlsLeft, 75, 0, 0);

            labelTemperatureDevelopmentPulses.Margin = new Thickness(developmentTemperatureControlsLeft, 227, 0, 0);
            buttonPlusTemperatureDevelopmentPulses.Margin = new Thickness(developmentTemperatureControlsLeft, 170, 0, 0);
            buttonMinusTemperatureDevelopmentPulses.Margin = new Thickness(developmentTemperatureControlsLeft, 290, 0, 0);
            labelTitelTemperatureDevelopmentPulses.Margin = new Thickness(developmentTemperatureControlsLeft, 115, 0, 0);

            // The start marker follows the first development pulse start.
            Canvas.SetLeft(ellipseStartDevelopmentPulse, startTimeDevelopmentPulse * maximumAmountPixelsInX / maxDisplayTime);

            // draw the repeated turbulence pulses
            for (int pulse = 1; pulse <= Convert.ToInt16(labelNumberOfPulses.Content) - 1; pulse++)
            {
                // Pulses 2 to n are drawn as three new lines each: rising edge, falling edge and
                // top. Pulse k, counted from 1 after the first, starts at start + k × (duration +
                // delay); e.g. 54.88 + 16.46 = 71.34 s, x 585 at 200 s width.
                pulseLines1 = new Line();
                pulseLines2 = new Line();
                pulseLines3 = new Line();
                pulseLines1.Stroke = Brushes.DarkBlue;
                pulseLines2.Stroke = Brushes.DarkBlue;
                pulseLines3.Stroke = Brushes.DarkBlue;

                // Rising edge of the repeated pulse, from baseline to pulse flow.
                pulseLines1.X1 = (startTimePulse + pulseDuration * pulse + pulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines1.X2 = (startTimePulse + pulseDuration * pulse + pulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines1.Y1 = maximumAmountPixelsInY;
                pulseLines1.Y2 = maximumAmountPixelsInY - pulseFlow * 62.5;
                // The Uid lets the next redraw remove these lines.
                pulseLines1.Uid = "pulseLine";
                canDrawing.Children.Add(pulseLines1);

                // The falling edge is one pulse length later.
                pulseLines2.X1 = (startTimePulse + pulseDuration * (pulse + 1) + pulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines2.X2 = (startTimePulse + pulseDuration * (pulse + 1) + pulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines2.Y1 = maximumAmountPixelsInY;
                pulseLines2.Y2 = maximumAmountPixelsInY - pulseFlow * 62.5;
                pulseLines2.Uid = "pulseLine";
                canDrawing.Children.Add(pulseLines2);

                // The top joins both edges at pulse flow.
                pulseLines3.X1 = (startTimePulse + pulseDuration * pulse + pulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines3.X2 = (startTimePulse + pulseDuration * (pulse + 1) + pulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines3.Y1 = maximumAmountPixelsInY - pulseFlow * 62.5;
                pulseLines3.Y2 = maximumAmountPixelsInY - pulseFlow * 62.5;
                pulseLines3.Uid = "pulseLine";
                canDrawing.Children.Add(pulseLines3);
            }

            // The end marker sits at the end of the first development pulse, the delay marker
            // where the second one starts.
            Canvas.SetLeft(ellipseEndDevelopmentPulse, (startTimeDevelopmentPulse + developmentPulseDuration) / maxDisplayTime * maximumAmountPixelsInX);
            Canvas.SetTop(ellipseEndDevelopmentPulse, maximumAmountPixelsInY - developmentPulseFlow * 62.5);
            Canvas.SetLeft(ellipseDevelopmentPulseDelay, (startTimeDevelopmentPulse + developmentPulseDuration + developmentPulseDelay) / maxDisplayTime * maximumAmountPixelsInX);

            // draw the repeated development pulses
            for (int pulse = 1; pulse <= Convert.ToInt16(labelNumberOfDevelopmentPulses.Content) - 1; pulse++)
            {
                // Development repeats are drawn the same way from the development start, length,
                // pause and flow.
                pulseLines1 = new Line();
                pulseLines2 = new Line();
                pulseLines3 = new Line();
                pulseLines1.Stroke = Brushes.DarkBlue;
                pulseLines2.Stroke = Brushes.DarkBlue;
                pulseLines3.Stroke = Brushes.DarkBlue;

                // Rising edge of the repeated development pulse.
                pulseLines1.X1 = (startTimeDevelopmentPulse + developmentPulseDuration * pulse + developmentPulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines1.X2 = (startTimeDevelopmentPulse + developmentPulseDuration * pulse + developmentPulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines1.Y1 = maximumAmountPixelsInY;
                pulseLines1.Y2 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
                pulseLines1.Uid = "pulseLine";
                canDrawing.Children.Add(pulseLines1);

                // Falling edge, one development pulse length later.
                pulseLines2.X1 = (startTimeDevelopmentPulse + developmentPulseDuration * (pulse + 1) + developmentPulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines2.X2 = (startTimeDevelopmentPulse + developmentPulseDuration * (pulse + 1) + developmentPulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines2.Y1 = maximumAmountPixelsInY;
                pulseLines2.Y2 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
                pulseLines2.Uid = "pulseLine";
                canDrawing.Children.Add(pulseLines2);

                // Top of the repeated development pulse.
                pulseLines3.X1 = (startTimeDevelopmentPulse + developmentPulseDuration * pulse + developmentPulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines3.X2 = (startTimeDevelopmentPulse + developmentPulseDuration * (pulse + 1) + developmentPulseDelay * pulse) / maxDisplayTime * maximumAmountPixelsInX;
                pulseLines3.Y1 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
                pulseLines3.Y2 = maximumAmountPixelsInY - developmentPulseFlow * 62.5;
                pulseLines3.Uid = "pulseLine";
                canDrawing.Children.Add(pulseLines3);
            }

            // a delay only exists with more than one pulse
            if (Convert.ToInt32(labelNumberOfPulses.Content) < 2)
            {
                // A delay only exists between two pulses.
                ellipsePulseDelay.Visibility = Visibility.Hidden;
            }
            else
            {
                ellipsePulseDelay.Visibility = Visibility.Visible;
            }

            // Same rule for development pulses.
            if (Convert.ToInt32(labelNumberOfDevelopmentPulses.Content) < 2)
            {
                ellipseDevelopmentPulseDelay.Visibility = Visibility.Hidden;
            }
            else
            {
                ellipseDevelopmentPulseDelay.Visibility = Visibility.Visible;
            }

            // totals of the recipe
            volumeBloom = endTimeBloom * bloomFlow;
            // Volumes are recomputed as seconds × flow, so they follow the possibly shortened
            // development length above.
            volumeOnePulse = pulseDuration * pulseFlow;
            volumeOneDevelopmentPulse = developmentPulseDuration * developmentPulseFlow;

            // End of the last development pulse. Example with the starting values: 109.76 + 2 ×
            // 10.97 + 5.49 = 137.19 s.
            totalExtractionTime = startTimeDevelopmentPulse + Convert.ToInt32(labelNumberOfDevelopmentPulses.Content) * developmentPulseDuration + (Convert.ToInt32(labelNumberOfDevelopmentPulses.Content) - 1) * developmentPulseDelay;
            labelTotalTime.Content = "total time " + totalExtractionTime.ToString("0.0") + " s";

            // Grams delivered. Example with the starting values: 105.36 + 2 × 52.66 + 2 × 52.66 ≈
            // 316 g.
            totalExtractionVolume = volumeBloom + volumeOnePulse * Convert.ToInt32(labelNumberOfPulses.Content) + volumeOneDevelopmentPulse * Convert.ToInt32(labelNumberOfDevelopmentPulses.Content);
            labelTotalVolume.Content = totalExtractionVolume.ToString("0") + " g delivered water";

            // volume that can still be taken from the development pulses
            potentialReductionVolume = (volumeOneDevelopmentPulse - developmentPulseFlow * minimumPulseDuration) * Convert.ToInt32(labelNumberOfDevelopmentPulses.Content);
            // Adds the gap to the target. Example: development headroom (52.66 − 4.8 × 3) × 2 =
            // 76.51 g, plus 320 − 315.98, gives about 80.5 g.
            potentialReductionVolume += totalExtractionVolumeTarget - totalExtractionVolume;
            // Never negative, so an edit that adds grams is refused once nothing is left.
            if (potentialReductionVolume < 0)
            {
                potentialReductionVolume = 0;
            }
        }

        // stop moving the ellipse
        private void canDrawing_MouseUp_MovingEllipse(object sender, MouseEventArgs e)
        {
            // Restores hover handling and removes the drag handlers added on mouse down.
            canDrawing.MouseMove += canDrawing_MouseMove_NotDown;
            canDrawing.MouseMove -= canDrawing_MouseMove_MovingEllipse;
            canDrawing.MouseUp -= canDrawing_MouseUp_MovingEllipse;

            // Fits the time axis to the recipe once the drag is over.
            ScaleGraphInDisplay();
        }


        /// <summary>
        /// Returns the first marker, in canvas child order, whose Left/Top is closer than 80 px to
        /// the mouse, and fills the value labels for it; without a hit the labels are hidden and
        /// the out value is null.
        /// </summary>
        private bool MouseIsOverEllipse(Point mouse_pt, out Ellipse hit_ellipse)
        {
            foreach (object obj in canDrawing.Children)
            {
                if (obj is Ellipse)
                {
                    Ellipse ellipse = obj as Ellipse;
                    // The marker's Left/Top point is compared, not its centre.
                    Point ellipse_pt = new Point(Canvas.GetLeft(ellipse), Canvas.GetTop(ellipse));
                    // Squared distances avoid a square root; 80 px becomes 80² = 6400.
                    if (FindDistanceToPointSquared(mouse_pt, ellipse_pt) < over_dist_squared)
                    {
                        // The mouse is over the ellipse.
                        hit_ellipse = ellipse;

                        // show pulse values

                        labelFlow.Visibility = Visibility.Visible;
                        // Start and delay markers hide the flow and volume labels below.
                        labelStartTime.Visibility = Visibility.Visible;
                        labelDuration.Visibility = Visibility.Visible;
                        labelVolume.Visibility = Visibility.Visible;
                        labelPhaseVolume.Visibility = Visibility.Visible;

                        // Redraws first so the shown totals are current.
                        if (hit_ellipse.Name == "ellipseBloomEnd")
                        {
                            DrawMultiblePulsesLines();
                            labelStartTime.Content = ("0.0" + " s");
                            labelDuration.Content = (endTimeBloom.ToString("0.0") + " s");
                            labelVolume.Content = (volumeBloom.ToString("0") + " g");
                            labelPhaseVolume.Content = (volumeBloom.ToString("0") + " g");
                            labelFlow.Content = (bloomFlow.ToString("0.0") + " g/s");
                        }

                        // Pause markers show only a start time and a duration.
                        if (hit_ellipse.Name == "ellipseStartPulse")
                        {
                            DrawMultiblePulsesLines();
                            labelFlow.Visibility = Visibility.Hidden;
                            labelVolume.Visibility = Visibility.Hidden;
                            labelPhaseVolume.Visibility = Visibility.Hidden;

                            // Pause after bloom.
                            labelDuration.Content = ((startTimePulse - endTimeBloom).ToString("0.0") + " s");
                            labelStartTime.Content = (startTimePulse.ToString("0.0") + " s");
                        }


                        // Values of one pulse, plus all pulses together.
                        if (hit_ellipse.Name == "ellipseEndPulse")
                        {
                            DrawMultiblePulsesLines();
                            labelStartTime.Content = (endTimePulse.ToString("0.0") + " s");
                            labelDuration.Content = (pulseDuration.ToString("0.0") + " s");
                            labelVolume.Content = (volumeOnePulse.ToString("0") + " g");
                            labelPhaseVolume.Content = (volumeOnePulse * numberOfPulses).ToString("0") + " g";
                            labelFlow.Content = (pulseFlow.ToString("0.0") + " g/s");
                        }

                        // Pause between pulses and the time the second pulse starts.
                        if (hit_ellipse.Name == "ellipsePulseDelay")
                        {
                            DrawMultiblePulsesLines();
                            labelFlow.Visibility = Visibility.Hidden;
                            labelVolume.Visibility = Visibility.Hidden;
                            labelPhaseVolume.Visibility = Visibility.Hidden;
                            labelDuration.Content = (pulseDelay.ToString("0.0") + " s");
                            labelStartTime.Content = ((endTimePulse + pulseDelay).ToString("0.0") + " s");
                        }

                        if (hit_ellipse.Name == "ellipseStartDevelopmentPulse")
                        {
                            DrawMultiblePulsesLines();
                            labelFlow.Visibility = Visibility.Hidden;
                            labelVolume.Visibility = Visibility.Hidden;
                            labelPhaseVolume.Visibility = Visibility.Hidden;
                            // Pause between the last turbulence pulse and development.
                            labelDuration.Content = ((startTimeDevelopmentPulse - endTimePulse - (numberOfPulses - 1) * (pulseDelay + pulseDuration)).ToString("0.0") + " s");
                            labelStartTime.Content = (startTimeDevelopmentPulse.ToString("0.0") + " s");
                        }

                        // Values of one development pulse, plus all of them together.
                        if (hit_ellipse.Name == "ellipseEndDevelopmentPulse")
                        {
                            DrawMultiblePulsesLines();
                            labelStartTime.Content = (endTimeDevelopmentPulse.ToString("0.0") + " s");
                            labelDuration.Content = (developmentPulseDuration.ToString("0.0") + " s");
                            labelVolume.Content = (volumeOneDevelopmentPulse.ToString("0") + " g");
                            labelPhaseVolume.Content = (volumeOneDevelopmentPulse * numberOfDevelopmentPulses).ToString("0") + " g";
                            labelFlow.Content = (developmentPulseFlow.ToString("0.0") + " g/s");
                        }

                        // Pause between development pulses and the time the second one starts.
                        if (hit_ellipse.Name == "ellipseDevelopmentPulseDelay")
                        {
                            DrawMultiblePulsesLines();
                            labelFlow.Visibility = Visibility.Hidden;
                            labelVolume.Visibility = Visibility.Hidden;
                            labelPhaseVolume.Visibility = Visibility.Hidden;
                            labelDuration.Content = (developmentPulseDelay.ToString("0.0") + " s");
                            labelStartTime.Content = ((startTimeDevelopmentPulse + developmentPulseDuration + developmentPulseDelay).ToString("0.0") + " s");
                        }




                        // Return the ellipse that is hit (res).
                        return true;
                    }
                }
            }

            // The mouse is not over an ellipse, so hide the pulse values

            labelFlow.Visibility = Visibility.Hidden;
            // No marker under the mouse, so no values are shown.
            labelStartTime.Visibility = Visibility.Hidden;
            labelDuration.Visibility = Visibility.Hidden;
            labelVolume.Visibility = Visibility.Hidden;
            labelPhaseVolume.Visibility = Visibility.Hidden;

            // The out parameter must be set on every path.
            hit_ellipse = null;
            return false;
        }

        /// <summary>
        /// Squared distance between two points; e.g. points 3 px and 4 px apart on each axis give
        /// 25.
        /// </summary>
        private double FindDistanceToPointSquared(Point pt1, Point pt2)
        {
            double dx = pt1.X - pt2.X;
            double dy = pt1.Y - pt2.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Sets the time axis to 1.01 × total time when the recipe runs past it or fills less than
        /// 98% of it, and never below 200 s. Examples: 300 s gives 303 s; 137.19 s gives 138.6 s,
        /// raised to 200 s.
        /// </summary>
        private void ScaleGraphInDisplay()
        {

            // end time of total recipee exeeded the displaytime so increase
            if (totalExtractionTime > maxDisplayTime)
            {
                // Longer recipe: widen the axis with 1% room.
                maxDisplayTime = totalExtractionTime * 1.01;
            }

            // end time of total recipee smaller then display by 2% reduce
            if (totalExtractionTime < (maxDisplayTime * 0.98))
            {
                // Much shorter recipe: shrink the axis.
                maxDisplayTime = totalExtractionTime * 1.01;
            }

            // graph minimum is 200 seconds long
            if (maxDisplayTime < 200)
            {
                // The axis never shows less than 200 s.
                maxDisplayTime = 200;
            }

            // Redraws everything on the new scale.
            DrawMultiblePulsesLines();

        }

        #region buttons pulses

        /// <summary>
        /// Adds one turbulence pulse, up to 20, if the development pulses can give up its grams.
        /// </summary>
        private void ButtonPlusPulses_Click(object sender, RoutedEventArgs e)
        {
            // Kept so a refused pulse can be undone.
            double numberOfPulsesBefore = numberOfPulses;
            numberOfPulses = numberOfPulses + 1;
            // maximum of 20 pulses
            if (numberOfPulses > 20)
            {
                // Capped at 20 without changing anything else.
                numberOfPulses = 20;

            }
            else
            {
                // The new pulse adds one pulse of grams. Example with the starting values: 52.7 g
                // is below 80.5 g and is allowed.
                volumeIncrease = volumeOnePulse;
                if (potentialReductionVolume < volumeIncrease)
                {
                    // Not enough headroom: the count stays and nothing is pending.
                    numberOfPulses = numberOfPulsesBefore;
                    volumeIncrease = 0;
                }

                // Development moves by one pulse plus pause, or by zero when the pulse was
                // refused.
                startTimeDevelopmentPulse = startTimeDevelopmentPulse + (numberOfPulses - numberOfPulsesBefore) * (pulseDuration + pulseDelay);

            }


            // The drawing code reads the count from this label.
            labelNumberOfPulses.Content = Convert.ToString(numberOfPulses);

            // Redraws and applies volumeIncrease to the development pulses.
            DrawMultiblePulsesLines();
            ScaleGraphInDisplay();
        }

        private void ButtonMinusPulses_Click(object sender, RoutedEventArgs e)
        {
            // Removes one turbulence pulse, at least one remains.
            numberOfPulses = numberOfPulses - 1;
            // minimum of 1 pulse
            if (numberOfPulses < 1)
            {
                numberOfPulses = 1;
            }
            else
            {
                // A negative increase makes the development pulses longer by the removed grams.
                volumeIncrease = -volumeOnePulse;
                // Development moves earlier by one pulse plus pause.
                startTimeDevelopmentPulse = startTimeDevelopmentPulse - (pulseDuration + pulseDelay);
            }

            // The drawing code reads the count from this label.
            labelNumberOfPulses.Content = Convert.ToString(numberOfPulses);

            DrawMultiblePulsesLines();
            ScaleGraphInDisplay();
        }   // buttons for setting number of pulsation pulses during the pulsation phase

        /// <summary>
        /// Adds a development pulse, up to 20.
        /// </summary>
        private void ButtonPlusDevelopmentPulses_Click(object sender, RoutedEventArgs e)
        {
            // Kept so a refused pulse can be undone.
            double numberOfDevelopmentPulsesBefore = numberOfDevelopmentPulses;
            numberOfDevelopmentPulses = numberOfDevelopmentPulses + 1;
            if (numberOfDevelopmentPulses > 20)
            {
                // maximum of 20 pulses
                numberOfDevelopmentPulses = 20;

            }
            else
            {
                // Adds one development pulse of grams, spread over the new count when drawn.
                volumeIncrease = volumeOneDevelopmentPulse;
                // Example: going from 2 to 3 pulses of 52.7 g needs 52.7 × 2 / 3 ≈ 35.1 g of
                // headroom.
                if (potentialReductionVolume < volumeIncrease * numberOfDevelopmentPulsesBefore / numberOfDevelopmentPulses)
                {
                    // Not enough headroom: the count stays and nothing is pending.
                    numberOfDevelopmentPulses = numberOfDevelopmentPulsesBefore;
                    volumeIncrease = 0;
                }
            }

            // The drawing code reads the count from this label.
            labelNumberOfDevelopmentPulses.Content = Convert.ToString(numberOfDevelopmentPulses);

            DrawMultiblePulsesLines();
            ScaleGraphInDisplay();
        }

        private void ButtonMinusDevelopmentPulses_Click(object sender, RoutedEventArgs e)
        {
            // Removes a development pulse, at least one remains.
            numberOfDevelopmentPulses = numberOfDevelopmentPulses - 1;
            if (numberOfDevelopmentPulses < 1)
            {
                // minimum of 1 pulse
                numberOfDevelopmentPulses = 1;
            }
            else
            {
                // The remaining development pulses get longer by the removed grams when drawn.
                volumeIncrease = -volumeOneDevelopmentPulse;
            }

            labelNumberOfDevelopmentPulses.Content = Convert.ToString(numberOfDevelopmentPulses);

            DrawMultiblePulsesLines();
            ScaleGraphInDisplay();
        }   // buttons for setting number of development pulses during the development phase
        #endregion buttons pulses

        // buttons for setting temperature of the bloom extraction
        // maximum 99 degrees celcius
        // minimum 1 degree celcius
        #region button temperature
        private void ButtonPlusTemperatureBloom_Click(object sender, RoutedEventArgs e)
        {

            // Kept between 1 and 99 °C; files store it as °C + 273, e.g. 90 → 363.
            if (temperatureBloom < 99)
            {
                temperatureBloom = temperatureBloom + 1;
            }
            // The label always shows the stored value, even at a limit.
            labelTemperatureBloom.Content = Convert.ToString(temperatureBloom);
        }

        private void ButtonMinusTemperatureBloom_Click(object sender, RoutedEventArgs e)
        {
            // Lower limit 1 °C.
            if (temperatureBloom > 1)
            {
                temperatureBloom = temperatureBloom - 1;
            }
            labelTemperatureBloom.Content = Convert.ToString(temperatureBloom);
        }


        // buttons for setting temperature of the pulsation's extraction

        private void ButtonPlusTemperaturePulses_Click(object sender, RoutedEventArgs e)
        {

            // Same 1–99 °C range for the turbulence pulses.
            if (temperaturePulse < 99)
            {
                temperaturePulse = temperaturePulse + 1;
            }
            labelTemperaturePulses.Content = Convert.ToString(temperaturePulse);
        }

        private void ButtonMinusTemperaturePulses_Click(object sender, RoutedEventArgs e)
        {
            // Lower limit 1 °C.
            if (temperaturePulse > 1)
            {
                temperaturePulse = temperaturePulse - 1;
            }
            labelTemperaturePulses.Content = Convert.ToString(temperaturePulse);
        }

        // buttons for setting temperature of the development's extraction

        private void ButtonPlusTemperatureDevelopmentPulses_Click(object sender, RoutedEventArgs e)
        {
            // Same 1–99 °C range for the development pulses.
            if (temperatureDevelopment < 99)
            {
                temperatureDevelopment = temperatureDevelopment + 1;
            }
            labelTemperatureDevelopmentPulses.Content = Convert.ToString(temperatureDevelopment);
        }

        private void ButtonMinusTemperatureDevelopmentPulses_Click(object sender, RoutedEventArgs e)
        {

            // Lower limit 1 °C.
            if (temperatureDevelopment > 1)
            {
                temperatureDevelopment = temperatureDevelopment - 1;
            }


            labelTemperatureDevelopmentPulses.Content = Convert.ToString(temperatureDevelopment);
        }

        #endregion button temperature


        #region buttons for resulution water delivery

        private void buttonPlusResolution_Click(object sender, RoutedEventArgs e)
        {
            // "1.0" makes dragging snap to whole seconds and g/s; the drag handler compares this
            // exact text.
            labelDisplayResolution.Content = "1.0";
        }

        private void buttonMinusResolution_Click(object sender, RoutedEventArgs e)
        {
            // Any other text, here "0.1", makes dragging snap to tenths.
            labelDisplayResolution.Content = "0.1";
        }

        #endregion buttons for resulution water delivery



        #region buttons development extraction
        // increases volume  extracted during development phase
        private void buttonPlusVolume_Click(object sender, RoutedEventArgs e)
        {
            // The target only grows while the recipe ends before 1200 s.
            if (totalExtractionTime < maximumRecipeeTime)
            {
                // Steps of 10 g; a step past 2000 g is taken back.
                totalExtractionVolumeTarget = totalExtractionVolumeTarget + 10;
                if (totalExtractionVolumeTarget > totalExtractionVolumeTargetMax)
                {
                    totalExtractionVolumeTarget = totalExtractionVolumeTarget - 10;
                }
                // Shows the new target.
                labelTargetTotalVolume.Content = totalExtractionVolumeTarget;
                // The gap between target and delivered grams is added to the development pulses by
                // making them longer. Example: target 330 g, delivered 316 g: 14 g / 4.8 g/s / 2
                // pulses = 1.46 s longer each.
                double volumeDifferenceDevelopment = totalExtractionVolumeTarget - totalExtractionVolume;
                developmentPulseDuration = developmentPulseDuration + volumeDifferenceDevelopment / developmentPulseFlow / Convert.ToInt16(labelNumberOfDevelopmentPulses.Content);

                // Redraws, then fits the axis to the longer recipe.
                DrawMultiblePulsesLines();
                ScaleGraphInDisplay();
            }
        }

        // decreases volume extracted during development phase
        private void buttonMinusVolume_Click(object sender, RoutedEventArgs e)
        {
            // Steps of 10 g; a step below 200 g is taken back.
            totalExtractionVolumeTarget = totalExtractionVolumeTarget - 10;
            if (totalExtractionVolumeTarget < totalExtractionVolumeTargetMin)
            {
                totalExtractionVolumeTarget = totalExtractionVolumeTarget + 10;
            }
            // Shows the new target.
            labelTargetTotalVolume.Content = totalExtractionVolumeTarget;

            // Development pulses shrink by the gap spread over them, as when the target grows.
            double newDevelopmentPulseduration = developmentPulseDuration + (totalExtractionVolumeTarget - totalExtractionVolume) / developmentPulseFlow / Convert.ToInt16(labelNumberOfDevelopmentPulses.Content);
            double newDevelopmentPulseFlow = developmentPulseFlow;


            // Below the minimum length the pulse keeps 3 s and its flow is lowered to hit the
            // target instead. Example: 4 s at 5 g/s is 20 g a pulse; removing 15 g over 2 pulses
            // leaves 12.5 g, so 3 s at 4.17 g/s.
            if (newDevelopmentPulseduration < minimumPulseDuration)
            {
                //set minimim length
                newDevelopmentPulseduration = minimumPulseDuration;

                // recalculate flow to meet target
                newDevelopmentPulseFlow =
                    (developmentPulseDuration * developmentPulseFlow + (totalExtractionVolumeTarget - totalExtractionVolume) / Convert.ToInt16(labelNumberOfDevelopmentPulses.Content)) / newDevelopmentPulseduration;


                // If the flow would fall below 1 g/s, the step is undone and the pulses stay as
                // they were.
                if (newDevelopmentPulseFlow < minimumFlow)
                {
                    totalExtractionVolumeTarget = totalExtractionVolumeTarget + 10;
                    labelTargetTotalVolume.Content = totalExtractionVolumeTarget;

                    newDevelopmentPulseduration = developmentPulseDuration;
                    newDevelopmentPulseFlow = developmentPulseFlow;
                }
            }

            // The chosen length and flow become the development settings.
            developmentPulseDuration = newDevelopmentPulseduration;
            developmentPulseFlow = newDevelopmentPulseFlow;



            // Redraws, then fits the axis.
            DrawMultiblePulsesLines();
            ScaleGraphInDisplay();
        }
        #endregion buttons development extraction
        #endregion graph

        #region standard recipe read and save to file
        /// <summary>
        /// Saves the graph recipe as an expert file after asking for description, volume and
        /// vessel.
        /// </summary>
        private void SaveRecipe_Click(object sender, RoutedEventArgs e)
        {
            // Stays false unless the dialog is accepted and reports a valid recipe.
            bool validRecipe = false;




            // The dialog starts with the current target volume as whole grams and the current
            // vessel.
            ExpertRecipeSave expertSaveWindow = new ExpertRecipeSave(totalExtractionVolumeTarget.ToString("0"), recipeVessel);
            expertSaveWindow.Owner = this;
            expertSaveWindow.Topmost = true;

            //    Toon a dialog window for asking the user information how many water he or she wants to have in the cup.

            if (expertSaveWindow.ShowDialog() == true)
            {
                // The dialog decides whether the entered values are usable.
                validRecipe = expertSaveWindow.ValidRecipe;
            }

            if (validRecipe)
            {
                //finish current setup
                recipeName = expertSaveWindow.RecipeDescription;
                // The volume typed in the dialog becomes the new target.
                totalExtractionVolumeTarget = Convert.ToDouble(expertSaveWindow.RecipeVolume);
                recipeVessel = expertSaveWindow.RecipeVessel;
                teaTemperature = "";
                // The vessel value "tea recipe" marks a tea recipe with no vessel.
                if (recipeVessel == "tea recipe")
                {
                    beverageType = "tea";
                    recipeVessel = "";
                    // The "ad " start makes readRecipeFromFile look in the expert folder. Example:
                    // "ad house blend 320g".
                    fileName = "ad " + recipeName + " " + totalExtractionVolumeTarget.ToString() + "g";
                }
                else
                {
                    beverageType = "coffee";
                    // Coffee names also carry the vessel, e.g. "ad house blend 320g tall".
                    fileName = "ad " + recipeName + " " + totalExtractionVolumeTarget.ToString() + "g" + " " + recipeVessel;
                }


                // An existing name gets the first free suffix: with "x" and "x_1" present the new
                // file is "x_2".
                if (File.Exists(expertRecipeFolder + "\\" + fileName))
                {
                    int number = 1;

                    while (File.Exists(expertRecipeFolder  + "\\" + fileName + "_"  + number.ToString( )) && validRecipe)
                    {
                        number++;
                    }

                    fileName = fileName + "_" + number.ToString();
                }

                // Expert recipes go to the expert folder.
                selectedRecipeFolder = expertRecipeFolder;
                // Writes the current graph values to the new file.
                SaveRecipeToFile();

                // Shows the saved recipe's name above the graph.
                labelRecipeName.Content = recipeName;

                //sorting and display standard recipes in listbox
                SortingAndDisplayStandardRecipe();

            }
        }

        /// <summary>
        /// Creates each missing folder on its own; a failure is shown in a message box and start-up
        /// goes on.
        /// </summary>
        void CheckForFolders()
        {
            // The standard recipe folder.
            if (!Directory.Exists(standardRecipeFolder))
            {
                try
                {
                    Directory.CreateDirectory(standardRecipeFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // The expert recipe folder.
            if (!Directory.Exists(expertRecipeFolder))
            {
                try
                {
                    Directory.CreateDirectory(expertRecipeFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // The sets folder.
            if (!Directory.Exists(setsFolder))
            {
                try
                {
                    Directory.CreateDirectory(setsFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // The temp folder.
            if (!Directory.Exists(tempFolder))
            {
                try
                {
                    Directory.CreateDirectory(tempFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Raw rows of the last read recipe: tenths of a second, tenths of a g/s, kelvin and phase
        /// text, as in the file. Filled by readRecipeFromFile and read by SendRecipe; it holds at
        /// most 1025 rows, and rows past recipeLength keep older data but are not sent.
        /// </summary>
        public  string[,] recipeDataArray = new string[1025, 4];

        /// <summary>
        /// Writes the current recipe fields as a text file: a header of key=value lines, then after
        /// "Data" one row per phase step as "tenths of seconds;tenths of g/s;kelvin;phase". Times
        /// and flows are cut, not rounded, to tenths, so 6.75 s is stored as 67 and reads back as
        /// 6.7 s.
        /// </summary>
        void SaveRecipeToFile()
        {
            // the +1 represents the bloom phase
            int phaseCount = 1 + ((int)numberOfPulses * 2) + ((int)numberOfDevelopmentPulses * 2);

            // FileMode.Create replaces a file of the same name.
            StreamWriter sw = new StreamWriter(new FileStream(selectedRecipeFolder + "\\" + fileName, FileMode.Create));

            // readRecipeFromFile finds each header value by its key text.
            sw.WriteLine("Header");
            sw.WriteLine("machineType=ToneTouch03");
            sw.WriteLine("recipeName=" + recipeName);
            sw.WriteLine("vesselType=" + recipeVessel);
            sw.WriteLine("beverageType=" + beverageType);
            sw.WriteLine("totalVolume=" + totalExtractionVolumeTarget.ToString());
            // The key is spelled "recipLength", which is what readRecipeFromFile looks for.
            sw.WriteLine("recipLength=" + phaseCount.ToString());
            // Blank line before the data marker.
            sw.WriteLine("");
            // Rows after this line are data.
            sw.WriteLine("Data");

            // Bloom row: its length, flow and temperature, e.g. "67;80;364;bloom" for 6.75 s at 8
            // g/s and 91 °C.
            sw.WriteLine(((int)(endTimeBloom * 10)).ToString() + ";" + ((int)(bloomFlow * 10)).ToString() + ";" + (temperatureBloom + 273).ToString() + ";bloom");

            // Pause after bloom as a zero-flow row tagged turbulence; readRecipeFromFile counts it
            // among the turbulence rows, e.g. "200;0;0;turbulence".
            sw.WriteLine(((int)((startTimePulse - endTimeBloom) * 10)).ToString() + ";" + (0).ToString() + ";" + (0).ToString() + ";turbulence");


            // One row per pulse, with a zero-flow pause row between pulses only.
            for (int counter = 1; counter <= numberOfPulses; counter++)
            {
                // Example pulse row: "76;80;364;turbulence" for 7.6875 s at 8 g/s.
                sw.WriteLine(((int)(pulseDuration * 10)).ToString() + ";" + ((int)(pulseFlow * 10)).ToString() + ";" + (temperaturePulse + 273).ToString() + ";turbulence");

                //pulse delay (as determined)
                if (counter < numberOfPulses)
                {
                    // Pause rows hold only the length.
                    sw.WriteLine(((int)(pulseDelay * 10)).ToString() + ";" + (0).ToString() + ";" + (0).ToString() + ";turbulence");

                }
            }

            // Pause before development as a zero-flow extraction row: development start − end of
            // the last turbulence pulse. Example: 60.125 − 34.4375 − 15.6875 = 10 s, written as
            // "100;0;0;extraction".
            sw.WriteLine(((int)((startTimeDevelopmentPulse - endTimePulse - ((numberOfPulses - 1) * (pulseDuration + pulseDelay))) * 10)).ToString() + ";" + (0).ToString() + ";" + (0).ToString() + ";extraction");

            for (int counter = 1; counter <= numberOfDevelopmentPulses; counter++)
            {
                // Example development row: "246;50;362;extraction" for 24.6 s at 5 g/s and 89 °C.
                sw.WriteLine(((int)(developmentPulseDuration * 10)).ToString() + ";" + ((int)(developmentPulseFlow * 10)).ToString() + ";" + (temperatureDevelopment + 273).ToString() + ";extraction");
                //pulse delay (as determined)
                if (counter < numberOfDevelopmentPulses)
                {
                    // Pause rows between development pulses.
                    sw.WriteLine(((int)(developmentPulseDelay * 10)).ToString() + ";" + (0).ToString() + ";" + (0).ToString() + ";extraction");
                }
            }
            // Closing writes the file out.
            sw.Close();
        }


        // load recipe to current settings
        private void loadRecipe_Click(object sender, RoutedEventArgs e)
        {
            // Only expert recipes are offered while loading into the graph.
            loadExpertRecipeOnly = true;
            SelectRecipe();
            // Cleared so other dialogs list both folders again.
            loadExpertRecipeOnly = false;

            //write values to dispay information  

            labelTargetTotalVolume.Content = totalExtractionVolumeTarget;
            // Temperature labels get the values just read.
            labelTemperatureBloom.Content = temperatureBloom;
            labelTemperaturePulses.Content = temperaturePulse;
            labelTemperatureDevelopmentPulses.Content = temperatureDevelopment;
            // The graph code reads the pulse counts from these labels, so they must be set before
            // drawing.
            labelNumberOfPulses.Content = numberOfPulses;
            labelNumberOfDevelopmentPulses.Content = numberOfDevelopmentPulses;

            //update the graph 
            DrawMultiblePulsesLines();
            //Show recipe in display
            ScaleGraphInDisplay();

            // Shows the loaded recipe's name above the graph.
            labelRecipeName.Content = recipeName;

        }


        // read standard recipe
        void readRecipeFromFile()
        {
            // Reads the recipe file named by selectedRecipeFileName into the shared recipe fields
            // and recipeDataArray and fills the four button lines; without a name or file the
            // lines stay "_" and newRecipeLoadedFromFile is left as it was.
            recipeName = "_";
            firstLine = "_";
            secondLine = "_";
            thirdLine = "_";
            fourthLine = "_";

            // Empty or null means nothing was chosen.
            if (selectedRecipeFileName != "" && selectedRecipeFileName != null)
            {
                string filepathRecipe = standardRecipeFolder;

                // Names starting with "ad", as SaveRecipe_Click writes them, are read from the
                // expert folder, all others from the standard folder.
                if (selectedRecipeFileName.Substring(0, 2) == "ad")
                {
                    filepathRecipe = expertRecipeFolder;
                }


                //number of lines
                recipeLength = 0;
                // Data rows are only parsed after the "Data" line.
                bool dataPointsHasArrived = false;

                // Counts data rows read so far, from 1.
                int counterDataLine = 0;

                //chech of file exist
                if (File.Exists(filepathRecipe + "\\" + selectedRecipeFileName))
                {
                    //start pulses at zero
                    numberOfPulses = 0;
                    // Both counts are rebuilt from the rows of this file.
                    numberOfDevelopmentPulses = 0;

                    //read data in from beginfile
                    foreach (string line in File.ReadAllLines(filepathRecipe + "\\" + selectedRecipeFileName))
                    {
                        // A key is matched anywhere in the line and its value is the text after
                        // the first "=".
                        if (line.Contains("recipeName="))
                        {
                            recipeName = (line.Substring(line.IndexOf("=") + 1));
                        }

                        if (line.Contains("vesselType="))
                        {
                            recipeVessel = (line.Substring(line.IndexOf("=") + 1));
                        }

                        if (line.Contains("beverageType="))
                        {
                            beverageType = (line.Substring(line.IndexOf("=") + 1));
                        }

                        if (line.Contains("totalVolume="))
                        {
                            // The file's total volume becomes the target.
                            totalExtractionVolumeTarget = Convert.ToDouble((line.Substring(line.IndexOf("=") + 1)));
                        }


                        if (line.Contains("totalVolume="))
                        {
                            // The same value stands for the delivered grams shown on the button.
                            totalExtractionVolume = Convert.ToDouble((line.Substring(line.IndexOf("=") + 1)));
                        }

                        if (line.Contains("recipLength="))
                        {
                            // Later rows beyond this count are ignored.
                            recipeLength = Convert.ToInt32((line.Substring(line.IndexOf("=") + 1)));
                        }

                        // The flag is set at the end of the loop body, so the "Data" line itself
                        // is not parsed as a row.
                        if (dataPointsHasArrived)
                        {
                            counterDataLine++;
                            // Only the first recipeLength rows are used.
                            if (counterDataLine <= recipeLength)
                            {
                                char[] delimiterChars = { ';' };
                                // Four fields: time, flow, temperature, phase.
                                string[] data = line.Split(delimiterChars);

                                // Tenths become seconds and g/s, kelvin becomes °C, e.g. "67" →
                                // 6.7 s and "364" → 91 °C.
                                double timeInSeconds = Convert.ToDouble(data[0]) / 10;
                                double flowInGramPerSeconds = Convert.ToDouble(data[1]) / 10;
                                int temperatureInCelsius = Convert.ToInt32(data[2]) - 273;
                                string phase = data[3];

                                // The raw strings are kept so SendRecipe sends the same integers
                                // as in the file.
                                recipeDataArray[counterDataLine - 1, 0] = data[0];
                                recipeDataArray[counterDataLine - 1, 1] = data[1];
                                recipeDataArray[counterDataLine - 1, 2] = data[2];
                                recipeDataArray[counterDataLine - 1, 3] = data[3];
                               
                                // The bloom row gives bloom length, flow and temperature.
                                if (phase == "bloom")
                                {
                                    endTimeBloom = timeInSeconds;
                                    bloomFlow = flowInGramPerSeconds;
                                    temperatureBloom = temperatureInCelsius;
                                    // For tea the bloom temperature is the recipe temperature
                                    // shown on the button.
                                    if (beverageType == "tea")
                                    {
                                        teaTemperature = Convert.ToString(temperatureBloom);
                                    }
                                }

                                // Turbulence rows arrive as pause, pulse, delay, pulse, …; only
                                // the first three give values, and the rest are only counted.
                                if (phase == "turbulence")
                                {
                                    numberOfPulses = numberOfPulses + 1;

                                    if (numberOfPulses == 1)
                                    {
                                        // Row 1 is the pause after bloom, so the first pulse
                                        // starts at bloom end + pause.
                                        startTimePulse = endTimeBloom + timeInSeconds;
                                    }


                                    if (numberOfPulses == 2)
                                    {
                                        // Row 2 is the first pulse: its length, flow and
                                        // temperature.
                                        endTimePulse = startTimePulse + timeInSeconds;
                                        pulseDuration = timeInSeconds;
                                        pulseFlow = flowInGramPerSeconds;
                                        temperaturePulse = temperatureInCelsius;
                                    }

                                    if (numberOfPulses == 3)
                                    {
                                        // Row 3 is the pause between pulses.
                                        pulseDelay = timeInSeconds;
                                    }

                                }

                                // Extraction rows arrive as pause, pulse, delay, pulse, …, like
                                // the turbulence rows.
                                if (phase == "extraction")
                                {
                                    numberOfDevelopmentPulses = numberOfDevelopmentPulses + 1;
                                    if (numberOfDevelopmentPulses == 1)
                                    {
                                        // At this point numberOfPulses still counts turbulence
                                        // rows, 2 × pulses, so (count / 2) − 1 is pulses − 1.
                                        // Example: 4 rows for 2 pulses give 34.3 + 15.6 × 1 + 10 =
                                        // 59.9 s.
                                        startTimeDevelopmentPulse =
                                      endTimePulse + (pulseDuration + pulseDelay) * ((numberOfPulses / 2) - 1) + timeInSeconds;
                                    }


                                    if (numberOfDevelopmentPulses == 2)
                                    {
                                        // Row 2 is the first development pulse.
                                        endTimeDevelopmentPulse = startTimeDevelopmentPulse + timeInSeconds;
                                        developmentPulseDuration = timeInSeconds;
                                        developmentPulseFlow = flowInGramPerSeconds;
                                        temperatureDevelopment = temperatureInCelsius;
                                    }

                                    if (numberOfDevelopmentPulses == 3)
                                    {
                                        // Row 3 is the pause between development pulses.
                                        developmentPulseDelay = timeInSeconds;
                                    }
                                }
                            }
                        }

                        //start recording data when this text arrives
                        if (line.Contains("Data"))
                        {
                            // Rows after this line are data rows.
                            dataPointsHasArrived = true;
                        }
                    }

                    // Each phase's row count is pause + pulses + (pulses − 1) delays = 2 × pulses,
                    // so halving gives the pulse count; e.g. 4 rows → 2 pulses.
                    numberOfPulses = numberOfPulses / 2;
                    numberOfDevelopmentPulses = numberOfDevelopmentPulses / 2;

                    //present data in button
                    firstLine = recipeName;
                    // Volume line, e.g. "300 g".
                    secondLine = totalExtractionVolume.ToString() + " g";
                    thirdLine = recipeVessel;
                    // A recipe without a vessel but with a tea temperature shows the temperature
                    // instead.
                    if (recipeVessel == "" && teaTemperature != "")
                    {
                        thirdLine = teaTemperature + " °C";
                    }
                    
                    // Fourth line is the beverage type.
                    fourthLine = beverageType;

                    //resent mark that new data has been read from file
                    newRecipeLoadedFromFile = true;

                }
            }
        }
        #endregion standard recipe read and save to file

        /// <summary>
        /// Runs on every tab change: leaving the service tab writes pending edits, and entering it
        /// asks once for the service password unless already logged in.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // Clears the recipe name shown above the graph.
            labelRecipeName.Content = "";

            // The change after a service tab visit fires the save timer at once.
            if (serviceTabSelected)
            {
                serviceParameterSavingTimer.Stop();
                // Zero interval makes the next tick come right away.
                serviceParameterSavingTimer.Interval = TimeSpan.FromSeconds(0);
                serviceParameterSavingTimer.Start();
                // Only the first change after the visit triggers this.
                serviceTabSelected = false;
            }

            if (serviceScreen.IsSelected == true)
            {
                // Stays empty unless the dialog returns a text.
                string password = "";
                // Until logged in, every control that writes to the brewer is disabled.
                if (loginAsService == false)
                {
                    buttonPlusFlowCorrection.IsEnabled = false;
                    buttonMinusFlowCorrection.IsEnabled = false;
                    buttonPlusTemperatureCorrection.IsEnabled = false;
                    buttonMinusTemperatureCorrection.IsEnabled = false;
                    buttonUpdateLocationInformation.IsEnabled = false;
                    buttonUpgradeFirmware.IsEnabled = false;

                    // Opens the password dialog only once while the service tab stays selected.
                    if (inputBoxOpen == false)
                    {
                        inputBoxOpen = true;
                        InputName inputUserWindow = new InputName("input password to log into service screen :", "log in");

                        inputUserWindow.Owner = this;
                        inputUserWindow.Topmost = true;

                        if (inputUserWindow.ShowDialog() == true)
                        {
                            //mark that user selected a file
                            password = inputUserWindow.Name;
                        }
                    }
                }

                // A match with the fixed service password enables the editing controls for the
                // rest of the session.
                if (password == "SERVICE_PASSWORD_PLACEHOLDER")
                {
                    loginAsService = true;
                    buttonPlusFlowCorrection.IsEnabled = true;
                    buttonMinusFlowCorrection.IsEnabled = true;
                    buttonPlusTemperatureCorrection.IsEnabled = true;
                    buttonMinusTemperatureCorrection.IsEnabled = true;
                    buttonUpdateLocationInformation.IsEnabled = true;
                    buttonUpgradeFirmware.IsEnabled = true;
                    // The service list can choose brewers from now on.
                    listBoxToneFoundService.IsEnabled = true;
                    // Keeps the service tab selected after the dialog.
                    serviceScreen.IsSelected = true;
                }

                // Marks the visit so the next tab change saves.
                serviceTabSelected = true;
            }
            else
            {
                // Leaving the tab allows the password dialog to open on the next visit.
                inputBoxOpen = false;
            }
        }

        #region serviceFrame
        // save data to tone after x seconds
        private void ServiceParameterSavingTimer(object sender, EventArgs e)
        {
            // Runs once per arming, or directly before the selection changes. The pending flag is
            // cleared first, so a second call does nothing until another edit or a failed write.
            serviceParameterSavingTimer.Stop();
            // Cleared first, so a second call does nothing unless a new edit or a failure sets it
            // again.
            newServiceDataForSaving = false;
            try 
            { 
                    // Written only when at least one read/set pair differs.
                    bool saveToneData = false;
                    // Flow correction changed.
                    if (flowCorrectionSetValue != flowCorrectionReadValue)
                    {
                        saveToneData = true;
                    }

                    // Temperature correction changed.
                    if (temperatureCorrectionSetValue != temperatureCorrectionReadValue)
                    {
                        saveToneData = true;
                    }

                    // Location place changed.
                    if(locationSetValuePlace != locationReadValuePlace)
                    {
                        saveToneData = true;
                    }
                    // Location site changed.
                    if(locationSetValueSite != locationReadValueSite)
                    {
                        saveToneData = true;
                    }
                    // Name changed.
                    if(nameToneReadValue != nameToneSetValue)
                    {
                        saveToneData = true;
                    }





                // Nothing is sent when all pairs match.
                if (saveToneData)
                {
                    // The brewer is found by the name shown in labelSelectedTone, which is why
                    // OnSelectedTone saves before that label changes.
                    foreach (var tone in tone03List)
                    {
                        if (tone.Name == System.Convert.ToString(labelSelectedTone.Content).Replace("__", "_"))
                        {
                            // All five values are written together, whichever changed.
                            tone.FlowCorrection = flowCorrectionSetValue;
                            tone.TemperatureCorrection = temperatureCorrectionSetValue;
                            // Place and site are written as one location value.
                            Location toneLocation;
                            toneLocation.place = locationSetValuePlace;
                            toneLocation.site = locationSetValueSite;
                            tone.Location = toneLocation;
                            // The new name shows in the lists after the next scan.
                            tone.Name = nameToneSetValue;
                            // Logs the written name and serial number to the console.
                            Console.WriteLine("Tone Name Written: " + nameToneSetValue + " for Serial Number: " + labelSerialNumber.Content?.ToString());
                            
                            // Read equals set again, so the next save sees nothing to write.
                            flowCorrectionReadValue = flowCorrectionSetValue;
                            temperatureCorrectionReadValue = temperatureCorrectionSetValue;
                            locationReadValuePlace = locationSetValuePlace;
                            locationReadValueSite = locationSetValueSite;
                            nameToneReadValue = nameToneSetValue;

                        }
                    }
                }



            }
            catch(Exception ex)
            {
                // The edits stay pending, so the next save before the selection moves tries again.
                newServiceDataForSaving = true;
            }
        }


        // change flow correction factor
        private void buttonPlusFlowCorrection_Click(object sender, RoutedEventArgs e)
        {
            // Edits need a selected brewer to belong to.
            if (listBoxToneFound.SelectedItem != null)
            {
                // Range 0.8 to 1.2 in steps of 0.001.
                if (flowCorrectionSetValue < 1.2)
                {
                    flowCorrectionSetValue = flowCorrectionSetValue + 0.001;
                    // Rounding to three decimals drops the binary error of adding 0.001, so the
                    // value stays on the 0.001 grid.
                    flowCorrectionSetValue = Math.Round(flowCorrectionSetValue, 3);
                    // Three decimals, like the value read from the brewer.
                    labelFlowCorrection.Content = flowCorrectionSetValue.ToString("0.000");

                    // Arms the 10 s save; newServiceDataForSaving lets a selection change write it
                    // sooner.
                    serviceParameterSavingTimer.Interval = timeSpanServiceParameterSavingTimer;
                    serviceParameterSavingTimer.Start();
                    newServiceDataForSaving = true;
                }
            }
        }

        private void buttonMinusFlowCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxToneFound.SelectedItem != null)
            {
                // Lower limit 0.8.
                if (flowCorrectionSetValue > 0.8)
                {
                    flowCorrectionSetValue = flowCorrectionSetValue - 0.001;
                    // Rounding keeps the value on the 0.001 grid.
                    flowCorrectionSetValue = Math.Round(flowCorrectionSetValue, 3);
                    labelFlowCorrection.Content = flowCorrectionSetValue.ToString("0.000");

                    // Arms the 10 s save.
                    serviceParameterSavingTimer.Interval = timeSpanServiceParameterSavingTimer;
                    serviceParameterSavingTimer.Start();
                    newServiceDataForSaving = true;
                }
            }
        }

        private void buttonPlusTemperatureCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxToneFound.SelectedItem != null)
            {
                // Whole steps between -5 and 5.
                if (temperatureCorrectionSetValue < 5)
                {
                    temperatureCorrectionSetValue = temperatureCorrectionSetValue + 1;
                    labelTemperatureCorrection.Content = temperatureCorrectionSetValue;

                    // Arms the 10 s save.
                    serviceParameterSavingTimer.Interval = timeSpanServiceParameterSavingTimer;
                    serviceParameterSavingTimer.Start();
                    newServiceDataForSaving = true;
                }
            }
        }

        private void buttonMinusTemperatureCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxToneFound.SelectedItem != null)
            {
                // Lower limit -5.
                if (temperatureCorrectionSetValue > -5)
                {
                    temperatureCorrectionSetValue = temperatureCorrectionSetValue - 1;
                    labelTemperatureCorrection.Content = temperatureCorrectionSetValue;

                    // Arms the 10 s save.
                    serviceParameterSavingTimer.Interval = timeSpanServiceParameterSavingTimer;
                    serviceParameterSavingTimer.Start();
                    newServiceDataForSaving = true;
                }
            }
        }

        // update location information
        private void buttonUpdateLocationInformation_Click(object sender, RoutedEventArgs e)
        {
            // Location and name edits need a selected brewer.
            if (listBoxToneFound.SelectedItem != null)
            {
                // No save runs while the dialog is open.
                serviceParameterSavingTimer.Stop();

                // The dialog starts with the current edited name, site and place.
                InputSiteInformation inputWindow = new InputSiteInformation(nameToneSetValue, locationSetValueSite, locationSetValuePlace);

                inputWindow.Owner = this;
                inputWindow.Topmost = true;

                if (inputWindow.ShowDialog() == true)
                {
                    // Values are only taken when the dialog marks them valid.
                    if (inputWindow.InputValide == true)
                    {
                        locationSetValuePlace = inputWindow.NamePlace;
                        labelLocationInformationPlace.Content = inputWindow.NamePlace;

                        locationSetValueSite = inputWindow.NameSite;
                        labelLocationInformationSite.Content = inputWindow.NameSite;

                        nameToneSetValue = inputWindow.NameTone;
                        // Doubled underscores for WPF access-key text.
                        labelNameInformationTone.Content = inputWindow.NameTone.Replace("_", "__");

                        // Arms the 10 s save for the new values.
                        serviceParameterSavingTimer.Interval = timeSpanServiceParameterSavingTimer;
                        serviceParameterSavingTimer.Start();
                        newServiceDataForSaving = true;
                    }
                }
            }
        }

        //upgrade software and hardware
        private void buttonUpgradeFirmware_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected brewer.
            if (listBoxToneFound.SelectedItem != null)
            {
                // No service save runs during the upgrade.
                serviceParameterSavingTimer.Stop();

                foreach (var tone in tone03List)
                {
                    // Matches the list item directly; list items hold the plain brewer names.
                    if (tone.Name == System.Convert.ToString(listBoxToneFound.SelectedItem))
                    {
                        // The upgrade window gets the brewer itself.
                        FirmwareUpgradeWindow inputWindow = new FirmwareUpgradeWindow(tone);

                        inputWindow.Owner = this;
                        inputWindow.Topmost = true;

                        inputWindow.ShowDialog();
                        // Only the first brewer with that name is offered.
                        break;
                    }
                }
            }
        }



        #endregion serviceFrame

        #region connect to tone

        /// <summary>
        /// Guards tone03ListTemp between the worker that fills it and the completion handler that
        /// copies it.
        /// </summary>
        private object mLock = new object(); // used in enumerator during update

        /// <summary>
        /// Starts a scan unless the last one is still running.
        /// </summary>
        void SearchForNewToneDevicesTimer(object sender, EventArgs e)
        {
            // After the immediate first tick every later tick comes every 2 s.
            searchForNewToneDevicesTimer.Interval = timeSpanSearchForNewToneDevicesTimer;
            // RunWorkerAsync on a busy worker throws, so a running scan is left to finish.
            if (!backgroundWorkerToneConnection.IsBusy)
            {
                backgroundWorkerToneConnection.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Copies every brewer of the Touch03 type from the device manager into tone03ListTemp
        /// under the lock; any failure leaves the list as far as it got.
        /// </summary>
        void backgroundWorkerToneConnection_DoWork(object sender, DoWorkEventArgs e)
        {
            
                try
                {
                    lock (mLock)
                    {
                        // The list is rebuilt from scratch on each scan.
                        tone03ListTemp.Clear();
                        foreach (var device in toneDeviceManager.ToneDevices)
                        {
                            // The brewer with the name "ToneTouch03_00000" is left out of the
                            // list.
                            if (device.DeviceType == DeviceType.Touch03 && !(device.Name == "ToneTouch03_00000"))
                            {
                                // The type check above allows the cast.
                                tone03ListTemp.Add((Touch03)device);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        

        /// <summary>
        /// Runs on the UI thread: copies the scan result, rebuilds both lists sorted by name,
        /// selects the previous brewer again and clears the window when it is gone.
        /// </summary>
        void backgroundWorkerToneConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The old list is replaced in full.
                tone03List.Clear();

                // Copies under the same lock the worker uses.
                lock (mLock)
                {
                    tone03List.AddRange(tone03ListTemp);
                }

                // Clearing and filling the lists fires selection events that OnSelectedTone must
                // ignore.
                listBoxUpdateInProgress = true;

                // Clearing drops the current selection in both lists.
                listBoxToneFound.Items.Clear();
                listBoxToneFoundService.Items.Clear();
                foreach (var tone in tone03List)
                {


                    listBoxToneFound.Items.Add(tone.Name);
                    listBoxToneFoundService.Items.Add(tone.Name);

                }


                // A sort description with an empty property name sorts the items themselves, here
                // the brewer names; it is added once and stays.
                if (listBoxToneFound.Items.SortDescriptions.Count == 0)
                {
                    listBoxToneFound.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", ListSortDirection.Ascending));
                }
                if (listBoxToneFoundService.Items.SortDescriptions.Count == 0)
                {
                    listBoxToneFoundService.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", ListSortDirection.Ascending));
                }


                // Selections from here on are handled again.
                listBoxUpdateInProgress = false;


                // Selecting the previous brewer fires OnSelectedTone, which reads it again only if
                // it was lost or the name changed.
                for (int i = 0; i < listBoxToneFound.Items.Count; ++i)
                {
                    if (listBoxToneFound.Items[i].ToString() == nameOfSelectedToneInListbox)

                    {
                        // Found: select it and stop.
                        listBoxToneFound.SelectedIndex = i;
                        break;
                    }
                    else 
                    {
                        // Reaching the last item without a match marks the brewer as gone.
                        if ((i == listBoxToneFound.Items.Count -1) )
                        {
                            selectedToneLost = true;
                        }
                    }
                }

                // no tone present in listbox
                if (listBoxToneFound.Items.Count == 0)
                {
                    // An empty list means no brewer is left.
                    selectedToneLost = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while updating counts as losing the brewer.
                selectedToneLost = true;
            }


            if (selectedToneLost == true)
            {
                // A lost brewer leaves no data on screen.
                ClearValuesInGUI();
            }

        }




        #endregion connect to tone

        #region DHCP Mode
        /// <summary>
        /// Configures the DHCP server: it listens on the fixed server address at port 67, the
        /// standard DHCP server port, and hands out the rest of that /24 subnet with leases that
        /// never expire.
        /// </summary>
        private void DhcpServerInit()
        {
            // The argument is a folder in the public documents directory.
            dhcpServer = new CodePlex.JPMikkers.DHCP.DHCPServer(@"C:\Users\Public\Documents");
            dhcpServer.EndPoint = new IPEndPoint(IPAddress.Parse("192.168.1.1"), 67);
            dhcpServer.SubnetMask = IPAddress.Parse("255.255.255.0");
            // The pool covers every host address of the subnet except the server's.
            dhcpServer.PoolStart = IPAddress.Parse("192.168.1.2");
            dhcpServer.PoolEnd = IPAddress.Parse("192.168.1.254");
            dhcpServer.LeaseTime = CodePlex.JPMikkers.DHCP.Utils.InfiniteTimeSpan;
            // An offer not taken within 60 s is dropped.
            dhcpServer.OfferExpirationTime = TimeSpan.FromSeconds(60);
            // 576 bytes is the smallest datagram every IPv4 host must accept.
            dhcpServer.MinimumPacketSize = 576;
            // No extra DHCP options and no reserved addresses.
            dhcpServer.Options = new List<CodePlex.JPMikkers.DHCP.OptionItem>();
            dhcpServer.Reservations = new List<CodePlex.JPMikkers.DHCP.ReservationItem>();
        }

        /// <summary>
        /// Runs the server only while a wireless or Ethernet interface holds the server address;
        /// otherwise it stops a running server.
        /// </summary>
        private void DhcpServerStart()
        {
            // Becomes true only when the server address is found.
            bool interfaceOK = false;
            foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only wireless and Ethernet interfaces are checked.
                if (n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses are compared, as exact text.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && string.Compare(ip.Address.ToString(), "192.168.1.1") == 0)
                        {
                            interfaceOK = true;
                            // Leaves the inner loop; the outer loop goes on but cannot clear the
                            // flag.
                            break;
                        }
                    }
                }
            }


            if (interfaceOK)
            {
                // A running server is left as it is.
                if (!dhcpServer.Active)
                {
                    try
                    {
                        Console.WriteLine("Starting dhcp server...");
                        // A failed start is retried on the next timer tick.
                        dhcpServer.Start();
                    }
                    catch
                    {
                        Console.WriteLine("DHCP Server start failed");

                    }
                }
            }
            else
            {
                Console.WriteLine("network interface not available");
                // The server stops while the address is missing and starts again once it is back.
                if (dhcpServer.Active)
                {
                    dhcpServer.Stop();
                }
            }
        }

        /// <summary>
        /// Called every second by dhcpServerTimer.
        /// </summary>
        private void DhcpServerTimerCallback(object sender, EventArgs e)
        {
            DhcpServerStart();
        }
        #endregion DHCP Mode


    }


}
