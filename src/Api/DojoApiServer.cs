/*
 * Answers table-payment API requests against the front office's orders. Read requests for
 * sessions, bills, full receipts and tables are served from SessionHelper.Instance. The table list
 * is taken from SessionHelper once, when the instance is created. Paying a session follows a fixed
 * order: a lock request adds the session id to an in-memory set, then a record-payment request
 * checks that lock and adds an external prepay to the order, and the lock is always released when
 * recording ends. An unlock request also releases it without paying. When the payments reach the
 * order total, the order is paid and closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dojo.Net.EPOS.Server;
using Dojo.Net.EPOS.Server.Exceptions;
using Dojo.Net.EPOS.Server.Schema;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.DojoPaymentPlugin.Extentions;
using Resto.Front.Api.DojoPaymentPlugin.Helpers;
using Resto.Front.Api.DojoPaymentPlugin.Properties;
using Resto.Front.Api.DojoPaymentPlugin.Resources;
using UIExt = Resto.Front.Api.DojoPaymentPlugin.Extentions.UIExtentions;

namespace Resto.Front.Api.DojoPaymentPlugin.Api
{
    internal sealed class DojoApiServer : ITablesAPIServer
    {
        /// <summary>
        /// Ids of sessions locked for payment. They live only in this instance's memory, so a new
        /// server instance starts with no locks.
        /// </summary>
        private HashSet<Guid> TableSessionLockIds { get; set; } = new HashSet<Guid>();

        /// <summary>
        /// Initialised once per instance, and SetTableStatus changes items in this sequence rather
        /// than asking SessionHelper again.
        /// </summary>
        private IEnumerable<Table> Tables { get; } = SessionHelper.Instance.GetTables();

        private bool IsSessionLocked(Guid sessionId)
        {
            return TableSessionLockIds.Contains(sessionId);
        }

        /// <summary>
        /// HashSet.Add returns false when the id is already present. The lock handler checks
        /// IsSessionLocked first, so it never relies on that return value.
        /// </summary>
        private bool LockSession(Guid sessionId)
        {
            return TableSessionLockIds.Add(sessionId);
        }

        /// <summary>
        /// Returns false when the id was not locked. Callers here ignore the result.
        /// </summary>
        private bool UnlockSession(Guid sessionId)
        {
            return TableSessionLockIds.Remove(sessionId);
        }

        /// <summary>
        /// Changes the first table whose name matches exactly, using case-sensitive ordinal string
        /// equality. An unknown name changes nothing and raises no error.
        /// </summary>
        private void SetTableStatus(string tableName, TableStatus tableStatus)
        {
            var tableForStatusChange = Tables.Where(t => t.Name.Equals(tableName)).FirstOrDefault();
            if (tableForStatusChange != null)
                tableForStatusChange.Status = tableStatus;
        }

        /// <summary>
        /// Applies each filter only when its parameter is present, and combines the filters with
        /// AND. A request with no parameters returns every session visible to the resolved
        /// credentials.
        /// </summary>
        public async Task<ListSessionsResponse> AcceptMessageAsync(ListSessionsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Makes the rest of the handler continue asynchronously, so the caller gets its task
            // back before the work runs.
            await Task.Yield();

            // The waiter id comes from the requestor info. When any link in that chain is null, a
            // null id is passed to GetCredentials.
            var credentials = PluginContext.Operations.GetCredentials(request.Params?.RequestorInfo?.GetWaiterId());
            var sessions = SessionHelper.Instance.GetSessions(credentials).AsQueryable();

            // A null or empty table-name list means no filtering by table.
            if (request.Params?.TableNames?.Any() == true)
            {
                sessions = sessions.Where(x => request.Params.TableNames.Contains(x.Value.TableName));
            }

            if (request.Params?.IsFinished != null)
            {
                // With IsFinished true, only sessions that have FinishedAt set are kept. With
                // false, only open sessions are kept.
                var isFinished = request.Params?.IsFinished ?? false;

                sessions =
                    sessions.Where(x => isFinished == (x.Value.FinishedAt != null));
            }

            if (request.Params?.IsPayable != null)
            {
                sessions = sessions.Where(x => x.Value.IsPayable == request.Params.IsPayable);
            }

            if (request.Params?.HasTable != null)
            {
                var hasTable = request.Params?.HasTable ?? false;
                // HasTable false keeps sessions whose table name is null or empty. HasTable true
                // keeps the rest.
                sessions = sessions.Where(x => hasTable == !String.IsNullOrEmpty(x.Value.TableName));
            }

            return new ListSessionsResponse(request.Id, sessions.Select(p => p.Value).ToList());
        }

        /// <summary>
        /// Returns the bill items for one session, keyed by session id. An unknown id becomes a
        /// BillNoSuchBill error instead of an empty bill.
        /// </summary>
        public async Task<GetBillItemsResponse> AcceptMessageAsync(GetBillItemsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!SessionHelper.Instance.TryGetBill(request.Params.SessionId, out var bill))
            {
                throw new TablesException(TablesErrorCode.BillNoSuchBill, DojoPATResources.NoSuchBill);
            }

            await Task.Yield();

            return new GetBillItemsResponse(request.Id, bill);
        }

        /// <summary>
        /// Wraps the session's bill between header and footer receipt lines, so the response is a
        /// complete printable receipt.
        /// </summary>
        public async Task<GetFullBillResponse> AcceptMessageAsync(GetFullBillRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!SessionHelper.Instance.TryGetBill(request.Params.SessionId, out var bill))
            {
                throw new TablesException(TablesErrorCode.BillNoSuchBill, DojoPATResources.NoSuchBill);
            }

            await Task.Yield();

            return new GetFullBillResponse(
                request.Id,
                new FullBill
                {
                    Header = new BillSection
                    {
                        ReceiptLines = FullBillExtension.GetHeaderReceiptLines().ToList()
                    },
                    BillItems = bill,
                    Footer = new BillSection
                    {
                        ReceiptLines = FullBillExtension.GetFooterReceiptLines().ToList()
                    }
                }
            );
        }

        public async Task<GetSessionResponse> AcceptMessageAsync(GetSessionRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            if (!SessionHelper.Instance.TryGetSession(request.Params.SessionId, out var tableSession))
            {
                throw new TablesException(
                    TablesErrorCode.SessionNoSuchSession, DojoPATResources.NoSessionWithID);
            }

            return new GetSessionResponse(request.Id, tableSession);
        }

        /// <summary>
        /// Looks up one table by exact, case-sensitive name in the list captured at construction.
        /// </summary>
        public async Task<GetTableResponse> AcceptMessageAsync(GetTableRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            var table = Tables.Where(t => t.Name.Equals(request.Params.Name)).FirstOrDefault();

            if (table != null)
            {
                return new GetTableResponse(
                    request.Id,
                    table
                );
            }
            else
            {
                throw new TablesException(TablesErrorCode.TableNoSuchTable, DojoPATResources.NoTable);
            }
        }

        public async Task<ListBillItemsResponse> AcceptMessageAsync(ListBillItemsRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            // Missing parameters, a null id list or an empty id list all return every bill.
            // Otherwise only bills whose key is one of the given ids are returned, and unknown ids
            // are skipped silently.
            var bills = request.Params == null || request.Params.SessionIds == null || !request.Params.SessionIds.Any() ?
                SessionHelper.Instance.GetBills().Values :
                SessionHelper.Instance.GetBills().Where(b => request.Params.SessionIds.Contains(b.Key)).Select(b => b.Value);

            return new ListBillItemsResponse(request.Id, bills.ToList());
        }

        public async Task<ListTablesResponse> AcceptMessageAsync(ListTablesRequest request)
        {
            // A request without parameters is also reported as a null request, unlike the other
            // handlers, which accept missing parameters or read them directly.
            if (request == null || request.Params == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            var tablesQueryable = Tables.AsQueryable();
            // A null or empty status list returns all tables. Otherwise a table is kept when its
            // status is in the list.
            if (request.Params.Statuses?.Any() == true)
            {
                tablesQueryable = tablesQueryable.Where(x => request.Params.Statuses.Contains(x.Status));
            }

            return new ListTablesResponse(request.Id, tablesQueryable.ToList());
        }

        /// <summary>
        /// Locks a session so that a payment can be recorded against it. Locking a session twice
        /// fails with SessionAlreadyLocked. The response carries the bill, so the client sees the
        /// amount it is about to pay.
        /// </summary>
        public async Task<LockSessionResponse> AcceptMessageAsync(LockSessionRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            if (!SessionHelper.Instance.TryGetBill(request.Params.SessionId, out var bill))
            {
                throw new TablesException(
                    TablesErrorCode.SessionNoSuchSession, DojoPATResources.NoSessionWithID);
            }

            if (IsSessionLocked(bill.SessionId))
            {
                throw new TablesException(TablesErrorCode.SessionAlreadyLocked, DojoPATResources.SessionLocked);
            }

            LockSession(bill.SessionId);

            return new LockSessionResponse(request.Id, bill);
        }

        public async Task<UnlockSessionResponse> AcceptMessageAsync(UnlockSessionRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            // Only the lock set is checked, not whether the session still exists. Unlocking an id
            // that is not locked gives SessionNotLocked.
            if (!IsSessionLocked(request.Params.SessionId))
            {
                throw new TablesException(TablesErrorCode.SessionNotLocked, DojoPATResources.SessionNotLocked);
            }

            UnlockSession(request.Params.SessionId);

            return new UnlockSessionResponse(request.Id);
        }

        /// <summary>
        /// The preconditions are checked in this order: the session exists, the session is locked,
        /// the session is not finished, and the amount does not exceed what is still owed. The
        /// first one that fails decides the error code returned.
        /// </summary>
        public async Task<RecordPaymentResponse> AcceptMessageAsync(RecordPaymentRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            var sessionId = request.Params.Payment.SessionId;
            if (!SessionHelper.Instance.TryGetSession(sessionId, out var tableSession))
            {
                throw new TablesException(
                    TablesErrorCode.SessionNoSuchSession, DojoPATResources.NoSessionWithID);
            }

            if (!IsSessionLocked(sessionId))
            {
                throw new TablesException(TablesErrorCode.SessionNotLocked, DojoPATResources.SessionNotLocked);
            }

            if (tableSession.FinishedAt != null)
            {
                throw new TablesException(TablesErrorCode.PaymentAlreadyRecorded, DojoPATResources.SessionRecorded);
            }

            var order = PluginContext.Operations.GetOrderById(sessionId);
            // Example: ResultSum 50 with 30 already processed. A base amount of 25 gives 55, which
            // is more than 50, so it is rejected. A base amount of 20 gives exactly 50 and is
            // accepted.
            if (request.Params.Payment.BaseAmount.GetRegularAmount() + order.ProcessedPaymentsSum > order.ResultSum)
            {
                throw new TablesException(TablesErrorCode.PaymentNotRecorded, DojoPATResources.PaidTooMuch);
            }

            try
            {
                if (!AddAndProcessExternalPrepay(order.Id, request))
                {
                    throw new TablesException(TablesErrorCode.PaymentNotRecorded, DojoPATResources.NeedToCloseOrderScreen);
                }
            }
            catch (Exception ex) when (!(ex is TablesException))
            {
                throw new TablesException(TablesErrorCode.PaymentNotRecorded, DojoPATResources.PaymentNotRecorded, ex);
            }
            finally
            {
                // The lock is released on success and on failure alike. To retry after a failed
                // payment, the client must lock the session again.
                UnlockSession(sessionId);
            }

            // Runs after any successful recording, including a partial payment that leaves the
            // order open.
            SetTableStatus(tableSession.TableName, TableStatus.Available);
            return new RecordPaymentResponse(request.Id);
        }

        /// <summary>
        /// Only writes the reported error code and reason to the console, and sends no response.
        /// </summary>
        public async Task AcceptMessageAsync(ErrorNotificationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            await Task.Yield();

            Console.WriteLine("ErrorNotificationRequest: " + request.Params.ErrorCode + " " +
                              request.Params.ErrorReason);
        }

        /// <summary>
        /// Adds the requested amount as an external payment and processes it as a prepay, retrying
        /// until a timeout. It returns true only if ProcessPrepay succeeded. A false result makes
        /// the caller report that the order screen must be closed.
        /// </summary>
        private bool AddAndProcessExternalPrepay(Guid orderId, RecordPaymentRequest request)
        {
            // Single throws when there is no matching external payment type or more than one.
            var paymentType = PluginContext.Operations.GetPaymentTypes().Single(i =>
                i.Kind == PaymentTypeKind.External &&
                i.Name == DojoPaymentProcessor.Instance.PaymentSystemKey);


            // The whole request is serialized into the payment's custom data, so it is kept with
            // the payment item.
            var additionalData =
                new ExternalPaymentItemAdditionalData {CustomData = JsonConvert.SerializeObject(request)};

            var credentials = PluginContext.Operations.GetCredentials(request?.Params?.RequestorInfo?.GetWaiterId());

            var isSuccess = false;
            IPaymentItem paymentItem = null;

            var order = PluginContext.Operations.GetOrderById(orderId);
            var paymentSum = request?.Params?.Payment?.BaseAmount.GetRegularAmount() ?? 0m;
            // The retry loop runs inside one continuous operation, so every attempt uses the same
            // edit session.
            PluginContext.Operations.ExecuteContinuousOperation(operations =>
            {
                operations.CreateEditSession();
                // The timeout setting is in milliseconds. The loop stops as soon as an attempt
                // succeeds or the deadline passes.
                var deadline = DateTime.Now.AddMilliseconds(DojoPlugin.Default.PaymentProcessingTimeout);
                var isAlreadyShowMessage = false;
                while (!isSuccess && DateTime.Now < deadline)
                {
                    try
                    {
                        // The ?? means the payment item is created only once. Later attempts retry
                        // only ProcessPrepay on the same item, unless creating the item itself
                        // failed.
                        paymentItem = paymentItem ?? operations.AddExternalPaymentItem(paymentSum, false, additionalData, null,
                            paymentType, order, credentials);

                        operations.ProcessPrepay(order, paymentItem, credentials);
                        isSuccess = true;
                        break;
                    }
                    catch (Exception exception)
                    {
                        PluginContext.Log.Error($"{exception.GetType()} : {exception.Message}");
                        // The warning is shown at most once per call. Its duration is the timeout
                        // in whole seconds, so 30000 ms gives 30 seconds and 1500 ms gives 1
                        // second.
                        if (!isAlreadyShowMessage)
                        {
                            PluginContext.Operations.AddWarningMessage(DojoPATResources.CloseOrderScreenWrn, DojoPaymentProcessor.Instance.PaymentSystemName, new TimeSpan(0, 0, DojoPlugin.Default.PaymentProcessingTimeout/1000));
                            isAlreadyShowMessage = true;
                        }
                    }

                    // Waits one second between failed attempts. A successful attempt leaves the
                    // loop through break before reaching this line.
                    System.Threading.Thread.Sleep(1000);
                }
            });

            if (!isSuccess)
            {
                // The error message stays for 20 seconds, and false goes back to RecordPayment.
                PluginContext.Operations.AddErrorMessage(DojoPATResources.PaymentError, DojoPaymentProcessor.Instance.PaymentSystemName, new TimeSpan(0,0, 20));
                return isSuccess;
            }

            // Uses the order read before the prepay, adding this payment to its processed sum.
            // Example: ResultSum 50, processed 30 and a payment of 20 give 50, so the order is
            // paid. A payment of 10 leaves it open.
            if (order.ProcessedPaymentsSum + paymentSum == order.ResultSum)
            {
                // The order is fetched again so that PayOrder gets its state after the prepay.
                PayOrder(PluginContext.Operations.GetOrderById(orderId), credentials);
            }

            return isSuccess;
        }

        /// <summary>
        /// Closes the order through the front API with the requesting waiter's credentials. It is
        /// called only when the recorded payments reach the order total.
        /// </summary>
        private static void PayOrder(IOrder order, ICredentials credentials)
        {
            PluginContext.Operations.PayOrder(order, false, credentials);
        }
    }
}
