#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

#endregion

namespace Evvovik.SivisionConnect.Server.Host
{
    // Designer support ...
    [RunInstaller(true)]
    public partial class SivisionConnectServerInstaller : Installer
    {
        #region Fields (3) 

        private IContainer components;

        private ServiceInstaller serviceInstaller1;

        private ServiceProcessInstaller serviceProcessInstaller1;

        #endregion Fields 

        #region Constructors (1) 

        public SivisionConnectServerInstaller()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Methods (2) 

        // Protected Methods (1) 

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Private Methods (1) 

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1 
            // 
            this.serviceInstaller1.DelayedAutoStart = true;
            this.serviceInstaller1.Description = "Provides camera controlling services for attached dental unit(s)";
            this.serviceInstaller1.DisplayName = "Evvovik SivisionConnect Server";
            this.serviceInstaller1.ServiceName = "SivisionConnectServer";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            // 
            // ServerInstaller 
            // 
            this.Installers.AddRange(new Installer[] 
				{
					this.serviceProcessInstaller1,
					this.serviceInstaller1
				});
        }

        #endregion Methods 
    }
}
