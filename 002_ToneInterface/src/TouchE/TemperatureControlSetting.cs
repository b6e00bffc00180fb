namespace ToneInterface.TouchE
{
    /// <summary>
    /// Temperature control setting
    /// </summary>
    public struct TemperatureControlSetting
    {
        /// <summary>
        /// The compensation value for the flow setpoint.
        /// An up/down type of control then has the setpoint: AC_flowsetpoint.value + AC_flowDiffGain.value
        /// </summary>
        public double FlowDiffGainValue;

        /// <summary>
        /// The phase duties compensation values for flow ranges
        /// without steam::  0.500, 0.650, 1.300, 1.900, 2.583, 4.000, 7.500 (in l/min)
        /// without steam:: And pressure ranges lower than the standard atmospheric pressure::  0.58, 1.0, 1.66, 3.0, 7.0 (in bars)
        /// with steam:: 5.5, 6.4, 9.5, 11.5, 15 (in l/min)
        /// with steam:: And pressure ranges higher or equal to atmospheric pressure ::  0.58, 1.0, 1.66, 3.0, 7.0 (inbars)
        /// </summary>
        public double[] PhaseCompensationValues;
    }
}
