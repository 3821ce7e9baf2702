// Stand-in for the OPC UA .NET stack: status codes, values and the request and result types of the
// Read, Write and Browse services and of data change notifications.
using System.Collections;
using System.Reflection;

namespace Opc.Ua
{
    /// <summary>
    /// Only a small set of status codes is defined in this stub, while the real StatusCodes class
    /// names every code of the specification, so GetBrowseName here gives hexadecimal text for many
    /// codes the real one would name.
    /// </summary>
    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadEncodingError = 0x80060000;
        public const uint BadDecodingError = 0x80070000;
        public const uint BadNothingToDo = 0x800F0000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadIdentityTokenRejected = 0x80210000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadContinuationPointInvalid = 0x804A0000;
        public const uint BadSecurityPolicyRejected = 0x80550000;
        public const uint BadSubscriptionIdInvalid = 0x80280000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadNotConnected = 0x808A0000;

        /// <summary>
        /// Gets the name of a code, or its hexadecimal text when it has none here.
        /// </summary>
        public static string GetBrowseName(uint code) =>
            typeof(StatusCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => (uint)f.GetValue(null) == code)?.Name ?? $"0x{code:X8}";
    }

    public readonly struct StatusCode : IEquatable<StatusCode>
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; }

        public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;
        public static bool IsNotGood(StatusCode code) => !IsGood(code);
        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;

        public bool Equals(StatusCode other) => Code == other.Code;
        public override bool Equals(object obj) => obj is StatusCode other && Equals(other);
        public override int GetHashCode() => (int)Code;
        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;
        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;

        public static implicit operator StatusCode(uint code) => new(code);

        public override string ToString() => StatusCodes.GetBrowseName(Code);
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(StatusCode statusCode, string message = null)
            : base(message ?? statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public StatusCode StatusCode { get; }
    }

    public readonly struct Variant
    {
        public Variant(object value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => Value?.ToString() ?? "";
    }

    public class DataValue
    {
        public DataValue()
        {
        }

        public DataValue(Variant value)
        {
            WrappedValue = value;
        }

        public DataValue(StatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public Variant WrappedValue { get; set; }

        public object Value
        {
            get => WrappedValue.Value;
            set => WrappedValue = new Variant(value);
        }

        public StatusCode StatusCode { get; set; }
        public DateTime SourceTimestamp { get; set; }
        public DateTime ServerTimestamp { get; set; }
    }

    public class RequestHeader
    {
    }

    public class ResponseHeader
    {
    }

    public class ViewDescription
    {
    }

    public class DiagnosticInfo
    {
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public DataValue Value { get; set; }
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId { get; set; }
        public bool IsForward { get; set; }
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
    }

    public class MonitoredItemNotification
    {
        public uint ClientHandle { get; set; }
        public DataValue Value { get; set; }
    }

    public class DataChangeNotification
    {
        public MonitoredItemNotificationCollection MonitoredItems { get; set; } = [];
    }

    public class ReadValueIdCollection : List<ReadValueId> { }
    public class WriteValueCollection : List<WriteValue> { }
    public class ReferenceDescriptionCollection : List<ReferenceDescription> { }
    public class MonitoredItemNotificationCollection : List<MonitoredItemNotification> { }
    public class DiagnosticInfoCollection : List<DiagnosticInfo> { }

    public class DataValueCollection : List<DataValue>
    {
        public DataValueCollection() { }
        public DataValueCollection(IEnumerable<DataValue> values) : base(values) { }
    }

    public class StatusCodeCollection : List<StatusCode>
    {
        public StatusCodeCollection() { }
        public StatusCodeCollection(IEnumerable<StatusCode> codes) : base(codes) { }
    }

    /// <summary>
    /// A read-only list, the form in which some array values arrive.
    /// </summary>
    public class ReadOnlyList<T>(IList<T> items) : IReadOnlyList<T>
    {
        public T this[int index] => items[index];
        public int Count => items.Count;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ClientBase
    {
        /// <summary>
        /// Throws when a service returned another number of results than it was asked for.
        /// </summary>
        public static void ValidateResponse(IList response, IList request)
        {
            if (response == null || response.Count != request.Count)
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server returned a list without the expected number of elements.");
        }

        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, IList request)
        {
            if (response != null && response.Count > 0 && response.Count != request.Count)
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server returned a list without the expected number of elements.");
        }
    }
}
