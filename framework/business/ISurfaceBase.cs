using System;
using System.Web.UI;

namespace framework_business
{
    /// <summary>
    /// The base of the surface controls (the surface form and the controls generated from it): the surface app
    /// and item they show, where they sit (parent surface and item, child or sub child) and the child item they
    /// have open. The values live in the control's view state, so they hold across the postbacks of the page.
    /// </summary>
    public abstract class ISurfaceBase : UserControl
    {
        public oSurface SurfaceApp
        {
            get { return ViewState["SurfaceApp"] as oSurface; }
            set { ViewState["SurfaceApp"] = value; }
        }

        public oSurfaceItem SurfaceAppItem
        {
            get { return ViewState["SurfaceAppItem"] as oSurfaceItem; }
            set { ViewState["SurfaceAppItem"] = value; }
        }

        public int SurfaceAppItemId
        {
            get { return ViewState["SurfaceAppItemId"] == null ? 0 : (int)ViewState["SurfaceAppItemId"]; }
            set { ViewState["SurfaceAppItemId"] = value; }
        }

        public int ParentSurfaceId
        {
            get { return ViewState["ParentSurfaceId"] == null ? 0 : (int)ViewState["ParentSurfaceId"]; }
            set { ViewState["ParentSurfaceId"] = value; }
        }

        public int ParentSurfaceItemId
        {
            get { return ViewState["ParentSurfaceItemId"] == null ? 0 : (int)ViewState["ParentSurfaceItemId"]; }
            set { ViewState["ParentSurfaceItemId"] = value; }
        }

        public bool IsChildSurface
        {
            get { return ViewState["IsChildSurface"] != null && (bool)ViewState["IsChildSurface"]; }
            set { ViewState["IsChildSurface"] = value; }
        }

        public bool IsSubChildSurface
        {
            get { return ViewState["IsSubChildSurface"] != null && (bool)ViewState["IsSubChildSurface"]; }
            set { ViewState["IsSubChildSurface"] = value; }
        }

        public bool IsClone
        {
            get { return ViewState["IsClone"] != null && (bool)ViewState["IsClone"]; }
            set { ViewState["IsClone"] = value; }
        }

        /// <summary>The client id of the tab that is open on the form.</summary>
        public string ActiveTabPanel
        {
            get { return ViewState["ActiveTabPanel"] as string; }
            set { ViewState["ActiveTabPanel"] = value; }
        }

        /// <summary>How the grid edits its items (pNums.SurfaceGridEditType); 0 = not read yet.</summary>
        public int SurfaceAppGridEditTypeId
        {
            get { return ViewState["SurfaceAppGridEditTypeId"] == null ? 0 : (int)ViewState["SurfaceAppGridEditTypeId"]; }
            set { ViewState["SurfaceAppGridEditTypeId"] = value; }
        }

        /// <summary>The item of the child surface open in the pop-up, reloaded on each postback.</summary>
        public oSurfaceItem ChildAppItem
        {
            get { return ViewState["ChildAppItem"] as oSurfaceItem; }
            set { ViewState["ChildAppItem"] = value; }
        }

        public bool ChildIsView
        {
            get { return ViewState["ChildIsView"] != null && (bool)ViewState["ChildIsView"]; }
            set { ViewState["ChildIsView"] = value; }
        }

        public bool ChildIsNew
        {
            get { return ViewState["ChildIsNew"] != null && (bool)ViewState["ChildIsNew"]; }
            set { ViewState["ChildIsNew"] = value; }
        }

        public bool ChildIsClone
        {
            get { return ViewState["ChildIsClone"] != null && (bool)ViewState["ChildIsClone"]; }
            set { ViewState["ChildIsClone"] = value; }
        }

        /// <summary>Shows the item: the control takes it as its current item (a new item has no id yet).</summary>
        public virtual void ReloadControl(oSurfaceItem item, bool isView, bool isNew, bool isChild = false)
        {
            SurfaceAppItem = item;
            SurfaceAppItemId = item == null || isNew ? 0 : item.recId;
            if (isChild)
                IsChildSurface = true;
        }
    }
}
