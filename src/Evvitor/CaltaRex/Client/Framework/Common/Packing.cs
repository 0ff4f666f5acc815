/*
 * Wraps a request or response as one GZip-compressed BinaryFormatter byte array that travels
 * inside a serialisable object. The wrapper copies only Command, or Success and Message, into its
 * own base fields. Unpack restores the whole original object, including its subtype and data.
 * Unpack only accepts bytes that Pack produced.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Evvitor.CaltaRex.Client.Framework.Common
{
    /// <summary>
    /// A request that travels serialised and compressed.
    /// </summary>
    [Serializable]
    public class PackedRequest : Request
    {
        /// <summary>
        /// The wrapper is [Serializable], so this private array travels with it.
        /// </summary>
        private readonly byte[] packed;

        public PackedRequest(Request request) : base(request.Command)
        {
            // The wrapped request keeps its own NeedPacking, while the wrapper's NeedPacking stays
            // false.
            packed = Packing.Pack(request);
        }

        public Request Unpack() => (Request)Packing.Unpack(packed);
    }

    /// <summary>
    /// The response to a PackedRequest, serialised and compressed the same way.
    /// </summary>
    [Serializable]
    public class PackedResponse : Response
    {
        private readonly byte[] packed;

        public PackedResponse(Response response) : base(response.Success, response.Message)
        {
            packed = Packing.Pack(response);
        }

        public Response Unpack() => (Response)Packing.Unpack(packed);
    }

    internal static class Packing
    {
        public static byte[] Pack(object value)
        {
            var bytes = new MemoryStream();
            // Disposing the GZipStream writes its last block and also closes bytes, so ToArray
            // must come after the using; it still works on a closed MemoryStream.
            using (var zip = new GZipStream(bytes, CompressionMode.Compress))
            {
                new BinaryFormatter().Serialize(zip, value);
            }
            return bytes.ToArray();
        }

        public static object Unpack(byte[] packed)
        {
            using (var zip = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress))
            {
                return new BinaryFormatter().Deserialize(zip);
            }
        }
    }
}
