/*
 * Command contract: Send builds a request frame, Check inspects a reply, Handle turns it into T,
 * and ToString prints the hex of a fresh Send.
 */
namespace StepMotors
{
    public abstract class BaseCmd<T>
    {
        public readonly int ReceiveLength;
        public abstract byte[] Send();
        public abstract T Handle(byte[] buf);
        public abstract string Check(byte[] buf);

        protected BaseCmd(int receiveLength)
        {
            ReceiveLength = receiveLength;
        }

        public override string ToString()
        {
            return $"{this.GetType()}=>\nSend=>{Modbus.PrintHex(Send())}";
        }
    }
}
