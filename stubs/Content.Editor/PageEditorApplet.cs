// Stand-in for the Welririx platform (not the real platform): the content editor of a page class. It
// shows which page it edits and closes; the page's content is not kept here.
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Content.Editor
{
	public class PageEditorApplet : ChildVisualApplet
	{
		/// <summary>Opens the editor on the page class (the first argument, false from the detail wizard, is not used here).</summary>
		public Result InitView(bool flag, string className, string title, string description)
		{
			SaveStateValue("ClassName", className);
			SaveStateValue("Description", description);
			return OpenModalWindow(PageEditorPage.Url, 500, 240, title);
		}

		public Result OnClose() => CloseModalView();
	}

	/// <summary>The editor's page (served through Web.config as ~/WxPageEditor.axd, no markup).</summary>
	public class PageEditorPage : CodePage
	{
		public const string Url = "~/WxPageEditor.axd";

		public PageEditorPage() : base(Url) { }

		protected override void Build(HtmlForm form, AppletWindow w)
		{
			form.Controls.Add(new LiteralControl("<p>Page class: " + HttpUtility.HtmlEncode(w?.Applet.GetStateValue("ClassName") as string) + "<br />Detail type: " +
				HttpUtility.HtmlEncode(w?.Applet.GetStateValue("Description") as string) + "</p>"));
			form.Controls.Add(new NavigationBar { ID = "nbPageEditor", Buttons = "Close|OnClose" });
		}
	}
}
