/*
 * Manages leave requests stored in the local database: it loads them with their related rows,
 * stages new requests and decisions, deletes or cancels them, checks their entries and builds a
 * printable form for a request. Creating a request, deciding one or deciding a cancellation only
 * sets the shared PendingRequest. UpdatePendingRequest must be called afterwards to write that
 * request, refresh the user's indication and clear it. ValidateRequest runs a check for each leave
 * type, and each check widens a shared earliest and latest date. A final check then compares those
 * dates with the wrapper and tests that the sections leave no gap. Derived classes supply the file
 * name and how the PDF is stored, sent, fetched and deleted.
 */
using MisaNor.Core.Extensions;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using MisaNor.Core.Extensions.Models.Holidays;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.PdfTree;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Holidays;
using MisaNor.Core.ViewModels.Holidays;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Holidays
{
    /// <summary>
    /// Abstract base class. The PDF storage, transfer and naming members are abstract, while all
    /// database, decision and validation logic lives here and runs on MainConnection from
    /// DatabaseAware.
    /// </summary>
    public abstract class HolidayService : DatabaseAware, IHolidayService
    {
        #region Properties

        protected readonly IUserService UserService;
        protected readonly ISynchronizationService SynchronizationService;
        private readonly IUserIndicationService _userIndicationService;
        protected readonly IPdfService PdfService;
        protected readonly IExceptionService ExceptionService;
        /// <summary>
        /// Staging slot shared by CreateHolidayRequest, DecideRequest and DecideCancellation and
        /// consumed by UpdatePendingRequest. A second staging call before UpdatePendingRequest
        /// replaces the first request, which is then never written.
        /// </summary>
        public HolidayRequest PendingRequest { get; set; }

        #endregion Properties

        #region CTors

        protected HolidayService(
            IDatabaseProvider connectionProvider,
            IUserService userService,
            ISynchronizationService synchronizationService,
            IUserIndicationService userIndicationService,
            IPdfService pdfService,
            IExceptionService exceptionService)
            : base(connectionProvider)
        {
            UserService = userService;
            SynchronizationService = synchronizationService;
            _userIndicationService = userIndicationService;
            PdfService = pdfService;
            ExceptionService = exceptionService;
        }

        #endregion CTors

        #region Holiday PDFs

        /// <summary>
        /// Implemented by the derived class. DeleteRequest calls it after removing a request's rows
        /// and ignores its result.
        /// </summary>
        public abstract Task<bool> DeleteHolidayPdf(HolidayRequest request);

        public abstract Task<string> GetHolidayPdfPath(HolidayRequest request);

        public abstract Task CheckNonSendedPdfs();

        public abstract Task CheckNonDownloadedPdfs();

        /// <summary>
        /// Returns null when the wrapper is null, otherwise whatever PdfService.CreatePdf returns
        /// for the built tree. Both request.User and request.KindElements must be non-null, because
        /// they are read without checks.
        /// </summary>
        public async Task<string> CreateHolidayPdf(HolidayRequestWrapper requestWrapper)
        {
            if (requestWrapper == null)
            {
                Logger.Log("RequestWrapper == null");
                return null;
            }
            var request = requestWrapper.Request;
            // The root of the tree is named by the derived class's GetFilename, so the output name
            // depends on that implementation.
            var filename = GetFilename(request);
            var pdf = new PdfTreeRoot(filename);
            pdf.AddChild(new PdfTreeText("Urlaubsantrag")
            {
                FontSize = 20,
            });
            pdf.AddChild(new PdfTreePlain()
            {
                Height = 50
            });
            pdf.AddChild(new PdfTreeText($"Name: {request.User.Name} -- Personal-Nr.: {request.User.PersonId}")
            {
                FontSize = 15,
            });
            // The period is taken from the wrapper's Start and End, not from the request, so a
            // wrapper built by GetRequestWrapper or GetAllHolidayRequestWrappers supplies the
            // earliest start and the last end.
            pdf.AddChild(new PdfTreeText($"vom {requestWrapper.Start.ToString("dd.MM.yyyy")} bis {requestWrapper.End.ToString("dd.MM.yyyy")}")
            {
                FontSize = 15,
            });
            pdf.AddChild(new PdfTreeText($"Arbeitstage: {requestWrapper.TotalDays} Tag(e)")
            {
                FontSize = 15,
            });
            // One header row plus one row per element, in five columns. For example, three
            // elements give a 4 by 5 table, with rows 1 to 3 holding the elements.
            var rows = request.KindElements.Count;
            var table = new PdfTreeTable(rows + 1, 5);
            // The trailing number is passed for the first three columns (100, 100, 55) and left
            // out for the Typ and Notiz columns.
            table.AddChild(0, 0, new PdfTreeText($"von")
            {
                FontSize = 15
            }, 100);
            table.AddChild(0, 1, new PdfTreeText($"bis")
            {
                FontSize = 15
            }, 100);
            table.AddChild(0, 2, new PdfTreeText($"Tag(e)")
            {
                FontSize = 15
            }, 55);
            table.AddChild(0, 3, new PdfTreeText($"Typ")
            {
                FontSize = 15
            });
            table.AddChild(0, 4, new PdfTreeText($"Notiz")
            {
                FontSize = 15
            });


            // Data rows start at 1 because row 0 holds the headers written above.
            var row = 1;
            foreach (var holidayKindElement in request.KindElements)
            {
                table.AddChild(row, 0, new PdfTreeText($"{holidayKindElement.Start.ToString("dd.MM.yyyy")}")
                {
                    FontSize = 15
                }, 100);
                table.AddChild(row, 1, new PdfTreeText($"{holidayKindElement.End.ToString("dd.MM.yyyy")}")
                {
                    FontSize = 15
                }, 100);
                table.AddChild(row, 2, new PdfTreeText($"{holidayKindElement.Days.ToString()}")
                {
                    FontSize = 15
                }, 55);
                // The type column shows the same text that HolidayTypeHelper produces for
                // validation messages.
                table.AddChild(row, 3, new PdfTreeText($"{HolidayTypeHelper.TypeToString(holidayKindElement.Type)}")
                {
                    FontSize = 15
                });
                table.AddChild(row, 4, new PdfTreeText($"{holidayKindElement.Note}")
                {
                    FontSize = 15
                });
                ++row;
            }
            pdf.AddChild(new PdfTreePlain()
            {
                Height = 50,
            });
            pdf.AddChild(table);


            // Three rows by two columns without borders. Row 0 holds the signature lines, row 1 is
            // a 10-high spacer and row 2 holds the captions, so each caption sits under its line.
            var signTable = new PdfTreeTable(3, 2)
            {
                ShowBorder = false,
                VerticalAlignment = PdfTreeVerticalAlignment.Bottom
            };
            signTable.AddChild(0, 0, new PdfTreeLine(Color.Black)
            {
                Width = 300,
                Height = 2
            });
            signTable.AddChild(0, 1, new PdfTreeLine(Color.Black)
            {
                Width = 300,
                Height = 2
            });
            signTable.AddChild(1, 0, new PdfTreePlain()
            {
                Height = 10
            });
            signTable.AddChild(1, 1, new PdfTreePlain()
            {
                Height = 10
            });
            signTable.AddChild(2, 0, new PdfTreeText("Unterschrift Mitarbeiter/in")
            {
                HorizontalAlignment = PdfTreeHorizontalAlignment.Center
            });
            signTable.AddChild(2, 1, new PdfTreeText("Unterschrift Vorgesetzte(r)")
            {
                HorizontalAlignment = PdfTreeHorizontalAlignment.Center
            });
            pdf.AddChild(signTable);
            // The list passed along with the tree holds the holiday folder name followed by the
            // current user's DistrictId. It uses the signed-in user even when the request belongs
            // to someone else.
            return await PdfService.CreatePdf(pdf, new List<string>
            {
                GlobalConstants.HolidayFolderName,
                UserService.CurrentUser.DistrictId
            });
        }

        public abstract Task<bool> SendPdf(HolidayRequest request);

        public abstract Task<bool> GetPdf(HolidayRequest request);

        /// <summary>
        /// Used by CreateHolidayPdf to name the PDF tree root.
        /// </summary>
        public abstract string GetFilename(HolidayRequest request);

        #endregion Holiday PDFs

        #region Holidays

        #region Getter

        /// <summary>
        /// Writes PendingRequest, together with its cancellation and its elements, then clears it.
        /// Returns the request, or null when nothing was pending. The cancellation is written
        /// before the request, and the elements are given the request's Id after the request itself
        /// is written. PdfUploaded is reset before the request is written, so the stored form is
        /// treated as not yet uploaded.
        /// </summary>
        public virtual async Task<HolidayRequest> UpdatePendingRequest()
        {
            if (PendingRequest == null)
            {
                return null;
            }
            if (PendingRequest.Cancellation != null)
            {
                await MainConnection.UpdateItem(PendingRequest.Cancellation);
            }
            PendingRequest.PdfUploaded = false;
            await MainConnection.UpdateItem(PendingRequest);

            if (PendingRequest.KindElements != null)
            {
                foreach (var pendingRequestKindElement in PendingRequest.KindElements)
                {
                    pendingRequestKindElement.RequestId = PendingRequest.Id;
                }
                await MainConnection.UpdateItems(PendingRequest.KindElements);
            }

            var request = PendingRequest;

            // The two calls differ only by the trailing true argument. The indication is touched
            // only when both return a value. It is keyed by the request Id and marked completed
            // only when the new flavor is DecidedHolidayRequest.
            IndicationFlavor? newFlavor = request.GetFlavor(UserService.CurrentUser);
            IndicationFlavor? prevFlavor = request.GetFlavor(UserService.CurrentUser, true);

            if (newFlavor.HasValue && prevFlavor.HasValue)
            {
                var completed = newFlavor == IndicationFlavor.DecidedHolidayRequest;
                await _userIndicationService.UpdateIndication(prevFlavor.Value, $"{request.Id}", completed, request.Title, request.Title, request.User);
            }
            // Cleared only after every write and indication update has finished. If any of those
            // awaits throws, the request stays staged and a later call retries it.
            PendingRequest = null;
            return request;
        }

        /// <summary>
        /// Reads the whole HolidayRequest table and keeps only the rows the current user may read,
        /// as decided by UserCanReadUserData for the optional user. It then loads child rows only
        /// for requests whose KindElements are null or empty, which costs one query per such
        /// request. The result is ordered by Start, ascending.
        /// </summary>
        public async  Task<List<HolidayRequest>> GetAllHolidayRequests(User user = null)
        {
            var requests = await MainConnection.GetTable<HolidayRequest>();

            requests = requests
                 .Where(item => UserService.UserCanReadUserData(item.UserId, wantsToRead: user))
                 .ToList();
            for (var i = 0; requests != null && i < requests.Count; i++)
            {
                var holidayRequest = requests[i];
                if ((holidayRequest.KindElements == null
                    || !holidayRequest.KindElements.Any()))
                {
                    await MainConnection.GetChildrenAsync(holidayRequest);
                }
            }

            // Sorts in place by the request's Start, so callers get the earliest request first.
            requests?.Sort((HolidayRequest a, HolidayRequest b) => a.Start.CompareTo(b.Start));
            return requests;
        }

        /// <summary>
        /// Builds on GetAllHolidayRequests and also loads each request user's children. Requests
        /// with a null or empty element list are left out, so the result can be shorter than the
        /// request list.
        /// </summary>
        public async Task<List<HolidayRequestWrapper>> GetAllHolidayRequestWrappers(User user = null)
        {
            var requests = await GetAllHolidayRequests(user);
            var result = new List<HolidayRequestWrapper>();
            foreach (var holidayRequest in requests)
            {
                if (holidayRequest.User != null)
                {
                    await MainConnection.GetChildrenAsync(holidayRequest.User);
                }

                if (holidayRequest.KindElements == null)
                {
                    continue;
                }

                // Sorting changes the request's own element list, which stays ordered by Start for
                // later readers.
                holidayRequest.KindElements.Sort((HolidayKindElement a, HolidayKindElement b) => a.Start.CompareTo(b.Start));
                // Start comes from the earliest-starting element and End from the element that
                // starts last. For example, sections 1–10 and 3–5 give End 5, whereas
                // GetRequestWrapper would give 10.
                HolidayKindElement first = holidayRequest.KindElements.FirstOrDefault();
                HolidayKindElement last = holidayRequest.KindElements.LastOrDefault();
                // Both are null only when the list is empty, so a request with no elements is
                // skipped here.
                if (first == null
                    || last == null)
                {
                    continue;
                }
                result.Add(new HolidayRequestWrapper(holidayRequest)
                {
                    Start = first.Start,
                    End = last.End
                });
            }
            return result;
        }

        /// <summary>
        /// Loads one request by Id and then fills in its user, decider and cancellation by their
        /// stored keys, plus their children and the cancellation decider's address. Returns null
        /// when no row matches.
        /// </summary>
        public async Task<HolidayRequest> GetHolidayRequest(int? id, User user = null)
        {
            var request = await MainConnection.GetItem<HolidayRequest>(item => item.Id == id, true);
            if (request == null)
            {
                return null;
            }

            // Users are matched by DistrictId, which is what UserId and DeciderId hold.
            if (!String.IsNullOrEmpty(request.UserId))
            {
                request.User = await MainConnection.GetItem<User>(item => item.DistrictId == request.UserId, true);
            }

            if (!String.IsNullOrWhiteSpace(request.DeciderId))
            {
                request.Decider = await MainConnection.GetItem<User>(item => item.DistrictId == request.DeciderId, true);
            }

            if (request.CancellationId.HasValue)
            {
                request.Cancellation = await MainConnection.GetItem<HolidayCancellation>(item => item.Id == request.CancellationId, true);
            }

            if (request.User != null)
            {
                await MainConnection.GetChildrenAsync(request.User);
            }
            if (request.Decider != null)
            {
                await MainConnection.GetChildrenAsync(request.Decider);
            }
            if (request.Cancellation != null)
            {
                await MainConnection.GetChildrenAsync(request.Cancellation);
                if (request.Cancellation.Decider != null)
                {
                    await request.Cancellation.Decider.LoadAddress(MainConnection);
                }
            }
            // Read permission is checked only after all loading, so a request the user may not
            // read still triggers the queries but comes back as null.
            return UserService.UserCanReadUserData(request.UserId, user) ? request : null;
        }

        #endregion Getter

        #region Request Creation

        /// <summary>
        /// Stamps the request as the current user's new, untransferred insert with local creation
        /// time and returns true in every case. Nothing is written here; the request waits in
        /// PendingRequest until UpdatePendingRequest. The wrapper, its Request, KindElements and
        /// CurrentUser must be non-null.
        /// </summary>
        public bool CreateHolidayRequest(HolidayRequestWrapper requestWrapper)
        {
            var request = requestWrapper.Request;
            request.UserId = UserService.CurrentUser.DistrictId;
            request.User = UserService.CurrentUser;
            request.RequestState = HolidayRequestState.NotTransfered;
            request.SyncStatus = SynchronizationStatus.Inserted;
            request.CreationDate = DateTime.Now;
            request.PdfUploaded = false;

            foreach (HolidayKindElement kindElement in request.KindElements)
            {
                kindElement.Request = request;
                // Request.Id may not be assigned yet at this point; UpdatePendingRequest sets
                // RequestId again after the request has been written.
                kindElement.RequestId = request.Id;
                // Null notes become empty strings. Validation treats both the same, because it
                // uses IsNullOrWhiteSpace.
                if (kindElement.Note == null)
                {
                    kindElement.Note = string.Empty;
                }
            }

            PendingRequest = request;

            return true;
        }

        #endregion Request Creation

        #region Request Decisions

        /// <summary>
        /// Returns false without changes when the current user may not read the request's data or
        /// when there is no cancellation. Otherwise it writes the cancellation's decision
        /// immediately and closes three indications for the request. It then stages the request, so
        /// a following UpdatePendingRequest writes the request and the cancellation again.
        /// </summary>
        public async Task<bool> DecideCancellation(HolidayRequest request, HolidayRequestState state, string reason)
        {
            if (!UserService.UserCanReadUserData(request.UserId))
            {
                Logger.Log("User darf nicht zugreifen.");
                return false;
            }
            if (request.Cancellation == null)
            {
                Logger.Log("request.Cancellation == null");
                return false;
            }
            request.Cancellation.Status = state;
            request.Cancellation.DeciderNotice = reason;

            SynchronizationService.MarkForUpdate(request.Cancellation);
            await MainConnection.UpdateItem(request.Cancellation);

            // The true argument sits where UpdatePendingRequest passes its completed flag.
            await _userIndicationService.UpdateIndication(IndicationFlavor.HasToDecideHolidayRequest, request.Id.ToString(), true);
            await _userIndicationService.UpdateIndication(IndicationFlavor.DecidedHolidayRequest, request.Id.ToString(), true);
            await _userIndicationService.UpdateIndication(IndicationFlavor.PendingHolidayRequest, request.Id.ToString(), true);

            PendingRequest = request;
            return true;
        }

        /// <summary>
        /// Runs inside a transaction: it commits when no exception occurred and rolls back
        /// otherwise. MarkForDelete chooses between two paths. One removes the request's element
        /// rows, the request and its PDF. The other records a HolidayCancellation holding the
        /// reason and links it to the request.
        /// </summary>
        public async Task<bool>DeleteRequest(HolidayRequest request, string reason)
        {
            if (!UserService.UserCanReadUserData(request.UserId))
            {
                return false;
            }
            var success = true;

            await MainConnection.BeginTransaction();
            var delete = SynchronizationService.MarkForDelete(request);
            try
            {
                if (delete)
                {
                    Logger.Log($"Request wird gelöscht::reason={reason}, Id={request.Id}", Severity.Info);
                    await _userIndicationService.UpdateIndication(IndicationFlavor.PendingHolidayRequest, request.Id.ToString(), true);

                    // Elements are fetched by RequestId from the database rather than taken from
                    // request.KindElements, so rows missing from the in-memory list are removed
                    // too.
                    var kindElements = await MainConnection.GetTable<HolidayKindElement>(item => item.RequestId == request.Id);
                    await MainConnection.DeleteItems(kindElements);
                    await MainConnection.DeleteItem(request);

                    await DeleteHolidayPdf(request);
                }
                else
                {
                    // The cancellation is filed by the current user, starts as NotTransfered and
                    // Inserted, and carries the request's ExternalId.
                    var cancel = new HolidayCancellation
                    {
                        Decider = UserService.CurrentUser,
                        DeciderId = UserService.CurrentUser.DistrictId,
                        Notice = reason,
                        RequestId = request.Id,
                        Request = request,
                        Status = HolidayRequestState.NotTransfered,
                        ExternalId = request.ExternalId,
                        SyncStatus = SynchronizationStatus.Inserted
                    };

                    // Written before its Id is copied into CancellationId.
                    await MainConnection.UpdateItem(cancel);
                    request.DeciderNote = string.Empty;
                    request.Cancellation = cancel;
                    request.CancellationId = cancel.Id;
                    request.SyncStatus = SynchronizationStatus.Ok;
                    // Value throws when GetFlavor returns null. The catch below turns that into a
                    // rollback and a false result.
                    await _userIndicationService.UpdateIndication(request.GetFlavor(request.User).Value, request.Id.ToString(), true);
                    await _userIndicationService.UpdateIndication(IndicationFlavor.PendingHolidayRequest, request.Id.ToString(), false);
                    await MainConnection.UpdateItem(request);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Beim Ablehnen eines Urlaubsauftrags ist ein Fehler aufgetreten", Severity.Error);
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                success = false;
            }

            // The transaction ends in exactly one of Commit or Rollback on every path that reaches
            // this point.
            if (success)
            {
                await MainConnection.Commit();
            }
            else
            {
                await MainConnection.Rollback();
            }
            return success;
        }

        public bool AcceptRequest(HolidayRequest request)
        {
            return DecideRequest(request, HolidayRequestState.Accepted);
        }

        public bool DeclineRequest(HolidayRequest request, string reason = null)
        {
            return DecideRequest(request, HolidayRequestState.Rejected, reason);
        }

        /// <summary>
        /// Refuses to decide when the user may not read the request's data or when a cancellation
        /// already exists. A null reason is stored as an empty note. PdfUploaded is reset so that
        /// the changed form counts as not uploaded. The change is only staged and marked for
        /// update; UpdatePendingRequest writes it.
        /// </summary>
        public bool DecideRequest(HolidayRequest request, HolidayRequestState state, string reason = null)
        {
            if (!(UserService.UserCanReadUserData(request.UserId) && request.Cancellation == null))
            {
                return false;
            }
            request.RequestState = state;
            request.DeciderNote = reason ?? String.Empty;
            request.PdfUploaded = false;
            PendingRequest = request;
            SynchronizationService.MarkForUpdate(PendingRequest);
            return true;
        }
        #endregion Request Decisions

        #region Request Validation

        /// <summary>
        /// Runs the checks on a separate task and returns German messages; an empty list means the
        /// request passed. A request with no elements yields only the "no fields" message.
        /// Otherwise the overtime reference check and the five per-type checks all run and their
        /// messages add up. The date check runs only when no earlier message was found.
        /// </summary>
        public Task<List<string>> ValidateRequest(HolidayRequestWrapper requestWrapper)
        {
            return Task<List<string>>.Factory.StartNew(delegate
            {
                List<string> result = new List<string>();
                // Sentinels: minDate starts at MaxValue and maxDate at MinValue, so the first real
                // date replaces each. If neither is ever replaced, CheckDates returns its generic
                // error.
                DateTime minDate = DateTime.MaxValue;
                DateTime maxDate = DateTime.MinValue;

                HolidayRequest request = requestWrapper.Request;
                if (request.KindElements == null || request.KindElements.Count == 0)
                {
                    return new List<string>
                    {
                        "Es wurden keine Felder ausgefüllt."
                    };
                }

                if (NoReferenceDayOnOverTimeRequests(requestWrapper))
                {
                    result.Add("Fehlendes Ausgleichsdatum bei Überstundenausgleich!");
                }

                // The checks share minDate and maxDate by ref. Elements of a type outside these
                // five are neither checked nor counted in the range.
                var normalErrors = CheckHolidayKindElement(request, HolidayTypes.Normal, ref minDate, ref maxDate);
                if (normalErrors != null
                    && normalErrors.Any())
                {
                    result.AddRange(normalErrors);
                }
                var overtimeErrors = CheckHolidayKindElement(request, HolidayTypes.Overtime, ref minDate, ref maxDate);
                if (overtimeErrors != null
                    && overtimeErrors.Any())
                {
                    result.AddRange(overtimeErrors);
                }

                var ageErrors = CheckHolidayKindElement(request, HolidayTypes.AgeLeisure, ref minDate, ref maxDate);
                if (ageErrors != null
                    && ageErrors.Any())
                {
                    result.AddRange(ageErrors);
                }
                var specialErrors = CheckHolidayKindElement(request, HolidayTypes.Special, ref minDate, ref maxDate);
                if (specialErrors != null
                    && specialErrors.Any())
                {
                    result.AddRange(specialErrors);
                }
                var otherErrors = CheckHolidayKindElement(request, HolidayTypes.Other, ref minDate, ref maxDate);
                if (otherErrors != null
                    && otherErrors.Any())
                {
                    result.AddRange(otherErrors);
                }

                if (!result.Any())
                {
                    var error = CheckDates(requestWrapper, minDate, maxDate);
                    if (!String.IsNullOrWhiteSpace(error))
                    {
                        result.Add(error);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// True as soon as any Overtime element has no OverTimeReferenceDate.
        /// </summary>
        private bool NoReferenceDayOnOverTimeRequests(HolidayRequestWrapper requestWrapper)
        {
            foreach (var holidayKindElement in requestWrapper.Request.KindElements)
            {
                if (holidayKindElement.Type == HolidayTypes.Overtime
                    && !holidayKindElement.OverTimeReferenceDate.HasValue)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> ValidateRangeOfRequest(HolidayRequestWrapper request)
        {
            return true;
        }

        #endregion Request Validation

        #region Request Preparation

        /// <summary>
        /// Returns null for a null request or one without elements. When KindElements is null it
        /// loads them by RequestId. The first sort finds the earliest Start; the second leaves the
        /// list ordered by End and gives the latest End. For example, sections 1–10 and 3–5 give
        /// Start 1 and End 10.
        /// </summary>
        public async Task<HolidayRequestWrapper> GetRequestWrapper(HolidayRequest request)
        {
            if (request == null)
            {
                return null;
            }
            if (request.KindElements == null)
            {
                request.KindElements = await MainConnection.GetTable<HolidayKindElement>(item => item.RequestId == request.Id);
            }
            if (!request.KindElements.Any())
            {
                return null;
            }
            request.KindElements.Sort((HolidayKindElement a, HolidayKindElement b) => a.Start.CompareTo(b.Start));
            DateTime start = request.KindElements.FirstOrDefault().Start;
            request.KindElements.Sort((HolidayKindElement a, HolidayKindElement b) => a.End.CompareTo(b.End));
            DateTime end = request.KindElements.LastOrDefault().End;
            return new HolidayRequestWrapper(request)
            {
                Start = start,
                End = end
            };
        }

        /// <summary>
        /// One wrapper per element, in list order. Only the first gets false for the third
        /// constructor argument. Every wrapper gets the request's Start and End as its MinDate and
        /// MaxDate.
        /// </summary>
        public ObservableCollection<HolidayKindWrapper> GetHolidayKindWrappers(HolidayRequest request, BaseHolidayRequestViewModel viewModel)
        {
            var result = new ObservableCollection<HolidayKindWrapper>();
            var count = request.KindElements?.Count ?? 0;
            for (var i = 0; i < count; i++)
            {
                var element = request.KindElements[i];
                result.Add(new HolidayKindWrapper(viewModel, element.Type, i != 0)
                {
                    Element = element,
                    Start = element.Start,
                    End = element.End,
                    MaxDate = request.End,
                    MinDate = request.Start,
                    ReferenceDay = element.OverTimeReferenceDate
                });
            }
            return result;
        }

        #endregion Request Preparation

        /// <summary>
        /// Checks only the elements of the given type, and the numbers in messages count within
        /// that type. For example, the second Overtime element is [2] even when a Normal element
        /// comes before it. Every type except Normal needs a non-blank note.
        /// </summary>
        private List<string> CheckHolidayKindElement(HolidayRequest request, HolidayTypes type, ref DateTime minDate, ref DateTime maxDate)
        {
            List<string> result = new List<string>();
            List<HolidayKindElement> tempList = request.KindElements.Where(item => item.Type == type).ToList();

            var typeNeedsToHaveName = type != HolidayTypes.Normal;
            if (tempList == null
                || !tempList.Any())
            {
                return result;
            }

            DateTime tempMinDate = DateTime.MaxValue;
            DateTime tempMaxDate = DateTime.MinValue;
            for (var i = 0; i < tempList.Count; i++)
            {
                HolidayKindElement element = tempList[i];
                if (typeNeedsToHaveName
                    && String.IsNullOrWhiteSpace(element.Note))
                {
                    result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Es wurde keine Beschreibung angegeben.");
                }

                // MaxValue as Start and MinValue as End mark a date that was not entered. The
                // order check runs only when both are set, and it compares dates without the time
                // of day.
                if (element.Start == DateTime.MaxValue)
                {
                    result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Das Startdatum wurde nicht angegeben.");
                }
                else if (element.End == DateTime.MinValue)
                {
                    result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Das Enddatum wurde nicht angegeben.");
                }
                else if (element.Start.Date.CompareTo(element.End.Date) > 0)
                {
                    result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Das Enddatum liegt vor dem Startdatum.");
                }

                // Overtime must start on a Monday. A start on a Tuesday adds a message even when
                // every other field is valid.
                if (type == HolidayTypes.Overtime)
                {
                    if (element.Start.DayOfWeek != DayOfWeek.Monday)
                    {
                        result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Der {element.Start.ToString("dd.MM.yyyy")} ist kein Montag.");
                    }
                }
                else if (type == HolidayTypes.AgeLeisure)
                {
                    // For users with IsDemographyFondTwo, the request may hold only this one
                    // element of any type and must start on a Friday. Other users must start on
                    // the second Monday of the month. request.User must be non-null here.
                    if (request.User.IsDemographyFondTwo)
                    {
                        if (request.KindElements.Count > 1)
                        {
                            result.Add($"{HolidayTypeHelper.TypeToString(type, true)} [{i + 1}]: Der freie Tag aus dem Demografiefonds II darf nicht in Zusammenhang mit anderem Urlaub genommen werden.");
                        }
                        if (element.Start != DateTime.MinValue
                            && element.Start != DateTime.MaxValue
                            && element.Start.DayOfWeek != DayOfWeek.Friday)
                        {
                            result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Der {element.Start.ToString("dd.MM.yyyy")} ist kein Freitag.");
                        }
                    }
                    else
                    {
                        if (element.Start != DateTime.MinValue
                            && element.Start != DateTime.MaxValue
                            && !element.Start.IsSecondWeekdayKindOfMonth(DayOfWeek.Monday))
                        {
                            result.Add($"{HolidayTypeHelper.TypeToString(type)} [{i + 1}]: Der {element.Start.ToString("dd.MM.yyyy")} ist nicht der 2.Montag im Monat.");
                        }
                    }
                }

                // Unset dates are kept out of this type's range, so they cannot move the shared
                // minimum or maximum.
                if (element.Start != DateTime.MinValue
                    && element.Start.CompareTo(tempMinDate) < 0)
                {
                    tempMinDate = element.Start;
                }

                if (element.End != DateTime.MinValue
                    && element.End.CompareTo(tempMaxDate) > 0)
                {
                    tempMaxDate = element.End;
                }
            }
            // Widens the caller's range by ref; a type with no elements returned earlier and
            // leaves it unchanged.
            if (tempMaxDate.CompareTo(maxDate) > 0)
            {
                maxDate = tempMaxDate;
            }
            if (tempMinDate.CompareTo(minDate) < 0)
            {
                minDate = tempMinDate;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when the dates hold together, otherwise the first problem found.
        /// A range still at its sentinels gives the generic error. Next, the wrapper's MaxDate and
        /// MinDate must equal the computed range by date. Last, every day from minDate to maxDate
        /// must be covered by some element or be a weekend or holiday.
        /// </summary>
        private string CheckDates(HolidayRequestWrapper requestWrapper, DateTime minDate, DateTime maxDate)
        {
            if (minDate == DateTime.MinValue || minDate == DateTime.MaxValue || maxDate == DateTime.MaxValue || maxDate == DateTime.MinValue)
            {
                return "Es ist ein unbekannter Fehler aufgetreten. Bitte versuchen Sie es später erneut.";
            }
            if (requestWrapper.MaxDate.Date != maxDate.Date)
            {
                return "Die angegebenen Enddaten stimmen nicht überein.";
            }
            if (requestWrapper.MinDate.Date != minDate.Date)
            {
                return "Die angegebenen Startdaten stimmen nicht überein.";
            }
            List<DateTime> datesInRange = new List<DateTime>();
            bool result = true;
            HolidayRequest request = requestWrapper.Request;
            // Collects only the working days covered by each element. Weekends and holidays are
            // left out because the gap loop accepts them on its own.
            foreach (HolidayKindElement item in request.KindElements)
            {
                for (DateTime minimumDate = item.Start; minimumDate.CompareTo(item.End) <= 0; minimumDate = minimumDate.AddDays(1.0))
                {
                    if (!minimumDate.IsWeekendOrHolidays())
                    {
                        datesInRange.Add(minimumDate);
                    }
                }
            }
            // The loop stops at the first gap because result is in its condition. For example,
            // sections Monday–Tuesday and Thursday–Friday fail on Wednesday, while Friday and the
            // following Monday pass across the weekend.
            for (DateTime minimumDate = minDate; result && minimumDate.Date.CompareTo(maxDate) <= 0; minimumDate = minimumDate.AddDays(1.0))
            {
                result = (datesInRange.Contains(minimumDate) || minimumDate.IsWeekendOrHolidays());
            }
            return result ? string.Empty : "Die Abschnitte sind nicht zusammenhängend.";
        }

        #endregion Holidays
    }
}
