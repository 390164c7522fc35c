using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Pedal bar of the Function Test page: CurrentValue1 is the pedal travel, 0 to 1.
    /// </summary>
    public class PedalBar : ProgressBar
    {
        public double CurrentValue1
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
    }
}
