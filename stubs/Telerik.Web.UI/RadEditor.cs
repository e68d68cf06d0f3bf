// Stand-in for Telerik.Web.UI.RadEditor, written from its callers (surface_form.14, surfacenotes): a text area
// whose Content is the text posted in it, kept across postbacks.
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadEditor : WebControl, IPostBackDataHandler
    {
        public RadEditor() : base(HtmlTextWriterTag.Textarea) { }

        public string Content
        {
            get { return (string)ViewState["Content"] ?? ""; }
            set { ViewState["Content"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // a text area drops one leading line break, so keep the content's own (Write: WriteLine would indent the content)
            writer.Write(writer.NewLine);
            writer.WriteEncodedText(Content);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Content) return false;
            Content = posted;
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }
    }
}
