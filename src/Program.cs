/*
 * Chooses how the process runs. With the isTest app setting true, it shows Form1, whose
 * constructor starts the listeners, as a desktop app for debugging. Otherwise it hands Service1 to
 * the service control manager. A missing key means service mode, and a value other than true or
 * false makes bool.Parse throw before either starts.
 */
using System.Configuration;
using System.ServiceProcess;
using System.Windows.Forms;

namespace WSFaceAPI
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            //WSFaceAPI.exe 连接平台调试
            bool isTest = ConfigurationManager.AppSettings["isTest"] != null ? bool.Parse(ConfigurationManager.AppSettings["isTest"]) : false;
            if (isTest)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]{
                        new Service1()
                     };
                ServiceBase.Run(ServicesToRun);

            }
        }
    }
}
