using System.Windows;

namespace PellaNo
{
    public partial class App : Application
    {
    }
}
