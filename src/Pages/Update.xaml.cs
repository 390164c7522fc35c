/*
 * Creates the Update page's controls; the wheel passed in is neither kept nor used.
 */
using System.Windows.Controls;

namespace SOLSALIO.Pages
{
    /// <summary>
    /// Update page.
    /// </summary>
    public partial class Update : UserControl
    {
        public Update(FWheel fw)
        {
            InitializeComponent();
        }
    }
}
