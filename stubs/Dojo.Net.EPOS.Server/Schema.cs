// Stand-in of the card-payment SDK's schema: the requests, responses, bills and receipt lines that the plug-in reads and builds.
using System;
using System.Collections.Generic;

namespace Dojo.Net.EPOS.Server.Schema
{
    public class Request<TParams>
    {
        public string Id { get; set; }
        public TParams Params { get; set; }
    }

    public class Response<TResult>
    {
        public Response(string id, TResult result)
        {
            Id = id;
            Result = result;
        }
        public string Jsonrpc => "2.0";
        public string Id { get; }
        public TResult Result { get; }
    }

    public class SessionParams
    {
        public Guid SessionId { get; set; }
    }

    public class ListSessionsParams
    {
        public RequestorInfo RequestorInfo { get; set; }
        public List<string> TableNames { get; set; }
        public bool? IsFinished { get; set; }
        public bool? IsPayable { get; set; }
        public bool? HasTable { get; set; }
    }

    public class ListTablesParams
    {
        public List<TableStatus> Statuses { get; set; }
    }

    public class GetTableParams
    {
        public string Name { get; set; }
    }

    public class ListBillItemsParams
    {
        public List<Guid> SessionIds { get; set; }
    }

    public class RecordPaymentParams
    {
        public RequestorInfo RequestorInfo { get; set; }
        public Payment Payment { get; set; }
    }

    public class ErrorNotificationParams
    {
        public string ErrorCode { get; set; }
        public string ErrorReason { get; set; }
    }

    public class ListSessionsRequest : Request<ListSessionsParams> { }
    public class GetSessionRequest : Request<SessionParams> { }
    public class ListTablesRequest : Request<ListTablesParams> { }
    public class GetTableRequest : Request<GetTableParams> { }
    public class GetBillItemsRequest : Request<SessionParams> { }
    public class ListBillItemsRequest : Request<ListBillItemsParams> { }
    public class GetFullBillRequest : Request<SessionParams> { }
    public class LockSessionRequest : Request<SessionParams> { }
    public class UnlockSessionRequest : Request<SessionParams> { }
    public class RecordPaymentRequest : Request<RecordPaymentParams> { }
    public class ErrorNotificationRequest : Request<ErrorNotificationParams> { }

    public class ListSessionsResponse : Response<List<TableSession>>
    {
        public ListSessionsResponse(string id, List<TableSession> result) : base(id, result) { }
    }
    public class GetSessionResponse : Response<TableSession>
    {
        public GetSessionResponse(string id, TableSession result) : base(id, result) { }
    }
    public class ListTablesResponse : Response<List<Table>>
    {
        public ListTablesResponse(string id, List<Table> result) : base(id, result) { }
    }
    public class GetTableResponse : Response<Table>
    {
        public GetTableResponse(string id, Table result) : base(id, result) { }
    }
    public class GetBillItemsResponse : Response<Bill>
    {
        public GetBillItemsResponse(string id, Bill result) : base(id, result) { }
    }
    public class ListBillItemsResponse : Response<List<Bill>>
    {
        public ListBillItemsResponse(string id, List<Bill> result) : base(id, result) { }
    }
    public class GetFullBillResponse : Response<FullBill>
    {
        public GetFullBillResponse(string id, FullBill result) : base(id, result) { }
    }
    public class LockSessionResponse : Response<Bill>
    {
        public LockSessionResponse(string id, Bill result) : base(id, result) { }
    }
    public class UnlockSessionResponse : Response<object>
    {
        public UnlockSessionResponse(string id) : base(id, new object()) { }
    }
    public class RecordPaymentResponse : Response<object>
    {
        public RecordPaymentResponse(string id) : base(id, new object()) { }
    }

    public class RequestorInfo
    {
        public CardMachineRequestorInfo CardMachineRequestorInfo { get; set; }
    }

    public class CardMachineRequestorInfo
    {
        public int? WaiterId { get; set; }
    }

    public class Payment
    {
        public Guid SessionId { get; set; }
        public int BaseAmount { get; set; }
    }

    public enum TableStatus { Available, Occupied }

    public class Table
    {
        public string Name { get; set; }
        public int MaxCovers { get; set; }
        public TableStatus Status { get; set; }
    }

