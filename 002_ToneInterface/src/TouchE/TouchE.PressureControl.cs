using System;

namespace ToneInterface.TouchE
{
    /// <summary>
    /// Power levels of the water heater that the TouchE controls.
    /// </summary>
    public struct WaterHeaterPower
    {
        public int LowLevel { get; set; }
        public int HighLevel { get; set; }
    }

    /// <summary>
    /// Data structure for the Touch Essentiel device program data.
    /// </summary>
    public class ProgramData
    {
        public double ProgramTime { get; set; }
        public double TemperatureSetpoint { get; set; }
        public double TemperatureActualValueNtc { get; set; }
        public double TemperatureActualValueEfast { get; set; }
        public double EfastVoltage { get; set; }
        public double WaterHeatPowerSetpoint { get; set; }
        public double WaterHeatPowerActualValue { get; set; }
        public double FlowSetpoint { get; set; }
        public double FlowActualValue { get; set; }
        public double PressureSetpoint { get; set; }
        public double PressureActualValue { get; set; }
        public double PumpMotorSetpoint { get; set; }
        public double VolumeTotalActualValue { get; set; }
        public double VolumeOutActualValue { get; set; }
    }

    public partial class TouchE
    {
        private const int nPressureOffsetValues = 10;

        /// <summary>
        /// Read the current pressure control setting: parameter 22, kp, ki and kd in thousandths,
        /// then the ten offsets. A reply of another size gives zeros.
        /// </summary>
        private unsafe PressureControlSetting ReceivePressureControlSetting()
        {
            int[] values = ReceiveValues(22, 3 + nPressureOffsetValues);

            PressureControlSetting retVal = new PressureControlSetting();
            retVal.kp = values[0] / 1000.0;
            retVal.ki = values[1] / 1000.0;
            retVal.kd = values[2] / 1000.0;
            for (int v = 0; v < nPressureOffsetValues; v++)
            {
                retVal.offsetArr[v] = values[3 + v];
            }

            return retVal;
        }

        /// <summary>
        /// Set the pressure control setting.
        /// </summary>
        /// <param name="pressureControlSetting">The pressure control setting.</param>
        private unsafe void SendPressureControlSetting(PressureControlSetting pressureControlSetting)
        {
            // The gains are rounded to thousandths, so 1.013 reads back as 1.013. Order kp, ki, kd,
            // offsets must match ReceivePressureControlSetting.
            int[] values = new int[3 + nPressureOffsetValues];
            values[0] = (int)Math.Round(pressureControlSetting.kp * 1000);
            values[1] = (int)Math.Round(pressureControlSetting.ki * 1000);
            values[2] = (int)Math.Round(pressureControlSetting.kd * 1000);
            for (int v = 0; v < nPressureOffsetValues; v++)
            {
                values[3 + v] = pressureControlSetting.offsetArr[v];
            }

            SendValues(22, values);
        }
    }
}
