using System.Linq;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;
using Xunit.Abstractions;

namespace Welririx.CDR.Building.Tests
{
	public class ProcessManagerTests : HostTest
	{
		const string Tree = "trProcessManagerTree", Root = "treeNodeApplicationTypes";
		readonly ITestOutputHelper o;
		public ProcessManagerTests(ITestOutputHelper o) { this.o = o; }

		AppletWindow OpenPM()
		{
			var w = Open("BldgProcessManagerApplet");
			w.Tree(Tree).ExpandRule = "LoadChildNodes";
			w.Tree(Tree).ClickRule = "DisplayNodeGrid";
			Host.ExpandNode(w, Tree, Root);
			return w;
		}

		void Msgs() { foreach (var m in Host.Messages) o.WriteLine("MSG " + m.Text); }


		IApplicationType ApplType(AppletWindow w) => (IApplicationType)w.Applet.CompList.GetByID("ApplType");

		[Fact]
		public void Types()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ClickNode(w, Tree, "5@AT", "OnCreateApplicationType");
			var d = Follow(); o.WriteLine(d.Url + " " + d.Modal); Msgs();
			ApplType(w).ApplicationType = "Garage"; ApplType(w).Description = "Detached garage";
			d.ControlValues["ebApplicationType"] = "Garage";
			d.ControlValues["ebExpireDateFormula"] = "";
			var r = Host.Invoke(d, "OnSaveApplicationType"); o.WriteLine(r.Description); Msgs();
			o.WriteLine(d.Closed + " " + string.Join(",", Children(w, Tree, "5@AT").Select(c => c + "=" + w.Tree(Tree).Node(c).Node.Text)));
			foreach (var row in Store.Table("ApplicationType").Where(x => (int)x["ApplicationTypeKey"] > 4)) o.WriteLine(string.Join(" ", row.Select(kv => kv.Key + "=" + kv.Value)));
			foreach (var row in Store.Table("AccessGroup").Where(x => (int)x["AccessGroupKey"] > 6150)) o.WriteLine(string.Join(" ", row.Select(kv => kv.Key + "=" + kv.Value)));
			Host.ExpandNode(w, Tree, "TYPE_5@AT"); o.WriteLine(string.Join(",", Children(w, Tree, "TYPE_5@AT")));
			// dup
			Host.ClickNode(w, Tree, "5@AT", "OnCreateApplicationType");
			d = Follow();
			ApplType(w).ApplicationType = "garage";
			d.ControlValues["ebApplicationType"] = "garage ";
			d.ControlValues["ebExpireDateFormula"] = "";
			Host.Invoke(d, "OnSaveApplicationType"); Msgs(); o.WriteLine("closed " + d.Closed);
			Host.Invoke(d, "CloseModalView"); o.WriteLine("closed " + d.Closed + " target " + Host.Target?.Url);
			// open + save description
			Host.ClickNode(w, Tree, "TYPE_5@AT", "OnOpenApplicationType");
			d = Follow(); o.WriteLine(d.Url);
			o.WriteLine(ApplType(w).ApplicationType + "|" + ApplType(w).Description);
			ApplType(w).Description = "Garage or carport";
			d.ControlValues["ebApplicationType"] = "Garage";
			d.ControlValues["ebExpireDateFormula"] = "";
			r = Host.Invoke(d, "OnSaveApplicationType"); o.WriteLine(r.Description); Msgs();
			o.WriteLine(d.Closed + " " + string.Join(",", Children(w, Tree, "5@AT").Select(c => c + "=" + w.Tree(Tree).Node(c).Node.Text)));
			// clone
			Host.ExpandNode(w, Tree, "4@AT");
			Host.ClickNode(w, Tree, "TYPE_2@AT", "OnCloneApplicationType");
			d = Follow(); o.WriteLine(d.Url + " " + ApplType(w).ApplicationTypeKey);
			ApplType(w).ApplicationType = "Two Family Dwelling"; ApplType(w).Description = "Duplex";
			d.ControlValues["ebApplicationType"] = "Two Family Dwelling";
			d.ControlValues["ebExpireDateFormula"] = "";
			r = Host.Invoke(d, "OnSaveApplicationType"); o.WriteLine(r.Description); Msgs();
			o.WriteLine(d.Closed + " " + string.Join(",", Children(w, Tree, "4@AT").Select(c => c + "=" + w.Tree(Tree).Node(c).Node.Text)));
			foreach (var t in new[]{"InspectionType","ReviewType","ConditionType","StatusCodeLink","Constraint"}) o.WriteLine(t + ": " + Store.Table(t).Count(x => x.TryGetValue("ApplicationType", out var c) && (int)c==6 || x.TryGetValue("BuildingTypeKey", out var b) && (int)b==6 || x.TryGetValue("ApplicationTypeKey", out var a) && a is int ai && ai==6));
			o.WriteLine("src insp " + Store.Table("InspectionType").Count(x => (int)x["ApplicationType"] == 2));
			foreach (var row in Store.Table("AccessGroup").Where(x => (int)x["AccessGroupKey"] > 6150)) o.WriteLine(string.Join(" ", row.Select(kv => kv.Key + "=" + kv.Value)));
		}


