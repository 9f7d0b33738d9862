/*
 * Defines the SOAP contracts and client for a customer check call and a gather call. Each request
 * body carries an inCommonParms block with external system and user codes; the check call adds an
 * ID_client and gets back a Valid_client string. The message contracts are unwrapped, so each
 * payload object becomes the SOAP body element itself, under the service namespace. The client
 * passes every call straight to the WCF channel. Fault types share errorCode and errorString and
 * live in a separate common namespace.
 */
namespace Renrilix.Partners.Api.AlfaWSCustomerAlfaClickServiceReference
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    /// <summary>
    /// Payload types take the first namespace and fault types the second. The XML matches elements
    /// by these exact strings, so a type placed under the wrong one no longer maps.
    /// </summary>
    internal static class Namespaces
    {
        public const string Service = "http://WSCustomerAlfaClick10.EQ.CS.ws.alfabank.ru";
        public const string Common = "http://WSCommonTypes10.CS.ws.alfabank.ru";
    }

    /// <summary>
    /// Base of the five fault details below; each adds no members, so a caller tells them apart
    /// only by type and reads errorCode and errorString from this base.
    /// </summary>
    [DataContract(Namespace = Namespaces.Common)]
    [XmlType(Namespace = Namespaces.Common)]
    public class WSException
    {
        [DataMember] public string errorCode { get; set; }
        [DataMember] public string errorString { get; set; }
    }

    [DataContract(Namespace = Namespaces.Common)] public class WSTechnicalException : WSException { }
    [DataContract(Namespace = Namespaces.Common)] public class WSAppTechnicalException : WSException { }
    [DataContract(Namespace = Namespaces.Common)] public class WSAppException : WSException { }
    [DataContract(Namespace = Namespaces.Common)] public class WSAccessException : WSException { }
    [DataContract(Namespace = Namespaces.Common)] public class WSVerificationException : WSException { }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSCommonParms
    {
        public string externalSystemCode { get; set; }
        public string externalUserCode { get; set; }
    }

    /// <summary>
    /// The input block of the check call; the caller fills ID_client.
    /// </summary>
    [XmlType(Namespace = Namespaces.Service)]
    public class WSCustomerAlfaClickCheckInParms
    {
        public string ID_client { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSCustomerAlfaClickCheck
    {
        public WSCommonParms inCommonParms { get; set; }
        public WSCustomerAlfaClickCheckInParms inParms { get; set; }
    }

    /// <summary>
    /// Valid_client is a plain string, so a caller must compare its text.
    /// </summary>
    [XmlType(Namespace = Namespaces.Service)]
    public class WSCustomerAlfaClickCheckOutParms
    {
        public string Valid_client { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSCustomerAlfaClickCheckResponse
    {
        public WSCustomerAlfaClickCheckOutParms outParms { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSCustomerAlfaClickGather
    {
        public WSCommonParms inCommonParms { get; set; }
    }

    /// <summary>
    /// Has no members, so a reply to the gather call yields nothing to read; the call only returns
    /// normally or raises a fault.
    /// </summary>
    [XmlType(Namespace = Namespaces.Service)]
    public class WSCustomerAlfaClickGatherResponse
    {
    }

    /// <summary>
    /// IsWrapped = false puts the single body member directly into the SOAP body, with no extra
    /// operation element around it.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class WSCustomerAlfaClickCheckRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Service, Order = 0)]
        public WSCustomerAlfaClickCheck WSCustomerAlfaClickCheck;
    }

    /// <summary>
    /// The "1" suffix keeps this message wrapper apart from the body type of the same name that it
    /// holds.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class WSCustomerAlfaClickCheckResponse1
    {
        [MessageBodyMember(Namespace = Namespaces.Service, Order = 0)]
        public WSCustomerAlfaClickCheckResponse WSCustomerAlfaClickCheckResponse;
    }

    [MessageContract(IsWrapped = false)]
    public class WSCustomerAlfaClickGatherRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Service, Order = 0)]
        public WSCustomerAlfaClickGather WSCustomerAlfaClickGather;
    }

    [MessageContract(IsWrapped = false)]
    public class WSCustomerAlfaClickGatherResponse1
    {
        [MessageBodyMember(Namespace = Namespaces.Service, Order = 0)]
        public WSCustomerAlfaClickGatherResponse WSCustomerAlfaClickGatherResponse;
    }

    public class WSCustomerAlfaClickPortTypeClient : ClientBase<WSCustomerAlfaClickPortType>, WSCustomerAlfaClickPortType
    {
        /// <summary>
        /// The synchronous and asynchronous pairs below share one channel contract, and each member
        /// only forwards to the channel.
        /// </summary>
        public WSCustomerAlfaClickCheckResponse1 WSCustomerAlfaClickCheck(WSCustomerAlfaClickCheckRequest request) => Channel.WSCustomerAlfaClickCheck(request);

        public Task<WSCustomerAlfaClickCheckResponse1> WSCustomerAlfaClickCheckAsync(WSCustomerAlfaClickCheckRequest request) => Channel.WSCustomerAlfaClickCheckAsync(request);

        public WSCustomerAlfaClickGatherResponse1 WSCustomerAlfaClickGather(WSCustomerAlfaClickGatherRequest request) => Channel.WSCustomerAlfaClickGather(request);

        public Task<WSCustomerAlfaClickGatherResponse1> WSCustomerAlfaClickGatherAsync(WSCustomerAlfaClickGatherRequest request) => Channel.WSCustomerAlfaClickGatherAsync(request);

        /// <summary>
        /// Convenience overload: it wraps a bare payload in the request message, calls
        /// synchronously and unwraps the inner response, whose outParms holds Valid_client.
        /// </summary>
        public WSCustomerAlfaClickCheckResponse WSCustomerAlfaClickCheck(WSCustomerAlfaClickCheck request) =>
            WSCustomerAlfaClickCheck(new WSCustomerAlfaClickCheckRequest { WSCustomerAlfaClickCheck = request }).WSCustomerAlfaClickCheckResponse;
    }
}
