namespace ToneInterface.TouchE
{
    /// <summary>
    /// Pressure control setting
    /// </summary>
    public unsafe struct PressureControlSetting
    {
        /// <summary>
        /// KP value for pressure control
        /// </summary>
        public double kp;

        /// <summary>
        /// KI value for pressure control
        /// </summary>
        public double ki;

        /// <summary>
        /// KD value for pressure control
        /// </summary>
        public double kd;

        /// <summary>
        /// The pressure compensation offset values per pressure range.
        /// From low pressure to high pressure.
        /// </summary>
        public fixed int offsetArr[10];
    }
}
