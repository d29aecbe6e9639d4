/*
 * Callback signature carrying a connection's name and whether it is now connected.
 */
namespace PanTilt.Core
{
    public delegate void ConnectChangeEvent(string connectName, bool isConnected);
}
