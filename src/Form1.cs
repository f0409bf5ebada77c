/*
 * A test-mode window that, on construction, starts the same listeners and timers the service
 * starts.
 */
using System.Timers;
using System.Windows.Forms;
using BLL;
using BLL.Pensees;
using DBUtility;
using Model;
using Model.AccessLog;



namespace WSFaceAPI
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            StartService.OnStart();
        }
    }
}
