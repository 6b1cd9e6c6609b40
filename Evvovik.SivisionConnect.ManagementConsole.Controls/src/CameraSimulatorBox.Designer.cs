namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    partial class CameraSimulatorBox
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox_Panel;
        private System.Windows.Forms.Button button_PanelWhiteScreen;
        private System.Windows.Forms.GroupBox groupBox_Camera;
        private System.Windows.Forms.RadioButton radioButton_CameraPutDown;
        private System.Windows.Forms.RadioButton radioButton_CameraPickedUp;
        private System.Windows.Forms.GroupBox groupBox_FootController;
        private System.Windows.Forms.Button button_StartSimulation;
        private System.Windows.Forms.Button button_StopSimulation;
        private System.Windows.Forms.PictureBox pictureBox1;
        private TransparentPanel tranparentPanel_TogglePictureSize;
        private TransparentPanel tranparentPanel_SavePicture;
        private TransparentPanel tranparentPanel_ToggleVideoStream;
        private TransparentPanel tranparentPanel_CursorDown;
        private TransparentPanel tranparentPanel_CursorUp;
        private TransparentPanel tranparentPanel_CursorRight;
        private TransparentPanel tranparentPanel_CursorLeft;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolTip toolTip1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraSimulatorBox));
            this.groupBox_Panel = new System.Windows.Forms.GroupBox();
            this.button_PanelWhiteScreen = new System.Windows.Forms.Button();
            this.groupBox_Camera = new System.Windows.Forms.GroupBox();
            this.radioButton_CameraPutDown = new System.Windows.Forms.RadioButton();
            this.radioButton_CameraPickedUp = new System.Windows.Forms.RadioButton();
            this.groupBox_FootController = new System.Windows.Forms.GroupBox();
            this.tranparentPanel_CursorDown = new TransparentPanel();
            this.tranparentPanel_CursorUp = new TransparentPanel();
            this.tranparentPanel_CursorRight = new TransparentPanel();
            this.tranparentPanel_CursorLeft = new TransparentPanel();
            this.tranparentPanel_TogglePictureSize = new TransparentPanel();
            this.tranparentPanel_SavePicture = new TransparentPanel();
            this.tranparentPanel_ToggleVideoStream = new TransparentPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.button_StartSimulation = new System.Windows.Forms.Button();
            this.button_StopSimulation = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox_Panel.SuspendLayout();
            this.groupBox_Camera.SuspendLayout();
            this.groupBox_FootController.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Panel
            // 
            resources.ApplyResources(this.groupBox_Panel, "groupBox_Panel");
            this.groupBox_Panel.Controls.Add(this.button_PanelWhiteScreen);
            this.groupBox_Panel.Name = "groupBox_Panel";
            this.groupBox_Panel.TabStop = false;
            this.toolTip1.SetToolTip(this.groupBox_Panel, resources.GetString("groupBox_Panel.ToolTip"));
            // 
            // button_PanelWhiteScreen
            // 
            resources.ApplyResources(this.button_PanelWhiteScreen, "button_PanelWhiteScreen");
            this.button_PanelWhiteScreen.Name = "button_PanelWhiteScreen";
            this.toolTip1.SetToolTip(this.button_PanelWhiteScreen, resources.GetString("button_PanelWhiteScreen.ToolTip"));
            this.button_PanelWhiteScreen.UseVisualStyleBackColor = true;
            this.button_PanelWhiteScreen.Click += new System.EventHandler(this.button_PanelWhiteScreen_Click);
            // 
            // groupBox_Camera
            // 
            resources.ApplyResources(this.groupBox_Camera, "groupBox_Camera");
            this.groupBox_Camera.Controls.Add(this.radioButton_CameraPutDown);
            this.groupBox_Camera.Controls.Add(this.radioButton_CameraPickedUp);
            this.groupBox_Camera.Name = "groupBox_Camera";
            this.groupBox_Camera.TabStop = false;
            this.toolTip1.SetToolTip(this.groupBox_Camera, resources.GetString("groupBox_Camera.ToolTip"));
            // 
            // radioButton_CameraPutDown
            // 
            resources.ApplyResources(this.radioButton_CameraPutDown, "radioButton_CameraPutDown");
            this.radioButton_CameraPutDown.Checked = true;
            this.radioButton_CameraPutDown.Name = "radioButton_CameraPutDown";
            this.radioButton_CameraPutDown.TabStop = true;
            this.toolTip1.SetToolTip(this.radioButton_CameraPutDown, resources.GetString("radioButton_CameraPutDown.ToolTip"));
            this.radioButton_CameraPutDown.UseVisualStyleBackColor = true;
            this.radioButton_CameraPutDown.Click += new System.EventHandler(this.radioButton_CameraPutDown_Click);
            // 
            // radioButton_CameraPickedUp
            // 
            resources.ApplyResources(this.radioButton_CameraPickedUp, "radioButton_CameraPickedUp");
            this.radioButton_CameraPickedUp.Name = "radioButton_CameraPickedUp";
            this.toolTip1.SetToolTip(this.radioButton_CameraPickedUp, resources.GetString("radioButton_CameraPickedUp.ToolTip"));
            this.radioButton_CameraPickedUp.UseVisualStyleBackColor = true;
            this.radioButton_CameraPickedUp.Click += new System.EventHandler(this.radioButton_CameraPickedUp_Click);
            // 
            // groupBox_FootController
            // 
            resources.ApplyResources(this.groupBox_FootController, "groupBox_FootController");
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_CursorDown);
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_CursorUp);
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_CursorRight);
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_CursorLeft);
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_TogglePictureSize);
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_SavePicture);
            this.groupBox_FootController.Controls.Add(this.tranparentPanel_ToggleVideoStream);
            this.groupBox_FootController.Controls.Add(this.pictureBox1);
            this.groupBox_FootController.Name = "groupBox_FootController";
            this.groupBox_FootController.TabStop = false;
            this.toolTip1.SetToolTip(this.groupBox_FootController, resources.GetString("groupBox_FootController.ToolTip"));
            // 
            // tranparentPanel_CursorDown
            // 
            resources.ApplyResources(this.tranparentPanel_CursorDown, "tranparentPanel_CursorDown");
            this.tranparentPanel_CursorDown.Name = "tranparentPanel_CursorDown";
            this.toolTip1.SetToolTip(this.tranparentPanel_CursorDown, resources.GetString("tranparentPanel_CursorDown.ToolTip"));
            this.tranparentPanel_CursorDown.Click += new System.EventHandler(this.tranparentPanel_CursorDown_Click);
            // 
            // tranparentPanel_CursorUp
            // 
            resources.ApplyResources(this.tranparentPanel_CursorUp, "tranparentPanel_CursorUp");
            this.tranparentPanel_CursorUp.Name = "tranparentPanel_CursorUp";
            this.toolTip1.SetToolTip(this.tranparentPanel_CursorUp, resources.GetString("tranparentPanel_CursorUp.ToolTip"));
            this.tranparentPanel_CursorUp.Click += new System.EventHandler(this.tranparentPanel_CursorUp_Click);
            // 
            // tranparentPanel_CursorRight
            // 
            resources.ApplyResources(this.tranparentPanel_CursorRight, "tranparentPanel_CursorRight");
            this.tranparentPanel_CursorRight.Name = "tranparentPanel_CursorRight";
            this.toolTip1.SetToolTip(this.tranparentPanel_CursorRight, resources.GetString("tranparentPanel_CursorRight.ToolTip"));
            this.tranparentPanel_CursorRight.Click += new System.EventHandler(this.tranparentPanel_CursorRight_Click);
            // 
            // tranparentPanel_CursorLeft
            // 
            resources.ApplyResources(this.tranparentPanel_CursorLeft, "tranparentPanel_CursorLeft");
            this.tranparentPanel_CursorLeft.Name = "tranparentPanel_CursorLeft";
            this.toolTip1.SetToolTip(this.tranparentPanel_CursorLeft, resources.GetString("tranparentPanel_CursorLeft.ToolTip"));
            this.tranparentPanel_CursorLeft.Click += new System.EventHandler(this.tranparentPanel_CursorLeft_Click);
            // 
            // tranparentPanel_TogglePictureSize
            // 
            resources.ApplyResources(this.tranparentPanel_TogglePictureSize, "tranparentPanel_TogglePictureSize");
            this.tranparentPanel_TogglePictureSize.Name = "tranparentPanel_TogglePictureSize";
            this.toolTip1.SetToolTip(this.tranparentPanel_TogglePictureSize, resources.GetString("tranparentPanel_TogglePictureSize.ToolTip"));
            this.tranparentPanel_TogglePictureSize.Click += new System.EventHandler(this.tranparentPanel_TogglePictureSize_Click);
            // 
            // tranparentPanel_SavePicture
            // 
            resources.ApplyResources(this.tranparentPanel_SavePicture, "tranparentPanel_SavePicture");
            this.tranparentPanel_SavePicture.Name = "tranparentPanel_SavePicture";
            this.toolTip1.SetToolTip(this.tranparentPanel_SavePicture, resources.GetString("tranparentPanel_SavePicture.ToolTip"));
            this.tranparentPanel_SavePicture.Click += new System.EventHandler(this.tranparentPanel_SavePicture_Click);
            // 
            // tranparentPanel_ToggleVideoStream
            // 
            resources.ApplyResources(this.tranparentPanel_ToggleVideoStream, "tranparentPanel_ToggleVideoStream");
            this.tranparentPanel_ToggleVideoStream.Name = "tranparentPanel_ToggleVideoStream";
            this.toolTip1.SetToolTip(this.tranparentPanel_ToggleVideoStream, resources.GetString("tranparentPanel_ToggleVideoStream.ToolTip"));
            this.tranparentPanel_ToggleVideoStream.Click += new System.EventHandler(this.tranparentPanel_ToggleVideoStream_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::Evvovik.SivisionConnect.ManagementConsole.Controls.Properties.Resources.CplusFS_NoColor;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            // 
            // button_StartSimulation
            // 
            resources.ApplyResources(this.button_StartSimulation, "button_StartSimulation");
            this.button_StartSimulation.Name = "button_StartSimulation";
            this.toolTip1.SetToolTip(this.button_StartSimulation, resources.GetString("button_StartSimulation.ToolTip"));
            this.button_StartSimulation.UseVisualStyleBackColor = true;
            this.button_StartSimulation.Click += new System.EventHandler(this.button_StartSimulation_Click);
            // 
            // button_StopSimulation
            // 
            resources.ApplyResources(this.button_StopSimulation, "button_StopSimulation");
            this.button_StopSimulation.Name = "button_StopSimulation";
            this.toolTip1.SetToolTip(this.button_StopSimulation, resources.GetString("button_StopSimulation.ToolTip"));
            this.button_StopSimulation.UseVisualStyleBackColor = true;
            this.button_StopSimulation.Click += new System.EventHandler(this.button_StopSimulation_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.button_StartSimulation);
            this.groupBox1.Controls.Add(this.button_StopSimulation);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.toolTip1.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // CameraSimulatorBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox_Panel);
            this.Controls.Add(this.groupBox_Camera);
            this.Controls.Add(this.groupBox_FootController);
            this.Name = "CameraSimulatorBox";
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.groupBox_Panel.ResumeLayout(false);
            this.groupBox_Camera.ResumeLayout(false);
            this.groupBox_Camera.PerformLayout();
            this.groupBox_FootController.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
