/*
 * Keeps a contact person's weekly visit times as fourteen editable wrappers, one morning and one
 * afternoon slot for each day from Monday to Sunday, and copies edits back into the contact person
 * model. LoadVisitTimes builds the wrappers from the model's start and end fields and subscribes
 * to each one, so any edit sets DataHasChanged. SaveTimes validates the list and writes the values
 * back using the same index order. LoadVisitTimes does nothing until ContactPerson is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Customers {
    /// <summary>
    /// Grundfunktionalität einer Ansprechpartnersicht.
    /// </summary>
    /// <seealso cref="MisaNor.Core.ViewModels.Navigation.BaseNavigationViewModel" />
    public class BaseContactPersonViewModel : BaseNavigationViewModel {

        private ContactPerson _contactPerson;
        private List<VisitTimeWrapper> _visitTimes;

        /// <summary>
        /// Depends on the runtime type, so it is true only for an UpdateContactPersonViewModel or a
        /// subclass of it. LoadVisitTimes passes this value to every wrapper it builds.
        /// </summary>
        protected bool AreVisitTimesEnabled => this is UpdateContactPersonViewModel;

        public ContactPerson ContactPerson {
            get {
                return _contactPerson;
            }

            set {
                _contactPerson = value;
                RaisePropertyChanged(() => ContactPerson);
            }
        }

        public List<VisitTimeWrapper> VisitTimes {
            get {
                return _visitTimes;
            }

            set {
                _visitTimes = value;
                RaisePropertyChanged(() => VisitTimes);
            }
        }

        protected void LoadVisitTimes() {
            if(ContactPerson == null) {
                return;
            }

            // Detaches the handler from the previous wrappers before the list is replaced.
            // Otherwise discarded wrappers would keep setting DataHasChanged and stay referenced
            // through the handler.
            if(VisitTimes != null) {
                foreach(var wrapper in VisitTimes) {
                    wrapper.PropertyChanged -= ChangeDataHasChangedFlag;
                }
            }

            // The order here is the index contract used by SaveTimes. The day is index / 2, an
            // even index holds the …Ab1/…Bi1 fields and an odd index holds …Ab2/…Bi2. For example,
            // index 5 gives 5 / 2 = 2 (Wednesday) and is odd, so it maps to MiAb2/MiBi2.
            // Reordering this list would store times under the wrong day.
            VisitTimes = new List<VisitTimeWrapper> {
                                new VisitTimeWrapper("Montagvormittag", AreVisitTimesEnabled, ContactPerson.MoAb1, ContactPerson.MoBi1),
                                new VisitTimeWrapper("Montagnachmittag", AreVisitTimesEnabled, ContactPerson.MoAb2, ContactPerson.MoBi2),
                                new VisitTimeWrapper("Dienstagvormittag", AreVisitTimesEnabled, ContactPerson.DiAb1, ContactPerson.DiBi1),
                                new VisitTimeWrapper("Dienstagnachmittag", AreVisitTimesEnabled, ContactPerson.DiAb2, ContactPerson.DiBi2),
                                new VisitTimeWrapper("Mittwochvormittag", AreVisitTimesEnabled, ContactPerson.MiAb1, ContactPerson.MiBi1),
                                new VisitTimeWrapper("Mittwochnachmittag", AreVisitTimesEnabled, ContactPerson.MiAb2, ContactPerson.MiBi2),
                                new VisitTimeWrapper("Donnerstagvormittag", AreVisitTimesEnabled, ContactPerson.DoAb1, ContactPerson.DoBi1),
                                new VisitTimeWrapper("Donnerstagnachmittag", AreVisitTimesEnabled, ContactPerson.DoAb2, ContactPerson.DoBi2),
                                new VisitTimeWrapper("Freitagvormittag", AreVisitTimesEnabled, ContactPerson.FrAb1, ContactPerson.FrBi1),
                                new VisitTimeWrapper("Freitagnachmittag", AreVisitTimesEnabled, ContactPerson.FrAb2, ContactPerson.FrBi2),
                                new VisitTimeWrapper("Samstagvormittag", AreVisitTimesEnabled, ContactPerson.SaAb1, ContactPerson.SaBi1),
                                new VisitTimeWrapper("Samstagnachmittag", AreVisitTimesEnabled, ContactPerson.SaAb2, ContactPerson.SaBi2),
                                new VisitTimeWrapper("Sonntagvormittag", AreVisitTimesEnabled, ContactPerson.SoAb1, ContactPerson.SoBi1),
                                new VisitTimeWrapper("Sonntagnachmittag", AreVisitTimesEnabled, ContactPerson.SoAb2, ContactPerson.SoBi2),
            };

            // Subscribing only after construction means the initial values passed to the
            // constructors never mark the data as changed. Only later edits do.
            foreach(var wrapper in VisitTimes) {
                wrapper.PropertyChanged += ChangeDataHasChangedFlag;
            }
        }

        /// <summary>
        /// Ignores the sender and the property name, so any change on any wrapper sets the flag.
        /// Nothing in this class clears it again.
        /// </summary>
        private void ChangeDataHasChangedFlag(object sender, PropertyChangedEventArgs e) {
            DataHasChanged = true;
        }

        /// <summary>
        /// All checks run before any field is written, so a false result leaves ContactPerson
        /// untouched and a true result overwrites all 28 time fields.
        /// </summary>
        public bool SaveTimes() {
            if(ContactPerson == null) {
                Logger.Log("ContactPerson == null");
                return false;
            }

            if(VisitTimes == null) {
                Logger.Log("VisitTimes == null");
                return false;
            }

            // Guards the fixed indexes 0 to 13 used below. A list of another size assigned through
            // the public setter is rejected here instead of throwing an index exception.
            if(VisitTimes.Count != 14) {
                Logger.Log("VisitTimes.Count ist ungültig");
                return false;
            }

            // Unlike the checks above, an invalid slot returns false without writing to the log.
            if(VisitTimes.Any(visitTimeWrapper => !visitTimeWrapper.IsValid)) {
                return false;
            }

            // Mirrors the mapping in LoadVisitTimes: the pair at 2n is the …1 fields and the pair
            // at 2n+1 is the …2 fields of the same day.
            ContactPerson.MoAb1 = VisitTimes[0].StartTime;
            ContactPerson.MoBi1 = VisitTimes[0].EndTime;
            ContactPerson.MoAb2 = VisitTimes[1].StartTime;
            ContactPerson.MoBi2 = VisitTimes[1].EndTime;

            ContactPerson.DiAb1 = VisitTimes[2].StartTime;
            ContactPerson.DiBi1 = VisitTimes[2].EndTime;
            ContactPerson.DiAb2 = VisitTimes[3].StartTime;
            ContactPerson.DiBi2 = VisitTimes[3].EndTime;

            ContactPerson.MiAb1 = VisitTimes[4].StartTime;
            ContactPerson.MiBi1 = VisitTimes[4].EndTime;
            ContactPerson.MiAb2 = VisitTimes[5].StartTime;
            ContactPerson.MiBi2 = VisitTimes[5].EndTime;

            ContactPerson.DoAb1 = VisitTimes[6].StartTime;
            ContactPerson.DoBi1 = VisitTimes[6].EndTime;
            ContactPerson.DoAb2 = VisitTimes[7].StartTime;
            ContactPerson.DoBi2 = VisitTimes[7].EndTime;

            ContactPerson.FrAb1 = VisitTimes[8].StartTime;
            ContactPerson.FrBi1 = VisitTimes[8].EndTime;
            ContactPerson.FrAb2 = VisitTimes[9].StartTime;
            ContactPerson.FrBi2 = VisitTimes[9].EndTime;

            ContactPerson.SaAb1 = VisitTimes[10].StartTime;
            ContactPerson.SaBi1 = VisitTimes[10].EndTime;
            ContactPerson.SaAb2 = VisitTimes[11].StartTime;
            ContactPerson.SaBi2 = VisitTimes[11].EndTime;

            ContactPerson.SoAb1 = VisitTimes[12].StartTime;
            ContactPerson.SoBi1 = VisitTimes[12].EndTime;
            ContactPerson.SoAb2 = VisitTimes[13].StartTime;
            ContactPerson.SoBi2 = VisitTimes[13].EndTime;

            // The model is only updated in memory here; this method does not store it anywhere.
            return true;
        }
        /// <summary>
        /// Hands the services straight to the base class and keeps no references of its own.
        /// </summary>
        public BaseContactPersonViewModel(IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService) {
        }
    }
}
