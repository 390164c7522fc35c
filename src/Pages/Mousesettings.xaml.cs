using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Mouse Settings page: MainWindow fills its controls from the wheel's mouse block and reads
    /// them back in SaveChanges.
    /// </summary>
    public partial class Mousesettings : UserControl
    {
        public Mousesettings(FWheel fw)
        {
            InitializeComponent();
        }
    }
}
