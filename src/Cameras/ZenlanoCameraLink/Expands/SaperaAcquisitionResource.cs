/*
 * Immutable identity of one acquisition resource, made of server name, index and resource name, as
 * listed by ZenlanoCameraLinkExtern and passed to its constructor.
 */
namespace Cameras.ZenlanoCameraLink.Expands
{
    public sealed class SaperaAcquisitionResource
    {
        public SaperaAcquisitionResource(
            string serverName,
            int resourceIndex,
            string resourceName)
        {
            ServerName = serverName;
            ResourceIndex = resourceIndex;
            ResourceName = resourceName;
        }

        public string ServerName { get; private set; }

        public int ResourceIndex { get; private set; }

        public string ResourceName { get; private set; }

        public override string ToString()
        {
            // For server S, index 0 and name R this gives "S[0] R".
            return ServerName + "[" + ResourceIndex + "] " + ResourceName;
        }
    }
}
