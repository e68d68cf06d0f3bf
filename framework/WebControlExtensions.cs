using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

/// <summary>Class-list and selection helpers the pages call on web controls.</summary>
public static class WebControlExtensions
{
    /// <summary>Adds the class to the control's class list unless it is there.</summary>
    public static void AddCssClass(this WebControl control, string cssClass)
    {
        List<string> classes = control.CssClass.Split(' ').Where(c => c.Length > 0).ToList();
        if (!classes.Contains(cssClass))
            classes.Add(cssClass);
        control.CssClass = string.Join(" ", classes);
    }

    /// <summary>Takes the class out of the control's class list.</summary>
    public static void RemoveCssClass(this WebControl control, string cssClass)
    {
        control.CssClass = string.Join(" ", control.CssClass.Split(' ').Where(c => c.Length > 0 && c != cssClass));
    }

    /// <summary>The items that are selected.</summary>
    public static IEnumerable<ListItem> GetSelectedItems(this ListItemCollection items)
    {
        return items.Cast<ListItem>().Where(i => i.Selected);
    }
}
