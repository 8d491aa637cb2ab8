namespace NewControlCentre
{
    public partial class App : System.Windows.Application
    {
    }
}
