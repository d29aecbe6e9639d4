/*
 * Declares three delegate signatures and a connection-type enum with two values. The delegates
 * carry a grab-completion status, nothing for a click, and a named connection change.
 */
using System;

namespace Singlechips
{
    public delegate void MeasureCompleteEvent(Enums.EnumGrabCompleteStatus completeStatus);

    public delegate void ClickEvent();

    public delegate void ConnectChangeEvent(string connectName, Boolean isConnected);

    public enum EnumConnectionType
    {
        PC_IN = 0,
        PC_OUT = 1
    }
}
