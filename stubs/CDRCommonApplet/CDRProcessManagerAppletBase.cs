// Stand-in for the Welririx CDR common applets (not the real module): the base of the process
// manager applets. Global namespace CDRCommonApplet: a Welririx.CDR.CDRCommonApplet must never exist.
using System;
using Welririx.CDR;
using Welririx.Core;
using Welririx.Core.Configuration;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace CDRCommonApplet
{
	public abstract class CDRProcessManagerAppletBase : VisualApplet
	{
		/// <summary>The state key of the page the process manager shows.</summary>
		public const string CurrentPageKey = "CurrentPage";

		/// <summary>Result codes of the process manager applets.</summary>
		public struct AppletResultCodes
		{
			public const long NULLComplist = 3541101;
			public const long NOTFOUNDTreeState = 3541102;
			public const long NULLMemoryReference = 3541103;
		}

		/// <summary>True while an application type is being cloned (the state "Action" is "Clone").</summary>
		protected bool IsCloningApplication => Converter.CastToString(GetStateValue("Action")) == "Clone";

		/// <summary>Shows the responsible-account-holder drop-down and fills it with the holders (value = name, text = display text).</summary>
		protected Result SetRespAccountHolderDropDownProperties(string dropDownId)
		{
			DropDownBox box = FindControl(dropDownId) as DropDownBox;
			if (box == null) return new Result(100, ResultSeverity.Error, "No drop-down " + dropDownId + " on the page.");
			box.Visible = true;
			if (box.Items.Count == 0)
			{
				var util = new EnumerationUtil(typeof(CDRRespAccountHolder));
				foreach (CDRRespAccountHolder holder in Enum.GetValues(typeof(CDRRespAccountHolder)))
					box.AddItem(new DropDownItem { ID = holder.ToString(), Text = util.GetDisplayText(holder), Value = holder.ToString() });
			}
			return Result.Success;
		}
	}
}
