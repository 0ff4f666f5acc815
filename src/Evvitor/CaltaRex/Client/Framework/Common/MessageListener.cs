using System;
using System.Collections.Generic;

namespace Evvitor.CaltaRex.Client.Framework.Common
{
    /// <summary>
    /// Lives in the application; the business facade calls it across the channel to deliver messages.
    /// </summary>
    public class MessageListener : MarshalByRefObject
    {
        public event EventHandler<MessageEventArgs> Message;

        public void ReceiveMessage(List<MessageRequest> messages)
        {
            Message?.Invoke(this, new MessageEventArgs(messages));
        }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(List<MessageRequest> message)
        {
            Message = message;
        }

        public List<MessageRequest> Message { get; }
    }
}
