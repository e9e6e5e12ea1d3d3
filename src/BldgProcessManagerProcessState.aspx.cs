/*
 * Code-behind for the process state edit page. It declares the controls the markup binds: process
 * state and application status boxes, next-state formula fields, effective and expire dates, a
 * status-date drop-down, initial and completed flags, display order and comments. OnInit wires an
 * empty Load handler, and no control values are read or written here.
 */
namespace Welririx.CDR.Building 
{
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web;

	public class BldgProcessManagerProcessState : Welririx.UI.Web.Controls.Page 
	{
        protected Welririx.UI.Web.Controls.NavigationBar nbBldgProcessManagerProcessState;
        protected Welririx.UI.Web.Controls.EditBox ebProcessState;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        protected Welririx.UI.Web.Controls.EditBox ebNextStateFormula;
        protected Welririx.UI.Web.Controls.EditBox ebDefaultNextState;
        protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
        /// <summary>
        /// A hidden companion field to ebNextStateFormula; nothing in this class links the two.
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebNextStateFormulaHidden;
        protected Welririx.UI.Web.Controls.DropDownBox ddbApplicationStatusDate;
        protected Welririx.UI.Web.Controls.CheckBox cbSetStatusDate;
        protected Welririx.UI.Web.Controls.HTMLComments hcComments;
        protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
        protected Welririx.UI.Web.Controls.CheckBox cbCalcExpireDate;
        protected Welririx.UI.Web.Controls.GroupBox Groupbox3;
        protected Welririx.UI.Web.Controls.CheckBox CheckBox1;
        protected Welririx.UI.Web.Controls.CheckBox cbInitialProcessState;
        protected Welririx.UI.Web.Controls.CheckBox cbCompletedProcessState;
        protected Welririx.UI.Web.Controls.EditBox ebDisplayOrder;
        protected Welririx.UI.Web.Controls.EditBox ebApplicationStatus;
        protected Welririx.UI.Web.Controls.EditBox ebExpireDate;

		private void Page_Load(object sender, System.EventArgs e) 
		{
		}
		
		override protected void OnInit(System.EventArgs e) 
		{			
			// The Load subscription is made before base.OnInit runs, so it is in place when the
			// Load event later fires.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
