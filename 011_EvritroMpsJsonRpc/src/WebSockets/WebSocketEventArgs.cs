namespace Evritro.Mps.JsonRpc.WebSockets
{
    using System;
    using System.Text;

    public class OpenEventArgs : EventArgs
    {
    }

    public class CloseEventArgs : EventArgs
    {
    }

    public class ErrorEventArgs : EventArgs
    {
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(bool isText, byte[] rawData)
        {
            this.IsText = isText;
            this.RawData = rawData;
        }

        public bool IsText { get; }

        public bool IsBinary => !this.IsText;

        public byte[] RawData { get; }

        public string ReadAsString()
        {
            return Encoding.UTF8.GetString(this.RawData);
        }
    }
}
