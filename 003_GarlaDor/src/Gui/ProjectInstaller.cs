/*
 * Lets installation tools register the service: the RunInstaller attribute marks the class for
 * discovery, and the constructor adds a process installer running under LocalSystem and a service
 * installer whose name matches the ServiceName set in IdnWebShieldUnix.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
namespace GarlaDor.Gui
{
    [RunInstallerAttribute(true)]
    public class ProjectInstaller : Installer
    {
        public ServiceProcessInstaller serviceProcessInstallerIdnWebShield;
        public ServiceInstaller serviceInstallerIdnWebShield;
        private System.ComponentModel.Container components = null;
        public ProjectInstaller()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing); 
        }

        private void InitializeComponent()
        {        

            serviceProcessInstallerIdnWebShield = new ServiceProcessInstaller();
            serviceInstallerIdnWebShield = new ServiceInstaller();
            // 
            // serviceProcessInstallerIdnWebShield
            // 
            this.serviceProcessInstallerIdnWebShield.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstallerIdnWebShield.Password = null;
            this.serviceProcessInstallerIdnWebShield.Username = null;
            // 
            // serviceInstallerIdnWebShield
            // 
            this.serviceInstallerIdnWebShield.ServiceName = "IdnWebShieldPro";

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {                        
                                            this.serviceProcessInstallerIdnWebShield,
                                            this.serviceInstallerIdnWebShield});

        }
             
    }
}
