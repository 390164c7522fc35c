using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Settings page: wheel rotation, pedal and paddle modes, and the calibrations.
    /// </summary>
    public partial class SETTINGS : UserControl
    {
        public SETTINGS(FWheel fw, MainWindow mainWindow)
        {
            InitializeComponent();
        }
    }
}
