/*
 * Manages the milestones (process states) of a building application type and their status checks
 * from the process manager tree and its popups. The milestone being added or edited and the status
 * check being edited are kept as cached components in CompList under m_BldgProcessState and
 * m_BldgProcessStateStatusCheck, and every handler reads or writes those two objects.
 * OnCreateProcessState or OnEditProcessState prepares the cached milestone, records CurrentPage
 * and CurrentMode, and opens the milestone popup; OnProcessStateSave validates the form and closes
 * the popup with the name of AddProcessState or UpdateProcessState, the two methods that write to
 * the database inside a transaction and repopulate the tree. Status checks follow the same
 * pattern, with CurrentStatusCheckMode choosing between Add and Update. The formula popups store
 * the calling control's ID in the session, so that NextStateFormulaPopupClosed knows which formula
 * and which control to fill.
 */
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.AccessControl;

namespace Welririx.CDR.Building
{
	public partial class BldgProcessManagerApplet : CDRCommonApplet.CDRProcessManagerAppletBase
	{
		public Result OnCreateProcessState()
		{
			Result result = Result.Success;

			// With no tree selection the handler does nothing and still reports success.
			TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

			if (treeState == null) return result;
			string nodeKey = treeState.ActionNodeId;

			try
			{	
				// The cached milestone is reused after Clear, so the popup always starts from an
				// empty record; it is created and cached only on first use.
				IApplicationProcessState processState = 
					(IApplicationProcessState) base.CompList.GetByID(m_BldgProcessState);

				if (processState != null)
				{
					processState.Clear();
				}
				else
				{
					processState = (IApplicationProcessState) ServerApplication.NewComponent(ProcessStateMoniker, null, this.CurrentUser);
					base.CompList.Add(processState, m_BldgProcessState);
				}

				// The node key holds the application type key between a four-character prefix and
				// the '@', the form UpdateProcessState builds: for "IPS_12@PS", IndexOf("@") is 6
				// and Substring(4, 2) gives 12. A key without '@' makes the length negative, and
				// the exception goes to the error box.
				processState.ApplicationType.ApplicationTypeKey = int.Parse(
					nodeKey.Substring(
					4,
					(nodeKey.IndexOf("@") - 4)
					));

				//save the current page to state and mode so we can come back for clicking 'save' in the popup
				SaveStateValue("CurrentPage", "BldgProcessManagerProcessState.aspx");
				// CurrentMode tells OnProcessStateSave whether closing the popup should add or
				// update.
				SaveStateValue("CurrentMode", "Add");

				result = OpenModalWindow(PagePath + "/BldgProcessManagerProcessState.aspx", 800, 616, "Milestone"); 
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
			
		}

		public Result OnEditProcessState()
		{
			Result result = Result.Success;
			try
			{
				TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

				if (treeState == null) return result;
				string nodeKey = treeState.ActionNodeId;

				IApplicationProcessState processState = 
					(IApplicationProcessState) base.CompList.GetByID(m_BldgProcessState);
				if (processState != null)
				{
					// The text after the first '@' must be the milestone key, so a key such as
					// x@57 loads milestone 57; a key with no '@' throws and is shown in the error
					// box.
					string[] nodeValues = nodeKey.Split('@');//we will use the processStateKey

					// Clearing first means no field from the previous milestone survives into the
					// loaded one.
					processState.Clear();
					processState.ProcessStateKey = int.Parse(nodeValues[1]);

					result = processState.LoadByKey(); 
					// Both a failed load and NoDataFound end in the message box and leave the
					// popup closed; the returned result is the load result.
					if (result.IsSuccess && result != Result.NoDataFound)
					{
						if (result.IsSuccess)
						{
							//save the current page to state and mode so we can come back for clicking 'save' in the popup
							SaveStateValue("CurrentPage", "BldgProcessManagerProcessState.aspx");
							SaveStateValue("CurrentMode", "Update");

							result = OpenModalWindow(PagePath + "/BldgProcessManagerProcessState.aspx", 800, 616, "Milestone"); 
						}
					}
					else
					{
						OpenMessageBox("Failed to load the selected process state");
					}
				}
				
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}

		public Result OnDeleteProcessState()
		{
			Result result = Result.Success;
			// Declared outside the try so the catch can roll back a transaction that Delete left
			// open.
			IApplicationProcessState processState = null;
			try
			{
				TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

				if (treeState == null) return result;
				string nodeKey = treeState.ActionNodeId;

				// A fresh component is used instead of the cached one, so deleting never disturbs
				// a milestone that is open in the popup.
				processState = (IApplicationProcessState) ServerApplication.NewComponent(ProcessStateMoniker, null, this.CurrentUser);
				if (processState != null)
				{
					string[] nodeValues = nodeKey.Split('@');//we will use the processStateKey

					processState.ProcessStateKey = int.Parse(nodeValues[1]);

					result = processState.LoadByKey(); 
					if (result.IsSuccess && result != Result.NoDataFound)
					{
						processState.BeginTransaction();

						result = processState.Delete();
						if (result.IsSuccess)
						{
							processState.CommitTransaction();
							// The tree node is removed only after the commit succeeds, so the tree
							// never loses a milestone that is still stored.
							Page.AddCommand(new CmdTreeDeleteNode(m_PROCESSMANAGER_TREE_ID, nodeKey));
						}
						else
						{
							processState.RollBackTransaction();
							// Result code 6012 gets its own message and is then turned into
							// success, so the caller does not treat it as an error.
							if (result.Code == 6012)
							{
								OpenMessageBox("Milestone is being used as a default milestone.");
								result = Result.Success;
							}
							else
							{
								OpenMessageBox("Failed to delete the selected milestone.");
							}
						}
					}
					else
					{
						OpenMessageBox("Milestone not found.");
					}
				}
				
			}
			catch (Exception ex)
			{
				// A delete that throws leaves its transaction open: it is rolled back.
				if (processState != null)
					processState.RollBackTransaction();
				// Only a ResultException with code 6007 whose message carries the SQL foreign-key
				// conflict text gets the "in use" message; every other exception goes to the error
				// box.
				if(ex is ResultException)
				{
					ResultException ex2 = (ResultException)ex;
					//check for delete conflict with foreign key constraint
					if(ex2.Result.Code == 6007 && ex2.Message.IndexOf("DELETE statement conflicted with COLUMN REFERENCE constraint") != -1)
					{
						OpenMessageBox("Unable to delete the milestone becuase the process state is in use by other records.");
					}
					else
					{
						OpenErrorBox(ex);
					}
				}
				else
				{
					OpenErrorBox(ex);
				}
			}

			return result;
		}

		/// <summary>
		/// Drops the milestone's unsaved edits and closes the milestone window. The other cached
		/// components stay: the tree's lists are bound to them.
		/// </summary>
		public Result OnProcessStateCancel()
		{
			//drop the edits of the milestone
			this.CompList.GetByID(m_BldgProcessState)?.Clear();
			return CloseView();
		}

		/// <summary>
		/// Returns false, after showing a message, when the Initial or Completed box is checked and
		/// another milestone of the same application type already holds that flag. It returns true
		/// when no milestone is cached or the type cannot be created or found.
		/// </summary>
		private bool CheckProcessStateFlags()
		{
			bool rc = true;

			//get the current process state we are editing
			IApplicationProcessState processState = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
			if(processState != null)
			{
				//get the state of the two flags to compare to other existing ones in database
				bool init = (bool)GetControlValue("cbInitialProcessState");
				bool complete = (bool)GetControlValue("cbCompletedProcessState");

				int selectedAppTypeKey = processState.ApplicationType.ApplicationTypeKey;

				//need to load the application type so we can check for a completed milestone
				IApplicationType appType = (ServerApplication.NewComponent(ApplicationTypeMoniker, null, this.CurrentUser) as IApplicationType);
				if(appType != null)
				{
					Result aptResult = Result.Success;
					appType.ApplicationTypeKey = selectedAppTypeKey;
					appType.ProcessCollectionsRecursively = true;
					aptResult = appType.LoadByKey();
					if(!aptResult.IsNoDataFound)
					{
						foreach(IApplicationProcessState tmpState in appType.ApplicationProcessStates)
						{
							if(tmpState.IsCompletedProcessState)
							{
								// Comparing keys keeps the milestone being edited from conflicting
								// with itself. The first conflict found ends the loop, so the user
								// sees only one message.
								if(complete && tmpState.ProcessStateKey != processState.ProcessStateKey)
								{
									OpenMessageBox("Application Type already has a Completed Milestone");
									rc = false;
									break;
								}
							}
							if(tmpState.IsInitialProcessState)
							{
								if(init && tmpState.ProcessStateKey != processState.ProcessStateKey)
								{
									OpenMessageBox("Application Type already has an Initial Milestone");
									rc = false;
									break;
								}
							}
						}
					}
				}
			}

			return rc;
		}

		/// <summary>
		/// Runs when the milestone popup is saved. It validates the form, the status code and the
		/// Initial/Completed flags, resets empty formulas, and then closes the popup by naming
		/// AddProcessState or UpdateProcessState. In Add mode it first rejects a code that already
		/// exists for the application type.
		/// </summary>
		public Result OnProcessStateSave()
		{
			Result result = Result.Success;
			Result vResult = Result.Success;

			try
			{
				IApplicationProcessState tmpState = (IApplicationProcessState)CompList.GetByID( m_BldgProcessState );
				if (tmpState != null)
				{
					//must set the application type before loading so the load has the key
					tmpState.DefaultNextState.ApplicationType = tmpState.ApplicationType;

					tmpState.DefaultNextState.LoadByID();
				}

				// When validation fails, the method returns success and the popup stays open with
				// its validation messages.
				if (ValidatePageControls())
				{
					//we need to load the application status object into our process state component to be able to validate
					//the status code
					tmpState.BuildingApplicationStatus.Code = GetControlValue("ebApplicationStatus").ToString();
					if(!tmpState.BuildingApplicationStatus.IsLoaded) tmpState.BuildingApplicationStatus.Load();

					if(tmpState.BuildingApplicationStatus.Code.Length > 0)
					{
						vResult = tmpState.ApplicationType.ValidateStatusCode(tmpState.BuildingApplicationStatus);
					}

					if(!vResult.IsSuccess)
					{
						SetValidationMessage("ebApplicationStatus", vResult.Description);
					}
					else
					{
						if(CheckProcessStateFlags())
						{
							if(tmpState != null)
							{
								string strformula = GetFormulaString("ebNextStateFormula");
								// An empty formula box resets the formula to handler key 1.
								// Throughout this file, keys of 1 or less are treated as "none".
								if (strformula == "")
								{
									// clear Formula
									tmpState.NextStateFormula.Clear ();
									tmpState.NextStateFormula.HandlerKey = 1;
								}

								strformula = (string)GetControlValue("ebDefaultNextState");
								if (strformula == "")
								{
									// clear Formula
									tmpState.DefaultNextState.Clear ();
									// Likewise, an empty default-next-state box resets it to
									// process state key 1.
									tmpState.DefaultNextState.ProcessStateKey = 1;
								}
							}

							string mode = (string)GetStateValue("CurrentMode");

							if (mode == "Update")
							{
								// The string passed to CloseModalView is the name of
								// UpdateProcessState in this class; AddProcessState is named the
								// same way further down.
								return CloseModalView("UpdateProcessState");
							}
							// The code is trimmed so that "A1 " and "A1" count as the same
							// milestone in the duplicate check.
							string code = (string) GetControlValue("ebProcessState");
							code = code.Trim();
							IApplicationProcessState dbState = (IApplicationProcessState)ServerApplication.NewComponent(ProcessStateMoniker, null, CurrentUser);
							if(dbState != null)
							{
								dbState.Code = code;
								dbState.ApplicationType = tmpState.ApplicationType;
								result = dbState.LoadByID();
								// A milestone with the same code under the same application type
								// means a duplicate. Returning here skips CloseModalView, so the
								// popup stays open.
								if(result.IsSuccess && result != Result.NoDataFound)
								{
									OpenMessageBox("Milestone " + code + " already exists.");

									return result;
								}
							}

							result = CloseModalView("AddProcessState");
						}
					}
				}

				
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}

		public Result OnBldgProcessStateRefreshGrid()
		{
			Result result = Result.Success;

			IApplicationProcessState processState = 
				(IApplicationProcessState) base.CompList.GetByID(m_BldgProcessState);
			
			// A code that is empty or a single space means no milestone is loaded, so there is
			// nothing to refresh.
			if (processState != null && processState.Code.Length > 0 && processState.Code.CompareTo(" ") != 0)
			{
				string gridName = GetGridName("gBldgStatusChecks");
				
				if (gridName != null && gridName.Length > 0)
				{
					// The milestone and its status checks are reloaded before the grid refresh, so
					// the grid shows what is stored.
					result = processState.LoadByKey();
					
					if (result.IsSuccess)
					{
						result = processState.ProcessStateStatusChecks.Load();
					}

					GridState gridState = (GridState) GetControlValueContaining(gridName);
					
					if(gridState != null)
					{
						gridState.Refresh(true);
					}		
				}
			}

			return result;
		}

		/// <summary>
		/// Writes a new milestone once the popup has closed. It uses the same tree-key parsing as
		/// OnCreateProcessState, and a failed step rolls back the transaction.
		/// </summary>
		public Result AddProcessState()
		{
			Result result = Result.Success;
			
			try
			{
				TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
				if (treeState == null) return result;

				IApplicationProcessState processState = 
					(IApplicationProcessState) base.CompList.GetByID(m_BldgProcessState);

				if (processState != null)
				{
					//set the application type key so we know where to put the process state
					processState.ApplicationType.ApplicationTypeKey = int.Parse(
						treeState.ActionNodeId.Substring(
						4,
						(treeState.ActionNodeId.IndexOf("@") - 4)));

					// AddedBy and AddedDateTime are set inside the transaction, before the
					// constraints check and the insert.
					processState.BeginTransaction();
					processState.AddedBy = CurrentUser.UserName;
					processState.AddedDateTime = ServerApplication.GetDateNow();

					try
					{
						//load the child collections in case they are needed by add constraints later
						processState.ProcessCollectionsRecursively = true;

						// AddConstraints and Add run in order, each only if the step before it
						// succeeded, so one commit or rollback covers both.
						if(result.IsSuccess)
						{
							result = processState.AddConstraints();
						}
				
						if (result.IsSuccess)
						{
							result = processState.Add();
						}
				
						if (result.IsSuccess)
						{
							processState.CommitTransaction();
							// The children of the selected node are repopulated only after the
							// commit, and IsClean marks the applet as having nothing unsaved.
							result = PopulateChildNodes(treeState.ActionNodeId);
							IsClean = true;
						}
						else
						{
							processState.RollBackTransaction();
						}
					}
					catch (Exception e)
					{
						processState.RollBackTransaction();
						OpenErrorBox(e);
					}
				}
				
				// CurrentPage is set back to the tree page whether the add succeeded or not.
				SaveStateValue("CurrentPage", "BldgProcessManagerTree.aspx");
				
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}

		public Result UpdateProcessState()
		{
			Result result = Result.Success;

			try
			{
				TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

				if (treeState == null) return result;

				string selectedNodeKey = treeState.ActionNodeId;

				IApplicationProcessState processState = 
					(IApplicationProcessState) base.CompList.GetByID(m_BldgProcessState);

				if (processState != null)
				{
					processState.BeginTransaction();

					try
					{
						result = processState.Update();

						if (result.IsSuccess)
						{
							processState.CommitTransaction();
							// The refresh targets the application type's milestone node and not
							// the selected node. For type key 12 the key is "IPS_12@PS", the form
							// OnCreateProcessState parses.
							selectedNodeKey = "IPS_" + processState.ApplicationType.ApplicationTypeKey.ToString() + "@PS";
							
							result = PopulateChildNodes(selectedNodeKey);
						}
						else
						{
							processState.RollBackTransaction();
						}
					}
					catch (Exception e)
					{
						processState.RollBackTransaction();
						OpenErrorBox(e);
					}
				}
				
				SaveStateValue("CurrentPage", "BldgProcessManagerTree.aspx");
				
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}

		public Result OnBldgStatusCheckAdd()
		{
			Result result = Result.Success;

			TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

			if (treeState == null) return result;
			string  nodeKey ;
			// The last selected node is used; with no selected node, nodeCount - 1 is -1 and the
			// indexer fails outside any try.
			int nodeCount = treeState.SelectedNodeIds.Count;

			nodeKey = treeState.SelectedNodeIds[nodeCount-1];

			IApplicationProcessState dbState = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);			
			// The characters after the first nine are the milestone key; for example, a
			// nine-character prefix followed by 57 gives 57.
			int state = int.Parse(nodeKey.Substring(9, nodeKey.Length - 9));
			
			// Only a real milestone key, greater than 1, opens the status check popup; otherwise
			// nothing happens and success is returned.
			if(state > 1)
			{				
				IProcessStateStatusCheck tmpCheck  = (IProcessStateStatusCheck)CompList.GetByID(m_BldgProcessStateStatusCheck);
				if (tmpCheck != null)
				{
					tmpCheck.Clear();
					// The cleared check is tied to the selected milestone, so the popup adds a
					// check to it.
					tmpCheck.ProcessState.ProcessStateKey = state;

					SaveStateValue("CurrentStatusCheckMode","Add");
					SaveStateValue("CurrentPage", "BldgProcessManagerStatusCheck.aspx");

					result = OpenModalWindow(PagePath+"/BldgProcessManagerStatusCheck.aspx",600,836,"Status Check"); 
				}
			}

			return result;
		}

		public Result OnStatusCheckClose()
		{			
			Result result = Result.Success;

			// The result of CloseModalView is discarded, so this handler always reports success.
			CloseModalView("OnBldgProcessStateRefreshGrid");		

			return result;
		}

		public Result OnBldgStatusCheckChange(Object key)
		{
			Result result = Result.Success;
			IProcessStateStatusCheck dbCheck  = (IProcessStateStatusCheck)CompList.GetByID(m_BldgProcessStateStatusCheck);
			if (dbCheck != null)
			{
				// The grid key is cast straight to int, and only keys greater than 1 load a check
				// and open the popup.
				if ((int)key > 1)
				{
					dbCheck.ProcessStateStatusCheckKey = (int)key;					
					result = dbCheck.LoadByKey(); 
					if (result.IsSuccess && result != Result.NoDataFound)
					{
						SaveStateValue("CurrentStatusCheckMode","Update");
						SaveStateValue("CurrentPage", "BldgProcessManagerStatusCheck.aspx");

						result = OpenModalWindow(PagePath+"/BldgProcessManagerStatusCheck.aspx",600,836,"Status Check"); 
					}
				}
			}			
			return result;
		}

		/// <summary>
		/// Deletes the status check removed in the grid. Only the first deleted key is used, and
		/// error code 100 is returned when the grid or its deleted keys cannot be found.
		/// </summary>
		public Result OnBldgStatusCheckDelete()
		{
			Result result = Result.Success;

			try
			{
				GridState gridState = (GridState)GetControlValueContaining("gBldgStatusChecks");

				if (gridState == null || gridState.DeletedKeys.Count == 0)
				{
					return new Result(100, ResultSeverity.Error, "Could not find grid deleted keys in control list");
				}

				int key = (int)gridState.DeletedKeys[0];

				IProcessStateStatusCheck comp = (IProcessStateStatusCheck)ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateStatusCheck", 
																								          null, 
																					        CurrentUser);

				if (comp != null)
				{
					comp.ProcessStateStatusCheckKey = key;

					result = comp.LoadByKey();

					if (result.IsSuccess && result != Result.NoDataFound)
					{
						result = comp.BeginTransaction();

						if (result.IsSuccess)
						{
							try
							{
								result = comp.Delete();
								if (result.IsSuccess)
								{
									result = comp.CommitTransaction();

									IApplicationProcessState temp = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
									if (temp != null && result.IsSuccess)
									{
										// Removing the key from the cached milestone's collection
										// keeps it matching the database without a reload; this
										// happens only when the commit succeeded.
										temp.ProcessStateStatusChecks.RemoveByKey(key);
									}
								}
								else
								{
									comp.RollBackTransaction();
								}
							}
							catch (Exception ee)
							{
								comp.RollBackTransaction();

								// Open Error Box
								OpenErrorBox(ee);
							}
						}
					}
					else
					{
						OpenMessageBox("Couldn't find the selected status check in the system.");
					}
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return result;
		}

		public Result OnProcessStateStatusCheckSave()
		{
			Result result = Result.Success;
			IProcessStateStatusCheck tmpCheck = null;

			try
			{
				if (ValidatePageControls())
				{
					string mode = (string)GetStateValue("CurrentStatusCheckMode");

					tmpCheck = (IProcessStateStatusCheck) CompList.GetByID(m_BldgProcessStateStatusCheck);
					
					if (tmpCheck != null)
					{
						// An empty formula clears the check formula, while a chosen handler key
						// above 1 makes the check a formula check. Otherwise the check type is
						// left as it is.
						string frm = GetFormulaString("ebBldgCheckFormula");
						if (frm == "")
						{
							// clear Formula
							tmpCheck.CheckFormula.Clear ();
						}
						else if(tmpCheck.CheckFormula.HandlerKey > 1) 
						{
							tmpCheck.CheckType = BuildingProcessStateCheckType.ProcessFormula;
						}

					
						result = tmpCheck.BeginTransaction();


						if (result.IsSuccess)
						{
							// Any mode other than "Update" is treated as an add and is stamped
							// with AddedBy and AddedDateTime.
							if (mode.CompareTo("Update") == 0)
							{
								result = tmpCheck.Update();
							}
							else
							{
								tmpCheck.AddedBy = CurrentUser.UserName;
								tmpCheck.AddedDateTime = ServerApplication.GetDateNow();
								result = tmpCheck.Add();
							}

							if (result.IsSuccess)
							{
								result = tmpCheck.CommitTransaction();
								if (result.IsSuccess)
								{
									// The popup closes only after a successful commit, naming
									// OnBldgProcessStateRefreshGrid so the grid can be refreshed.
									result = CloseModalView("OnBldgProcessStateRefreshGrid");
								}
							}
							else		// result ! success
							{
								tmpCheck.RollBackTransaction();
								// Throwing sends the failure description to the error box in the
								// catch below.
								throw(new Exception(result.Description));
							}
						}
					}
				}				
			}
			catch (Exception ex)
			{
				// An Update or Add that throws leaves its transaction open: it is rolled back. A
				// failed result was rolled back before it was thrown.
				if (tmpCheck != null && result.IsSuccess)
					tmpCheck.RollBackTransaction();
				OpenErrorBox(ex);
			}

			return result;
		}


		public Result OnNextStateFormulaPopup()
		{
			Result result = Result.Success ;
			string checkfrml = "NextStateFormula";
			int sCompListItemToBeReloaded = 1907;
			int sCompListTypeComboBoxItemToBeReloaded = 1910;
			int sCompListDisplayItemToBeReloaded = 1911;

			// The calling control's ID is kept in the session so that NextStateFormulaPopupClosed
			// knows which formula and control to fill.
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			// A source ID ending in "CheckFormula" switches the popup to the status check formula
			// event and its own set of numbers; any other source uses the next-state formula.
			if (VContext.SourceID.EndsWith("CheckFormula"))
			{
				checkfrml = "CheckFormula";
				sCompListItemToBeReloaded = 1899;
				sCompListTypeComboBoxItemToBeReloaded = 1900;
				sCompListDisplayItemToBeReloaded = 1901;
			}


			result = CallChildApplet( "Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
				new EventDelegate( NextStateFormulaPopupClosed ),
				"Welririx.CDR.Building.BuildingApplication" , 
				checkfrml, 
				"Formula Popup", 
				sCompListItemToBeReloaded,
				sCompListTypeComboBoxItemToBeReloaded, 
				sCompListDisplayItemToBeReloaded);

			return result;
             
		} 

		public Result OnFormulaTextChange()
		{			
			string newval = "";
			Result result = Result.Success;
			int handlerKey = 0;
			string appletName = "Welririx.CDR.Building.BuildingApplication";
			string eventName = "CheckFormula";

			// The typed text is matched against the display names of the CheckFormula event
			// handlers of the building application, ignoring case, and the first match wins.
			if (!String.IsNullOrEmpty(GetControlValue(GetDecoratedName("ebBldgCheckFormula")).ToString().Trim()))
			{
				// get the calc ID description
				newval = GetControlValue(GetDecoratedName("ebBldgCheckFormula")).ToString().Trim();

				// get the handler key  where the in-put text matches the DisplayName
				IWelririxEvent he = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, CurrentUser);
 
				he.ProductFamilyName = Moniker.GetFamilyName(appletName);
				he.BusinessObjectName = Moniker.GetCompName(appletName);
				he.Name = eventName;
				result = he.Load();

				if (result.IsSuccess)
				{
					// find the handler key matching the text
					he.AssociatedEvents.Load();
					IEventHandlerCollection col = he.AssociatedEvents;
				
					foreach(IEventHandler hdl in col)
					{
						if (hdl.HandlerDisplayName.Equals(newval, StringComparison.InvariantCultureIgnoreCase))
						{
							handlerKey = hdl.HandlerKey;
							break;
						}
					}

					// Text that matches no handler leaves handlerKey at 0, so the check's current
					// formula key is kept.
					if (handlerKey > 1)
					{
						IProcessStateStatusCheck tmpCheck = (IProcessStateStatusCheck)CompList.GetByID(m_BldgProcessStateStatusCheck);
						if (tmpCheck != null)
						{
							tmpCheck.CheckFormula.HandlerKey = handlerKey;
						}
					}
				}
			}
			return result;
		}
		
		public Result NextStateFormulaPopupClosed( params Object[] val )
		{
			string resolvedSource = "";
			IApplicationProcessState tmpState = (IApplicationProcessState) CompList.GetByID (m_BldgProcessState);

			// The stored source is removed once it is read, so a later popup cannot reuse it.
			if (VContext.Session[ SessionPopupSource ] != null)
			{
				resolvedSource = (string)VContext.Session[ SessionPopupSource ];
				VContext.Session.Remove( SessionPopupSource );
			}
			// need to put desc in control rather than the key
			if( val != null && val.Length > 0  && val[0] is Welririx.UI.Web.Controls.GridState )
			{
                           
				// the val had the selection from the gridpopup. Val should only have one value
				Welririx.UI.Web.Controls.GridState iTmpGridState = val[0] as Welririx.UI.Web.Controls.GridState;

				if( iTmpGridState != null && iTmpGridState.SelectedKey != null) 
				{
					// get the selected event handler key
					int handlerKey = int.Parse(iTmpGridState.SelectedKey.ToString());

					if (handlerKey > 1)
					{
						// A source ending in "CheckFormula" routes the key to the status check.
						// Any other source, including the empty one left when no source was
						// stored, routes it to the milestone's next-state formula.
						if (resolvedSource.EndsWith("CheckFormula"))
						{
							IProcessStateStatusCheck tmpCheck = (IProcessStateStatusCheck)CompList.GetByID(m_BldgProcessStateStatusCheck);

							if (tmpCheck != null)
							{
								tmpCheck.CheckFormula.HandlerKey = handlerKey;
							}
						}
						else
						{
							if (tmpState != null)
							{
								tmpState.NextStateFormula.HandlerKey = handlerKey;
							}
						}
					}

					if (resolvedSource != null)
					{
						// The control shows the handler's display name from the selected row's
						// "dispName" cell, not its key.
						return  SetControlValue(resolvedSource, iTmpGridState.SelectedRows[0].Cells["dispName"].Value.ToString());					
					}
				}
			}
			return Result.Success;
		}

		/// <summary>
		/// Control names carry prefixes, so the value of the first control whose name ends with sID
		/// is returned. If none matches, the result is "".
		/// </summary>
		private string GetFormulaString(string sID)
		{
			string val = "";
			string name = null;
			string key = null;

			System.Collections.IDictionaryEnumerator keys  = VContext.ControlValues.GetEnumerator();
			if(keys != null) 
			{
				while(keys.MoveNext()) 
				{
					name = keys.Key.ToString();
					if (name.EndsWith(sID))
					{
						key  = keys.Value.ToString();
						val = key;
						break;
					}
				}
			}

			return val;
		}


		#region Popups
		public Result OnBuildingProcessStateCheckTypesPopup()
		{
			Result result = Result.Success;
			// The popups receive true and the cached milestone's application type key; with no
			// cached milestone, the second parameter stays null.
			object[] _params = new object[2];

			_params[0] = true;	
			IApplicationProcessState tmpState = (IApplicationProcessState) CompList.GetByID (m_BldgProcessState);
			if ( tmpState != null )
				_params[1] = tmpState.ApplicationType.ApplicationTypeKey;

			VContext.Session[SessionPopupSource] = VContext.SourceID;
			IProcessStateStatusCheck tmpCheck = (IProcessStateStatusCheck)CompList.GetByID(m_BldgProcessStateStatusCheck);
			if (tmpCheck != null)
			{
				// Conditions and CheckCondition share the condition popup. Any other check type
				// opens nothing and returns success.
				if (tmpCheck.CheckType == BuildingProcessStateCheckType.Conditions || tmpCheck.CheckType == BuildingProcessStateCheckType.CheckCondition)
				{
					result = CallChildApplet( "Welririx.CDR.Building.BldgConditionTypePopupApplet",
						new EventDelegate( AllCheckTypePopupClosed ), _params );
				}
				else if (tmpCheck.CheckType == BuildingProcessStateCheckType.Inspections)
				{
					result = CallChildApplet( "Welririx.CDR.Building.BldgInspectionTypePopupApplet",
						new EventDelegate( AllCheckTypePopupClosed ), _params );
				}
				else if (tmpCheck.CheckType == BuildingProcessStateCheckType.Reviews)
				{
					result = CallChildApplet( "Welririx.CDR.Building.BldgReviewTypePopupApplet",
						new EventDelegate( AllCheckTypePopupClosed ), _params );
				}
			}

			return result;

		}
		#endregion Popups
	}
}
