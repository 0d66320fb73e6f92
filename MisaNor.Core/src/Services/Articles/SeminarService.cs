/*
 * Builds the data and PDF documents for seminar orders and leaves deleting and sending the PDFs to
 * derived classes. The loading methods fill an order's object graph from the database: cart items,
 * customer, address and each item's seminar. The list-template methods combine prices from the
 * article service with the first customer discount from the condition service. The two PDF methods
 * build a tree of text, spacer and table nodes and pass it to the PDF service under a name from
 * GetFilename. CreateSeminarPdf reloads missing parts itself, while CreateConsultantUsePdf expects
 * the customer address and each item's seminar to be loaded already, as GetAllOrderSeminars does.
 */
namespace MisaNor.Core.Services.Articles
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.Drawing;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using MisaNor.Core.Extensions;
    using MisaNor.Core.Models.Articles;
    using MisaNor.Core.Models.Common;
    using MisaNor.Core.Models.CustomerConditions;
    using MisaNor.Core.Models.Customers;
    using MisaNor.Core.Models.Orders;
    using MisaNor.Core.Models.PdfTree;
    using MisaNor.Core.Models.Products;
    using MisaNor.Core.Models.Users;
    using MisaNor.Core.RestWrapper.Seminars;
    using MisaNor.Core.Services.CustomerConditions;
    using MisaNor.Core.Services.Users;
    using MisaNor.Core.Wrapper.Orders.Detail;
    using MisaNor.Core.Wrapper.Seminars;
    using Prinonor.Common.Debugging;
    using Prinonor.Common.Sqlite.Services;
    using NodaMoney;
    using Refit;

    /// <summary>
    /// The seminar service.
    /// </summary>
    public abstract class SeminarService : DatabaseAware, ISeminarService
    {
        #region members

        /// <summary>
        /// The seminar.
        /// </summary>
        protected const string Seminar = "seminar";

        /// <summary>
        /// The consultant.
        /// </summary>
        protected const string Consultant = "consultant";

        /// <summary>
        /// The customer conditions service.
        /// </summary>
        private readonly ICustomerConditionService _customerConditionService;

        /// <summary>
        /// The article service.
        /// </summary>
        private readonly IArticleService _articleService;

        /// <summary>
        /// The user service.
        /// </summary>
        protected readonly IUserService UserService;

        /// <summary>
        /// The pdf service.
        /// </summary>
        private readonly IPdfService _pdfService;

        #endregion

        #region Abstracts
        /// <summary>
        /// Delete the local pdf.
        /// </summary>
        /// <param name="orderSeminar">
        /// The order seminar.
        /// </param>
        /// <returns>
        /// the task.
        /// </returns>
        public abstract Task DeleteLocalPdf(OrderSeminar orderSeminar);

        /// <summary>
        /// The send seminar pdf.
        /// </summary>
        /// <param name="seminar">
        ///     The seminar.
        /// </param>
        /// <param name="order">
        /// The order.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public abstract Task<OrderSeminar> SendSeminarPdf(SeminarOrderWrapper seminar, OrderSeminar order);

        #endregion

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <param name="seminar">
        /// The seminar.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// the file name.
        /// </returns>
        protected string GetFilename(OrderSeminar seminar, string type)
        {
            // Both PDFs of one order share the user and order part and differ only by the type
            // suffix. For example, CreatingUserId "U1", Id "42" and type Seminar give
            // "U1_42_seminar.pdf", and Consultant gives "U1_42_consultant.pdf".
            return seminar.CreatingUserId + "_" + seminar.Id + "_" + type + ".pdf";
        }

        /// <summary>
        /// Create the file.
        /// </summary>
        /// <param name="seminar">The seminar.</param>
        /// <returns>
        /// The seminar pdf.
        /// </returns>
        public async Task<string> CreateSeminarPdf(OrderSeminar seminar)
        {
            // The file name becomes the name of the PDF tree root, so a second run for the same
            // order produces the same name.
            var filename = this.GetFilename(seminar, SeminarService.Seminar);

            var pdf = new PdfTreeRoot(filename);
            pdf.AddChild(new PdfTreeText("Seminaranmeldung") { FontSize = 15, Margin = new PdfMargin(0, 0, 0, 20) });

            // The header table has 2 rows and 4 columns. Columns 0 and 2 hold labels 100 wide, and
            // columns 1 and 3 hold the values next to them.
            var table = new PdfTreeTable(2, 4);
            // The customer address is loaded from the database on every call and replaces any
            // address already on the customer, so the header always shows the stored address.
            seminar.Customer.Address = await seminar.Customer.LoadAddress(this.MainConnection);
            var tableFontSize = 9;
            table.BorderSize = 0;
            table.ShowBorder = false;
            table.AddChild(0, 0, new PdfTreeText("Kundennummer:") { FontSize = tableFontSize }, 100);
            table.AddChild(1, 0, new PdfTreeText("Name des Salons:") { FontSize = tableFontSize }, 100);
            if (seminar.Customer.Address != null)
            {
                // Null name parts concatenate as empty strings. Name1 "Salon", Name2 "Anna" and
                // null Name3 and Name4 give "Salon Anna  ". Trimming happens only when a location
                // exists, so without one the trailing spaces stay.
                var customerName = seminar.Customer.Address.Name1 + " " + seminar.Customer.Address.Name2 + " " + seminar.Customer.Address.Name3 + " " + seminar.Customer.Address.Name4;
                if (seminar.Customer.Address.Location != null)
                {
                    customerName = customerName.Trim();
                    // With a location the line becomes, for example, "Salon Anna, Main St 1, 12345
                    // Town": name, street with number, then postal code and city.
                    customerName = customerName + ", "
                                 + seminar.Customer.Address.Location.StreetWithNumber + ", " + seminar.Customer.Address.Location.PostalCode + " "
                                 + seminar.Customer.Address.Location.City;
                }

                table.AddChild(1, 1, new PdfTreeText(customerName) { FontSize = tableFontSize });
            }
            else
            {
                // A missing address is logged as an error but does not stop the document. The name
                // cell gets a placeholder text instead.
                Logger.Log($"address == null", Severity.Error);
                table.AddChild(1, 1, new PdfTreeText("Konnte nicht ermittelt werden") { FontSize = tableFontSize });
            }

            table.AddChild(0, 1, new PdfTreeText(seminar.CustomerId) { FontSize = tableFontSize });
            table.AddChild(0, 2, new PdfTreeText("Bezirk:") { FontSize = tableFontSize }, 100);
            // The creating user's id is printed as the value of the district label in column 3 of
            // row 0.
            table.AddChild(0, 3, new PdfTreeText(seminar.CreatingUserId) { FontSize = tableFontSize });
            table.AddChild(1, 2, new PdfTreeText("Erf. Datum:") { FontSize = tableFontSize }, 100);
            table.AddChild(1, 3, new PdfTreeText(seminar.CreationDate.ToString("dd.MM.yyyy")) { FontSize = tableFontSize });

            pdf.AddChild(table);

            // The cash-on-delivery line is added only when the customer has that flag, directly
            // under the header table.
            if (seminar.Customer.CashOnDelivery)
            {
                pdf.AddChild(new PdfTreeText("Der Kunde zahlt per Nachnahme") { FontSize = tableFontSize });
            }

            // A transparent block 40 high serves as vertical space between sections. The same
            // spacer is used before each later section.
            pdf.AddChild(new PdfTreePlain(Color.Transparent) { Height = 40 });

            // When the order has no seminar items in memory, they are reloaded by order id. If the
            // database has none either, the method throws, so no seminar PDF is ever created for
            // an order without seminar items.
            if (seminar.ShoppingCartItemSeminar == null || !seminar.ShoppingCartItemSeminar.Any())
            {
                Logger.Log("seminar.ShoppingCartItemSeminar == null. Items werden nachgeladen", Severity.Warning);
                seminar.ShoppingCartItemSeminar = await
                    this.MainConnection.GetTable<ShoppingCartItemSeminar>(item => item.OrderId == seminar.Id);

                if (seminar.ShoppingCartItemSeminar == null || !seminar.ShoppingCartItemSeminar.Any())
                {
                    throw new Exception("seminar.ShoppingCartItemSeminar == null");
                }
            }

            // The table has a header row and one row per item, counted after the reload above.
            var rows = seminar.ShoppingCartItemSeminar.Count + 1;
            // The 8 columns are description (170 wide), booking number, dates, participant count,
            // room period, single and double room counts (50 wide each) and place. Data rows use
            // the same widths so they line up under the header.
            var shoppingCartTable = new PdfTreeTable(rows, 8);
            shoppingCartTable.AddChild(0, 0, new PdfTreeText("Seminar-Bezeichnung") { FontSize = tableFontSize }, 170);
            shoppingCartTable.AddChild(0, 1, new PdfTreeText("Buch.-Nr.") { FontSize = tableFontSize });
            shoppingCartTable.AddChild(0, 2, new PdfTreeText("Termine") { FontSize = tableFontSize });
            shoppingCartTable.AddChild(0, 3, new PdfTreeText("Anzahl Teiln.") { FontSize = tableFontSize });
            shoppingCartTable.AddChild(0, 4, new PdfTreeText("Zimmer Zeitraum von...bis") { FontSize = tableFontSize });
            shoppingCartTable.AddChild(0, 5, new PdfTreeText("Anz. E Z") { FontSize = tableFontSize }, 50);
            shoppingCartTable.AddChild(0, 6, new PdfTreeText("Anz. D Z") { FontSize = tableFontSize }, 50);
            shoppingCartTable.AddChild(0, 7, new PdfTreeText("Ort") { FontSize = tableFontSize });

            // Row 0 holds the header, so the items are written from row 1 upwards.
            var row = 1;
            var participants = new List<SeminarParticipant>();
            var notices = new List<KeyValuePair<string, string>>();
            foreach (var shoppingCartItemSeminar in seminar.ShoppingCartItemSeminar)
            {
                // The seminar, its address and its participants are loaded only when missing. They
                // are stored on the passed item, so the caller's order object is filled as a side
                // effect.
                if (shoppingCartItemSeminar.Seminar == null)
                {
                    shoppingCartItemSeminar.Seminar = await this.MainConnection.GetItem<Seminar>(item => item.Id == shoppingCartItemSeminar.SeminarId);
                }

                if (shoppingCartItemSeminar.Seminar.Address == null)
                {
                    await shoppingCartItemSeminar.Seminar.LoadAddress(this.MainConnection);
                }

                if (shoppingCartItemSeminar.SeminarParticipants == null || !shoppingCartItemSeminar.SeminarParticipants.Any())
                {
                    shoppingCartItemSeminar.SeminarParticipants =  await
                        this.MainConnection.GetTable<SeminarParticipant>(item
                            => item.ShoppingCartItemSeminarId == shoppingCartItemSeminar.Id);
                }

                shoppingCartTable.AddChild(row, 0, new PdfTreeText(shoppingCartItemSeminar.Seminar.Description) { FontSize = tableFontSize }, 170);
                shoppingCartTable.AddChild(row, 1, new PdfTreeText(shoppingCartItemSeminar.SeminarId) { FontSize = tableFontSize });
                // The seminar's own From–Until period goes into the dates column, while the room
                // column uses the item's separate BedsFrom–BedsUntil period.
                var dates = shoppingCartItemSeminar.Seminar.From.ToString("dd.MM.yyyy") + " - " + shoppingCartItemSeminar.Seminar.Until.ToString("dd.MM.yyyy");
                shoppingCartTable.AddChild(row, 2, new PdfTreeText(dates) { FontSize = tableFontSize });
                shoppingCartTable.AddChild(row, 3, new PdfTreeText(shoppingCartItemSeminar.Amount.ToString()) { FontSize = tableFontSize });
                var bedsDates = shoppingCartItemSeminar.BedsFrom.ToString("dd.MM.yyyy") + " - " + shoppingCartItemSeminar.BedsUntil.ToString("dd.MM.yyyy");
                shoppingCartTable.AddChild(row, 4, new PdfTreeText(bedsDates) { FontSize = tableFontSize });
                shoppingCartTable.AddChild(row, 5, new PdfTreeText(shoppingCartItemSeminar.AmountSingleBeds.ToString()) { FontSize = tableFontSize }, 50);
                shoppingCartTable.AddChild(row, 6, new PdfTreeText(shoppingCartItemSeminar.AmountDoubleBed.ToString()) { FontSize = tableFontSize }, 50);
                // The place cell is filled only when the whole chain from item to city is present.
                // Otherwise column 7 of that row stays empty.
                if (shoppingCartItemSeminar?.Seminar?.Address?.Location?.City != null)
                {
                    shoppingCartTable.AddChild(row, 7, new PdfTreeText(shoppingCartItemSeminar.Seminar.Address.Location.City) { FontSize = tableFontSize });
                }

                if (!string.IsNullOrWhiteSpace(shoppingCartItemSeminar.Notice))
                {
                    // Notes are collected with the seminar description as key. A list of pairs is
                    // used, so two items with the same description both keep their note.
                    notices.Add(new KeyValuePair<string, string>(shoppingCartItemSeminar.Seminar.Description, shoppingCartItemSeminar.Notice));
                }

                if (shoppingCartItemSeminar.SeminarParticipants != null && shoppingCartItemSeminar.SeminarParticipants.Any())
                {
                    foreach (var seminarParticipant in shoppingCartItemSeminar.SeminarParticipants)
                    {
                        // Participants are de-duplicated by Id across all items. If participant 7
                        // is booked on two seminars, the participant list shows them once.
                        if (participants.FirstOrDefault(item => item.Id == seminarParticipant.Id) == null)
                        {
                            participants.Add(seminarParticipant);
                        }
                    }
                }

                // The row counter advances once per item, so with 3 items the last data row is 3
                // and the table's 4 rows are filled exactly.
                row++;
            }

            pdf.AddChild(shoppingCartTable);

            pdf.AddChild(new PdfTreePlain(Color.Transparent) { Height = 40 });
            pdf.AddChild(new PdfTreeText("Teilnehmer"));

            // The participant table has one row per distinct participant and no header row, so row
            // starts again at 0.
            rows = participants.Count;
            row = 0;
            var participantTable = new PdfTreeTable(rows, 2);
            var colWidth = 40;
            foreach (var seminarParticipant in participants)
            {
                // Each participant gets a running number in a 40-wide first column, so row 0 reads
                // "1." and row 1 reads "2.".
                participantTable.AddChild(row, 0, new PdfTreeText($"{row + 1}.") { FontSize = tableFontSize }, colWidth);
                participantTable.AddChild(row, 1, new PdfTreeText(seminarParticipant.Salutation + " " + seminarParticipant.Name1 + " " + seminarParticipant.Name2) { FontSize = tableFontSize });
                row++;
            }

            pdf.AddChild(participantTable);

            pdf.AddChild(new PdfTreePlain(Color.Transparent) { Height = 40 });
            pdf.AddChild(new PdfTreeText("Bemerkungen"));
            rows = notices.Count;
            // The notes table has one row per collected note. Its key column is 170 wide like the
            // description column above.
            var notice = new PdfTreeTable(rows, 2);
            row = 0;
            foreach (var keyValuePair in notices)
            {
                notice.AddChild(row, 0, new PdfTreeText(keyValuePair.Key) { FontSize = tableFontSize }, 170);
                notice.AddChild(row, 1, new PdfTreeText(keyValuePair.Value) { FontSize = tableFontSize });
                row++;
            }

            pdf.AddChild(notice);

            // The finished tree is rendered by the PDF service into the seminar folder, and its
            // string result is returned to the caller unchanged.
            return await this._pdfService.CreatePdf(pdf, GlobalConstants.SeminarFolderName);
        }

        /// <summary>
        /// Create the consultant use file.
        /// </summary>
        /// <param name="seminar">The seminar.</param>
        /// <returns>
        /// The seminar pdf.
        /// </returns>
        public async Task<string> CreateConsultantUsePdf(OrderSeminar seminar)
        {
            // The same order yields the same prefix as the seminar PDF with the consultant suffix,
            // so the two files sit side by side.
            var filename = this.GetFilename(seminar, SeminarService.Consultant);

            var pdf = new PdfTreeRoot(filename);
            pdf.AddChild(new PdfTreeText("Einsatzplanung") { FontSize = 15, Margin = new PdfMargin(0, 0, 0, 20) });

            // The 4-row header reads customer, street, city and phone straight from
            // Customer.Address.Location without loading or null checks, so the address must be
            // present before this call.
            var table = new PdfTreeTable(4, 4);
            var tableFontSize = 9;
            table.BorderSize = 0;
            table.ShowBorder = false;
            table.AddChild(0, 0, new PdfTreeText("Kundennummer:") { FontSize = tableFontSize });
            table.AddChild(1, 0, new PdfTreeText("Kundenname:") { FontSize = tableFontSize });
            table.AddChild(2, 0, new PdfTreeText("Straße:") { FontSize = tableFontSize });
            table.AddChild(3, 0, new PdfTreeText("Ort:") { FontSize = tableFontSize });
            table.AddChild(0, 1, new PdfTreeText(seminar.CustomerId) { FontSize = tableFontSize });
            table.AddChild(1, 1, new PdfTreeText(seminar.Customer.Name) { FontSize = tableFontSize });
            table.AddChild(2, 1, new PdfTreeText(seminar.Customer.Address.Location.StreetWithNumber) { FontSize = tableFontSize });
            table.AddChild(3, 1, new PdfTreeText(seminar.Customer.Address.Location.City) { FontSize = tableFontSize });
            table.AddChild(0, 2, new PdfTreeText("Bezirk:") { FontSize = tableFontSize });
            table.AddChild(0, 3, new PdfTreeText(seminar.CreatingUserId) { FontSize = tableFontSize });
            table.AddChild(1, 2, new PdfTreeText("Erf. Datum:") { FontSize = tableFontSize });
            table.AddChild(1, 3, new PdfTreeText(seminar.CreationDate.ToString("dd.MM.yyyy")) { FontSize = tableFontSize });
            table.AddChild(2, 2, new PdfTreeText("Telefon:") { FontSize = tableFontSize });
            table.AddChild(2, 3, new PdfTreeText(seminar.Customer.Address.Phone) { FontSize = tableFontSize });

            pdf.AddChild(table);
            if (seminar.Customer.CashOnDelivery)
            {
                pdf.AddChild(new PdfTreeText("Der Kunde zahlt per Nachnahme") { FontSize = tableFontSize });
            }

            pdf.AddChild(new PdfTreePlain(Color.Transparent) { Height = 40 });

            var rows = seminar.ShoppingCartItemConsultantUse.Count + 1;
            // The column header is a one-row table. Each booking below gets its own one-row table
            // with the same widths (230, 100, 50, 150, 150), which makes them line up as if they
            // were one table.
            var shoppingCartTable = new PdfTreeTable(1, 6);
            shoppingCartTable.AddChild(0, 0, new PdfTreeText("Bezeichnung") { FontSize = tableFontSize }, 230);
            shoppingCartTable.AddChild(0, 1, new PdfTreeText("Datum") { FontSize = tableFontSize }, 100);
            shoppingCartTable.AddChild(0, 2, new PdfTreeText("Uhrzeit") { FontSize = tableFontSize }, 50);
            shoppingCartTable.AddChild(0, 3, new PdfTreeText("Fachberater") { FontSize = tableFontSize }, 150);
            shoppingCartTable.AddChild(0, 4, new PdfTreeText("Bemerkung") { FontSize = tableFontSize }, 150);
            shoppingCartTable.AddChild(0, 5, new PdfTreeText("unberechnet") { FontSize = tableFontSize });
            pdf.AddChild(shoppingCartTable);

            foreach (var itemConsultantUse in seminar.ShoppingCartItemConsultantUse)
            {
                // Each consultant-use item starts with its seminar's full description as a heading
                // line. This needs itemConsultantUse.Seminar to be set, as GetAllOrderSeminars
                // does.
                pdf.AddChild(new PdfTreeText(itemConsultantUse.Seminar.FullDescription) { FontSize = tableFontSize });

                // Single bookings are loaded by the item's id only when none are in memory, and
                // they are stored back on the item.
                if (itemConsultantUse.SingleConsultantUseItems == null || !itemConsultantUse.SingleConsultantUseItems.Any())
                {
                    itemConsultantUse.SingleConsultantUseItems = await
                        this.MainConnection.GetTable<SingleConsultantUseItem>(item
                            => item.ShoppingCartItemConsultantUseId == itemConsultantUse.Id);
                }

                // The booking numbering restarts at 1 for each consultant-use item, giving "1.
                // Buchung", "2. Buchung" and so on.
                var amount = 1;
                foreach (var singleConsultantUseItem in itemConsultantUse.SingleConsultantUseItems)
                {
                    var singleConsultantUseTable = new PdfTreeTable(1, 6);
                    singleConsultantUseTable.AddChild(0, 0, new PdfTreeText(amount + ". Buchung") { FontSize = tableFontSize }, 230);
                    singleConsultantUseTable.AddChild(0, 1, new PdfTreeText(singleConsultantUseItem.Date.ToString("dd.MM.yyyy")) { FontSize = tableFontSize }, 100);
                    // The backslash makes the colon a literal character in the custom format, so
                    // the time prints as hours and minutes such as "09:30".
                    singleConsultantUseTable.AddChild(0, 2, new PdfTreeText(singleConsultantUseItem.Time.ToString("hh\\:mm")) { FontSize = tableFontSize }, 50);
                    singleConsultantUseTable.AddChild(0, 3, new PdfTreeText(singleConsultantUseItem.ConsultantName) { FontSize = tableFontSize }, 150);
                    singleConsultantUseTable.AddChild(0, 4, new PdfTreeText(singleConsultantUseItem.Annotation) { FontSize = tableFontSize }, 150);
                    // The last column shows "X" only for uncalculated bookings and an empty text
                    // otherwise.
                    singleConsultantUseTable.AddChild(0, 5, singleConsultantUseItem.Uncalculated ? new PdfTreeText("X") : new PdfTreeText(string.Empty));
                    amount++;
                    pdf.AddChild(singleConsultantUseTable);

                    if (singleConsultantUseItem.ArticleWrappers == null || !singleConsultantUseItem.ArticleWrappers.Any())
                    {
                        // When a booking has no article wrappers, every article whose head
                        // material is this item's seminar id is wrapped. All wrappers start
                        // unbooked and are then matched against the booking's Articles.
                        var seminars = await this.GetSingleConsultantUseArticlesForSeminar(itemConsultantUse.SeminarId);
                        var articleWrapper = seminars.Select(article => new ConsultantUseArticleWrapper(article)).ToList();
                        singleConsultantUseItem.ArticleWrappers = articleWrapper.ToList();
                        if (singleConsultantUseItem.Articles.Any() && singleConsultantUseItem.ArticleWrappers.Any())
                        {
                            foreach (var consultantUseArticleWrapper in singleConsultantUseItem.ArticleWrappers)
                            {
                                var wrapper = consultantUseArticleWrapper;
                                // A wrapper is marked booked when its seminar id appears in the
                                // booking's Articles. With child articles A, B and C and Articles
                                // holding only B, just B is booked.
                                var index = singleConsultantUseItem.Articles.FindIndex(sem => sem.Id == wrapper.Seminar.Id);
                                if (index >= 0)
                                {
                                    consultantUseArticleWrapper.Booked = true;
                                }
                            }
                        }
                    }

                    // Only booked wrappers are printed. The table is sized to their count, and
                    // wrapperNumber advances only for them, so with B alone booked the table has
                    // one row at index 0.
                    if (singleConsultantUseItem.ArticleWrappers.Any())
                    {
                        var amountBooked = singleConsultantUseItem.ArticleWrappers.Count(wrapper => wrapper.Booked);
                        var wrapperTable = new PdfTreeTable(amountBooked, 2);
                        var wrapperNumber = 0;
                        foreach (var articleWrapper in singleConsultantUseItem.ArticleWrappers)
                        {
                            if (articleWrapper.Booked)
                            {
                                // Each booked article shows its duration as hours and minutes in a
                                // 50-wide column next to its full text.
                                wrapperTable.AddChild(wrapperNumber, 0, new PdfTreeText(articleWrapper.Seminar.Duration.ToString("hh\\:mm")) { FontSize = tableFontSize }, 50);
                                wrapperTable.AddChild(wrapperNumber, 1, new PdfTreeText(articleWrapper.Seminar.FullText) { FontSize = tableFontSize });
                                wrapperNumber++;
                            }
                        }

                        pdf.AddChild(wrapperTable);
                    }
                }

                // A 20-high spacer separates one consultant-use item and its bookings from the
                // next.
                pdf.AddChild(new PdfTreePlain(Color.Transparent) { Height = 20 });
            }

            // As for the seminar PDF, the tree is rendered into the seminar folder and the PDF
            // service's result is returned.
            return await this._pdfService.CreatePdf(pdf, GlobalConstants.SeminarFolderName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeminarService"/> class.
        /// </summary>
        /// <param name="connectionProvider">
        /// The connection provider.
        /// </param>
        /// <param name="customerConditionService">
        /// The customer condition service.
        /// </param>
        /// <param name="articleService">
        /// The article service.
        /// </param>
        /// <param name="userService">
        /// The user Service.
        /// </param>
        /// <param name="pdfService">
        /// The pdf service.
        /// </param>
        protected SeminarService(
            IDatabaseConnectionService connectionProvider,
            ICustomerConditionService customerConditionService,
            IArticleService articleService,
            IUserService userService,
            IPdfService pdfService)
            : base(connectionProvider)
        {
            // The condition service supplies discounts, the article service supplies prices and
            // the PDF service renders the trees. UserService is kept protected so derived classes
            // can reach it.
            this._customerConditionService = customerConditionService;
            this._articleService = articleService;
            this.UserService = userService;
            this._pdfService = pdfService;
        }

        /// <summary>
        /// Gets or sets the pending articles.
        /// </summary>
        public List<Seminar> PendingArticles { get; set; }

        /// <summary>
        /// Gets a list of seminars by identifier.
        /// </summary>
        /// <param name="materialIdentifier">The material identifier.</param>
        /// <param name="user"> the user(sales rep).</param>
        /// <param name="filterArticle">The filter article.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<List<Seminar>> GetSeminarsByIdentifier(string materialIdentifier, User user = null, bool filterArticle = false)
        {
            // A null or empty identifier loads every seminar. Otherwise only seminars with that
            // exact material identifier are loaded.
            var seminars = string.IsNullOrEmpty(materialIdentifier)
                             ? await this.MainConnection.GetTable<Seminar>()
                             : await this.MainConnection.GetTable<Seminar>(seminar => seminar.MaterialIdentifier == materialIdentifier);

            var result = seminars;
            if (filterArticle)
            {
                // With filterArticle set, seminars whose SalesStateId is "P" are dropped before
                // addresses are loaded.
                result = result.Where(item => item.SalesStateId != "P").ToList();
            }

            foreach (var seminar in result)
            {
                // Addresses are loaded only for seminars that have an AddressId. The others keep
                // whatever Address they had.
                if (seminar.AddressId.HasValue)
                {
                    seminar.Address = await this.MainConnection.LoadAddress(seminar.AddressId, this.MainConnection);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets product order list templates by identifier.
        /// </summary>
        /// <param name="materialIdentifier">The material identifier.</param>
        /// <param name="time">The time.</param>
        /// <param name="customer">The customer.</param>
        /// <param name="filterArticles">The filter articles.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<ObservableCollection<OrderSeminarListArticle>> GetSeminarOrderListTemplates(string materialIdentifier, DateTime time = new DateTime(), Customer customer = null, bool filterArticles = false)
        {
            // The seminars are fetched without a user, and the filter flag is passed through, so
            // seminars with sales state "P" are left out when filterArticles is set.
            var seminars = await this.GetSeminarsByIdentifier(materialIdentifier, filterArticle: filterArticles);
            var result = new ObservableCollection<OrderSeminarListArticle>();

            // The empty dictionary stands in when no customer is given, so the lookup below simply
            // misses and every entry gets no discount.
            IDictionary<BaseArticle, List<IDiscount>> discounts = new Dictionary<BaseArticle, List<IDiscount>>();

            if (customer != null)
            {
                // Discounts are looked up once for all seminars at the given time. With the
                // default time argument this is default(DateTime), which also goes to the price
                // lookups.
                discounts = await this._customerConditionService.EffectiveCustomerDiscountForArticles(customer, seminars, time);
            }

            // Sorting by Id gives the resulting collection a fixed order independent of the
            // database's row order.
            seminars = seminars.OrderBy(item => item.Id).ToList();
            foreach (var seminar in seminars)
            {
                try
                {
                    List<IDiscount> seminarDiscounts = null;
                    // A miss in the dictionary leaves seminarDiscounts null, which later gives the
                    // cart item a null Discount.
                    discounts.TryGetValue(seminar, out seminarDiscounts);
                    // Gross and net prices are fetched for every seminar, even those whose
                    // identifier matches neither branch below and so adds no entry.
                    var grossPrice = await this._articleService.PriceForArticle<GrossPriceDuration>(seminar, time);
                    var netPrice = await this._articleService.PriceForArticle<NetPriceDuration>(seminar, time);
                    // Only identifiers "S20" and "S25" produce list entries: the first as a
                    // seminar item, the second as a consultant-use item. Both start with a
                    // zero-euro manual net price and a zero manual percent discount.
                    if (seminar.MaterialIdentifier.Equals("S20"))
                    {
                        var cart = new ShoppingCartItemSeminar
                        {
                            Seminar = seminar,
                            SeminarId = seminar.Id,
                            Discount = seminarDiscounts != null ? seminarDiscounts.FirstOrDefault() : null,
                            ManualNetPrice = Money.Euro(0),
                            ManualPercentalDiscount = 0,
                            NetPrice = netPrice,
                            GrossPrice = grossPrice,
                        };

                        result.Add(new OrderSeminarListArticle(cart));
                    }
                    else if (seminar.MaterialIdentifier.Equals("S25"))
                    {
                        var cart = new ShoppingCartItemConsultantUse
                        {
                            Seminar = seminar,
                            SeminarId = seminar.Id,
                            Discount = seminarDiscounts != null ? seminarDiscounts.FirstOrDefault() : null,
                            ManualNetPrice = Money.Euro(0),
                            ManualPercentalDiscount = 0,
                            GrossPrice = grossPrice,
                            NetPrice = netPrice,
                        };

                        result.Add(new OrderSeminarListArticle(cart));
                    }

                    seminarDiscounts = null;
                }
                catch (Exception e)
                {
                    // The exception is logged and rethrown with its original stack, so one failing
                    // seminar aborts the whole list.
                    Logger.Log(e.ToString(), Severity.Info);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a  product order list templates.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<ObservableCollection<OrderSeminarListArticle>> GetOrderListTemplatesByShoppingCartSeminarItems(OrderSeminar order)
        {
            // Null is returned when both item lists are null, or when both are present and empty.
            // If one is null and the other is empty, the method goes on and returns an empty
            // collection.
            if ((order.ShoppingCartItemSeminar == null && order.ShoppingCartItemConsultantUse == null) || ((order.ShoppingCartItemSeminar != null && order.ShoppingCartItemSeminar.Count == 0) && (order.ShoppingCartItemConsultantUse!= null && order.ShoppingCartItemConsultantUse.Count == 0)))
                return null;

            // Seminars from both item kinds are gathered into one list, so discounts need a single
            // call to the condition service.
            var articles = order.ShoppingCartItemSeminar?.Select(item => item.Seminar).ToList() ?? new List<Seminar>();
            if (order.ShoppingCartItemConsultantUse != null)
            {
                articles.AddRange(order.ShoppingCartItemConsultantUse.Select(item => item.Seminar).ToList());
            }

            var result = new ObservableCollection<OrderSeminarListArticle>();

            IDictionary<BaseArticle, List<IDiscount>> discounts = new Dictionary<BaseArticle, List<IDiscount>>();

            if (order.Customer != null)
            {
                // The order's creation date is the reference time for both discounts and prices,
                // so the prices are those in effect when the order was created.
                discounts = await this._customerConditionService.EffectiveCustomerDiscountForArticles(order.Customer, articles, order.CreationDate);
            }

            if (order.ShoppingCartItemSeminar != null)
            {
                foreach (var shoppingCartItem in order.ShoppingCartItemSeminar)
                {
                    var seminar = shoppingCartItem.Seminar;
                    var grossPrice = await this._articleService.PriceForArticle<GrossPriceDuration>(seminar, order.CreationDate);
                    var netPrice = await this._articleService.PriceForArticle<NetPriceDuration>(seminar, order.CreationDate);
                    List<IDiscount> seminarDiscounts = null;
                    discounts.TryGetValue(seminar, out seminarDiscounts);

                    // Unlike the template method, this one updates the order's existing cart items
                    // in place. It overwrites their discount and prices and then wraps the same
                    // objects.
                    shoppingCartItem.Discount = seminarDiscounts != null ? seminarDiscounts.FirstOrDefault() : null;
                    shoppingCartItem.GrossPrice = grossPrice;
                    shoppingCartItem.NetPrice = netPrice;

                    result.Add(new OrderSeminarListArticle(shoppingCartItem));
                    seminarDiscounts = null;
                }
            }

            if (order.ShoppingCartItemConsultantUse != null)
            {
                foreach (var shoppingCartItemConsultantUse in order.ShoppingCartItemConsultantUse)
                {
                    var seminar = shoppingCartItemConsultantUse.Seminar;
                    var grossPrice = await this._articleService.PriceForArticle<GrossPriceDuration>(seminar, order.CreationDate);
                    var netPrice = await this._articleService.PriceForArticle<NetPriceDuration>(seminar, order.CreationDate);
                    List<IDiscount> seminarDiscounts = null;
                    discounts.TryGetValue(seminar, out seminarDiscounts);

                    shoppingCartItemConsultantUse.Discount = seminarDiscounts != null ? seminarDiscounts.FirstOrDefault() : null;
                    shoppingCartItemConsultantUse.GrossPrice = grossPrice;
                    shoppingCartItemConsultantUse.NetPrice = netPrice;

                    // Consultant-use entries follow all seminar entries in the result, each kind
                    // in the order of its list on the order.
                    result.Add(new OrderSeminarListArticle(shoppingCartItemConsultantUse));
                    seminarDiscounts = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the seminar by the identifer.
        /// </summary>
        /// <param name="id">The identifer.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<Seminar> GetSeminarById(string id)
        {
            // The whole seminar table is loaded and then filtered in memory by id.
            var seminars = await this.MainConnection.GetTable<Seminar>();
            seminars = seminars.Where(a => a.Id.Equals(id)).ToList();
            var article = seminars.FirstOrDefault();

            // Product, subgroup, group and section are looked up in turn, each by a key from the
            // previous result, so the order of these steps cannot change. The group is attached to
            // the subgroup and the subgroup to the product, giving a full hierarchy.
            article.Product = await this.MainConnection.GetAsync<Product>(p => p.Id.Equals(article.ProductId));

            var subgroup = await this.MainConnection.GetAsync<ProductSubGroup>(psg => psg.Id.Equals(article.Product.SubGroupId));
            var group = await this.MainConnection.GetAsync<ProductGroup>(pg => pg.Id.Equals(subgroup.GroupId));
            group.Section = await this.MainConnection.GetAsync<ProductSection>(ps => ps.Id.Equals(group.SectionId));
            subgroup.Group = group;
            article.Product.SubGroup = subgroup;

            return article;
        }

        /// <summary>
        /// Gets the order seminar by the identifier.
        /// </summary>
        /// <param name="seminarOrderId">The seminar order identifier.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<OrderSeminar> GetOrderSeminarById(string seminarOrderId)
        {
            // Only the order row itself is read. Its cart items and customer are not loaded here,
            // unlike in GetAllOrderSeminars.
            return await this.MainConnection.GetItem<OrderSeminar>(os => os.Id == seminarOrderId);
        }

        /// <summary>
        /// get Single Consultant use Articles For Seminar.
        /// </summary>
        /// <param name="seminarId">The seminar item.</param>
        /// <returns>The <see cref="List{Seminar}"/>.</returns>
        public async Task<List<Seminar>> GetSingleConsultantUseArticlesForSeminar(string seminarId)
        {
            // This returns the articles whose head material is the given seminar id. Articles
            // without a head material are excluded by the null check. CreateConsultantUsePdf uses
            // the result to build the booked-article lists.
            return await this.MainConnection
                 .GetTable<Seminar>(seminar => seminar.HeadMaterial != null && seminar.HeadMaterial == seminarId);
        }

        /// <summary>
        /// Gets all seminar orders.
        /// </summary>
        /// <param name="func">
        /// The filter function.
        /// </param>
        /// <returns>
        /// All order seminars that match the filter function.
        /// </returns>
        /// <exception cref="Exception"> Any Exception. </exception>
        public async Task<List<OrderSeminar>> GetAllOrderSeminars(global::System.Linq.Expressions.Expression<Func<OrderSeminar, bool>> func = null)
        {
            // The optional filter expression is passed straight to the table query.
            var seminars = await this.MainConnection.GetTable(func);
            foreach (var orderSeminar in seminars)
            {
                var seminar = orderSeminar;
                // Each order costs several queries: two for its item lists, one for the customer,
                // possibly one for the address, and one per item for its seminar. For example, 2
                // seminar items and 1 consultant-use item need 3 + 1 + 3 = 7 queries.
                orderSeminar.ShoppingCartItemSeminar = await this.MainConnection.GetTable<ShoppingCartItemSeminar>(item => item.OrderId == seminar.Id);
                orderSeminar.ShoppingCartItemConsultantUse = await this.MainConnection.GetTable<ShoppingCartItemConsultantUse>(item => item.OrderId == seminar.Id);
                orderSeminar.Customer = await this.MainConnection.GetItem<Customer>(customer => customer.Id == orderSeminar.CustomerId);

                // The address is loaded only when a customer was found and has no address yet,
                // which is what CreateConsultantUsePdf later reads.
                if (orderSeminar.Customer != null && orderSeminar.Customer.Address == null)
                   await orderSeminar.Customer.LoadAddress(this.MainConnection);

              if (orderSeminar.ShoppingCartItemSeminar.Any())
                {
                    foreach (var itemSeminar in orderSeminar.ShoppingCartItemSeminar)
                    {
                        var seminar1 = itemSeminar;
                        // Every seminar item gets its seminar attached, so the PDF and template
                        // methods can read Seminar without loading it again.
                        itemSeminar.Seminar = await this.MainConnection.GetItem<Seminar>(item => item.Id == seminar1.SeminarId);
                    }
                }

                if (orderSeminar.ShoppingCartItemConsultantUse.Any())
                {
                    foreach (var itemConsultantUse in orderSeminar.ShoppingCartItemConsultantUse)
                    {
                        var seminar1 = itemConsultantUse;
                        // Consultant-use items get their seminars attached the same way.
                        // CreateConsultantUsePdf needs these for its item headings.
                        itemConsultantUse.Seminar = await this.MainConnection.GetItem<Seminar>(item => item.Id == seminar1.SeminarId);
                    }
                }
            }

            return seminars;
        }
    }
}
