/*
 * Declares camera event callback signatures: parameterless ones for lifecycle and connection
 * changes, one carrying grabbed data, and one taking changed parameter types.
 */
namespace Cameras
{
    public delegate void CameraOpenedEvent();
    public delegate void CameraClosedEvent();
    public delegate void GrabStartedEvent();
    public delegate void GrabStoppedEvent();
    public delegate void ConnectionLostEvent();
    public delegate void GrabedDataEvent(GrabData grabData);
    public delegate void ParamChangedEvent(params EnumParamType[] paramType);
}