    public class Waiter
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class TableSession
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }
        public Waiter Waiter { get; set; }
        public int NumberOfCovers { get; set; }
        public bool IsPayable { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? FinishedAt { get; set; }
    }

    public class Bill
    {
        public Guid SessionId { get; set; }
        public int TotalAmount { get; set; }
        public int TaxAmount { get; set; }
        public int PaidAmount { get; set; }
        public string Currency { get; set; }
        public List<BillItem> Items { get; set; }
    }

    public class BillItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int AmountPerItem { get; set; }
        public int Quantity { get; set; }
        public List<string> Category { get; set; }
        public DateTime LastOrderedAt { get; set; }
        public List<BillItemModifier> Modifiers { get; set; }
    }

    public class BillItemModifier
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int AmountPerModifier { get; set; }
        public int Quantity { get; set; }
    }

    public class FullBill
    {
        public BillSection Header { get; set; }
        public Bill BillItems { get; set; }
        public BillSection Footer { get; set; }
    }

    public class BillSection
    {
        public List<IReceiptLine> ReceiptLines { get; set; }
    }

    public interface IReceiptLine
    {
        string Type { get; }
    }

    public abstract class ReceiptLine<TContent> : IReceiptLine
    {
        protected ReceiptLine(string type, TContent content)
        {
            Type = type;
            Content = content;
        }
        public string Type { get; }
        public TContent Content { get; }
    }

    public class ReceiptLineLogo : ReceiptLine<ReceiptLogo>
    {
        public ReceiptLineLogo(ReceiptLogo content) : base("logo", content) { }
    }
    public class ReceiptLIneMerchantName : ReceiptLine<ReceiptMerchantName>
    {
        public ReceiptLIneMerchantName(ReceiptMerchantName content) : base("merchantName", content) { }
    }
    public class ReceiptLineMerchantPhoneNumber : ReceiptLine<ReceiptMerchantPhoneNumber>
    {
        public ReceiptLineMerchantPhoneNumber(ReceiptMerchantPhoneNumber content) : base("merchantPhoneNumber", content) { }
    }
    public class ReceiptLineMerchantEmailAddress : ReceiptLine<ReceiptMerchantEmailAddress>
    {
        public ReceiptLineMerchantEmailAddress(ReceiptMerchantEmailAddress content) : base("merchantEmailAddress", content) { }
    }
    public class ReceiptLineMerchantAddress : ReceiptLine<ReceiptMerchantAddress>
    {
        public ReceiptLineMerchantAddress(ReceiptMerchantAddress content) : base("merchantAddress", content) { }
    }
    public class ReceiptLineText : ReceiptLine<ReceiptText>
    {
        public ReceiptLineText(ReceiptText content) : base("text", content) { }
    }
    public class ReceiptLineHorizontalLine : ReceiptLine<ReceiptHorizontalLine>
    {
        public ReceiptLineHorizontalLine(ReceiptHorizontalLine content) : base("horizontalLine", content) { }
    }
    public class ReceiptLineUrl : ReceiptLine<ReceiptUrl>
    {
        public ReceiptLineUrl(ReceiptUrl content) : base("url", content) { }
    }
    public class ReceiptLineVATNumber : ReceiptLine<ReceiptVATNumber>
    {
        public ReceiptLineVATNumber(ReceiptVATNumber content) : base("vatNumber", content) { }
    }

    public class ReceiptLogo
    {
        public string SvgImage { get; set; }
    }

    public class ReceiptMerchantName
    {
        public string MerchantName { get; set; }
    }

    public class ReceiptMerchantPhoneNumber
    {
        public string PhoneNumber { get; set; }
    }

    public class ReceiptMerchantEmailAddress
    {
        public string EmailAddress { get; set; }
    }

    public class ReceiptMerchantAddress
    {
        public List<string> AddressLines { get; set; }
        public string Postcode { get; set; }
    }

    public enum ReceiptTextSize { Body, Header2 }

    public enum ReceiptTextAlign { Center }

    public class ReceiptText
    {
        public string Value { get; set; }
        public ReceiptTextSize Size { get; set; }
        public ReceiptTextAlign Align { get; set; }
    }

    public enum ReceiptHorizontalLineType { Single, Double }

    public class ReceiptHorizontalLine
    {
        public ReceiptHorizontalLineType Type { get; set; }
    }

    public class ReceiptUrl
    {
        public string Url { get; set; }
        public string Description { get; set; }
        public bool ShowQR { get; set; }
        public bool ShowURL { get; set; }
    }

    public class ReceiptVATNumber
    {
        public string VATNumber { get; set; }
    }
}
