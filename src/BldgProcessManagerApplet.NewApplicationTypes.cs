using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Creating and cloning application types, and showing a stored fee type's kinds on its fee form.
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		/// <summary>
		/// Opens the application type page in Add mode for the category node the menu was used on.
		/// SaveApplicationType takes the category from that node when the page closes.
		/// </summary>
		public Result OnCreateApplicationType()
		{
			Result result = Result.Success;

			try
			{
				IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
				if (appType != null)
				{
					appType.Clear();
				}
				else
				{
					appType = (IApplicationType)ServerApplication.NewComponent(ApplicationTypeMoniker, null, CurrentUser);
					CompList.Add(appType, m_AppTypeCompId);
				}

				SaveStateValue(CurrentPageKey, ApplicationCurrentPage.ApplicationType);
				SaveStateValue("CurrentMode", ApplicationPageMode.Add);
				SaveStateValue("Action", null);
				result = OpenModalWindow(PagePath + "/BldgApplicationTypeData.aspx" + "?Mode=Add", 655, 746, "Application Type");
			}
			catch (Exception exception)
			{
				OpenErrorBox(exception);
			}

			return result;
		}

		/// <summary>
		/// Adds the clone the application type page was filled in for: "ApplType" holds the entered
		/// name and description, the category (the source's, or the one picked with the look-up) and
		/// still the source's key. The clone is added as SaveApplicationType adds a type, and gets
		/// copies of the source's status codes, its constraints and its inspection, review and
		/// condition types at application-type level, each type with its access group.
		/// </summary>
		public Result CloneApplicationType()
		{
			Result result = Result.Success;

			try
			{
				IApplicationType myApplType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
				if (myApplType == null)
				{
					OpenMessageBox("Failed to find Application Type Component in List");
					return result;
				}

				int nSourceKey = myApplType.ApplicationTypeKey;
				int nCategoryKey = myApplType.ApplicationTypeCategory.ApplicationTypeCategoryKey;
				if (myApplType.EffectiveDate == DateTime.MinValue)
				{
					myApplType.EffectiveDate = ServerApplication.GetDateToday();
				}

				// The source's parts are copied below; none is saved with (and so moved to) the clone.
				myApplType.ProcessCollectionsRecursively = false;
				myApplType.ApplicationTypeKey = 0;
				myApplType.BeginTransaction("CloneApplicationType");
				result = myApplType.Add();
				if (result.IsSuccess)
				{
					result += AddTypeAccessGroup(m_ApplTypeParentAccessGroupKey, m_ApplTypeSourceAccessGroupKey, myApplType.ApplicationType);
				}

				int nCloneKey = myApplType.ApplicationTypeKey;
				if (result.IsSuccess)
				{
					StatusCodeLinkCollection statusCodes = new StatusCodeLinkCollection { BuildingTypeKey = nSourceKey };
					statusCodes.Load();
					result += CloneParts(statusCodes, "BuildingTypeKey", nCloneKey);
				}
				if (result.IsSuccess)
				{
					IConstraintCollection constraints = NewComponent<IConstraintCollection>();
					constraints.ApplicationTypeKey = nSourceKey;
					constraints.Milestone = 1;
					constraints.Load();
					result += CloneParts(constraints, "ApplicationTypeKey", nCloneKey);
				}
				if (result.IsSuccess)
				{
					IInspectionTypeCollection inspectionTypes = NewComponent<IInspectionTypeCollection>();
					inspectionTypes.ApplicationType = nSourceKey;
					inspectionTypes.AddOnProcessState = 1;
					inspectionTypes.Load();
					result += CloneParts(inspectionTypes, "ApplicationType", nCloneKey);
				}
				if (result.IsSuccess)
				{
					IReviewTypeCollection reviewTypes = NewComponent<IReviewTypeCollection>();
					reviewTypes.ApplicationType = nSourceKey;
					reviewTypes.AddOnProcessState = 1;
					reviewTypes.Load();
					result += CloneParts(reviewTypes, "ApplicationType", nCloneKey);
				}
				if (result.IsSuccess)
				{
					IConditionTypeCollection conditionTypes = NewComponent<IConditionTypeCollection>();
					conditionTypes.ApplicationType = nSourceKey;
					conditionTypes.AddOnProcessState = 1;
					conditionTypes.Load();
					result += CloneParts(conditionTypes, "ApplicationType", nCloneKey);
				}

				if (result.IsSuccess)
				{
					myApplType.CommitTransaction("CloneApplicationType");

					// The source's category node is open and is refilled; a clone placed in another
					// category refreshes the whole branch.
					if (nCategoryKey > 1 && nCategoryKey == Converter.CastToInt(GetStateValue("CategoryKey")))
					{
						result = PopulateApplicationTypesChildNodes(nCategoryKey.ToString() + "@AT");
					}
					else
					{
						result = PopulateApplicationTypesChildNodes(m_APPLICATIONTYPES_ID);
					}
				}
				else
				{
					myApplType.RollBackTransaction("CloneApplicationType");
					OpenMessageBox("Failed to create the specified application type.");
				}

				SaveStateValue("CurrentPage", ApplicationCurrentPage.ApplicationType);
			}
			catch (Exception exception)
			{
				OpenErrorBox(exception);
			}

			return result;
		}

		/// <summary>
		/// Adds a copy of each part of the source under the clone (the part's field parentField
		/// holds the type). Inspection and review types get their access groups as when they are
		/// created in their grids.
		/// </summary>
		private Result CloneParts(IComponentCollection parts, string parentField, int nCloneKey)
		{
			Result result = Result.Success;

			foreach (IComponent part in parts)
			{
				part.PrimaryKey = 0;
				result += part.SetProperty(parentField, nCloneKey);
				if (result.IsSuccess)
				{
					result += part.Add();
				}
				if (result.IsSuccess && part is IInspectionType)
				{
					IInspectionType inspectionType = (IInspectionType)part;
					result += CreateInspectionTypeAccessGroup(ref inspectionType);
				}
				else if (result.IsSuccess && part is IReviewType)
				{
					IReviewType reviewType = (IReviewType)part;
					result += CreateReviewTypeAccessGroup(ref reviewType);
				}
				if (!result.IsSuccess)
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Whether a category holds sub-categories or application types.
		/// </summary>
		private bool CategoryHasChildNodes(int nCategoryKey)
		{
			IApplicationTypeCategoryCollection categories = NewComponent<IApplicationTypeCategoryCollection>();
			categories.ParentCategory = nCategoryKey;
			Result result = categories.Load();
			if (result.IsSuccess && result != Result.NoDataFound)
			{
				return true;
			}

			IApplicationTypeCollection types = NewComponent<IApplicationTypeCollection>();
			types.ApplicationTypeCategory = nCategoryKey;
			result = types.Load();
			return result.IsSuccess && result != Result.NoDataFound;
		}

		/// <summary>
		/// A fee form opened on a stored fee type shows in its drop-downs the kinds of quantity, value
		/// and minimum balance the fee type holds (its formula where one is set, else its value where
		/// one is set), and the form's own rules for those drop-downs swap in the kinds' panels.
		/// </summary>
		private Result ShowFeeKinds(string page)
		{
			FeeType feeType = CompList.GetByID(m_FeeType) as FeeType;
			if (feeType == null)
			{
				return Result.Success;
			}
			if (page == "BldgFeeInitialDeposit.aspx")
			{
				SetControlValue("ddMinBalance", FeeKind(feeType.MinimumBalanceFormula, feeType.MinimumBalance, "Qty"));
				OnFeeMinBalanceSelect();
				return Result.Success;
			}
			if (page != "BldgFeeStandard.aspx" && page != "BldgFeeAtCost.aspx" && page != "BldgFeeAdditionalDeposit.aspx")
			{
				return Result.Success;
			}
			SetControlValue("ddbFeeQty", FeeKind(feeType.QuantityFormula, feeType.Quantity, "Qty"));
			SetControlValue("ddbFeeValue", FeeKind(feeType.ValueFormula, feeType.Value, "Val"));
			if (page == "BldgFeeAtCost.aspx")
			{
				SetControlValue("ddbTestUsedFor", feeType.UsedFor.ToString());
				return OnAtCostFeeQtyValueSwap();
			}
			if (page == "BldgFeeAdditionalDeposit.aspx")
			{
				return OnAdditionalDepositQtyValueSwap();
			}
			OnFeeQtySelect();
			OnFeeValueSelect();
			return Result.Success;
		}

		/// <summary>The drop-down value of a kind: the formula ("...CalculationID") where one is set, else the value ("...DecimalValue") where one is set, else none.</summary>
		private static string FeeKind(IEventHandler formula, decimal value, string prefix)
		{
			if (formula.HandlerKey > 1)
			{
				return prefix + "CalculationID";
			}
			if (value != 0)
			{
				return prefix + "DecimalValue";
			}
			return "";
		}
	}
}
