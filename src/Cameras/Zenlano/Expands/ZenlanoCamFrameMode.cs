/*
 * Names two frame modes, Active and Callback, with explicit values 0 and 1.
 */
namespace Cameras.Zenlano.Expands
{
    internal enum ZenlanoCamFrameMode
    {
        Active = 0,
        Callback = 1
    }
}
