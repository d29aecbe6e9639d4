/*
 * Parameterless callback signature for click notifications.
 */
namespace PanTilt.Core
{
    public delegate void ClickEvent();
}
