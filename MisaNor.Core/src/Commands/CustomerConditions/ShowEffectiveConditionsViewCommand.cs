/*
 * Opens the effective conditions view, passing the IDs of a selected customer tree member and
 * product tree member in one configuration object. The Execute parameter is not used.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.ViewModels.Customers;
using Prinonor.Common.MvvmCross;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.CustomerConditions
{
    public class ShowEffectiveConditionsViewCommand : ViewDispatchingCommand
    {
        public ShowEffectiveConditionsViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher) { }


        /// <summary>
        /// The tree member's Id goes into IndividualsId, so any member of the customer tree can be
        /// given here.
        /// </summary>
        public ShowEffectiveConditionsViewCommand ForCustomerTreeMember(ICustomerTreeMember treeMember)
        {
            _config.IndividualsId = treeMember.Id;
            return this;
        }

        public ShowEffectiveConditionsViewCommand ForProductTreeMember(IProductTreeMember treeMember)
        {
            _config.ProductId = treeMember.Id;
            return this;
        }

        public override void Execute(object parameter)
        {
            ShowViewModel<EffectiveConditionsViewModel>(_config);
        }


        private readonly EffectiveConditionsViewModel.Configuration _config = new EffectiveConditionsViewModel.Configuration();
    }
}
