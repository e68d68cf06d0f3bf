namespace framework_business
{
    /// <summary>The sales contacts: surface items that the sales page works on (Session["sales"]).</summary>
    public static class xSales
    {
        /// <summary>The surface item with the id that the sales page is to work on, or null when there is none.</summary>
        public static oSurfaceItem SetSalesContact(int id)
        {
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId,isDeleted", id + ",0", "", "pal_", false))
                return item;
            return null;
        }
    }
}
