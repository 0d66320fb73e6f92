/*
 * Builds a bonus agreement PDF for a customer and hands it to the PDF service. It also reads and
 * stores agreement records through the main connection inherited from DatabaseAware.
 * CreateBonusAgreementPdf first derives a filename and keeps it in a field, so GetFileName reports
 * the name from the latest call on the same instance. The layout is a header, a customer table,
 * optional lines and a signature block, followed by a new page of conditions dated with the
 * current bonus year. Stored agreements for a customer are read newest first and turned into a
 * flat list of year headers and entries, with the first entry flagged as current. Sending,
 * file-existence checks and the folder name are left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.PdfTree;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.BonusAgreement;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;

namespace MisaNor.Core.Services.Bonusvereinbarung
{
	public abstract class BonusAgreementService : DatabaseAware, IBonusAgreementService
	{
		protected readonly IPdfService PdfService;
		protected readonly IUserService UserService;
		/// <summary>
		/// Holds the name produced by the latest CreateBonusAgreementPdf call. It is null until the
		/// first call, and each later call overwrites it, including calls that overlap on one
		/// instance.
		/// </summary>
		private string Filename;
		public abstract Task<bool> SendPdf(BonusAgreementRequest request);

		public abstract Task<bool> CheckIfFileExit(BonusAgreementRequest bonus);

		public abstract string GetPdfFolderName();

		protected BonusAgreementService(IPdfService pdfService, IUserService userService, IDatabaseProvider connectionProvider) : base(connectionProvider)
		{
            PdfService = pdfService;
            UserService = userService;
        }

		public async Task<string> CreateBonusAgreementPdf(Customer customer)
		{
			// This one margin instance is given to every line on the conditions page, so changing
			// it shifts all of those lines together.
			var marginAgreements = new PdfMargin(50, 0, 0, 0);
			// The filename is derived before any await. CreateFilename calls StartsWith on the id,
			// so customer.Id, customer.Address and its Location must be non-null here.
			Filename = CreateFilename(customer.Id, customer.Address.Name1, customer.Address.Name2, customer.Address.Location.City);
			var pdf = new PdfTreeRoot(Filename);

			// The bonus year is used in the title, in the agreement sentence and in the 30.06 and
			// 31.12 deadlines on the conditions page.
			var actYear = await UserService.GetActualYear(ActYearType.Bonus);

			pdf.AddChild(new PdfTreeImage("Assets/pdficon.png") { Margin = new PdfMargin(100, 0, 0, 0) });
			pdf.AddChild(new PdfTreeText("Bonusvereinbarung") { FontSize = 40, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreePlain() { Height = 20 });
			pdf.AddChild(new PdfTreeText(actYear.ToString()) { FontSize = 40, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreePlain() { Height = 20 });
			pdf.AddChild(new PdfTreeText("Muster Kosmetik GmbH & CO. KG") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreeText("Beispielstraße 1 – 3, 12345 Musterstadt") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText("bestätigt") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreePlain() { Height = 30 });

			// A one-cell bordered table whose content has zero height draws a 500-wide horizontal
			// rule. The same instance is placed under every value row of the customer table.
			var tableLine = new PdfTreeTable(1, 1, 0) { ShowBorder = true, Width = 500 };
			tableLine.AddChild(0, 0, new PdfTreePlain() { Height = 0, Width = 500});

			// The table has ten rows: even rows hold a label and its value, and odd rows hold a
			// 10-high spacer on the left and the rule on the right. The trailing 150 and 550 are
			// passed for every left and right cell.
			var table = new PdfTreeTable(10, 2, 15) { ShowBorder = false, Margin = new PdfMargin(30, 0, 0, 0) };
			table.AddChild(0, 0, new PdfTreeText("Kd.-Nr.:") { FontSize = 16 }, 150);
			table.AddChild(0, 1, new PdfTreeText(customer.Id) { FontSize = 16 }, 550);
			table.AddChild(1, 0, new PdfTreePlain() { Height = 10 }, 150);
			table.AddChild(1, 1, tableLine, 550);

			table.AddChild(2, 0, new PdfTreeText("Salon Name:") { FontSize = 16 }, 150);
			table.AddChild(2, 1, new PdfTreeText(customer.Address.Name1) { FontSize = 16 }, 550);
			table.AddChild(3, 0, new PdfTreePlain() { Height = 10 }, 150);
			table.AddChild(3, 1, tableLine, 550);

			table.AddChild(4, 0, new PdfTreeText("Inhaber:") { FontSize = 16 }, 150);
			table.AddChild(4, 1, new PdfTreeText(customer.Address.Name2) { FontSize = 16 }, 550);
			table.AddChild(5, 0, new PdfTreePlain() { Height = 10 }, 150);
			table.AddChild(5, 1, tableLine, 550);

			table.AddChild(6, 0, new PdfTreeText("Strasse:") { FontSize = 16 }, 150);
			table.AddChild(6, 1, new PdfTreeText(customer.Address.Location.StreetWithNumber) { FontSize = 16 }, 550);
			table.AddChild(7, 0, new PdfTreePlain() { Height = 10 }, 150);
			table.AddChild(7, 1, tableLine, 550);

			table.AddChild(8, 0, new PdfTreeText("PLZ/Ort:") { FontSize = 16 }, 150);
			// Postal code and city share one cell, separated by a single space.
			table.AddChild(8, 1, new PdfTreeText($"{customer.Address.Location.PostalCode} {customer.Address.Location.City}") { FontSize = 16 }, 550);
			table.AddChild(9, 0, new PdfTreePlain() { Height = 10 }, 150);
			table.AddChild(9, 1, tableLine, 550);

			pdf.AddChild(table);
			pdf.AddChild(new PdfTreePlain() { Height = 20 });

			pdf.AddChild(new PdfTreeText($"dass für das Jahr {actYear} ein Bonus-Umsatz in Höhe von:") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText($"{customer.BonusSum} EUR zu {customer.BonusPercentage}% Vergütung*") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText($"als vereinbart gilt.") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });

			// The gap before the signature block starts at 130 and shrinks by 30 for each optional
			// line that is printed. That line is a 10-high spacer plus one text line. With both a
			// bonus group and check payment, the gap is 130 - 30 - 30 = 70.
			double currentSpace = 130;

			// The test is on BonusGroup, while the printed text uses BonusGroupValue.
			if (!string.IsNullOrEmpty(customer.BonusGroup))
			{
				pdf.AddChild(new PdfTreePlain() { Height = 10 });
				pdf.AddChild(new PdfTreeText($"Der Kunde befindet sich in der Bonusgruppe {customer.BonusGroupValue}.") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
				currentSpace -= 30;
			}

			if (customer.IsV_Scheck)
			{
				pdf.AddChild(new PdfTreePlain() { Height = 10 });
				pdf.AddChild(new PdfTreeText($"Auszahlung erfolgt per Verrechnungsscheck.") { FontSize = 16, TextAlignment = PdfTreeHorizontalAlignment.Center });
				currentSpace -= 30;
			}

			// With a note, a 10-high spacer and a two-row table of height 100 are added. Without
			// one, a single 120-high spacer takes its place.
			if (!string.IsNullOrEmpty(customer.NoteBonusAgreement))
			{
				pdf.AddChild(new PdfTreePlain() { Height = 10 });

				var noteTable = new PdfTreeTable(2, 1, 0) { ShowBorder = false, Height = 100};
				noteTable.AddChild(0, 0, new PdfTreeText($"Zusatz zur Bonusvereinbarung:") { FontSize = 12}, 0);
				noteTable.AddChild(1, 0, new PdfTreeText(customer.NoteBonusAgreement) { FontSize = 12 }, 0);

				pdf.AddChild(noteTable);
			}
			else
			{
				pdf.AddChild(new PdfTreePlain() { Height = 120 });
			}

			// The remaining gap comes last, after the optional lines have reduced it.
			pdf.AddChild(new PdfTreePlain() { Height = currentSpace });

			// A 300-wide rule built the same way as tableLine is placed in both signature columns.
			var signTableLine = new PdfTreeTable(1, 1, 0) { ShowBorder = true, Width = 300 };
			signTableLine.AddChild(0, 0, new PdfTreePlain() { Height = 0, Width = 300 });

			var signTable = new PdfTreeTable(4, 2, 0) { ShowBorder = false };
			// Both date cells read the local clock separately and use the dd.MM.yyyy format. The
			// filename, by contrast, uses UTC.
			signTable.AddChild(0, 0, new PdfTreeText($"{DateTime.Now.ToString("dd.MM.yyyy")}") { FontSize = 16 });
			signTable.AddChild(0, 1, new PdfTreeText($"{DateTime.Now.ToString("dd.MM.yyyy")}") { FontSize = 16 });
			signTable.AddChild(1, 0, signTableLine);
			signTable.AddChild(1, 1, signTableLine);
			signTable.AddChild(2, 0, new PdfTreePlain() { Height = 10 });
			signTable.AddChild(2, 1, new PdfTreePlain() { Height = 10 });
			signTable.AddChild(3, 0, new PdfTreeText("Datum/Unterschrift Verkaufsberater/in") { HorizontalAlignment = PdfTreeHorizontalAlignment.Center });
			signTable.AddChild(3, 1, new PdfTreeText("Datum/Unterschrift Kunde") { HorizontalAlignment = PdfTreeHorizontalAlignment.Center });

			pdf.AddChild(signTable);

			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText("* Es gelten die rückseitig gedruckten Bonusbedingungen.") { FontSize = 10, Margin = new PdfMargin(350, 0, 0, 0) });
			pdf.AddChild(new PdfTreePlain() { Height = 20 });
			pdf.AddChild(new PdfTreeText("MUSTER KOSMETIK GMBH & CO. KG · Handelsregister Musterstadt HRA 00000 · USt-IdNr. DE000000000 · Postfach 00 00 00, 12340 Musterstadt") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreeText("Beispielstr. 1-3, 12345 Musterstadt · Telefon 01 23 / 45 67-00 · Telefax 01 23 / 45 67-200 · E-mail: info@muster-kosmetik.example") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });

			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText("Persönlich haftende Gesellschaft: MUSTER KOSMETIK VERWALTUNGS-GMBH · Handelsregister Musterstadt HRB 00000") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreeText("Geschäftsführer: Max Mustermann · Erika Musterfrau · Hans Beispiel") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });

			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText("Deutsche Bank AG Musterstadt BLZ 000 000 00, Konto  000  000   SWIFT-BIC: XXXXDEXXXXX · IBAN: DE00 000 000 00 000 000 0000") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreeText("Sparkasse Musterstadt BLZ 000 000 00, Konto 000   SWIFT-BIC: XXXXDEXXXXX ·  IBAN: DE00 000 000 00 000 000 0000") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });
			pdf.AddChild(new PdfTreeText("Postbank Musterstadt BLZ 000 000 00, Konto 000 000 000   SWIFT-BIC: XXXXDEXXXXX · IBAN: DE00 000 000 00 000 000 0000") { FontSize = 10, TextAlignment = PdfTreeHorizontalAlignment.Center });

			// Everything after this break goes on a new page, which holds the gray conditions
			// text.
			pdf.AddChild(new PdfTreeNewPage());

			pdf.AddChild(new PdfTreeText("Voraussetzung für eine Bonus-Rückvergütung ist:") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			// Both deadline lines append actYear to a fixed day and month, so they follow whatever
			// year UserService reports.
			pdf.AddChild(new PdfTreeText($"– Die Bonusvereinbarung muss bis spätestens 30.06.{actYear} vorliegen.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText($"– Die Erreichung des vereinbarten Bonus-Umsatzes per 31.12.{actYear}.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Die fristgerechte Bezahlung der den Vergütungszeitraum betreffenden Rechnungen.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreePlain() { Height = 20 });
			pdf.AddChild(new PdfTreeText($"Eine Bonus-Rückvergütung erfolgt nicht:") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreePlain() { Height = 10 });
			pdf.AddChild(new PdfTreeText($"– Bei Bonusvereinbarungen, die nach dem 30.06.{actYear} eingehen.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Bei Nichterreichen des vereinbarten Bonus-Umsatzes.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Bei Einleitung eines Inkasso-Verfahrens.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Bei Bekanntwerden der Absicht zur Eröffnung eines Insolvenz-Verfahrens.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Bei Bekanntwerden/ Abgabe einer eidesstattlichen Versicherung.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Bei Ratenzahlungsvereinbarungen, ausgenommen solche, die ausdrücklich") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("  unsererseits im Rahmen von Verkaufsangeboten freigegeben sind.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreeText("– Bei Widerruf vorausgegangener Zahlungseingänge.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			pdf.AddChild(new PdfTreePlain() { Height = 20 });
			pdf.AddChild(new PdfTreeText($"Bonus-Vergütungen erfolgen als Gutschrift auf dem bei uns geführten Kundenkonto.") { FontSize = 10, Margin = marginAgreements, TextColor = Color.Gray });
			// The finished tree goes to the PDF service with a single-entry folder list. The
			// returned string is passed through unchanged.
			return await PdfService.CreatePdfForBonusAgreement(pdf, new List<string>() { GlobalConstants.BonusAgreementsFolderName });
		}

		/// <summary>
		/// Builds a name of the form Bonusvereinbarung_id_name1_name2_location_yyyyMMdd_HHmmss.pdf.
		/// Only one leading zero is removed, so "0123" becomes "123" but "00123" becomes "0123".
		/// Each name part keeps only ASCII letters, digits, space, period, semicolon, comma,
		/// underscore and hyphen, so "Müller" becomes "Mller". Null or empty parts skip the regex
		/// and appear as empty text, leaving adjacent underscores.
		/// </summary>
		private string CreateFilename(string id, string name1, string name2, string location)
		{
		    // UTC time to the second keeps names for the same customer distinct across calls made
		    // at least one second apart.
		    var time = DateTime.UtcNow;
            //Remove leading 0 from the id
            if (id.StartsWith("0"))
		        id = id.Substring(1);
            //Check if strings are null and sanitize if necessary
            if (!string.IsNullOrEmpty(name1))
                name1 = Regex.Replace(name1, "[^0-9a-zA-Z .;.,_-]", string.Empty);

            if(!string.IsNullOrEmpty(name2))
                name2 = Regex.Replace(name2, "[^0-9a-zA-Z .;.,_-]", string.Empty);

            if (!string.IsNullOrEmpty(location))
                location = Regex.Replace(location, "[^0-9a-zA-Z .;.,_-]", string.Empty);

            return $"Bonusvereinbarung_{id}_{name1}_{name2}_{location}_{time.ToString("yyyyMMdd_HHmmss")}.pdf";
        }

		public string GetFileName()
		{
			return Filename;
		}

		public async Task UpdateBonusAgreement(BonusAgreementRequest bonus)
		{
			await MainConnection.InsertAsync(bonus);
		}

		public async Task AddBonusAgreement(BonusAgreementRequest bonus)
		{
			await MainConnection.InsertAsync(bonus);
		}

		/// <summary>
		/// Rows are filtered by customer in the query and sorted newest first in memory.
		/// ToManagementTemplates depends on that order.
		/// </summary>
		public async Task<List<BonusAgreementRequest>> GetBonusAgreement(string customerId)
		{
			// The empty space before MainConnection in this call is whitespace only and has no
			// effect.
			var results = await  MainConnection.GetTable<BonusAgreementRequest>(item => item.CustomerId == customerId);
			return results.OrderByDescending(item => item.AgreementDate).ToList();
		}

		public async Task<List<BonusAgreementTemplate>> GetBonusAgreementAsTemplate(string customerId)
		{
			// The list reaches ToManagementTemplates already sorted newest first, because
			// GetBonusAgreement orders it that way.
			var res = await GetBonusAgreement(customerId);
			return ToManagementTemplates(res);
		}

		/// <summary>
		/// Flattens agreements into a list in which each year header is followed by that year's
		/// entries. Years A, A and B in that order give header A, entry, entry, header B, entry. An
		/// empty input gives an empty list.
		/// </summary>
		private List<BonusAgreementTemplate> ToManagementTemplates(List<BonusAgreementRequest> agreements)
		{
			// The stopwatch only measures how long the conversion takes and hands the timing to
			// Log. It does not affect the result.
			var stop = Stopwatch.StartNew();
			var res = new List<BonusAgreementTemplate>();
			BonusAgreementHeader header = null;
			bool setCurrent = false;
			foreach (var agreement in agreements)
			{
				// A header is added only when the year differs from the previous agreement's year.
				// Input that is not grouped by year would therefore repeat headers for the same
				// year.
				if (header == null || header.Date.Year != agreement.AgreementDate.Year)
				{
					// Each new header is built from the first agreement date of its year and
					// starts with IsOpen set to false.
					header = new BonusAgreementHeader(agreement.AgreementDate) { IsOpen = false };
					res.Add(header);
				}

				// Only the first agreement in the sorted list, the most recent one, is marked
				// current. The flag is set on the request object itself, so the caller's list sees
				// the change.
				if (!setCurrent)
				{
					agreement.IsCurrent = true;
					setCurrent = true;
				}

				// Each entry wraps its agreement and points to the header of its year.
				var entry = new BonusAgreementEntry(agreement) {Header = header};
				res.Add(entry);
			}
			stop.Stop();
			stop.Log();
			return res;
		}
	}
}
