/*
 * Code-behind for the page that BldgApplicationDetailsPopupApplet opens. It declares the
 * DetailTypeGrid grid and its columns, a navigation bar and three buttons, and has no logic of its
 * own. The applet fills the grid, reads its GridState by the "DetailTypeGrid" ID and toggles the
 * navigation bar's Select button.
 */
using System;
using System.ComponentModel;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.User.Management;
using Welririx.Utility;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Util;
using Welririx.UI.Web.State;
using Welririx.UI.Web.Exceptions;


namespace Welririx.CDR.Building
{
    public class BldgApplicationDetailsPopup : Welririx.UI.Web.Controls.Page
    {
        protected Welririx.UI.Web.Controls.GridColumn intName;
        protected Welririx.UI.Web.Controls.NavigationBar PageNavBar;
        protected Welririx.UI.Web.Controls.Button button1;
        protected Welririx.UI.Web.Controls.Button button2;
        protected Welririx.UI.Web.Controls.Button button3;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn1;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn2;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn3;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn4;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn5;
        /// <summary>
        /// The field name matches the applet's DetailTypeGridID constant, which is used both to add
        /// query data and to read the selected row.
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid DetailTypeGrid;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn6;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Same wiring as the editor page: Page_Load is attached to Load before base.OnInit runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

    }
}
