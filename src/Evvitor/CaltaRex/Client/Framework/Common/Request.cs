using System;
using Evvitor.CaltaRex.Client.Framework.Object;
using System.Collections.Generic;

namespace Evvitor.CaltaRex.Client.Framework.Common
{
    /// <summary>
    /// A request to the business facade: the rule it asks for, e.g. "AppRule.RegisteApp".
    /// </summary>
    [Serializable]
    public class Request
    {
        public Request(string command)
        {
            Command = command;
        }

        public string Command { get; }

        /// <summary>
        /// Whether the request travels serialised and compressed, as a PackedRequest.
        /// </summary>
        public bool NeedPacking { get; set; }
    }

    [Serializable]
    public class ParamRequest<T> : Request
    {
        public ParamRequest(string command, T data) : base(command)
        {
            Data = data;
        }

        public T Data { get; }
    }

    [Serializable]
    public class ParamDictionaryRequest : ParamRequest<Dictionary<string, object>>
    {
        public ParamDictionaryRequest(string command, Dictionary<string, object> args) : base(command, args)
        {
        }
    }

    public enum MessageRequestEnum
    {
        ShowText
    }

    /// <summary>
    /// A message that the business facade delivers to an application.
    /// </summary>
    [Serializable]
    public class MessageRequest : ParamRequest<string>
    {
        public MessageRequest(MessageRequestEnum command, string data) : base(command.ToString(), data)
        {
            MessageRequestCommand = command;
        }

        public MessageRequestEnum MessageRequestCommand { get; }
    }

    [Serializable]
    public class Response
    {
        public Response(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }

        public string Message { get; }
    }

    public interface IRequestResponder
    {
        Response RespondToRequest(Credential credential, Request request);
    }
}
