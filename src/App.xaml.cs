using System.Windows;

namespace SOLSALIO
{
    public partial class App : Application
    {
    }
}
