using System.Windows;
using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Settings page: wheel rotation, pedal and paddle modes, and the calibrations.
    /// </summary>
    public partial class SETTINGS : UserControl
    {
        private FWheel fw;
        private bool bHShifterCalibrationStarted = false;

        public SETTINGS(FWheel fw, MainWindow mainWindow)
        {
            InitializeComponent();
            this.fw = fw;
        }

        private void btnHShifterCalibration_Click(object sender, RoutedEventArgs e)
        {
            // The first click starts the calibration; each later click moves it to the next step.
            if (bHShifterCalibrationStarted)
            {
                fw.HShifterCalibrationNext();
            }
            else
            {
                fw.HShifterCalibrationBegin();
                bHShifterCalibrationStarted = true;
            }
        }
    }
}
