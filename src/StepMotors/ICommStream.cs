/*
 * Abstracts the byte channel that Modbus.SendCmd talks through, with SerialStream wrapping a
 * System.IO.Ports.SerialPort. Callers poll Available, use ReadTimeout, then Write a request and
 * Read the reply; Write clears pending input first so stale bytes are not taken as the reply. A
 * null port is tolerated: the properties report 0, Read returns -1 and Write only logs. Dispose
 * closes the wrapped port, so the stream acts as its owner.
 */
namespace StepMotors
{
    using System.IO.Ports;
    using System;

    public interface ICommStream : IDisposable
    {
        /// <summary>
        /// Bytes received but not yet read; Modbus polls this while waiting for a reply.
        /// </summary>
        Int32 Available { get; }

        /// <summary>
        /// Modbus reuses this value in milliseconds as its own wait limit for each reply.
        /// </summary>
        Int32 ReadTimeout { get; set; }

        void Write(Byte[] buffer, Int32 offset, Int32 length);

        Int32 Read(Byte[] buffer, Int32 offset, Int32 length);
    }

    public class SerialStream : ICommStream
    {
        #region 字段

        /// <summary>
        /// May be null; every member checks for that before touching the port.
        /// </summary>
        private readonly SerialPort _serialPort;

        #endregion

        #region 属性

        public Int32 Available
        {
            get { return _serialPort?.BytesToRead ?? 0; }
        }

        public Int32 ReadTimeout
        {
            get
            {
                return _serialPort?.ReadTimeout ?? 0;
            }
            set
            {
                if (_serialPort != null)
                {
                    DebugLogger.WriteVerbose("Serial", $"Set ReadTimeout {value}ms, port={_serialPort.PortName}, isOpen={_serialPort.IsOpen}", DebugLogger.EnableVerboseSerial);
                    _serialPort.ReadTimeout = value;
                }
            }
        }

        #endregion

        #region 方法

        public Int32 Read(Byte[] buffer, Int32 offset, Int32 length)
        {
            if (_serialPort != null)
            {
                DebugLogger.WriteVerbose("Serial", $"Read begin, port={_serialPort.PortName}, isOpen={_serialPort.IsOpen}, offset={offset}, length={length}, available={_serialPort.BytesToRead}", DebugLogger.EnableVerboseSerial);
                // SerialPort.Read returns once at least one byte is available, possibly fewer than
                // length, and throws TimeoutException when nothing arrives within ReadTimeout;
                // HandleData relies on both behaviours.
                Int32 read = _serialPort.Read(buffer, offset, length);
                DebugLogger.WriteVerbose("Serial", $"Read end, port={_serialPort.PortName}, bytes={read}, available={_serialPort.BytesToRead}", DebugLogger.EnableVerboseSerial);
                return read;
            }
            else
            {
                DebugLogger.Write("Serial", "Read skipped because SerialPort is null");
                return -1;
            }
        }

        public void Write(Byte[] buffer, Int32 offset, Int32 length)
        {
            if (_serialPort != null)
            {
                DebugLogger.WriteVerbose("Serial", $"Write begin, port={_serialPort.PortName}, isOpen={_serialPort.IsOpen}, offset={offset}, length={length}, availableBeforeDiscard={_serialPort.BytesToRead}, data={buffer.PrintHex()}", DebugLogger.EnableVerboseSerial);
                // Input is discarded before each request so bytes left from an earlier or
                // abandoned exchange are not read as part of this reply.
                _serialPort.DiscardInBuffer();
                _serialPort.BaseStream.Flush();
                _serialPort.Write(buffer, offset, length);
                // Flushed after writing so the whole request is handed to the port before the
                // caller starts waiting for the reply.
                _serialPort.BaseStream.Flush();
                DebugLogger.WriteVerbose("Serial", $"Write end, port={_serialPort.PortName}, availableAfterWrite={_serialPort.BytesToRead}", DebugLogger.EnableVerboseSerial);
            }
            else
            {
                DebugLogger.Write("Serial", $"Write skipped because SerialPort is null, length={length}");
            }
        }

        public SerialStream(SerialPort serialPort)
        {
            _serialPort = serialPort;
            DebugLogger.Write("Serial", $"Create SerialStream, port={_serialPort?.PortName}, isOpen={_serialPort?.IsOpen}");
            // DiscardInBuffer is only valid on an open port, hence the IsOpen check; a port opened
            // later is not cleared here, but each Write clears it anyway.
            if (_serialPort?.IsOpen == true)
            {
                DebugLogger.WriteVerbose("Serial", $"Discard input buffer on create, port={_serialPort.PortName}, available={_serialPort.BytesToRead}", DebugLogger.EnableVerboseSerial);
                serialPort.DiscardInBuffer();
            }
        }

        public void Dispose()
        {
            DebugLogger.Write("Serial", $"Dispose SerialStream, port={_serialPort?.PortName}, isOpen={_serialPort?.IsOpen}");
            _serialPort?.Close();
        }
        #endregion
    }
}
