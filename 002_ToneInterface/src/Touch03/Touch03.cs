/*
 * Talks to a Touch 03 brewer on top of the base device's parameter reads and writes, adding
 * recipes, a temperature control setting and live program data. The constructor reads all four
 * recipes and the temperature setting once and caches them; GetRecipe and the
 * TemperatureControlSetting getter then answer from that cache, while ProgramData asks the device
 * on every access. Setters write to the device through the base SetParameter or through the recipe
 * write of the shared communication object. Parameter 12 carries the four control gains as 16
 * bytes and parameter 21 carries ten program values as 40 bytes, all as big-endian 4-byte
 * integers.
 */
using System.Linq;

namespace ToneInterface.Touch03
{
    /// <summary>
    /// Data structure for the Touch 03 device temperature control setting.
    /// </summary>
    public struct TemperatureControlSetting
    {
        public double kp;
        public double ki;
        public double kd;
        public double ku;

        /// <summary>
        /// Reset all settings to default values.
        /// </summary>
        public void setDefault()
        {
            // Defaults applied by ReceiveTemperatureControlSetting when the device's reply to
            // parameter 12 is not exactly 16 bytes, including the case of no answer, where the
            // size is 0.
            kp = 2.5;
            ki = 0.1;
            kd = 0.5;
            ku = 1.0;
        }
    }

    /// <summary>
    /// Data structure for the Touch 03 device program data.
    /// </summary>
    public class ProgramData
    {
        /// <summary>
        /// Filled by ReceiveProgramData from ten big-endian integers in the order these properties
        /// are declared; each stays 0 when the reply has the wrong size.
        /// </summary>
        public double ProgramTime { get; set; }
        public double TemperatureSetpoint { get; set; }
        public double TemperatureActualValueNtc { get; set; }
        public double TemperatureActualValueEfast { get; set; }
        public double EfastVoltage { get; set; }
        public double WaterHeatPowerSetpoint { get; set; }
        public double WaterHeatPowerActualValue { get; set; }
        public double FlowSetpoint { get; set; }
        public double FlowActualValue { get; set; }
        public double ValveSetpoint { get; set; }
    }

    /// <summary>
    /// Communication with a Touch 03 device.
    /// </summary>
    public class Touch03 : ToneDevice
    {
        #region private members
        /// <summary>
        /// Recipe slots 0 to 3; both the cache array and the range check in GetRecipe depend on it.
        /// </summary>
        private const int nRecipes = 4;
        /// <summary>
        /// The program data parameter must be this many 4-byte values, i.e. 40 bytes, or nothing is
        /// parsed.
        /// </summary>
        private const int nProgramDataValues = 10;

        /// <summary>
        /// Recipe cache; a slot is null when the device gave no reply for it, and GetRecipe retries
        /// such a slot.
        /// </summary>
        private Touch03Recipe[] mRecipes;
        private TemperatureControlSetting mTemperatureControlSetting;
        private ProgramData mProgramData;

        #endregion

        #region public members

        public TemperatureControlSetting TemperatureControlSetting
        {
            get
            {
                // Returns the copy read in the constructor or last assigned, without asking the
                // device. Being a struct, a caller who changes one gain must assign the whole
                // setting back for it to be sent.
                return mTemperatureControlSetting;
            }
            set
            {
                // The cache is updated before sending, so if SetParameter throws the getter still
                // returns the new value.
                mTemperatureControlSetting = value;
                SendTemperatureControlSetting(mTemperatureControlSetting);
            }
        }

