/*
 * Filters orders by who created them. The field and indoor filters split items whose
 * DescriptionKey is "ZTAA" by whether they have a submission number. The "me" filter compares
 * CreatingUserId with the current user's DistrictId, which it fetches from the MvvmCross IoC
 * container on every call.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Orders;
using MvvmCross;

namespace MisaNor.Core.Filter.OrderManagement.OrderCreatorType
{
    public class FieldServiceFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Außendienstler";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => item.HasSubmissionNumber && item.DescriptionKey == "ZTAA").ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            // The per-item test looks only at HasSubmissionNumber, not at DescriptionKey.
            return !item.HasSubmissionNumber;
        }
    }

    public class IndoorServiceFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Innendienstler";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => !item.HasSubmissionNumber && item.DescriptionKey == "ZTAA")
                                     .ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            // As with the field filter, only HasSubmissionNumber is consulted here.
            return item.HasSubmissionNumber;
        }
    }

    public class MeFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Ich";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            // Resolved on each call, so a change of current user applies at the next filtering.
            var currentUserId = Mvx.IoCProvider.Resolve<Services.Users.IUserService>().CurrentUser.DistrictId;
            // With a null, empty or whitespace id, the input list instance itself is returned
            // rather than a filtered copy.
            if (string.IsNullOrWhiteSpace(currentUserId)) return orderlist;

            return orderlist.Where(item => item.CreatingUserId == currentUserId).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            // There is no blank-id shortcut here, unlike the list overload.
            var currentUserId = Mvx.IoCProvider.Resolve<Services.Users.IUserService>().CurrentUser.DistrictId;
            return item.CreatingUserId != currentUserId;
        }
    }
}
