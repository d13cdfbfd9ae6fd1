// Stand-in for the Plugin.Connectivity plug-in (CrossConnectivity.Current): the device's network state, connected
// unless the device console switches it off.
namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected { get; set; } = true;
    }
}
