/*
 * Syncs the single user-settings record with a remote endpoint in both directions. SendItems loads
 * the local settings through the user service from the MvvmCross IoC container, PUTs them to
 * "/usersettings" and writes the outcome back to the local table. Migrate treats this wrapper's
 * own inherited UserSettings values as the incoming data. It merges them into the stored row with
 * the same District and saves the result through the user service. The cursor and document-number
 * methods return empty strings.
 */
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Synchronization;
using MvvmCross;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Users;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Users
{
    [Endpoint("usersettings")]
    [Name("Benutzereinstellungen")]
    [Table("usersettings")]
    [SynchronizableIgnore]
    public class UserSettingsRestWrapper : UserSettings, IBaseRestWrapper<UserSettings>
    {
        /// <summary>
        /// Returns false without sending anything if the user service cannot be resolved or no
        /// settings exist. Otherwise it returns whether the PUT succeeded, and it updates the local
        /// row in either case.
        /// </summary>
        public async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            if (!Mvx.IoCProvider.TryResolve(out IUserService userService))
            {
                Logger.Log("userService nicht aufgelöst", Severity.Error);
                return false;
            }
            UserSettings settings = await userService.LoadSettings();
            if (settings == null)
            {
                Logger.Log("Settings == null");
                return false;
            }
            bool success = true;
            string json = JsonConvert.SerializeObject(settings);
            Logger.Log(json, Severity.Debug);
            try
            {
                // There is only one record to send, so progress is always reported as 1 of 1.
                synchronizationService.SendProgressNotification<UserSettingsRestWrapper>(new SynchronizationEventArgs("Benutzereinstellungen", 1, 1, true, Severity.Debug));
                // If this call throws, the two status lines below are skipped and control goes
                // straight to the catch block.
                await synchronizationService.SendSyncItem(settings, "/usersettings", HttpMethod.Put);
                settings.SyncStatus = SynchronizationStatus.Ok;
                settings.SyncError = null;
            }
            catch (Exception exception)
            {
                success = false;
                // On failure, SyncStatus keeps its previous value and only SyncError records the
                // exception message.
                settings.SyncError = exception.Message;
            }
            // This runs after both branches, so the stored row holds either the Ok status or the
            // error message.
            await connection.UpdateItem(settings);
            return success;
        }

        /// <summary>
        /// Returns false when no local row matches this District or when any step throws.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log(string.Format("Migrate von Type: {0} wird ausgeführt", GetType()), Severity.Debug);
            bool success = true;
            try
            {
                // The match uses this instance's District, so incoming settings only ever update
                // the row of the same district.
                UserSettings localSetting = await connection.GetItem<UserSettings>(item => item.District == District);
                if (localSetting == null)
                {
                    Logger.Log("LocalSettings für " + District + " == null");
                    return false;
                }
                // localParsed is reused by every comparison below. Each TryParse overwrites it
                // before it is read.
                int localParsed = 0;
                int mwParsed = 0;
                int condition = 0;
                int interest = 0;
                int contact = 0;

                // MaxReceiptMoney is always taken from the incoming data, with no comparison.
                localSetting.MaxReceiptMoney = MaxReceiptMoney;

                //Kundennummer
                if (int.TryParse(CustomerNumber, out mwParsed) && int.TryParse(localSetting.CustomerNumber, out localParsed) && mwParsed > localParsed)
                {
                    // The same rule applies to each counter below. The incoming number wins only
                    // when both values parse as int and the incoming one is strictly larger. For
                    // example, local "1005" and incoming "1003" keep 1005. A non-numeric value on
                    // either side keeps the local value.
                    localSetting.CustomerNumber = CustomerNumber;
                }

                //Auftragsnummer
                if (int.TryParse(OrderNumber, out mwParsed) && int.TryParse(localSetting.OrderNumber, out localParsed) && mwParsed > localParsed)
                {
                    localSetting.OrderNumber = OrderNumber;
                }

                //ConditionNumber
                if (int.TryParse(ConditionNumber, out condition) && int.TryParse(localSetting.ConditionNumber, out localParsed) && condition > localParsed)
                {
                    localSetting.ConditionNumber = ConditionNumber;
                }

                //INTERESTEDPERSON
                if (int.TryParse(InterestedPersonId, out interest) && int.TryParse(localSetting.InterestedPersonId, out localParsed) && interest > localParsed)
                {
                    localSetting.InterestedPersonId = InterestedPersonId;
                }

                //CONTACT
                if (int.TryParse(ContactPersonNumber, out contact) && int.TryParse(localSetting.ContactPersonNumber, out localParsed) && contact > localParsed)
                {
                    localSetting.ContactPersonNumber = ContactPersonNumber;
                }

                //PaymentConditions
                if (PaymentConditions != null && PaymentConditions.Any())
                {
                    // Condition lists are replaced as a whole, and only when the incoming list is
                    // non-null and non-empty. An empty incoming list leaves the local one
                    // unchanged.
                    localSetting.PaymentConditions = PaymentConditions;
                }

                //ValutaConditions
                if (ValutaConditions != null && ValutaConditions.Any())
                {
                    localSetting.ValutaConditions = ValutaConditions;
                }

                //Mileages
                if (Mileages != null && Mileages.Any())
                {
                    localSetting.Mileages = Mileages;
                    // This loop runs after the assignment above, so it looks entries up in
                    // localSetting.Mileages as just set, matching on License.
                    foreach (Mileage mileage in Mileages)
                    {
                        Mileage localMileage = localSetting.Mileages?.FirstOrDefault(item => item.License == mileage.License);
                        if (localMileage == null)
                        {
                            Logger.Log($"[{mileage.License}] local == null", Severity.Debug);
                            continue;
                        }
                        // Differences in Value or ChangedBy are only logged as warnings and change
                        // no data.
                        if(localMileage.Value != mileage.Value)
                        {
                            Logger.Log($"localMileage[{localMileage.License}].Value[{localMileage.Value}] != Mileage[{mileage.License}].Value[{mileage.Value}]", Severity.Warning);
                        }
                        if(localMileage.ChangedBy != mileage.ChangedBy)
                        {
                            Logger.Log($"localMileage[{localMileage.License}].ChangedBy[{localMileage.ChangedBy}] != Mileage[{mileage.License}].ChangedBy[{mileage.ChangedBy}]", Severity.Warning);
                        }
                    }
                }
                localSetting.SyncStatus = SynchronizationStatus.Ok;
                localSetting.SyncError = string.Empty;
                // These year and control flags are copied unconditionally.
                localSetting.CurrentBonusYear = CurrentBonusYear;
                localSetting.CurrentYear = CurrentYear;
                localSetting.DetectEndlessLoop = DetectEndlessLoop;
                localSetting.ForceImport = ForceImport;
                localSetting.ResetCustomers = ResetCustomers;
                // Resolve throws if IUserService is not registered. That exception is caught below
                // and makes the method return false.
                await Mvx.IoCProvider.Resolve<IUserService>().SaveSettings(localSetting);
            }
            catch (Exception ex)
            {
                success = false;
                Logger.Log(ex.Message, Severity.Error);
                Logger.Log(ex.StackTrace, Severity.Error);
            }
            return success;
        }

        /// <summary>
        /// This type keeps no sync cursor, so the method always returns an empty string.
        /// </summary>
        public async Task<string> GetLastCursor(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            return string.Empty;
        }

        /// <summary>
        /// There is no document number to track for settings, so the method always returns an empty
        /// string.
        /// </summary>
        public async Task<string> GetLastDocNum(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            return string.Empty;
        }
    }
}
