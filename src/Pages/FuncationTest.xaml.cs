using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Function Test page: MainWindow's poll timer shows the wheel's live input here, and the
    /// buttons run the device tests.
    /// </summary>
    public partial class FuncationTest : UserControl
    {
        public FuncationTest(FWheel fw)
        {
            InitializeComponent();
        }
    }
}
