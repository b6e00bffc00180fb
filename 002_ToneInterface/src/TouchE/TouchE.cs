/*
 * Talks to a Touch Essentiel brewer through the base device's parameter access, adding recipes, a
 * grid of temperature control settings, a pressure control setting, a water heater power setting
 * and live program data. The constructor reads the four recipes and then each setting once into
 * private fields; the getters return those cached values and the setters store and then send them.
 * ProgramData alone is read from the device on each access. Parameter 12 holds the 7 by 5
 * temperature grid, 20 the water heater levels and 21 fourteen program values, each value a
 * big-endian 4-byte integer.
 */
using System.Linq;

namespace ToneInterface.TouchE
{
    /// <summary>
    /// Communication with a Touch Essentiel device.
    /// </summary>
    public partial class TouchE : ToneDevice
    {
        #region private members
        /// <summary>
        /// Recipe slots 0 to 3, used for the cache size and for GetRecipe's range check.
        /// </summary>
        private const int nRecipes = 4;
        /// <summary>
        /// Rows of the temperature grid, one per flow range; together with the next two constants
        /// it fixes parameter 12 at 7 * 5 * 28 = 980 bytes.
        /// </summary>
        private const int nFlowCompensationValues = 7;
        private const int nPressureCompensationValues = 5;
        /// <summary>
        /// Phase values per grid cell; each cell also carries one gain, so a cell takes (6 + 1) * 4
        /// = 28 bytes.
        /// </summary>
        private const int nPhaseValues = 6;
        
        // flow diff gain is limited
        private const double flowDiffGainValueMax = 2.0;
        private const double flowDiffGainValueMin = 0.5;
        /// <summary>
        /// Program data must be 14 values, i.e. 56 bytes, or nothing is parsed.
        /// </summary>
        private const int nProgramDataValues = 14;

        /// <summary>
        /// A slot stays null when the device gave no reply for it, and GetRecipe retries it.
        /// </summary>
        private TouchERecipe[] mRecipes;

        private TemperatureControlSetting[,] mTemperatureControlSetting;
        private PressureControlSetting mPressureControlSetting;
        private WaterHeaterPower mWaterHeaterPower;
        private ProgramData mProgramData;

        #endregion

        #region public members

        public TemperatureControlSetting[,] TemperatureControlSetting
        {
            get
            {
                // Returns the cached array itself, so edits to its cells change the cache but
                // reach the device only when an array is assigned through the setter.
                return mTemperatureControlSetting;
            }
            set
            {
                // Stored before sending, so the cache holds the new grid even if SetParameter
                // throws.
                mTemperatureControlSetting = value;
                SendTemperatureControlSetting(mTemperatureControlSetting);
            }
        }

        public PressureControlSetting PressureControlSetting
        {
            get
            {
                // Returns a struct copy; change the copy and assign it back to send it.
                return mPressureControlSetting;
            }
            set
            {
                mPressureControlSetting = value;
                SendPressureControlSetting(mPressureControlSetting);
            }
        }

        /// <summary>
        /// The power setting for the water heater device that is controlled
        /// by the TouchE.
        /// </summary>
        public WaterHeaterPower WaterHeaterPower
        {
            get
            {
                return mWaterHeaterPower;
            }
            set
            {
                mWaterHeaterPower = value;
                // Stored, then sent as parameter 20 with LowLevel and HighLevel in that order; the
                // getter returns this cached copy without asking the device.
                SendWaterHeaterPower(mWaterHeaterPower);
            }
        }

        /// <summary>
        /// Getter for the program data.
        /// </summary>
        public ProgramData ProgramData
        {
            get
            {
                // Not cached; each access is one read of parameter 21.
                return ReceiveProgramData();
            }
        }

        #endregion

        /// <summary>
        /// Instance initializers run before the constructor body, so both arrays exist when the
        /// constructor calls ReceiveTemperatureControlSetting.
        /// </summary>
        private readonly double[] phaseCompensationDefault = new double[] { 0, 0, 0, 0, 0, 0 };
        private readonly double[] phaseCompensationMaxValue = new double[] { 5, 5, 15, 15, 5, 5 };

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ip">IP address of the Touch Essentiel device.</param>
        public TouchE(string ip) : base(ip, DeviceType.TouchE)
        {
            int i;

            mRecipes = new TouchERecipe[nRecipes];

            // receive all autoclave recipes from the device
            for (i = 0; i < nRecipes; i++)
            {
                // A null entry here is not an error; GetRecipe reads that slot again on first
                // request.
                mRecipes[i] = ReceiveRecipe(i);
            }

            // Each of these three settings is one parameter read done once here; later getters
            // return what these reads gave until a setter replaces it.
            mTemperatureControlSetting = ReceiveTemperatureControlSetting();
            mPressureControlSetting = ReceivePressureControlSetting();
            // Read last; if its reply is not 8 bytes the cached value is a freshly constructed
            // WaterHeaterPower, and nothing is written back.
            mWaterHeaterPower = ReceiveWaterHeaterPower();
        }

