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
        /// Read the current pressure control setting.
        /// </summary>
        private unsafe PressureControlSetting ReceivePressureControlSetting()
        {
            int idx = 0;
            int value;

            PressureControlSetting retVal = new PressureControlSetting();

            Parameter parameter = GetParameter(22);

            // Expected size is (3 + 10) * 4 = 52 bytes: kp, ki and kd in thousandths, then the ten
            // offsets. On any other size every value stays at zero.
            if (parameter.size != (3 + nPressureOffsetValues) * 4)
            {
                return retVal;
            }

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.kp = value / 1000.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.ki = value / 1000.0;

            value = 0;
            value |= ((int)parameter.value[idx++]) << 24;
            value |= ((int)parameter.value[idx++]) << 16;
            value |= ((int)parameter.value[idx++]) << 8;
            value |= ((int)parameter.value[idx++]) << 0;
            retVal.kd = value / 1000.0;

            for (int v = 0; v < nPressureOffsetValues; v++)
            {
                value = 0;
                value |= ((int)parameter.value[idx++]) << 24;
                value |= ((int)parameter.value[idx++]) << 16;
                value |= ((int)parameter.value[idx++]) << 8;
                value |= ((int)parameter.value[idx++]) << 0;
                retVal.offsetArr[v] = value;
            }

            return retVal;
        }

        /// <summary>
        /// Set the pressure control setting.
        /// </summary>
        /// <param name="pressureControlSetting">The pressure control setting.</param>
        private unsafe void SendPressureControlSetting(PressureControlSetting pressureControlSetting)
        {
            int idx = 0;
            int value;
            Parameter parameter = new Parameter();

            parameter.identifier = 22;
            parameter.size = (3 + nPressureOffsetValues) * 4;
            parameter.value = new byte[parameter.size];

            // The gains are rounded to thousandths, so 1.013 reads back as 1.013. Order kp, ki, kd,
            // offsets must match ReceivePressureControlSetting.
            value = (int)Math.Round(pressureControlSetting.kp * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            value = (int)Math.Round(pressureControlSetting.ki * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            value = (int)Math.Round(pressureControlSetting.kd * 1000);
            parameter.value[idx++] = (byte)(value >> 24);
            parameter.value[idx++] = (byte)(value >> 16);
            parameter.value[idx++] = (byte)(value >> 8);
            parameter.value[idx++] = (byte)(value >> 0);

            for (int v = 0; v < nPressureOffsetValues; v++)
            {
                value = pressureControlSetting.offsetArr[v];
                parameter.value[idx++] = (byte)(value >> 24);
                parameter.value[idx++] = (byte)(value >> 16);
                parameter.value[idx++] = (byte)(value >> 8);
                parameter.value[idx++] = (byte)(value >> 0);
            }

            SetParameter(parameter);
        }
    }
}