        /// <summary>
        /// Getter for the program data.
        /// </summary>
        public ProgramData ProgramData
        {
            get
            {
                // Unlike the setting above this is not cached; each access is one parameter read
                // and a new object.
                return ReceiveProgramData();
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ip">IP address of the Touch 03 device.</param>
        public Touch03(string ip) : base(ip, DeviceType.Touch03)
        {
            int i;

            mRecipes = new Touch03Recipe[nRecipes];

            // receive all autoclave recipes from the device
            for (i = 0; i < nRecipes; i++)
            {
                // A null entry here is not an error; GetRecipe reads that slot again on first
                // request.
                mRecipes[i] = ReceiveRecipe(i);
            }

            // Read after the recipes; if the reply has the wrong size the setDefault values are
            // cached instead, and nothing is written back to the device.
            mTemperatureControlSetting = ReceiveTemperatureControlSetting();
        }

        /// <summary>
        /// Returns the autoclave recipe object of the requested recipe number.
        /// </summary>
        /// <param name="number">The number of the recipe. 0 = standard, 1 = steam, 2 = pressurized, 3 = test</param>
        /// <returns>The recipe object of the requested recipe.</returns>
        public Touch03Recipe GetRecipe(int number)
        {
            // Numbers outside 0 to 3 give null without touching the device; for example
            // GetRecipe(4) returns null.
            if ((number >= 0) && (number <= nRecipes-1))
            {
            	if (mRecipes[number] == null)
            	{
            		// Retry for a slot whose read failed at construction; if this read also yields
            		// null, null is returned and the next call tries again.
            		mRecipes[number] = ReceiveRecipe(number);
            	}
            	return mRecipes[number];
            }
            else
            {
            	return null;
            }
        }

        /// <summary>
        /// Sends the recipe to the slot of its number; GetRecipe then gives this recipe.
        /// </summary>
        /// <param name="recipe">The recipe, with its number 0 to 3.</param>
        public void SetRecipe(Touch03Recipe recipe)
        {
            // The device write comes first and the cache is replaced only after writeRecipe
            // returns, with recipe.Number serving both as device slot and as cache index.
            comInterface.writeRecipe(recipe.Number, recipe.GetBytes());
            mRecipes[recipe.Number] = recipe;
        }

        /// <summary>
        /// Receive the recipe from the Touch 03 device.
        /// </summary>
        /// <param name="number">The recipe number of the recipe to read.</param>
        private Touch03Recipe ReceiveRecipe(int number)
        {
            byte[] reply;
            
            reply = comInterface.readRecipe(number);
            // A null reply from readRecipe becomes a null recipe rather than an exception, which
            // the callers treat as not yet read.
            if (reply == null)
            {
                return null;
            }

            return new Touch03Recipe(reply);
        }
    
        /// <summary>
        /// Set the temperature control setting.
        /// </summary>
        /// <param name="temperatureControlSetting">The temperature control setting.</param>
        private void SendTemperatureControlSetting(TemperatureControlSetting temperatureControlSetting)
        {
            int idx = 0;
            uint value;
            Parameter parameter = new Parameter();

            // Same identifier that ReceiveTemperatureControlSetting reads; the layout is kp, ki,
            // kd, ku, four bytes each, most significant byte first.
            parameter.identifier = 12;
            parameter.size = 16;
            parameter.value = new byte[16];

            // Scaled to thousandths and the cast drops any fraction: kp 2.5 becomes 2500, sent as
            // 00 00 09 C4, and 2.5009 also goes out as 2500.
            value = (uint)(temperatureControlSetting.kp * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            value = (uint)(temperatureControlSetting.ki * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            value = (uint)(temperatureControlSetting.kd * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            value = (uint)(temperatureControlSetting.ku * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            // One write carries all four gains; a single gain cannot be changed alone.
            SetParameter(parameter);
        }

        /// <summary>
        /// Read the current temperature control setting.
        /// </summary>
        private TemperatureControlSetting ReceiveTemperatureControlSetting()
        {
            int idx = 0;
            uint value;

            TemperatureControlSetting temperatureControlSetting = new TemperatureControlSetting();

            Parameter parameter = GetParameter(12);

            // Any size other than 16, including 0 for no answer, yields the setDefault values
            // rather than zeros.
            if (parameter.size != 16)
            {
                temperatureControlSetting.setDefault();
                return temperatureControlSetting;
            }

            value = 0;
            // Unsigned assembly: bytes 00 00 00 64 give 100, so the gain reads as 0.1.
            value |= ((uint)parameter.value[idx++]) << 24;
            value |= ((uint)parameter.value[idx++]) << 16;
            value |= ((uint)parameter.value[idx++]) << 8;
            value |= ((uint)parameter.value[idx++]) << 0;
            temperatureControlSetting.kp = value / 1000.0;

            value = 0;
            value |= ((uint)parameter.value[idx++]) << 24;
            value |= ((uint)parameter.value[idx++]) << 16;
            value |= ((uint)parameter.value[idx++]) << 8;
            value |= ((uint)parameter.value[idx++]) << 0;
            temperatureControlSetting.ki = value / 1000.0;

            value = 0;
            value |= ((uint)parameter.value[idx++]) << 24;
            value |= ((uint)parameter.value[idx++]) << 16;
            value |= ((uint)parameter.value[idx++]) << 8;
            value |= ((uint)parameter.value[idx++]) << 0;
            temperatureControlSetting.kd = value / 1000.0;

            value = 0;
            value |= ((uint)parameter.value[idx++]) << 24;
            value |= ((uint)parameter.value[idx++]) << 16;
            value |= ((uint)parameter.value[idx++]) << 8;
            value |= ((uint)parameter.value[idx++]) << 0;
            temperatureControlSetting.ku = value / 1000.0;

            return temperatureControlSetting;
        }

        /// <summary>
        /// Read the current program data: Actual values of the progam an setpoints.
        /// </summary>
        private ProgramData ReceiveProgramData()
        {
            int idx = 0;
            int value;

            ProgramData programData = new ProgramData();

            // Parameter 21 is read fresh on every access to ProgramData.
            Parameter parameter = GetParameter(21);

            // A wrong size returns the new ProgramData with every property at 0, so callers cannot
            // tell a failed read from all-zero readings by the values alone.
            if (parameter.size != nProgramDataValues*4)
            {
                return programData;
            }

            value = 0;
            // Signed assembly: the int shift keeps the top byte's sign, so FF FF FF F6 gives -10
            // and ProgramTime -1.0, while 00 00 03 E8 gives 1000 and 100.0.
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.ProgramTime = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.TemperatureSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.TemperatureActualValueNtc = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.TemperatureActualValueEfast = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            // EfastVoltage is the only value here in thousandths: raw 1234 reads as 1.234.
            programData.EfastVoltage = value / 1000.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.WaterHeatPowerSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.WaterHeatPowerActualValue = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            programData.FlowSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            // FlowActualValue is in hundredths while FlowSetpoint above is in tenths: raw 150 is
            // 1.50 here but would be 15.0 as a setpoint.
            programData.FlowActualValue = value / 100.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            // The tenth value fills bytes 36 to 39, so the 40-byte reply is consumed exactly.
            programData.ValveSetpoint = value / 10.0;

            return programData;
        }

    }
}
