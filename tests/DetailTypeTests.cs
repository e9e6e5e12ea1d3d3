/*
 * Exercises the building detail type applets through the host: the page wizard and the detail type
 * pick-list started from the start page, and the application and review detail type editors opened
 * with the process manager's arguments. Each test sets control values, invokes rules by name and
 * follows Host.Target to the window a rule opened. It then checks which windows closed, what
 * LastReturn holds and what was stored, including the access items and groups named after each
 * detail type's description.
 */
using System.Collections;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>The detail page wizard, the detail page pick-list and the detail type editors the process manager opens.</summary>
	public class DetailTypeTests : ViewTest
	{
		const string Ns = "Welririx.CDR.Building.";
		/// <summary>
		/// Edit box inside the uccCheckType control; saving with another code here moves the review
		/// detail type to that code's review type, as the ZONING case shows.
		/// </summary>
		const string CheckTypeBox = "uccCheckType_uc_ebCheckType";

		/// <summary>Opens an editor with the arguments the process manager passes: ({ collection, item, mode }[, milestone node]).</summary>
		AppletWindow Editor(string applet, object collection, object item, string mode, params object[] more) =>
			OpenView(Ns + applet, new object[] { new ArrayList { collection, item, mode } }.Concat(more).ToArray());

		static T Loaded<T>(int key) where T : Welririx.Core.Business.Component, new()
		{
			var c = new T { PrimaryKey = key };
			Assert.Equal(Result.Success, c.LoadByKey());
			return c;
		}

		[Fact]
		public void WizardFromTheStartPageCreatesAPageAndHandsBackItsClass()
		{
			var wizard = OpenView(Ns + "BldgApplicationDetailWiz", Loaded<ApplicationDetailType>(2));
			Assert.Equal("BldgDetail1.aspx", wizard.Url.Substring(2));
			Assert.Equal("2", wizard.ControlValues["rbaBldgDetail1"]);

			// Choice 1 makes OnNext open the create page, and Host.Target is the window the last
			// ShowPage pointed at.
			wizard.ControlValues["rbaBldgDetail1"] = "1";
			Host.Invoke(wizard, "OnNext");
			var create = ShowView(Host.Target);
			Assert.Equal("Create Application Detail Type Page", create.Title);
			create.ControlValues["ebClassName"] = "PermitNotes";
			Host.Invoke(create, "OnCreate");

			Assert.True(wizard.Closed);
			// The wizard ends when the create page closes. Its values land in LastReturn, which
			// only the start-page callback sets: the class name under Ns and the number 1.
			Assert.Equal(new object[] { Ns + "PermitNotes", 1 }, Host.LastReturn);
		}

		[Fact]
		public void PickListFromTheStartPageHandsBackNamespaceClassAndKey()
		{
			// Start clears Host.Target first, so a non-null Target here is the window the
			// pick-list itself opened.
			Host.Start(Ns + "BldgApplicationDetailsPopupApplet");
			var list = ShowForm(Host.Target);
			Assert.Equal(new[] { "Contacts", "Valuation", "Valuation" }, Column(list, "DetailTypeGrid", "gridColumn1"));
			// Select stays disabled until a row is picked
			bool SelectDisabled()
			{
				// Renders the nav bar to HTML; the pattern needs the disabled attribute after
				// value="Select" within the same tag.
				var html = new System.IO.StringWriter();
				list.Page.FindControlDeep("PageNavBar").RenderControl(new System.Web.UI.HtmlTextWriter(html));
				return System.Text.RegularExpressions.Regex.IsMatch(html.ToString(), "value=\"Select\"[^>]*disabled");
			}
			Assert.True(SelectDisabled());
			// Selecting the row keyed 3 is what enables Select.
			Host.GridAction(list, Grid(list, "DetailTypeGrid").ID, "select", RowId(list, "DetailTypeGrid", null, 3));
			Assert.False(SelectDisabled());

			Pick(list, "DetailTypeGrid", null, 3);

			Assert.Equal(new object[] { Ns + "Addon", "ContactsDetail", 3 }, Host.LastReturn.Select(v => v is int ? v : Converter.CastToString(v)).ToArray());
		}

		[Fact]
		public void CreatingAnApplicationDetailTypeStoresItWithItsAccessItem()
		{
			var details = new ApplicationDetailTypeCollection { ApplicationType = 2 };
			details.Load();
			var detail = new ApplicationDetailType();
			detail.ApplicationType.ApplicationTypeKey = 2;
			// Editor wraps collection, item and mode in one ArrayList and appends false.
			// CallInitView then picks the two-parameter InitView these arguments fit, trying the
			// applet type's own overloads first.
			var w = Editor("BldgApplicationDetailApplet", details, detail, "Add", false);
			Assert.Equal("Application Detail Type", w.Title);
			detail.Description = "Permit notes";

			// the wizard's third choice takes the page of another detail type
			Host.Invoke(w, "OnPageClass");
			var wizard = ShowView(Host.Target);
			Assert.Equal("1", wizard.ControlValues["rbaBldgDetail1"]);
			wizard.ControlValues["rbaBldgDetail1"] = "3";
			Host.Invoke(wizard, "OnNext");
			Pick(ShowView(Host.Target), "DetailTypeGrid", null, 3);
			Assert.True(wizard.Closed);

			Host.Invoke(w, "OnSave");

			Assert.True(w.Closed);
			// Assert.Same shows the editor hands back its item object itself, and that item is
			// also in the collection passed in.
			Assert.Same(detail, Host.LastReturn.Single());
			Assert.Contains(detail, details.Cast<object>());
			var stored = Loaded<ApplicationDetailType>(detail.ApplicationDetailTypeKey);
			// The pick-list hands back Ns + "Addon", "ContactsDetail" and key 3, as the test above
			// shows; the saved ClassName joins the first two with a dot.
			Assert.Equal(new object[] { Ns + "Addon.ContactsDetail", "CDR/BuildingApplication/ContactsDetail.aspx" }, new object[] { stored.ClassName, stored.PagePath });
			Result result = Result.Success;
			// The access path ends with the description twice, as folder and item; the Add right
			// sits in the folder named once.
			Assert.Equal(stored.AccessItem.AccessId, WelririxUser.Current.GetAccessId("CDR/Building/Details/Application Details/Permit notes/Permit notes", ref result));
			Assert.True(WelririxUser.Current.HasAccess(new[] { "CDR", "Building", "Details", "Application Details", "Permit notes", "Add" }));
		}

		[Fact]
		public void EditingAReviewDetailTypeMovesItAndRenamesItsAccess()
		{
			var applType = Loaded<ApplicationType>(2);
			var details = new ReviewDetailTypeCollection();
			foreach (IReviewType type in applType.ReviewTypes)
				foreach (IReviewDetailType d in type.ReviewDetailTypes)
					details.Add(d);
			var detail = details.Cast<IReviewDetailType>().Single();
			var w = Editor("BldgReviewDetailApplet", details, detail, "Update");
			Assert.Equal("BLDG", w.ControlValues[CheckTypeBox]);

			detail.Description = "Review remarks";
			w.ControlValues[CheckTypeBox] = "ZONING";

			Host.Invoke(w, "OnSave");

			Assert.True(w.Closed);
			var stored = Loaded<ReviewDetailType>(2);
			Assert.Equal(new object[] { "Review remarks", 3, Ns + "Addon.ReviewComments" }, new object[] { stored.Description, stored.ReviewType.ReviewTypeKey, stored.ClassName });
			// The access item keeps id 126 and, with access group 53, takes the new description as
			// its name.
			Assert.Equal(126, stored.AccessItem.AccessId);
			Assert.Equal("Review remarks", Loaded<AccessItem>(126).AccessName);
			Assert.Equal("Review remarks", Loaded<AccessGroup>(53).AccessGroupName);
		}

		[Fact]
		public void RemovingAPageNamesItsOtherUsersAndKeepsIt()
		{
			var details = new ApplicationDetailTypeCollection { ApplicationType = 4 };
			details.Load();
			var shared = details.Cast<IApplicationDetailType>().Single();
			var w = Editor("BldgApplicationDetailApplet", details, shared, "Update", false);
			Host.Invoke(w, "OnPageClass");
			var wizard = ShowView(Host.Target);
			wizard.ControlValues["rbaBldgDetail1"] = "4";
			Host.Invoke(wizard, "OnNext");

			Assert.True(wizard.Closed);
			// The page is shared, so choice 4 only reports its other users, one tab-separated line
			// each for application type and detail type. It closes the wizard and leaves ClassName
			// as it was.
			Assert.Equal("Page is used by: \r\n\r\nApplication Type:\t" + Loaded<ApplicationType>(2).ApplicationType + "\r\nDetail Type:\tValuation\r\n", LastMessage);
			Assert.Equal(Ns + "Addon.ValuationDetail", shared.ClassName);

			// a page no other detail type uses goes
			details = new ApplicationDetailTypeCollection { ApplicationType = 2 };
			details.Load();
			var contacts = details.Cast<IApplicationDetailType>().Single(d => d.ApplicationDetailTypeKey == 3);
			w = Editor("BldgApplicationDetailApplet", details, contacts, "Update", true);
			Host.Invoke(w, "OnPageClass");
			wizard = ShowView(Host.Target);
			wizard.ControlValues["rbaBldgDetail1"] = "4";
			Host.Invoke(wizard, "OnNext");
			Host.Invoke(w, "OnSave");

			var stored = Loaded<ApplicationDetailType>(3);
			// With no other user the page is dropped: ClassName and PagePath are stored empty,
			// while the process state key stays 3.
			Assert.Equal(new[] { "", "" }, new[] { stored.ClassName, stored.PagePath });
			Assert.Equal(3, stored.AddOnProcessState.ProcessStateKey);
		}

		[Fact]
		public void ANewReviewDetailTypeNeedsAReviewTypeAndMilestoneOfItsApplicationType()
		{
			var milestone = new ReviewDetailType();
			milestone.ReviewType.AddOnProcessState.ProcessStateKey = 3;
			milestone.ReviewType.AddOnProcessState.LoadByKey();
			var details = new ReviewDetailTypeCollection();
			var w = Editor("BldgReviewDetailApplet", details, milestone, "Add");
			milestone.Description = "Structural notes";
			milestone.AddOnProcessState.Code = "NOWHERE";
			w.ControlValues[CheckTypeBox] = "NOPE";

			// Both the process state code and the check type are unknown, so the save adds two
			// validation messages. Because it did, RunRule shows no extra error box for the failed
			// result.
			Host.Invoke(w, "OnSave");

			Assert.False(w.Closed);
			Assert.Equal(new[] { "ebProcessState", "ebCheckType" }, w.ValidationMessages.Select(m => m.Key).ToArray());
			Assert.Equal("Review type NOPE does not exist in this application type.", w.ValidationMessages[1].Value);
			Assert.Equal(0, details.Count);

			w.ValidationMessages.Clear();
			milestone.AddOnProcessState.Code = "";
			w.ControlValues[CheckTypeBox] = "BLDG";
			Host.Invoke(w, "OnSave");

			Assert.True(w.Closed);
			var stored = Loaded<ReviewDetailType>(milestone.ReviewDetailTypeKey);
			// With the code emptied, the stored process state key is 1, not the 3 the item was
			// built with; BLDG gives review type key 2.
			Assert.Equal(new object[] { 2, 1 }, new object[] { stored.ReviewType.ReviewTypeKey, stored.AddOnProcessState.ProcessStateKey });
			Result r = Result.Success;
			Assert.Equal(stored.AccessItem.AccessId, WelririxUser.Current.GetAccessId("CDR/Building/Details/Review Details/Structural notes/Structural notes", ref r));
			Assert.Same(milestone, details.Cast<object>().Single());
		}
	}
}
