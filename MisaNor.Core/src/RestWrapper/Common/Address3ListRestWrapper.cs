/*
 * Applies a page of customer address records, including e-mail, fax and phone numbers, to
 * customers already stored locally. Migrate processes the Addresses list in one transaction. Each
 * entry gets its location normalized and a progress notification. The entry is skipped unless
 * TypeC matches and the customer exists; otherwise its communication data is flattened onto the
 * address, ChangeAddress stores it and the customer is saved with the new address id. An exception
 * in any entry makes the whole page roll back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Extensions;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.Common
{
	[Endpoint("addresses3")]
	[Name("Adressen")]
	public class Address3ListRestWrapper : BaseRestWrapper<Address>
	{
		/// <summary>
		/// TypeC must equal this value for an entry to be applied.
		/// </summary>
		const string CustomerQualifierTypeC = "KNA1";
		const string CustomerQualifierTypeP = "BUS1006001";
		/// <summary>
		/// These qualifiers pick the mobile and the landline number out of TelWrappers by their
		/// Qualifier field.
		/// </summary>
		const string MobilePhoneQualifier = "3";
		const string PhoneQualifier = "1";

		[JsonProperty("addresses3")]
		public List<RestAddress3Wrapper> Addresses { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
		{
            Logger.Log(string.Format("Migrate von Type: {0} wird ausgeführt", Type));
			bool success = true;
            var totalWatch = Stopwatch.StartNew();
            int step = GetFirstStep(pageNumber);
			var watch = Stopwatch.StartNew();
			await connection.BeginTransaction();
			
			foreach(RestAddress3Wrapper wrapper in Addresses)
			{
				try 
				{
                    // Cancelling commits the entries written so far and returns the current flag,
                    // even if an earlier entry failed.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }
                    
                    wrapper.Address.Location = BaseAddressRestWrapper.SetStreetAndNumber(wrapper.Address.Location);
                    
                    // Progress is reported before the skip checks, so skipped entries also advance
                    // the counter.
                    synchronizationService.SendProgressNotification<Address3ListRestWrapper>(new SynchronizationEventArgs("Addressen3", ++step, GetActResultCount()));

					if (wrapper.TypeC != CustomerQualifierTypeC)
					{
						Logger.Log($"Address3 vom Typen {wrapper.TypeC} wird übersprungen.");
						continue;
					}

                    // Entries are matched by customer Id, not by a partner field as in the
                    // contact-person import.
                    Customer localCustomer = await connection.GetItem<Customer>(item => item.Id == wrapper.ObjectIdC);
                    
                    if (localCustomer == null)
                    {
                        Logger.Log($"Kunde mit Id={wrapper.ObjectIdC} lokal nicht vorhanden", Severity.Warn);
                        continue;
                    }

                    // Only the first mail and fax entry is used; the ?. operators turn a missing
                    // list into null values instead of exceptions.
                    RestAddress3MailWrapper mail = wrapper.MailWrappers?.FirstOrDefault();
                    RestAddress3FaxWrapper fax = wrapper.FaxWrappers?.FirstOrDefault();
                    RestAddress3TelWrapper phone = wrapper.TelWrappers?.FirstOrDefault(item => item.Qualifier == PhoneQualifier);
                    RestAddress3TelWrapper mobilePhone = wrapper.TelWrappers?.FirstOrDefault(item => item.Qualifier == MobilePhoneQualifier);
                    
                    wrapper.Address.EMail = mail?.Mail;
                    // Number and extension are joined with one space, and string.Concat treats a
                    // null extension as empty. For example, fax "0711 123" with extension "45"
                    // becomes "0711 123 45", and without an extension it becomes "0711 123 ".
                    wrapper.Address.Fax = fax != null ? string.Concat(fax.Fax, " ", fax.Extension) : null;
                    wrapper.Address.Phone = phone != null ? string.Concat(phone.Phone, " ", phone.Extension) : null;
                    wrapper.Address.MobilePhone = mobilePhone != null ? string.Concat(mobilePhone.Phone, " ", mobilePhone.Extension) : null;
                    // The document number and cursor travel on the address here, unlike the
                    // contact-person import, which stores them on the person.
                    wrapper.Address.DocNum = wrapper.DocNum;
                    wrapper.Address.Cursor = wrapper.Cursor;
                    
                    // ChangeAddress receives the customer's current address id; the customer then
                    // takes the id of the address it returns.
                    var address = await BaseAddressRestWrapper.ChangeAddress(localCustomer.AddressId, wrapper.Address, connection);

                    localCustomer.Address = address;
                    localCustomer.AddressId = address.Id;
                    
                    await connection.InsertOrReplaceAsync(localCustomer);

					watch.Log("Sync einer Addresse3");
					watch.Restart();
				}
				catch (Exception e)
				{
					// Clearing success makes the whole page roll back after the loop; later
					// entries are still processed.
					success = false;
					Logger.Log(e.Message, Severity.Error);
					Logger.Log(e.StackTrace, Severity.Error);
				}
			}
			
			if (success)
			{
				await connection.Commit();
			}
			else
			{
				await connection.Rollback();
			}

            totalWatch.Stop();
			totalWatch.Log();
			return success;
		}
	}
}
