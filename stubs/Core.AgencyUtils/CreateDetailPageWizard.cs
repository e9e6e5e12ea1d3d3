// Stand-in for the Welririx platform (not the real platform): the agency tool that creates a detail
// page. It asks for the name of the new page class and hands back its namespace (the base class's)
// and the class name; it does not generate the page itself.
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.AgencyUtils
{
	public class CreateDetailPageWizard : ChildVisualApplet
	{
		/// <summary>Opens the dialog for a page class derived from baseClass in folder (the picker moniker is not used here).</summary>
		public Result InitView(string title, string baseClass, string pickerMoniker, string folder)
		{
			SaveStateValue("Namespace", baseClass.Substring(0, Math.Max(0, baseClass.LastIndexOf('.'))));
			SaveStateValue("Folder", folder);
			return OpenModalWindow(CreateDetailPage.Url, 420, 200, title);
		}

		/// <summary>Closes with { namespace, class name }; an empty name is refused.</summary>
		public Result OnCreate()
		{
			string name = Converter.CastToString(GetControlValue("ebClassName")).Trim();
			if (name.Length == 0) return SetValidationMessage("ebClassName", "Enter the name of the page class.");
			return CloseModalView(new object[] { GetStateValue("Namespace"), name });
		}

		public Result OnCancel() => CloseModalView();
	}

	/// <summary>The dialog's page (served through Web.config as ~/WxCreateDetailPage.axd, no markup).</summary>
	public class CreateDetailPage : CodePage
	{
		public const string Url = "~/WxCreateDetailPage.axd";

		public CreateDetailPage() : base(Url) { }

		protected override void Build(HtmlForm form, AppletWindow w)
		{
			form.Controls.Add(new LiteralControl("<p>Namespace: " + HttpUtility.HtmlEncode(w?.Applet.GetStateValue("Namespace") as string) + "<br />Folder: " +
				HttpUtility.HtmlEncode(w?.Applet.GetStateValue("Folder") as string) + "</p><p>Page class: "));
			form.Controls.Add(new EditBox { ID = "ebClassName" });
			form.Controls.Add(new LiteralControl("</p>"));
			form.Controls.Add(new NavigationBar { ID = "nbCreatePage", Buttons = "Create|OnCreate;Cancel|OnCancel" });
		}
	}
}