        /// <summary>
        /// Returns the autoclave recipe object of the requested recipe number.
        /// </summary>
        /// <param name="number">The number of the recipe. 0 = standard, 1 = steam, 2 = pressurized, 3 = test</param>
        /// <returns>The recipe object of the requested recipe.</returns>
        public TouchERecipe GetRecipe(int number)
        {
            // Numbers outside 0 to 3 give null without asking the device.
            if ((number >= 0) && (number <= nRecipes-1))
            {
            	if (mRecipes[number] == null)
            	{
            		// Retry for a slot whose constructor read gave null; a second null is returned
            		// as is and retried on the next call.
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
        /// Receive the recipe from the Touch Essentiel device.
        /// </summary>
        /// <param name="number">The recipe number of the recipe to read.</param>
        private TouchERecipe ReceiveRecipe(int number)
        {
            byte[] reply;
            
            reply = comInterface.readRecipe(number);
            // A null reply becomes a null recipe, which GetRecipe treats as not yet read.
            if (reply == null)
            {
                return null;
            }

            return new TouchERecipe(reply);
        }

        /// <summary>
        /// Read the current temperature control setting.
        /// </summary>
        private TemperatureControlSetting[,] ReceiveTemperatureControlSetting()
        {
            int idx = 0;
            int value;

            // Every cell is filled first with a zero gain and its own six zero phase values, so
            // callers get a full 7 x 5 grid even when the device reply is rejected below.
            TemperatureControlSetting[,] retVal = new TemperatureControlSetting[nFlowCompensationValues, nPressureCompensationValues];
            
            for (int f = 0; f < nFlowCompensationValues; f++)
            {
                for(int p = 0; p < nPressureCompensationValues; p++)
                {
                    // Each cell gets its own clone, so the parse loop below writing the phase
                    // values of one cell does not change any other cell.
                    retVal[f, p] = new TemperatureControlSetting { PhaseCompensationValues = (double[])phaseCompensationDefault.Clone() };
                }
            }

            Parameter parameter = GetParameter(12);

            // Expected size is 7 * 5 * (6 * 4 + 4) = 980 bytes: per flow/pressure cell one 4-byte
            // gain followed by six 4-byte phase values. On any other size the grid of zeros is
            // returned and nothing is parsed.
            if (parameter.size != nFlowCompensationValues * nPressureCompensationValues * ((nPhaseValues * 4) + 4))
            {
                return retVal;
            }

            // Cells come flow-major: cell [f, p] starts at byte (f * 5 + p) * 28, so [1, 2] starts
            // at 196, with its gain at bytes 196 to 199 and its six phase values at 200 to 223.
            for (int f = 0; f < nFlowCompensationValues; f++)
            {
                for (int p = 0; p < nPressureCompensationValues; p++)
                {
                    value = 0;
                    value |= ((int)parameter.value[idx++]) << 24;
                    value |= ((int)parameter.value[idx++]) << 16;
                    value |= ((int)parameter.value[idx++]) << 8;
                    value |= ((int)parameter.value[idx++]) << 0;
                    // Thousandths, signed: raw 1500 gives a gain of 1.5 and FF FF FC 18 gives
                    // -1.0.
                    retVal[f,p].FlowDiffGainValue = value / 1000.0;

                    // Six phase values follow each gain; idx runs on across cells without reset,
                    // so the byte layout must match the grid exactly.
                    for (int v = 0; v < nPhaseValues; v++)
                    {
                        value = 0;
                        value |= ((int)parameter.value[idx++]) << 24;
                        value |= ((int)parameter.value[idx++]) << 16;
                        value |= ((int)parameter.value[idx++]) << 8;
                        value |= ((int)parameter.value[idx++]) << 0;
                        retVal[f, p].PhaseCompensationValues[v] = value / 1000.0;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Set the temperature control setting.
        /// </summary>
        /// <param name="temperatureControlSetting">The temperature control setting.</param>
        private void SendTemperatureControlSetting(TemperatureControlSetting[,] temperatureControlSetting)
        {
            int idx = 0;
            int value;
            Parameter parameter = new Parameter();

            parameter.identifier = 12;
            // Always the full 980 bytes, so the array passed in must be at least 7 by 5 and every
            // cell needs a PhaseCompensationValues array of at least six entries, or indexing
            // throws before anything is sent.
            parameter.size = nFlowCompensationValues * nPressureCompensationValues * ((nPhaseValues * 4) + 4);
            parameter.value = new byte[parameter.size];

            // Cells are written in the same flow-major order in which
            // ReceiveTemperatureControlSetting reads them.
            for (int f = 0; f < nFlowCompensationValues; f++)
            {
                for (int p = 0; p < nPressureCompensationValues; p++)
                {
                    // The cast drops the fraction after scaling: a gain of 1.5 goes out as 1500,
                    // and 1.5004 also as 1500.
                    value = (int)(temperatureControlSetting[f,p].FlowDiffGainValue * 1000);
                    parameter.value[idx++] = (byte)(value >> 24);
                    parameter.value[idx++] = (byte)(value >> 16);
                    parameter.value[idx++] = (byte)(value >> 8);
                    parameter.value[idx++] = (byte)(value >> 0);

                    for (int v = 0; v < nPhaseValues; v++)
                    {
                        value = (int)(temperatureControlSetting[f, p].PhaseCompensationValues[v] * 1000);
                        parameter.value[idx++] = (byte)(value >> 24);
                        parameter.value[idx++] = (byte)(value >> 16);
                        parameter.value[idx++] = (byte)(value >> 8);
                        parameter.value[idx++] = (byte)(value >> 0);
                    }
                }
            }

            // One write carries the whole grid; a single cell cannot be changed alone.
            SetParameter(parameter);
        }

        /// <summary>
        /// Read the current power setting for the water heater.
        /// </summary>
        private WaterHeaterPower ReceiveWaterHeaterPower()
        {
            int idx = 0;
            uint value;

            WaterHeaterPower retVal = new WaterHeaterPower();

            // Parameter 20 holds LowLevel then HighLevel as raw integers with no scaling.
            Parameter parameter = GetParameter(20);

            // On any size other than 8, including 0 for no reply, the freshly constructed
            // WaterHeaterPower is returned unchanged.
            if (parameter.size != 8)
            {
                return retVal;
            }

            value = 0;
            value |= ((uint)parameter.value[idx++]) << 24;
            value |= ((uint)parameter.value[idx++]) << 16;
            value |= ((uint)parameter.value[idx++]) << 8;
            value |= ((uint)parameter.value[idx++]) << 0;
            // The uint is reinterpreted as int, so FF FF FF FF reads as -1; SendWaterHeaterPower
            // casts back to uint, keeping the same four bytes.
            retVal.LowLevel = (int)value;

            value = 0;
            value |= ((uint)parameter.value[idx++]) << 24;
            value |= ((uint)parameter.value[idx++]) << 16;
            value |= ((uint)parameter.value[idx++]) << 8;
            value |= ((uint)parameter.value[idx++]) << 0;
            retVal.HighLevel = (int)value;

            return retVal;
        }

        /// <summary>
        /// Set the water heater power setting.
        /// </summary>
        /// <param name="waterHeaterPower">The water heater power setting.</param>
        private void SendWaterHeaterPower(WaterHeaterPower waterHeaterPower)
        {
            int idx = 0;
            uint value;
            Parameter parameter = new Parameter();

            parameter.identifier = 20;
            parameter.size = 8;
            parameter.value = new byte[parameter.size];

            // The int-to-uint cast keeps the bit pattern: LowLevel 300 goes out as 00 00 01 2C.
            value = (uint)(waterHeaterPower.LowLevel);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            value = (uint)(waterHeaterPower.HighLevel);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            SetParameter(parameter);
        }

        /// <summary>
        /// Read the current program data: Actual values of the progam an setpoints.
        /// </summary>
        private ProgramData ReceiveProgramData()
        {
            int idx = 0;
            int value;

            ProgramData retVal = new ProgramData();

            Parameter parameter = GetParameter(21);

            // A wrong size returns the new ProgramData as constructed, with no value taken from
            // the reply.
            if (parameter.size != nProgramDataValues * 4)
            {
                return retVal;
            }

            // Signed decoding, as for every value below: FF FF FF F6 gives -10 and ProgramTime
            // -1.0; the scale is tenths unless another divisor is shown.
            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.ProgramTime = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.TemperatureSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.TemperatureActualValueNtc = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.TemperatureActualValueEfast = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            // EfastVoltage is in thousandths: raw 1234 reads as 1.234.
            retVal.EfastVoltage = value / 1000.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.WaterHeatPowerSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.WaterHeatPowerActualValue = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.FlowSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            // From here flow, pressure and volumes are in hundredths, while PumpMotorSetpoint is
            // in tenths: raw 250 gives FlowActualValue 2.50 but PumpMotorSetpoint 25.0.
            retVal.FlowActualValue = value / 100.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.PressureSetpoint = value / 100.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.PressureActualValue = value / 100.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.PumpMotorSetpoint = value / 10.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            // The last two values fill bytes 48 to 55, so the 56-byte reply is consumed exactly.
            retVal.VolumeTotalActualValue = value / 100.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.VolumeOutActualValue = value / 100.0;

            return retVal;
        }
    }
}
