using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Tuning Menu page: the wheel angle.
    /// </summary>
    public partial class TuningMenu : UserControl
    {
        public TuningMenu(FWheel fw)
        {
            InitializeComponent();
        }
    }
}
