namespace SCalcTextBox
{
    /// <summary>
    /// The calculator text box that SCalcTypeBox switches between display modes. Only the modes
    /// are here; the rest of the control is not part of this repository.
    /// </summary>
    public class SCalcTextBox
    {
        /// <summary>
        /// How a result is shown: real, integer, hexadecimal or binary. SCalcTypeBox lays out one
        /// label per mode in this order.
        /// </summary>
        public enum DisplayMode
        {
            Real,
            Integer,
            Hex,
            Binary
        }
    }
}
