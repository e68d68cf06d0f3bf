using System;
using framework_library;

namespace framework_business
{
    /// <summary>The debtor accounts: surface items that the enquiry page works on (Session["account"]).</summary>
    public static class xDebtors
    {
        /// <summary>
        /// The account item of the surface with the id, or null when the surface has no such item or when the user is a
        /// client user and the item is linked to another user (oSurface.linkUser ties a client user's items to that user).
        /// </summary>
        public static oSurfaceItem SetAccountItem(int accountId, int surfaceId, oUser user)
        {
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId,surfaceId,isDeleted", accountId + "," + surfaceId + ",0", "", "pal_", false))
            {
                if (user != null && user.userType == (int)pNums.UserType.ClientUser && item.userLink > 0 && item.userLink != user.recId)
                    return null;
                return item;
            }
            return null;
        }
    }
}
