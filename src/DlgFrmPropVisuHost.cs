/*
 * Form holding only a designer-built label; the constructor just runs InitializeComponent.
 */
using System.Windows.Forms;
using IXRIRIO.E33_Utils;
using SL_SvgObjectLib;
using IXRIRIO.GrafPro.DataBase;




namespace ObsaNor
{
    public partial class DlgFrmPropVisuHost : Form
    {
        public DlgFrmPropVisuHost()
        {
            InitializeComponent();
        }
    }
}
