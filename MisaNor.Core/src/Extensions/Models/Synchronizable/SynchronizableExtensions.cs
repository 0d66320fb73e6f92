/*
 * Maps synchronizable models to a string id, a display name and a navigation target. GetId
 * switches on the concrete model type. ShowView uses that id to open the matching screen through
 * the MvvmCross view dispatcher, and GetName reads a NameAttribute from the runtime type. Unknown
 * types are logged. GetId and GetName then fall back to a placeholder text, while ShowView throws.
 */
using System;
using System.Collections.Generic;
using Prinonor.Common.Debugging;
using MisaNor.Core.Annotations;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.ViewModels.Users;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using System.Reflection;

namespace MisaNor.Core.Extensions.Models.Synchronizable
{
    public static class SynchronizableExtensions
    {
        public static string GetId(this ISynchronizable synchronizable)
        {
            // The first matching case wins, so a subtype must come before its base type. User and
            // UserSettings use their district as the key.
            switch (synchronizable)
            {
                case Order model:
                    return model.Id;
                case Customer model:
                    return model.Id;
                case Tour model:
                    return model.Id?.ToString();      
                case ContactPerson model:
                    return model.Id.ToString();
                case TravelReport model:
                    return model.Id?.ToString();
                case InterestedPerson model:
                    return model.Id?.ToString();
                case User model:
                    return model.DistrictId;
                case HolidayRequest model:
                    return model.Id?.ToString();
                case UserSettings model:
                    return model.District;
                case TourAllocation model:
                    return model.Id.ToString();
                default:
                    // Unlisted types get the placeholder text, which is not blank, so ShowView
                    // still goes on to its own type switch for them.
                    Logger.Log("!!!!!!! ID FÜR NICHT DEFINIERT !!!!!!!", Severity.Error);
                    return "Unbekannt";
            }
        }
        
        public static void ShowView(this ISynchronizable synchronizable)
        {
            var id = synchronizable.GetId();
            
            // A blank id stops navigation silently, for example a Tour whose nullable Id is null.
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }
            // Orders go through ShowOrderCommand with the model itself. Other types open a view
            // model with the id under a type-specific bundle key. Holiday types open the
            // management screen without parameters.
            switch (synchronizable)
            {
                case BaseOrder _:
                    Command.Create<ShowOrderCommand>().Execute(synchronizable);
                    break;
                case Customer _:
                    ShowViewModel(typeof(CustomerDetailViewModel), new MvxBundle(new Dictionary<string, string> {{"customerId", id}}));
                    break;
                case Tour _:
                    ShowViewModel(typeof(TourManagementViewModel), new MvxBundle(new Dictionary<string, string> {{"id", id}}));
                    break;
                case ContactPerson _:
                    ShowViewModel(typeof(ContactPersonDetailViewModel), new MvxBundle(new Dictionary<string, string> {{"contactPersonId", id}}));
                    break;
                case TravelReport _:
                    ShowViewModel(typeof(TravelReportDetailViewModel), new MvxBundle(new Dictionary<string, string> {{"reportId", id}}));
                    break;
                case InterestedPerson _:
                    ShowViewModel(typeof(InterestedPersonDetailViewModel), new MvxBundle(new Dictionary<string, string> {{"interestedPersonId", id}}));
                    break;
                case User _:
                    ShowViewModel(typeof(UserProfileViewModel), new MvxBundle(new Dictionary<string, string> {{"userId", id}}));
                    break;
                case HolidayRequest _:
                case HolidayKindElement _:
                    ShowViewModel(typeof(HolidayManagementViewModel), null);
                    break;
                // UserSettings and TourAllocation get ids in GetId but have no case here, so they
                // reach this throw.
                default:
                    Logger.Log("!!!!!!! VIEW ABSPRUNG NICHT DEFINIERT !!!!!!!", Severity.Error);
                    throw new System.NotImplementedException("!!!!!!! VIEW ABSPRUNG NICHT DEFINIERT !!!!!!!");
            }
        }
        
        public static string GetName(this ISynchronizable synchronizable)
        {
            // A missing attribute is logged as a warning and gives the same placeholder text that
            // GetId uses.
            var name = synchronizable.GetType().GetTypeInfo().GetCustomAttribute<NameAttribute>();

            if (name != null)
            {
                return name.Name;
            }
            
            Logger.Log($"{synchronizable.GetType().Name}: NameAttribute nicht definiert.", Severity.Warning);
            return "Unbekannt";
        }

        public static void ShowViewModel(Type viewModelType, MvxBundle bundle)
        {
            // Navigation is skipped when the resolved dispatcher is null. The request carries only
            // the parameter bundle and no presentation bundle.
            var viewDispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
            if (viewDispatcher != null)
            {
                viewDispatcher.ShowViewModel(new MvxViewModelRequest(viewModelType, bundle, null));
            }
        }
    }
}
