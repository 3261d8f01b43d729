using System.Windows;

namespace Risovalka.NET
{
    public partial class App : Application
    {
    }
}
