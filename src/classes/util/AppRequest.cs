using System;

namespace leash.core.facebook
{
    /// <summary>
    /// Describes an App Request's meta info.
    /// </summary>
    public class AppRequestInfo
    {
        public readonly string Id;

        public readonly User From;

        /// <summary>
        /// Both fields are readonly, so the info cannot change after construction.
        /// </summary>
        public AppRequestInfo(string id, User from)
        {
            Id = id;
            From = from;
        }
    }

    /// <summary>
    /// Keeps an App Request's meta info and the custom string data together.
    /// </summary>
    internal struct AppRequestInfoDataPair
    {
        public readonly AppRequestInfo Info;
        public readonly IAppRequestData Data;

        public AppRequestInfoDataPair(AppRequestInfo info, IAppRequestData data)
        {
            Info = info;
            Data = data;
        }
    }

    /// <summary>
    /// Describes a simple App Request with an extra class defining the custom data.
    /// Serializable fields only, preferably primitives and/or strings.
    /// This is because it will be serialized into a JSON string.
    /// </summary>
    public class AppRequest<T> : IAppRequest, IEquatable<AppRequest<T>> where T : IAppRequestData
    {
        public readonly T Data;

        public AppRequest(AppRequestInfo info, T data)
        {
            Info = info;
            Data = data;
        }

        /// <summary>
        /// The explicit implementation lets IAppRequest callers see Data as IAppRequestData, while
        /// callers of the typed class get T.
        /// </summary>
        IAppRequestData IAppRequest.Data
        {
            get { return Data; }
        }

        public AppRequestInfo Info { get; private set; }

        /// <summary>
        /// Two requests are equal when their Info.Id values match, whatever their Data. other must
        /// not be null.
        /// </summary>
        public bool Equals(AppRequest<T> other)
        {
            return Info.Id == other.Info.Id;
        }

        /// <summary>
        /// Must stay consistent with Equals. Both key only on Info.Id, which must be non-null here.
        /// </summary>
        public override int GetHashCode()
        {
            return Info.Id.GetHashCode();
        }
    }

    /// <summary>
    /// Exception used to denote a deserialization exception
    /// </summary>
    class DeserializeException : Exception
    {
        /// <summary>
        /// inner defaults to null for failures that have no underlying exception.
        /// </summary>
        public DeserializeException(string message, Exception inner = null) : base(message, inner)
        {
        }

        /// <summary>
        /// Wraps another exception under a generic message.
        /// </summary>
        public DeserializeException(Exception inner) : base("Failed to deserialize an object", inner)
        {
        }
    }

    /// <summary>
    /// Describes the result of the deserialization process
    /// </summary>
    public struct DeserializeResult
    {
        /// <summary>
        /// True if the deserialization succeeded
        /// </summary>
        public readonly bool Success;

        /// <summary>
        /// Describes why the deserialization process failed
        /// </summary>
        public readonly string FailReason;

        /// <summary>
        /// Creates a new deserialization result
        /// </summary>
        /// <param name="success">Success</param>
        /// <param name="failReason">If Success is false, this describes why deserialization failed</param>
        public DeserializeResult(bool success, string failReason = "")
        {
            // failReason defaults to an empty string. A default(DeserializeResult) has Success
            // false and FailReason null.
            Success = success;
            FailReason = failReason;
        }
    }

    /// <summary>
    /// Keeps the sender as an Id only. Data stays writable after construction, unlike Id and
    /// FromId.
    /// </summary>
    internal class DeserializedAppRequest
    {
        /// <summary>
        /// ID assigned by facebook.
        /// </summary>
        public readonly string Id;
        /// <summary>
        /// Facebook ID of the player that sent the request.
        /// </summary>
        public readonly string FromId;
        /// <summary>
        /// Custom string data in JSON format.
        /// Containing the serialized content of IAppRequestData implementors.
        /// </summary>
        public IAppRequestData Data;

        public DeserializedAppRequest(string id, string fromId, IAppRequestData data)
        {
            Id = id;
            FromId = fromId;
            Data = data;
        }
    }
}
