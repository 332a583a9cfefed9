// The EWS service reference, written by hand with only the types and members that
// ExchangeCalendarService uses: FindItem over SOAP 1.1, serialized by XmlSerializer through WCF.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    /// <summary>
    /// The request and response wrappers (FindItem, FindItemResponse and their message types) use
    /// Messages; the data types and SOAP headers use Types. An element in the wrong namespace would
    /// not match what EWS sends or expects.
    /// </summary>
    internal static class EwsNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    /// <summary>
    /// ConfigurationName is the contract name that an endpoint in a configuration file refers to.
    /// ExchangeServicePortTypeClient ignores it, because it is given its binding and address
    /// directly.
    /// </summary>
    [ServiceContract(Namespace = EwsNamespaces.Messages, ConfigurationName = "Exchange365WS.ExchangeServicePortType")]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// Action becomes the request's SOAPAction, and ReplyAction "*" accepts a reply with any
        /// action. XmlSerializerFormat makes WCF use XmlSerializer, so the Xml attributes below
        /// decide the XML rather than DataContract rules. SupportFaults lets SOAP faults be read
        /// the same way.
        /// </summary>
        [OperationContract(Action = EwsNamespaces.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    /// <summary>
    /// Because IsWrapped is false, no operation element surrounds the body: the FindItem field is
    /// itself the body's FindItem element. Each header field goes out as its own SOAP header named
    /// after the field.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = EwsNamespaces.Types)] public ExchangeImpersonationType ExchangeImpersonation;
        [MessageHeader(Namespace = EwsNamespaces.Types)] public MailboxCultureType MailboxCulture;
        [MessageHeader(Namespace = EwsNamespaces.Types)] public RequestServerVersion RequestServerVersion;
        [MessageHeader(Namespace = EwsNamespaces.Types)] public TimeZoneContextType TimeZoneContext;
        [MessageHeader(Namespace = EwsNamespaces.Types)] public DateTimePrecisionType DateTimePrecision;
        [MessageHeader(Namespace = EwsNamespaces.Types)] public ManagementRoleType ManagementRole;
        [MessageBodyMember(Namespace = EwsNamespaces.Messages, Order = 0)] public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, MailboxCultureType mailboxCulture, RequestServerVersion requestServerVersion,
            TimeZoneContextType timeZoneContext, DateTimePrecisionType dateTimePrecision, ManagementRoleType managementRole, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        /// <summary>
        /// Name maps the body element FindItemResponse onto this field. The field's own name ends
        /// in 1 because C# forbids a member named like its enclosing type.
        /// </summary>
        [MessageBodyMember(Name = "FindItemResponse", Namespace = EwsNamespaces.Messages, Order = 0)] public FindItemResponseType FindItemResponse1;
    }

    [XmlType(Namespace = EwsNamespaces.Types)] public class ExchangeImpersonationType { }
    [XmlType(Namespace = EwsNamespaces.Types)] public class MailboxCultureType { [XmlText] public string Value; }
    [XmlType(Namespace = EwsNamespaces.Types)] public class RequestServerVersion { [XmlAttribute] public string Version; }
    [XmlType(Namespace = EwsNamespaces.Types)] public class TimeZoneContextType { }
    [XmlType(Namespace = EwsNamespaces.Types)] public class ManagementRoleType { }
    [XmlType(Namespace = EwsNamespaces.Types)] public enum DateTimePrecisionType { Seconds, Milliseconds }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemType
    {
        public ItemResponseShapeType ItemShape { get; set; }

        /// <summary>
        /// The element written depends on the runtime type. Only CalendarViewType is mapped, and it
        /// is written as CalendarView; XmlSerializer throws if any other object is assigned.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType))]
        public object Item { get; set; }

        /// <summary>
        /// ParentFolderIds becomes a wrapper element holding one DistinguishedFolderId element, in
        /// the Types namespace, per array entry. DistinguishedFolderIdType is the only entry type
        /// mapped.
        /// </summary>
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = EwsNamespaces.Types)]
        public BaseFolderIdType[] ParentFolderIds { get; set; }

        /// <summary>
        /// With no matching Specified property, the attribute is always written. It is Shallow when
        /// left unset, because that is the enum's zero value.
        /// </summary>
        [XmlAttribute]
        public ItemQueryTraversalType Traversal { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)] public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }
    [XmlType(Namespace = EwsNamespaces.Types)] public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }
    /// <summary>
    /// XmlSerializer writes an enum value as its member name, so this lower-case name is the exact
    /// text sent in the Id attribute.
    /// </summary>
    [XmlType(Namespace = EwsNamespaces.Types)] public enum DistinguishedFolderIdNameType { calendar }
    [XmlType(Namespace = EwsNamespaces.Types)] public enum ResponseClassType { Success, Warning, Error }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarViewType
    {
        [XmlAttribute] public int MaxEntriesReturned { get; set; }
        /// <summary>
        /// This follows XmlSerializer's Specified pattern: MaxEntriesReturned is written only while
        /// this is true. Left false, the limit is omitted whatever MaxEntriesReturned holds.
        /// </summary>
        [XmlIgnore] public bool MaxEntriesReturnedSpecified { get; set; }
        /// <summary>
        /// XmlSerializer writes these as xs:dateTime and keeps DateTime.Kind. A Utc value ends in
        /// Z, a Local value carries the machine's offset, and an Unspecified value has no zone.
        /// </summary>
        [XmlAttribute] public DateTime StartDate { get; set; }
        [XmlAttribute] public DateTime EndDate { get; set; }
    }

    [XmlInclude(typeof(DistinguishedFolderIdType))]
    [XmlType(Namespace = EwsNamespaces.Types)]
    public abstract class BaseFolderIdType { }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute] public DistinguishedFolderIdNameType Id { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// There is no wrapper array element: each FindItemResponseMessage child of
        /// ResponseMessages becomes one entry. Children with other names are skipped when reading.
        /// </summary>
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items { get; set; }
    }

    [XmlInclude(typeof(FindItemResponseMessageType))]
    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class ResponseMessageType
    {
        public string MessageText { get; set; }
        public string ResponseCode { get; set; }
        [XmlAttribute] public ResponseClassType ResponseClass { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        /// <summary>
        /// The items of a reply are reached through FindItemResponse1.ResponseMessages.Items[i],
        /// cast to FindItemResponseMessageType, then RootFolder.Item, cast to ArrayOfRealItemsType,
        /// then its Items. Check ResponseClass before relying on RootFolder.
        /// </summary>
        public FindItemParentType RootFolder { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// Only CalendarItem children are read into this array and other item elements are ignored,
        /// so every entry is a CalendarItemType.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[] Items { get; set; }
    }

    [XmlInclude(typeof(CalendarItemType))]
    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        [XmlArrayItem("String")] public string[] Categories { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class ItemIdType
    {
        [XmlAttribute] public string Id { get; set; }
    }

    [XmlType(Namespace = EwsNamespaces.Types)]
    public class CalendarItemType : ItemType
    {
        /// <summary>
        /// These are read as xs:dateTime with the zone kept in DateTime.Kind, so a value ending in
        /// Z comes back as Utc. IsAllDayEvent reads false when its element is absent.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
        public string Location { get; set; }
    }
}
