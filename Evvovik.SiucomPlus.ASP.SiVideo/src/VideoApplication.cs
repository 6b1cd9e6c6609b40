using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Evvovik.SiucomPlus.ASP.SiVideo.Dialogs;
using System.Runtime.InteropServices;
using DirectX.Capture;
using Evvovik.SiucomPlus.ASP.SiVideo.Controls;

namespace Evvovik.SiucomPlus.ASP.SiVideo
{
	public class VideoApplication : IASPApplication
	{
		#region nested types
		// Display settings
		private enum DisplayMode : int { FULLFRAME = 0, QUADFRAME };

		// Video states
		public enum VideoState : int{ OFF = 0, LIVE, FREEZED };

		private delegate void OnErrorHandlerDelegate(string strError);
		#endregion // nested types

		#region member variables of VideoApplication
		private Guid m_myGUID = new Guid("{8CCD5B9A-C87F-4422-A91B-F0ED85F5D920}");
		private string m_strName = "SIVIDEO";
		#endregion // member variables of VideoApplication

		#region member variables of VideoApplication
		private VideoController m_Controller;
		private IASPHost m_ASPHostForm;
		private Form m_MainForm;
		private FullframeVideoControl ctrlFullframeVideo;	// Fullframe video display
		private QuadframeVideoControl ctrlQuadframeVideo;	// Quadframe video display
		private OverlayControl ctrlOverlay;					// Overlay control
		#endregion // member variables of VideoApplication

		// Dialog for error handling
		private ErrorForm m_frmError;

		// Member variables
		private Capture m_Cam = null;
		private IVideoControl ctrlSelected;					// Video or quadframe display currently selected

		// Settings
		private DisplayMode m_DisplayMode;				// Fullframe or quadframe mode
		private PluginCommand m_LastPluginCommand;
		private string m_strLastVideoDeviceGuid;			// Global defaul device guid
		private VideoState m_VideoState;				// OFF, FREEZED, LIVE

		// Device identifiers
		private string m_strCaptureDevice;

		// Properties of VideoApplication
		public string CaptureDevice
		{
			get
			{
				return m_strCaptureDevice;
			}
			set
			{
				m_strCaptureDevice = value;
			}
		}
		// Property needed for other controls
		public IASPHost ASPHostForm
		{
			get
			{
				return m_ASPHostForm;
			}
			set
			{
				m_ASPHostForm = value;
			}
		}
		public VideoState State
		{
			get
			{
				return m_VideoState;
			}
		}

		// Constructor for VideoApplication
		public VideoApplication()
		{
			// Create error dialog
			m_frmError = new ErrorForm();

			m_strCaptureDevice = "";
		}

		// error handler delegate
		public void OnErrorHandler(string strError)
		{
			m_frmError.ShowError(Resources.IDS_ERR_ERROR_CAPTION, strError);
			m_Controller.PostInputEvent(VideoController.VIDEOEVENT.ERROR);
		}

		// Unique identifier of the plugin
		public Guid PluginGUID
		{
			get
			{
				return m_myGUID;
			}
		}

		// Name of the plugin
		public string PluginName
		{
			get
			{
				return m_strName;
			}
		}

