/*
 * Marked RunInstaller so install tools run its installers, registering the service with automatic
 * start under LocalSystem.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WSFaceAPI
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

    }

}
