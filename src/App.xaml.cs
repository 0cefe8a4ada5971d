using System.Windows;

namespace Melvovia
{
    public partial class App : Application
    {
    }
}