		// Init plugin
		public void Init(IASPHost host)
		{
			m_ASPHostForm = host;
			m_MainForm = (Form)m_ASPHostForm;
			m_strLastVideoDeviceGuid = "";
			// Create video controller
			m_Controller = new VideoController();
			m_Controller.Init(this);
			m_Controller.State = VideoController.VIDEOSTATE.OffSingle;

			if (m_ASPHostForm != null)
			{
				// Create new capture object
				m_Cam = new Capture();
				m_DisplayMode = DisplayMode.FULLFRAME;
				m_VideoState = VideoState.OFF;

				Size sizeVideo = m_ASPHostForm.GetPanelSize();


				// Create overlay window
				ctrlOverlay = new OverlayControl();
				// The overlay is brought to the front again once all controls are added, so it
				// stays above both views.
				ctrlOverlay.Location = new Point(200, 200);
				ctrlOverlay.BringToFront();

				// Create fullframe video
				ctrlFullframeVideo = new FullframeVideoControl(m_MainForm, m_strCaptureDevice, ctrlOverlay);
				ctrlFullframeVideo.CaptureEngine = m_Cam;
				ctrlFullframeVideo.Location = new Point(0, 0);
				ctrlFullframeVideo.Size = sizeVideo;
				ctrlFullframeVideo.Visible = true;
				ctrlFullframeVideo.OnError += new ErrorHandler(this.OnErrorHandler);
				ctrlSelected = ctrlFullframeVideo;
				ctrlFullframeVideo.PlaceOverlay();


				// Create quadframe video
				ctrlQuadframeVideo = new QuadframeVideoControl(m_MainForm, m_strCaptureDevice, ctrlOverlay);
				ctrlQuadframeVideo.CaptureEngine = m_Cam;
				ctrlQuadframeVideo.Location = new Point(0, 0);
				ctrlQuadframeVideo.Size = sizeVideo;
				ctrlQuadframeVideo.Visible = false;
				ctrlQuadframeVideo.OnError += new ErrorHandler(this.OnErrorHandler);

				// Add to container
				m_ASPHostForm.AddApplicationControl(ctrlFullframeVideo);
				m_ASPHostForm.AddApplicationControl(ctrlQuadframeVideo);
				m_ASPHostForm.AddApplicationControl(ctrlOverlay);

				ctrlOverlay.BringToFront();
			}
		}
		// Activate and deactivate are currently empty functions
		public void Activate() { }
		public void Deactivate() { }

		// Exit
		public void Exit()
		{
			// Turn off still image to prevent unhandled exception in custom renderer filter
			ctrlFullframeVideo.Exit();
			ctrlQuadframeVideo.Exit();

			if (m_Cam != null)
			{
				m_Cam.Dispose();
				m_Cam = null;
			}
		}
		// Translate a plugin command into a video controller event
		public void HandleCommand(string strCommand)
		{
			VideoController.VIDEOEVENT videoEvent = VideoController.VIDEOEVENT.NONE;

			m_LastPluginCommand = PluginCommand.FromXML(strCommand);

			if (m_LastPluginCommand == null) return;

			// Only PARAM[0] picks the event; unknown commands stay NONE and are still passed to
			// the controller.
			switch (m_LastPluginCommand.PARAM[0])
			{
				case "BOF TOGGLE":

					videoEvent = VideoController.VIDEOEVENT.BOF_TOGGLE;
					break;

				case "BOF DELETE":

					videoEvent = VideoController.VIDEOEVENT.BOF_DELETE;
					break;

				case "BOF WHITE":

					videoEvent = VideoController.VIDEOEVENT.BOF_WHITE;
					break;

				case "FS LEFT":

					videoEvent = VideoController.VIDEOEVENT.FS_LEFT;
					break;

				case "FS RIGHT":

					videoEvent = VideoController.VIDEOEVENT.FS_RIGHT;
					break;

				case "FS PEDAL":
					videoEvent = VideoController.VIDEOEVENT.FS_PEDAL;
					break;


				case "CAMERA ON":


					videoEvent = VideoController.VIDEOEVENT.CAMERA_ON;
					break;

				case "CAMERA OFF":

					videoEvent = VideoController.VIDEOEVENT.CAMERA_OFF;
					break;
				case "FS CURSOR LEFT":

					videoEvent = VideoController.VIDEOEVENT.FS_CURSOR_LEFT;
					break;
				case "FS CURSOR RIGHT":

					videoEvent = VideoController.VIDEOEVENT.FS_CURSOR_RIGHT;
					break;
				case "FS CURSOR UP":

					videoEvent = VideoController.VIDEOEVENT.FS_CURSOR_UP;
					break;
				case "FS CURSOR DOWN":

					videoEvent = VideoController.VIDEOEVENT.FS_CURSOR_DOWN;
					break;
				// CAMERA SAVE and CAMERA FREEZE reuse the foot switch events, so they behave
				// exactly like FS RIGHT and FS PEDAL.
				case "CAMERA SAVE":

					videoEvent = VideoController.VIDEOEVENT.FS_RIGHT;
					break;
				case "CAMERA FREEZE":

					videoEvent = VideoController.VIDEOEVENT.FS_PEDAL;
					break;
			}

			// Secure handling of plugin commands
			m_Controller.HandleInputEvent(videoEvent);

			return;
		}

		// Error dialog has been closed by user
		public void OnErrorClosed()
		{
			if (m_frmError.InvokeRequired)
			{
				m_frmError.Invoke(new ThreadStart(this.OnErrorClosed));
				return;
			}

			m_frmError.Hide();
		}