		[Fact]
		public void ChangeAndDelete()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ExpandNode(w, Tree, "5@AT");
			Host.ClickNode(w, Tree, "TYPE_3@AT", "OnChangeApplicationTypeCategory");
			var d = Follow(); o.WriteLine(d.Url + " " + ApplType(w).ApplicationTypeCategory.CategoryName); Msgs();
			Host.Invoke(d, "OnCategoryPopup");
			var l = Follow(); o.WriteLine(l.Url);
			l.Tree("trCategoryTree").ExpandRule = "LoadChildNodes";
			Host.ExpandNode(l, "trCategoryTree", "Root");
			Host.ClickNode(l, "trCategoryTree", "3@AT");
			Host.Invoke(l, "OnSelect"); Msgs();
			o.WriteLine("target " + Host.Target?.Url + " " + ApplType(w).ApplicationTypeCategory.CategoryName + " " + ApplType(w).ApplicationTypeCategory.ApplicationTypeCategoryKey);
			var r = Host.Invoke(Host.Target, "OnSaveChangeApplicationTypeCategory"); o.WriteLine(r.Description); Msgs();
			o.WriteLine(Store.Table("ApplicationType").First(x => (int)x["ApplicationTypeKey"] == 3)["ApplicationTypeCategory"].ToString());
			o.WriteLine(string.Join(",", Children(w, Tree, Root)) + " | " + string.Join(",", w.Tree(Tree).Roots));
			Host.ExpandNode(w, Tree, "3@AT");
			o.WriteLine(string.Join(",", Children(w, Tree, "3@AT")));
			Host.ClickNode(w, Tree, "TYPE_3@AT", "OnDeleteApplicationType"); Msgs();
			Host.ClickNode(w, Tree, "TYPE_4@AT", "OnDeleteApplicationType"); Msgs();
		}


		[Fact]
		public void Faults()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ClickNode(w, Tree, "4@AT", "OnUpdateCategory");
			var d = Follow();
			d.ControlValues["ebCatName"] = "New Construction";
			Host.Invoke(d, "OnSaveCategory"); Msgs(); o.WriteLine("closed " + d.Closed);
			Host.Invoke(d, "CloseModalView");
			Host.ClickNode(w, Tree, "2@AT", "OnAddCategory");
			d = Follow();
			((IApplicationTypeCategory)w.Applet.CompList.GetByID("ApplicationTypeCategory")).CategoryName = "Pools";
			d.ControlValues["ebCatName"] = "Pools";
			Host.Invoke(d, "OnSaveCategory"); Msgs();
			Host.ClickNode(w, Tree, Root, "OnAddCategory");
			d = Follow();
			((IApplicationTypeCategory)w.Applet.CompList.GetByID("ApplicationTypeCategory")).CategoryName = "Signs";
			d.ControlValues["ebCatName"] = "Signs";
			Host.Invoke(d, "OnSaveCategory"); Msgs();
			Host.ClickNode(w, Tree, "6@AT", "OnDeleteCategory");
			Host.Answer(Host.Messages.Last(), "Yes"); Msgs();
			o.WriteLine(string.Join(",", Children(w, Tree, "2@AT")));
		}

		[Fact]
		public void Categories()
		{
			var w = OpenPM();
			Host.ClickNode(w, Tree, Root, "OnAddCategory");
			var d = Follow();
			o.WriteLine(d.Url);
			((IApplicationTypeCategory)w.Applet.CompList.GetByID("ApplicationTypeCategory")).CategoryName = "Garages";
			d.ControlValues["ebCatName"] = "Garages";
			var r = Host.Invoke(d, "OnSaveCategory");
			o.WriteLine(r.Description); Msgs();
			o.WriteLine(string.Join(",", Children(w, Tree, Root)));
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ClickNode(w, Tree, "2@AT", "OnAddCategory");
			d = Follow();
			((IApplicationTypeCategory)w.Applet.CompList.GetByID("ApplicationTypeCategory")).CategoryName = "Pools";
			d.ControlValues["ebCatName"] = "Pools";
			Host.Invoke(d, "OnSaveCategory"); Msgs();
			o.WriteLine(string.Join(",", Children(w, Tree, "2@AT").Select(c => c + "=" + w.Tree(Tree).Node(c).Node.Text)));
			Host.ClickNode(w, Tree, "7@AT", "OnUpdateCategory");
			d = Follow(); o.WriteLine(d.Url + " " + d.Modal);
			((IApplicationTypeCategory)w.Applet.CompList.GetByID("ApplicationTypeCategory")).CategoryName = "Swimming Pools";
			d.ControlValues["ebCatName"] = "Swimming Pools";
			Host.Invoke(d, "OnSaveCategory"); Msgs();
			o.WriteLine(string.Join(",", Children(w, Tree, "2@AT").Select(c => c + "=" + w.Tree(Tree).Node(c).Node.Text)));
			Host.ClickNode(w, Tree, "7@AT", "OnDeleteCategory"); Msgs();
			Host.Answer(Host.Messages.Last(), "Yes"); Msgs();
			o.WriteLine(string.Join(",", Children(w, Tree, "2@AT").Select(c => c + "=" + w.Tree(Tree).Node(c).Node.Text)));
			Host.ClickNode(w, Tree, "5@AT", "OnDeleteCategory"); Msgs();
		}
	}
}
