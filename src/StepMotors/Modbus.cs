/*
 * Sends Modbus commands over an ICommStream and turns each reply into a typed result, and supplies
 * the byte-order helpers the command classes use for register values. SendCmd locks the stream,
 * writes the frame from cmd.Send(), and hands reading to HandleData, which waits for the first
 * byte, reads until cmd.ReceiveLength bytes or an exception reply arrive, then runs cmd.Check and
 * cmd.Handle. One timeout is retried by resending the same frame; other failures are logged and
 * rethrown. _commandSequence numbers each call for the log lines.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using StepMotors.Cmd;

namespace StepMotors
{
    public static class Modbus
    {
        /// <summary>
        /// Number of resends after a timeout: with 1, a command is written at most twice before the
        /// TimeoutException reaches the caller.
        /// </summary>
        private const int TimeoutRetryCount = 1;
        /// <summary>
        /// Shared by all streams and threads; only Interlocked.Increment changes it, giving each
        /// SendCmd call a distinct id in the log.
        /// </summary>
        private static int _commandSequence;

        /// <summary>
        /// 根据序列决定高位在前(true)还是低位在前
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="lowFirst"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        internal static Int32 ToInt32(this Byte[] buf, Boolean lowFirst, Int32 start)
        {
            // lowFirst true uses BitConverter's host order directly; false copies four bytes and
            // reverses them, which on a little-endian host decodes big-endian data, e.g. 00 00 01
            // F4 gives 500.
            if (lowFirst)
            {
                return BitConverter.ToInt32(buf, start);
            }
            else
            {
                Byte[] tBuf = new Byte[4];
                Array.Copy(buf, start, tBuf, 0, tBuf.Length);
                Array.Reverse(tBuf, 0, tBuf.Length);
                return BitConverter.ToInt32(tBuf, 0);
            }
        }
        /// <summary>
        /// 根据序列决定高位在前(true)还是低位在前
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="lowFirst"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        internal static Single ToSingle(this Byte[] buf, Boolean lowFirst, Int32 start)
        {
            // Same byte handling as ToInt32, but the four bytes are reinterpreted as an IEEE 754
            // float.
            if (lowFirst)
            {
                return BitConverter.ToSingle(buf, start);
            }
            else
            {
                Byte[] tBuf = new Byte[4];
                Array.Copy(buf, start, tBuf, 0, tBuf.Length);
                Array.Reverse(tBuf, 0, tBuf.Length);
                return BitConverter.ToSingle(tBuf, 0);
            }
        }
        /// <summary>
        /// 根据序列决定高位在前(true)还是低位在前
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="lowFirst"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        internal static UInt16 ToUInt16(this Byte[] buf, Boolean lowFirst, Int32 start)
        {
            // Two-byte version: with lowFirst false, bytes 00 10 at start are reversed to 10 00
            // and read as 16.
            if (lowFirst)
            {
                return BitConverter.ToUInt16(buf, start);
            }
            else
            {
                Byte[] tBuf = new Byte[2];
                Array.Copy(buf, start, tBuf, 0, tBuf.Length);
                Array.Reverse(tBuf, 0, tBuf.Length);
                return BitConverter.ToUInt16(tBuf, 0);
            }
        }

        internal static Byte[] GetBytes(this Int16 value, Boolean lowFirst)
        {
            // Inverse of the decoders: lowFirst false reverses BitConverter's output, so on a
            // little-endian host Int16 1 becomes {00, 01}.
            if (lowFirst)
            {
                return BitConverter.GetBytes(value);
            }
            else
            {
                Byte[] array = BitConverter.GetBytes(value);
                Array.Reverse(array);
                return array;
            }
        }

        internal static Byte[] GetBytes(this Int32 value, Boolean lowFirst)
        {
            // Int32 500 with lowFirst false yields {00, 00, 01, F4} on a little-endian host.
            if (lowFirst)
            {
                return BitConverter.GetBytes(value);
            }
            else
            {
                Byte[] array = BitConverter.GetBytes(value);
                Array.Reverse(array);
                return array;
            }
        }

        public static T SendCmd<T>(this ICommStream stream, BaseCmd<T> cmd)
        {
            Int32 commandId = Interlocked.Increment(ref _commandSequence);
            String commandName = cmd.GetType().Name;
            Boolean logCommand = ShouldLogCommand(commandName);
            DebugLogger.WriteVerbose(
                nameof(Modbus),
                $"#{commandId} wait lock, cmd={commandName}",
                DebugLogger.EnableVerboseModbus);
            // Locking the stream object serializes whole request and reply exchanges across
            // threads, so one caller never reads another's reply; this holds only when every
            // caller locks the same instance.
            lock (stream)
            {
                // The frame is built once and reused unchanged on the retry.
                Byte[] sendBuffer = cmd.Send();
                Int32 attempt = 0;
                Stopwatch commandTimer = Stopwatch.StartNew();
                while (true)
                {
                    if (logCommand)
                    {
                        DebugLogger.Write(nameof(Modbus), $"#{commandId} attempt {attempt + 1} TX {commandName}, expect={cmd.ReceiveLength}, send={sendBuffer.PrintHex()}");
                    }
                    else
                    {
                        DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} attempt {attempt + 1} TX {commandName}, expect={cmd.ReceiveLength}, availableBeforeWrite={stream.Available}, send={sendBuffer.PrintHex()}", DebugLogger.EnableVerboseModbus);
                    }
                    // Each attempt resends; SerialStream.Write discards pending input first, so
                    // late bytes from a timed-out attempt are dropped before the resend.
                    stream.Write(sendBuffer, 0, sendBuffer.Length);
                    try
                    {
                        T result = HandleData(stream, cmd, sendBuffer, commandId, attempt + 1);
                        if (logCommand)
                        {
                            DebugLogger.Write(nameof(Modbus), $"#{commandId} OK {commandName}, elapsed={commandTimer.ElapsedMilliseconds}ms");
                        }
                        else
                        {
                            DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} OK {commandName}, elapsed={commandTimer.ElapsedMilliseconds}ms", DebugLogger.EnableVerboseModbus);
                        }
                        return result;
                    }
                    catch (TimeoutException exception) when (attempt < TimeoutRetryCount)
                    {
                        attempt++;
                        DebugLogger.Error(nameof(Modbus), exception, $"#{commandId} timeout, retry {attempt}/{TimeoutRetryCount}");
                    }
                    catch (Exception exception)
                    {
                        DebugLogger.Error(nameof(Modbus), exception, $"#{commandId} FAIL {commandName}, elapsed={commandTimer.ElapsedMilliseconds}ms");
                        throw;
                    }
                }
            }
        }

        internal static String PrintHex(this Byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            // Each byte is written in lower-case hex without padding, e.g. {0x01, 0x0A} gives
            // [1,a]; an empty array yields an empty string, not [].
            for (Int32 i = 0; i < buf.Length; i++)
            {
                if (i == 0)
                {
                    sb.Append('[');
                }
                sb.Append($"{buf[i]:x}"); //读取转换为十六进制数据导入StringBuilder中
                if (i == buf.Length - 1)//到了最后一个字符，则结尾为']'
                {
                    sb.Append(']');
                }
                else//每写完一个并未结束，则以','隔开
                {
                    sb.Append(",");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads one reply into a buffer of exactly cmd.ReceiveLength bytes and returns
        /// cmd.Handle's result; throws TimeoutException when nothing, or only part, arrives before
        /// a read times out, and a plain Exception for exception replies, Check errors or replies
        /// cut short by the loop's deadline.
        /// </summary>
        internal static T HandleData<T>(ICommStream stream, BaseCmd<T> cmd, Byte[] sendBuffer, Int32 commandId, Int32 attempt)
        {
            // The same ReadTimeout bounds the wait for the first byte and, separately, the read
            // loop, so one attempt can last about twice this value.
            Int32 timeout = stream.ReadTimeout;
            String commandName = cmd.GetType().Name;
            DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} attempt {attempt} wait response, timeout={timeout}ms, available={stream.Available}", DebugLogger.EnableVerboseModbus);
            // No byte at all within the timeout becomes a TimeoutException with zero bytes
            // received, which SendCmd may retry.
            if (!WaitUntilAvailable(stream, timeout, commandId, attempt, commandName))
            {
                throw CreateTimeoutException(cmd, sendBuffer, 0, null);
            }
            // This timer starts only after the first byte is available.
            Stopwatch st = Stopwatch.StartNew();
            Int32 totalReceivedBytes = 0;
            Byte[] response = new Byte[cmd.ReceiveLength];
            do
            {
                Int32 length;
                try
                {
                    DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} attempt {attempt} read, offset={totalReceivedBytes}, length={response.Length - totalReceivedBytes}, available={stream.Available}", DebugLogger.EnableVerboseModbus);
                    // Read may return fewer bytes than asked, so the offset advances by what
                    // arrived and the next pass asks for the remainder.
                    length = stream.Read(response, totalReceivedBytes, response.Length - totalReceivedBytes);
                }
                catch (TimeoutException)
                {
                    // A read timeout with partial data is also a TimeoutException, carrying the
                    // bytes received so far.
                    throw CreateTimeoutException(cmd, sendBuffer, totalReceivedBytes, response);
                }
                totalReceivedBytes += length;
                DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} attempt {attempt} read {length} bytes, total={totalReceivedBytes}/{response.Length}, received={FormatReceived(response, totalReceivedBytes)}", DebugLogger.EnableVerboseModbus);
                // Stops early once five bytes form an exception reply, since that reply is shorter
                // than ReceiveLength and would otherwise wait out the timeout.
                if (totalReceivedBytes >= response.Length || IsExceptionResponse(cmd, response, totalReceivedBytes))
                    break;
                // Polls in 1 ms steps for more data so the next Read is only issued once something
                // is pending or time is up.
                while (stream.Available < 1 && timeout > st.ElapsedMilliseconds)
                {
                    Thread.Sleep(1);
                }
            }
            while (timeout > st.ElapsedMilliseconds);
            DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} attempt {attempt} RX {commandName}, received={FormatReceived(response, totalReceivedBytes)}, elapsed={st.ElapsedMilliseconds}ms", DebugLogger.EnableVerboseModbus);
            // Checked again here because the loop can also end on elapsed time.
            if (IsExceptionResponse(cmd, response, totalReceivedBytes))
            {
                throw new Exception(GetExceptionResponseMessage(response));
            }
            // cmd.Check returns an error message, or null or empty when the reply is acceptable;
            // only then is Handle called.
            if (totalReceivedBytes == response.Length)
            {

                String error = cmd.Check(response);
                if (String.IsNullOrEmpty(error))
                {
                    return cmd.Handle(response);
                }
                else
                {
                    throw new Exception(error);
                }
            }
            else
            {
                // Reached when the loop ran out of time with a partial reply, e.g. 6 of 9 expected
                // bytes.
                throw new Exception($"Required {response.Length} bytes but received {totalReceivedBytes} bytes. Received=>{FormatReceived(response, totalReceivedBytes)}");
            }
        }

        private static Boolean ShouldLogCommand(String commandName)
        {
            // GetCurrentRunSpeedCmd traffic is logged only at verbose level unless verbose Modbus
            // logging is on; every other command is logged normally.
            return DebugLogger.EnableVerboseModbus || commandName != nameof(GetCurrentRunSpeedCmd);
        }

        private static TimeoutException CreateTimeoutException<T>(BaseCmd<T> cmd, Byte[] sendBuffer, Int32 receivedBytes, Byte[] response)
        {
            // response is null when the wait for the first byte timed out, so nothing has been
            // read yet.
            String receivedText = response == null ? "[]" : FormatReceived(response, receivedBytes);
            return new TimeoutException($"{cmd.GetType().Name} timed out. Send=>{sendBuffer.PrintHex()}, Required {cmd.ReceiveLength} bytes, received {receivedBytes}. Received=>{receivedText}");
        }

        private static Boolean IsExceptionResponse<T>(BaseCmd<T> cmd, Byte[] response, Int32 totalReceivedBytes)
        {
            // A Modbus exception reply echoes the function code with the high bit set and is five
            // bytes long (address, code|0x80, exception code, two CRC bytes); e.g. Code 0x03
            // expects 0x83 at index 1. Commands that are not ModBusCmd<T> never match.
            return cmd is ModBusCmd<T> &&
                totalReceivedBytes >= 5 &&
                response[1] == (Byte)(((ModBusCmd<T>)cmd).Code | 0x80);

        }

        private static String GetExceptionResponseMessage(Byte[] response)
        {
            // Called only after IsExceptionResponse matched, so at least five bytes exist; byte 2
            // holds the exception code.
            return $"Modbus exception response. Function code: 0x{response[1]:X2}, exception code: 0x{response[2]:X2}, received: {FormatReceived(response, 5)}";
        }

        private static String FormatReceived(Byte[] response, Int32 totalReceivedBytes)
        {
            // Copies just the received prefix so the log text leaves out the buffer's unfilled
            // zeros.
            Byte[] receivedBuffer = new Byte[totalReceivedBytes];
            Array.Copy(response, receivedBuffer, totalReceivedBytes);
            return receivedBuffer.PrintHex();
        }

        private static Boolean WaitUntilAvailable(ICommStream stream, Int32 timeout, Int32 commandId, Int32 attempt, String commandName)
        {
            Stopwatch st = Stopwatch.StartNew();
            // Polls every 50 ms, so detection can lag the first byte by up to that much and the
            // wait can overshoot the timeout by one sleep.
            while (stream.Available < 1 && timeout > st.ElapsedMilliseconds)
            {
                Thread.Sleep(50);
            }
            Int32 available = stream.Available;
            DebugLogger.WriteVerbose(nameof(Modbus), $"#{commandId} attempt {attempt} wait complete {commandName}, available={available}, elapsed={st.ElapsedMilliseconds}ms", DebugLogger.EnableVerboseModbus);
            // True once any byte is pending; HandleData treats false as a timeout.
            return available > 0;
        }
    }
}
