/*
 * Drives the first step of the application detail type dialog. InitView stores the chosen detail
 * type's class name, description and key in applet state and opens BldgDetail1.aspx, where a radio
 * group picks one of four actions. OnNext reads that choice and either starts a child applet to
 * create, edit or select a page, or closes the dialog at once to remove the page. The create and
 * select callbacks close the dialog with a two-element array whose second element is 1 or 3. The
 * removal path returns three elements with action code 4 or 1.
 */
using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Logging;
using Welririx.UI.Web;
using Welririx.UI.Web.AppletUtil;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.User.Management;

namespace Welririx.CDR.Building
{
	public class BldgApplicationDetailWiz : ChildVisualApplet
	{
		private const String m_CREATEPAGETITLE = "Create Application Detail Type Page";
		private const string m_EDITPAGETITLE = "Edit Application Detail Type Page";
        private const string m_DEFAULTPATH = "CDR/BuildingApplication/";

        private const string m_APPLICATIONTYPEFOUND = "Page is used by: \r\n\r\n";
        private const string m_APPLICATIONTYPE = "Application Type";
        private const string m_DETAILTYPE = "Detail Type";

		public BldgApplicationDetailWiz()
		{
		}

        /// <summary>
        /// Removes the four keys InitView saves, so the next use of the applet does not inherit the
        /// previous detail type.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue("RadioBtnSetting");
            ClearStateValue("ClassName");
            ClearStateValue("Description");
            ClearStateValue("DetailTypeKey");
        }

		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			
			// The radio group is restored from state before the base load runs.
			SetControlValue("rbaBldgDetail1", (String)GetStateValue("RadioBtnSetting"));
			
			res = base.InitialLoad();
			
			return res;
		}
		
		public Result InitView(object val)
		{
            Result res = Result.Success;

			try
			{
                // A failed cast or a null class name throws here, and the empty catch swallows it,
                // so the method returns Success without opening the window.
                IApplicationDetailType detailType = (IApplicationDetailType) val;
                String className = detailType.ClassName;
                String description = detailType.Description;
                

                // Example: class name "" keeps 1, the create case in OnNext; "Ns.Page" gives 2,
                // the edit case.
                int radioBtnVal = 1;
                if (className.Length > 0)
					radioBtnVal = 2;
				
				SaveStateValue("RadioBtnSetting", radioBtnVal.ToString());
				SaveStateValue("ClassName", className);
				SaveStateValue("Description", description );
                SaveStateValue("DetailTypeKey", detailType.ApplicationDetailTypeKey);

                res = OpenModalWindow(PagePath + "/BldgDetail1.aspx", 320, 236, "Application Details");
			}
			catch (Exception)
			{
			}
			
			return res;
		}

        [System.Obsolete("CSR #90437, This process is no longer required, it's now handled by the AgencyUtils Applet.")]
		private Result RemoveAgencyPageExtension(String PageClass)
		{
            Result res = Result.Success;
            return res;
		}

        private bool IsPageInUse(String page)
        {
            bool retVal = false;
            Result res = Result.Success;
            string strOutput = "";

            try
            {
                // Unboxes the key InitView saved, so the detail type being edited is never counted
                // as another user of its own page.
                int dtlTypeKey = (int)GetStateValue("DetailTypeKey");
                IApplicationDetailTypeCollection dtlTypeCol = (IApplicationDetailTypeCollection)NewComponent(typeof(ApplicationDetailTypeCollection).FullName);
                res = dtlTypeCol.Load();

                if (res.IsSuccess && dtlTypeCol != null)
                {
                    strOutput = m_APPLICATIONTYPEFOUND;
                    foreach (IApplicationDetailType dtlType in dtlTypeCol)
                    {
                        if (dtlType.ClassName == page && dtlType.ApplicationDetailTypeKey != dtlTypeKey)
                        {
                            strOutput += m_APPLICATIONTYPE + ":\t" + dtlType.ApplicationType.ApplicationType + "\r\n";
                            strOutput += m_DETAILTYPE + ":\t" + dtlType.Description + "\r\n";
                            retVal = true;
                        }
                    }
                }

                if (retVal)
                {
                    OpenMessageBox(strOutput);
                }
            }
            catch (Exception)
            {
            }

            // Returns false on any exception or when the collection fails to load, and true only
            // when another detail type shares the class name.
            return retVal;
        }
        

		public Result OnNext()
		{
			Result res = Result.Success;

			// int.Parse throws if the radio control holds no number, and nothing here catches it.
			int nbRadioVal = int.Parse((string)GetControlValue(GetDecoratedName("rbaBldgDetail1")));
            String className = (String)GetStateValue("ClassName");
            String description = (String)GetStateValue("Description");

            switch (nbRadioVal)
			{
                // Create: the wizard receives the page title, a namespace, the popup applet's type
                // name and the default path, and DetailCreatePageClosed receives its result.
                case 1:
                    res = CallChildApplet("Welririx.Core.AgencyUtils.CreateDetailPageWizard", new EventDelegate(DetailCreatePageClosed),
                        m_CREATEPAGETITLE, 
                        "Welririx.CDR.Building.ApplicationDetail",
                        "Welririx.CDR.Building.BldgApplicationDetailsPopupApplet",
                        m_DEFAULTPATH);
					break;
				case 2:
					// Edit runs only when a class name is stored; DetailEditPageClosed ignores
					// whatever the editor returns.
					if (className.Length > 0)
					{
						res = CallChildApplet("Welririx.Content.Editor.PageEditorApplet", new EventDelegate(DetailEditPageClosed),
							false, className, m_EDITPAGETITLE, description);
					}
					break;
				case 3:
					res = CallChildApplet("Welririx.CDR.Building.BldgApplicationDetailsPopupApplet", new EventDelegate(SelectDetailPageClosed));
					break;
                case 4:
                    //default the objToRemove to an empty String
                    if (className.Length > 0)
                    {
                        // Element 0 is the class kept, 1 the action code and 2 the class to
                        // remove. For "Ns.Page" not used elsewhere the result is {"", 4,
                        // "Ns.Page"}; if it is used elsewhere, the message box lists those users
                        // and {"Ns.Page", 1, ""} keeps the page.
                        object[] ary = new object[] { "", 1, "" };
                        if (!IsPageInUse(className))
                        {
                            ary[1] = 4;
                            ary[2] = className;
                        }
                        else
                        {
                            ary[0] = className;
                        }
                        CloseModalView(ary);
                    }
                    break;
				default:
					break;
			}
			
			return res;
		}
		
		public Result DetailEditPageClosed(params object[] val)
		{
			Result res = Result.Success;
	
			return res;
		}
		
		public Result SelectDetailPageClosed(params object[] val)
		{
			Result res = Result.Success;

            // Both parts must be non-empty or the dialog stays open. Example: {"Ns", "Page"}
            // closes it with {"Ns.Page", 3}.
            object[] ary = new object[] { "", 3 };
			if (val.Length > 1 && val[0].ToString().Length > 0 && val[1].ToString().Length > 0)
			{
				ary[0] = val[0].ToString() + "." + val[1].ToString();
                CloseModalView(ary);
			}
			return res;
		}

		public Result DetailCreatePageClosed(params object[] val)
		{
            Result res = Result.Success;

            // Joins the parts in the same way as SelectDetailPageClosed, but with action code 1.
            object[] ary = new object[] { "", 1 };
            if (val.Length > 1 && val[0].ToString().Length > 0 && val[1].ToString().Length > 0)
            {
                ary[0] = val[0].ToString() + "." + val[1].ToString();
                CloseModalView(ary);
            }
            return res;
		}
	}
}