		// Toggle between fullframe and quadframe mode
		public void ToggleDisplayMode()
		{
			if (m_DisplayMode == DisplayMode.FULLFRAME)
				SwitchToQuadframe();
			else
				SwitchToFullframe();
		}

		// Switch to fullframe mode
		public void SwitchToFullframe()
		{
			if (m_MainForm.InvokeRequired)
			{
				m_MainForm.Invoke(new ThreadStart(SwitchToFullframe));
				return;
			}


			if (ctrlFullframeVideo.Visible)
			{
				return;
			}

			ctrlFullframeVideo.Visible = true;
			ctrlQuadframeVideo.Visible = false;

			ctrlSelected = ctrlFullframeVideo;

			m_DisplayMode = DisplayMode.FULLFRAME;

			ctrlFullframeVideo.PlaceOverlay();
			if (m_VideoState > VideoState.OFF)
			{
				ctrlSelected.StartVideoOverlay(m_strLastVideoDeviceGuid);
			}
		}

		// Switch to quadframe mode
		public void SwitchToQuadframe()
		{

			if (m_MainForm.InvokeRequired)
			{
				m_MainForm.Invoke(new ThreadStart(SwitchToQuadframe));
				return;
			}

			if (ctrlQuadframeVideo.Visible)
			{
				return;
			}

			ctrlQuadframeVideo.Visible = true;
			ctrlFullframeVideo.Visible = false;

			ctrlSelected = ctrlQuadframeVideo;

			m_DisplayMode = DisplayMode.QUADFRAME;

			ctrlQuadframeVideo.PlaceOverlay();

			if (m_VideoState > VideoState.OFF)
			{
				ctrlSelected.StartVideoOverlay(m_strLastVideoDeviceGuid);
			}
		}

		// Pause live display
		public void PauseRun()
		{
			if (ctrlSelected != null)
			{
				ctrlSelected.PauseRun();

				// The capture engine's PauseRun toggles, so the state flips between LIVE and
				// FREEZED here to match; calling it while OFF sets FREEZED.
				if (m_VideoState == VideoState.FREEZED)
					m_VideoState = VideoState.LIVE;
				else
					m_VideoState = VideoState.FREEZED;
			}
		}

		// Start live video display
		public void StartVideoOverlay()
		{
			if (m_MainForm.InvokeRequired)
			{
				m_MainForm.Invoke(new ThreadStart(StartVideoOverlay));
				return;
			}

			if (ctrlSelected != null)
			{
				// optional parameters
				if (m_LastPluginCommand.PARAM[2] != null)
				{
					m_strLastVideoDeviceGuid = m_LastPluginCommand.PARAM[2];
				}

				// Start capture from video device
				if (m_VideoState == VideoState.OFF)
				{
					ctrlSelected.StartVideoOverlay(m_strLastVideoDeviceGuid);
					m_VideoState = VideoState.LIVE;
				}
			}
		}

		// Stop live video display
		public void StopVideoOverlay()
		{
			if (ctrlSelected != null)
			{
				m_Cam.Stop();
				m_VideoState = VideoState.OFF;
			}
		}

		// Save snapped image
		public void SaveImage()
		{
			if (ctrlSelected != null)
			{
				Bitmap b = ctrlSelected.SnapImage();

				// transpose bitmap to other side, fullframe->quadframe and vice versa
				if (ctrlSelected.IsFullframe())
				{
					ctrlQuadframeVideo.SaveImage(b);
				}
				else
				{
					ctrlFullframeVideo.SaveImage(b);
				}
			}
		}

		// Save and remove images
		public void DeleteImages()
		{
			ctrlFullframeVideo.DeleteImages();
			ctrlQuadframeVideo.DeleteImages();
		}

		// Switch to next image
		public void NextImage()
		{
			ctrlQuadframeVideo.NextImage();
			// The fullframe view shows the image already in the slot just selected, which is the
			// default image if that slot is empty.
			ctrlFullframeVideo.SaveImage(ctrlQuadframeVideo.GetSelectedImage());

			// Stepping to a new slot resumes live video whenever the camera is not off, which also
			// ends a freeze.
			if (m_VideoState > VideoState.OFF)
			{
				m_Cam.Run();
				m_VideoState = VideoState.LIVE;
			}
		}

		// At time not supported by the host, idle function for future use
		public void PrevImage()
		{
		}
	}
}
