/*
 * Defines the SOAP contracts and client for starting an invoice. The caller sends common codes
 * plus an inParms block: client, end date, amount, invoice type, statement, short and full
 * descriptions and FIO. The reply carries an optional invoice number and a list of name/value
 * pairs. As in the check service, the message contracts are unwrapped, and fault details sit in a
 * common namespace apart from the payload types. The client has one operation in synchronous and
 * asynchronous form, plus an overload that wraps and unwraps the payload.
 */
namespace Renrilix.Partners.Api.AlfaWSInvoiceCreateStartServiceReference
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    internal static class Namespaces
    {
        public const string Service = "http://WSInvoiceCreate10.IV.AS.ws.alfabank.ru";
        public const string Common = "http://WSCommonTypes10.AS.ws.alfabank.ru";
    }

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

    [XmlType(Namespace = Namespaces.Service)]
    public class WSInvoiceCreateInParms
    {
        public string ID_client { get; set; }
        /// <summary>
        /// This and the other non-nullable value members are always written, so an unset End_date
        /// goes out as DateTime.MinValue and an unset Amount goes out as 0.
        /// </summary>
        public DateTime End_date { get; set; }
        public decimal Amount { get; set; }
        public int ID_invtype { get; set; }
        public string ID_statement { get; set; }
        public string Short_desc { get; set; }
        public string Full_desc { get; set; }
        public string FIO { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSInvoiceCreateStart
    {
        public WSCommonParms inCommonParms { get; set; }
        public WSInvoiceCreateInParms inParms { get; set; }
    }

    /// <summary>
    /// One name/value pair of extra output; the service decides which names come back.
    /// </summary>
    [XmlType(Namespace = Namespaces.Service)]
    public class WSCommonParmsExt
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSCommonOutParms
    {
        /// <summary>
        /// XmlElement on an array drops the wrapper element. Each pair appears as a sibling
        /// outCommonParmsExt element, and two such elements read as an array of length 2.
        /// </summary>
        [XmlElement("outCommonParmsExt")]
        public WSCommonParmsExt[] outCommonParmsExt { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSInvoiceCreateOutParms
    {
        public WSCommonOutParms outCommonParms { get; set; }

        /// <summary>
        /// IsNullable = true makes a nil element read as null instead of failing, and a null value
        /// is written as nil. The invoice number is therefore absent whenever the service sends
        /// nil.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public long? ID_invoice { get; set; }
    }

    [XmlType(Namespace = Namespaces.Service)]
    public class WSInvoiceCreateStartResponse
    {
        public WSInvoiceCreateOutParms outParms { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    public class WSInvoiceCreateStartRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Service, Order = 0)]
        public WSInvoiceCreateStart WSInvoiceCreateStart;
    }

    /// <summary>
    /// The "1" suffix separates this message wrapper from the WSInvoiceCreateStartResponse body
    /// type it holds.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class WSInvoiceCreateStartResponse1
    {
        [MessageBodyMember(Namespace = Namespaces.Service, Order = 0)]
        public WSInvoiceCreateStartResponse WSInvoiceCreateStartResponse;
    }

    public class WSInvoiceCreatePortTypeClient : ClientBase<WSInvoiceCreatePortType>, WSInvoiceCreatePortType
    {
        public WSInvoiceCreateStartResponse1 WSInvoiceCreateStart(WSInvoiceCreateStartRequest request) => Channel.WSInvoiceCreateStart(request);

        public Task<WSInvoiceCreateStartResponse1> WSInvoiceCreateStartAsync(WSInvoiceCreateStartRequest request) => Channel.WSInvoiceCreateStartAsync(request);

        /// <summary>
        /// Wraps a bare payload in the request message, calls synchronously and returns the inner
        /// response, whose outParms.ID_invoice holds the new invoice number when one was created.
        /// </summary>
        public WSInvoiceCreateStartResponse WSInvoiceCreateStart(WSInvoiceCreateStart request) =>
            WSInvoiceCreateStart(new WSInvoiceCreateStartRequest { WSInvoiceCreateStart = request }).WSInvoiceCreateStartResponse;
    }
}
