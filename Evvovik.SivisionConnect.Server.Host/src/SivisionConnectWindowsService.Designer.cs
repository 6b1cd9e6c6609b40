#region Using Directives

using System;
using System.Reflection;
using System.ServiceProcess;

using Evvovik.Diagnostics;
using System.ComponentModel;

#endregion

namespace Evvovik.SivisionConnect.Server.Host
{
    partial class SivisionConnectWindowsService
    {
        // Public Methods (1) 

        public override String ToString()
        {
            return this.ServiceName;
        }

        #region Components

        private IContainer components;

        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private SivisionConnectServer server;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoLog = true;
            this.ServiceName = "SivisionConnectServer";
        }
    }
}
