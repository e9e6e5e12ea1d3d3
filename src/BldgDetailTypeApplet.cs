using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.CDR.Common;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Edits one detail type for the process manager on BldgApplicationDetailsAddOnEditor.aspx. The
	/// caller passes { collection, detail type, "Add" or "Update" }; the page binds description, order,
	/// dates and start-up flag to the detail type, the condition formula, add-on milestone and page
	/// class come from their pickers. OnSave stores it with its access item, adds a new one to the
	/// collection and closes with { detail type }; OnCancel closes with nothing.
	/// </summary>
	public abstract class BldgDetailTypeApplet : ChildVisualApplet
	{
		private const string m_DETAIL = "Detail";
		private const string m_DETAILS = "Details";
		private const string m_DEFAULTPATH = "CDR/BuildingApplication/";

		/// <summary>The window title.</summary>
		protected abstract string Title { get; }

		/// <summary>The access group the detail types' groups are made in, e.g. "CDR/Building/Details/Application Details".</summary>
		protected abstract string AccessGroupPath { get; }

		/// <summary>The template group a new detail type's access group is copied from.</summary>
		protected abstract int SourceAccessGroupKey { get; }

		/// <summary>The application type whose milestones the add-on milestone is one of.</summary>
		protected abstract int ApplicationTypeKey(IDetailType detail);

		/// <summary>"Review type" or "Inspection type" where the detail type belongs to one (chosen by its code); null for an application detail type.</summary>
		protected virtual string CheckTypeName => null;

		/// <summary>The code of the review or inspection type the detail type belongs to.</summary>
		protected virtual string CheckTypeCode(IDetailType detail) => null;

		/// <summary>Makes the detail type belong to the review or inspection type of this code; NoDataFound when the application type has none.</summary>
		protected virtual Result SetCheckType(IDetailType detail, int applTypeKey, string code) => Result.Success;

		protected IDetailType Detail => (IDetailType)CompList.GetByID(m_DETAIL);

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue("Mode");
			ClearStateValue("MilestoneNode");
			ClearStateValue("ApplTypeKey");
			ClearStateValue("OldDescription");
		}

		/// <summary>Opens the editor on args { collection, detail type, "Add"/"Update" }; milestoneNode fixes the add-on milestone.</summary>
		protected Result Open(ArrayList args, bool milestoneNode)
		{
			IDetailType detail = (IDetailType)args[1];
			CompList.Add((IComponent)args[0], m_DETAILS);
			CompList.Add(detail, m_DETAIL);
			SaveStateValue("Mode", args[2]);
			SaveStateValue("MilestoneNode", milestoneNode);
			SaveStateValue("ApplTypeKey", ApplicationTypeKey(detail));
			SaveStateValue("OldDescription", detail.Description);
			Result result = OpenModalWindow(PagePath + "/BldgApplicationDetailsAddOnEditor.aspx", 560, 440, Title);
			if (CheckTypeName != null)
				result += SwapView("uccCheckType", PagePath + "/BldgDetailTypeCheckType.ascx");
			return result;
		}

		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			result += SetControlValue("ebConditionFormula", Converter.CastToString(Detail.AddOnConditionFormula.HandlerDisplayName));
			if (CheckTypeName != null)
				result += SetControlValue("ebCheckType", CheckTypeCode(Detail));
			// On a milestone node the detail type belongs to that milestone.
			EditBox editBox = FindControl("ebProcessState") as EditBox;
			if (editBox != null && (bool)GetStateValue("MilestoneNode"))
				editBox.Enabled = false;
			return result;
		}

		/// <summary>A held component now stands for the row with this key (what a picker handed back).</summary>
		protected static void Hold(IComponent held, object key)
		{
			held.Clear();
			held.PrimaryKey = key;
		}

		public Result OnConditionFormulaPopup()
		{
			return CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", new EventDelegate(ConditionFormulaPopupClosed),
				true, "Welririx.CDR.Building.BuildingApplication", "AddOnCondition", -1, "Formula Popup", "Name", "AddDate", "ModDate");
		}

		/// <summary>The formula picker hands back a GridState whose SelectedKey is the handler key.</summary>
		public Result ConditionFormulaPopupClosed(params object[] val)
		{
			GridState grid = val.Length > 0 ? val[0] as GridState : null;
			if (grid == null || Converter.CastToInt(grid.SelectedKey) <= (int)CommonKeys.GlobalFormula_NoKey)
				return Result.Success;
			Hold(Detail.AddOnConditionFormula, grid.SelectedKey);
			return SetControlValue("ebConditionFormula", Detail.AddOnConditionFormula.HandlerDisplayName);
		}

		public Result OnProcessStatePopup()
		{
			return CallChildApplet("Welririx.CDR.Building.BldgProcessStatePopupApplet", new EventDelegate(ProcessStatePopupClosed), true, GetStateValue("ApplTypeKey"));
		}

		/// <summary>The milestone picker hands back a GridState whose row has the milestone key in the column bound to ApplicationProcessState.ProcessStateKey.</summary>
		public Result ProcessStatePopupClosed(params object[] val)
		{
			GridState grid = val.Length > 0 ? val[0] as GridState : null;
			if (grid != null)
				foreach (GridState.GridRow row in grid.SelectedRows)
					foreach (GridState.GridCell cell in row.Cells)
						if (cell.Column.Bind == "ApplicationProcessState.ProcessStateKey" && Converter.CastToInt(cell.Value) > (int)CommonKeys.ProcessState_NoKey)
							Hold(Detail.AddOnProcessState, cell.Value);
			return Result.Success;
		}

		/// <summary>Opens the page wizard on the detail type (an application detail type carrying the page of a review or inspection one).</summary>
		public Result OnPageClass()
		{
			IDetailType detail = Detail;
			IApplicationDetailType item = detail as IApplicationDetailType ?? new ApplicationDetailType { ClassName = detail.ClassName, Description = detail.Description };
			return CallChildApplet("Welririx.CDR.Building.BldgApplicationDetailWiz", new EventDelegate(PageClassClosed), item);
		}

		/// <summary>
		/// The wizard hands back { "namespace.class", 1 or 3 } for a created, kept or picked page and
		/// { "", 4, class } for a removed one; the page path follows the class in the wizard's folder.
		/// </summary>
		public Result PageClassClosed(params object[] val)
		{
			if (val.Length < 2)
				return Result.Success;
			string className = Converter.CastToInt(val[1]) == 4 ? "" : Converter.CastToString(val[0]);
			Detail.ClassName = className;
			Detail.PagePath = className.Length == 0 ? "" : m_DEFAULTPATH + className.Substring(className.LastIndexOf('.') + 1) + ".aspx";
			return Result.Success;
		}

		public Result OnSave()
		{
			Result result = Result.Success;
			IDetailType detail = Detail;
			int applTypeKey = (int)GetStateValue("ApplTypeKey");
			bool valid = ValidatePageControls();

			// A blank formula box removes the condition.
			string formula = GetControlValue("ebConditionFormula") as string;
			if (formula != null && formula.Trim().Length == 0)
				detail.AddOnConditionFormula.Clear();

			IApplicationProcessState addOn = detail.AddOnProcessState;
			if (addOn.Code.Trim().Length == 0)
				Hold(addOn, (int)CommonKeys.ProcessState_NoKey);
			else
			{
				addOn.ApplicationType.ApplicationTypeKey = applTypeKey;
				if (addOn.LoadByID().IsNoDataFound)
				{
					SetValidationMessage("ebProcessState", "Milestone " + addOn.Code + " does not exist.");
					valid = false;
				}
			}
			string checkType = Converter.CastToString(GetControlValue("ebCheckType")).Trim();
			if (CheckTypeName != null && SetCheckType(detail, applTypeKey, checkType).IsNoDataFound)
			{
				SetValidationMessage("ebCheckType", CheckTypeName + " " + checkType + " does not exist in this application type.");
				valid = false;
			}
			if (!valid)
				return result;

			bool add = (string)GetStateValue("Mode") == "Add";
			detail.BeginTransaction("SaveDetailType");
			result += SaveAccessItem(detail);
			if (result.IsSuccess)
				result += add ? detail.Add() : detail.Update();
			if (result.HasFailed)
			{
				detail.RollBackTransaction("SaveDetailType");
				return OpenMessageBox(result.Description) + result;
			}
			detail.CommitTransaction("SaveDetailType");

			IComponentCollection details = CompList.GetByID(m_DETAILS) as IComponentCollection;
			if (add && details != null)
				details.Add(detail);
			return CloseModalView(new object[] { detail });
		}

		/// <summary>Closes without saving; an edited detail type gets its stored values back.</summary>
		public Result OnCancel()
		{
			if ((string)GetStateValue("Mode") == "Update")
				Detail.LoadByKey();
			return CloseModalView();
		}

		/// <summary>
		/// Gives the detail type the record item of its access group, named after its description
		/// under AccessGroupPath (made from the template group when there is none yet). A detail type
		/// that has an item and a new description has its item and group renamed.
		/// </summary>
		private Result SaveAccessItem(IDetailType detail)
		{
			Result result = Result.Success;
			string name = detail.Description.Trim();
			IAccessItem item = detail.AccessItem;
			if (item.AccessId > 1)
			{
				if (name == (string)GetStateValue("OldDescription"))
					return result;
				result += item.LoadByKey();
				item.AccessName = name;
				result += item.Update();
				result += item.AccessGroup.LoadByKey();
				item.AccessGroup.AccessGroupName = name;
				return result + item.AccessGroup.UpdateAccessGroup();
			}

			string path = AccessGroupPath + "/" + name + "/" + name;
			int accessId = CurrentUser.GetAccessId(path, ref result);
			if (accessId == 0)
			{
				result = Result.Success;
				IAccessGroup group = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup");
				group.AccessGroupParent.AccessGroupKey = CurrentUser.GetGroupId(AccessGroupPath, ref result);
				group.AccessGroupName = name;
				group.SourceGroupKey = SourceAccessGroupKey;
				group.Display = true;
				int groupKey = 0, rows = 0;
				if (result.IsSuccess)
					result += group.addAccessGrp(ref groupKey);
				if (result.IsSuccess)
					result += ((IAccessGroupCollection)NewComponent("Welririx.Core.AccessControl.AccessGroupCollection")).CopyGroups(SourceAccessGroupKey, groupKey, ref rows);
				if (result.IsSuccess)
					accessId = CurrentUser.GetAccessId(path, ref result);
			}
			if (result.IsSuccess)
				Hold(item, accessId);
			return result;
		}
	}
}
