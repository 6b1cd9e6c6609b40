/*
 * Holds one camera's identity (GUID, names, VID, PID) and the sizes and bits per pixel of its
 * preview and still images as a mutable record. Only the GUID, Name and DeviceName setters raise
 * PropertyChanged, so bound views refresh for those three alone. Update copies another instance's
 * values into this one by writing fields directly, and the equality operators compare cameras by
 * Name only.
 */
namespace Evvovik.Video.DirectShow
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;

    using Evvovik.Video.DirectShow.Annotations;
    using Evvovik.Video.DirectShow.Extensions;

    public class Camera : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only by the IsActive setter and the default constructor; Update does not copy
        /// it, so refreshing a camera's values keeps its current active state.
        /// </summary>
        private bool m_IsActive;
        private Guid m_Guid;
        private string m_strName;
        private string m_strVID;
        private string m_strPID;
        private string m_strDeviceName;

        private int m_nPreviewWidth;
        private int m_nPreviewHeight;
        private int m_nPreviewBPP;

        private int m_nStillWidth;
        private int m_nStillHeight;
        private int m_nStillBPP;

        private bool m_is32BitDevice;
        private bool m_canScaleVideoWindow;

        /// <summary>
        /// Auto-property: Update copies it, but the full-argument constructor never sets it, so it
        /// starts false there.
        /// </summary>
        public bool UseAsSivision3Device { get; set; }

        public Guid GUID
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
                // The name is passed as a literal, so renaming the property also needs this string
                // changed; omitting the argument would let CallerMemberName supply it.
                OnPropertyChanged("GUID");
            }
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
                OnPropertyChanged("Name");
            }
        }

        public string DeviceName
        {
            get
            {
                return m_strDeviceName;
            }
            set
            {
                m_strDeviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        public string VID
        {
            get
            {
                return m_strVID;
            }
            set
            {
                m_strVID = value;
            }
        }

        public string PID
        {
            get
            {
                return m_strPID;
            }
            set
            {
                m_strPID = value;
            }
        }

        public int PreviewWidth
        {
            get
            {
                return m_nPreviewWidth;
            }
            set
            {
                m_nPreviewWidth = value;
            }
        }

        public int PreviewHeight
        {
            get
            {
                return m_nPreviewHeight;
            }
            set
            {
                m_nPreviewHeight = value;
            }
        }

        public int PreviewBPP
        {
            get
            {
                return m_nPreviewBPP;
            }
            set
            {
                m_nPreviewBPP = value;
            }
        }


        public int StillWidth
        {
            get
            {
                return m_nStillWidth;
            }
            set
            {
                m_nStillWidth = value;
            }
        }

        public int StillHeight
        {
            get
            {
                return m_nStillHeight;
            }
            set
            {
                m_nStillHeight = value;
            }
        }

        public int StillBPP
        {
            get
            {
                return m_nStillBPP;
            }
            set
            {
                m_nStillBPP = value;
            }
        }

        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
            set
            {
                m_IsActive = value;
            }
        }

        public bool Is32BitDevice
        {
            get
            {
                return m_is32BitDevice;
            }
            set
            {
                m_is32BitDevice = value;
            }
        }

        public bool CanScaleVideoWindow
        {
            get
            {
                return m_canScaleVideoWindow;
            }
            set
            {
                m_canScaleVideoWindow = value;
            }
        }

        /// <summary>
        /// CanScaleVideoWindow starts true only through this constructor; the other constructor
        /// leaves it, Is32BitDevice and IsActive at their false defaults.
        /// </summary>
        public Camera()
        {
            m_IsActive = false;
            m_is32BitDevice = false;
            m_canScaleVideoWindow = true;
        }

        /// <summary>
        /// Note the parameter order puts PID before VID, while the fields below are filled VID
        /// first; callers must pass them in parameter order. Fields are set directly, so no
        /// PropertyChanged events fire during construction.
        /// </summary>
        public Camera(Guid GUID, string strName, string strDeviceName, string strPID, string strVID, int nPreviewWidth, int nPreviewHeight, int nPreviewBPP, int nStillWidth, int nStillHeight, int nStillBPP)
        {
            m_Guid = GUID;
            m_strName = strName;
            m_strVID = strVID;
            m_strPID = strPID;
            m_strDeviceName = strDeviceName;

            m_nPreviewWidth = nPreviewWidth;
            m_nPreviewHeight = nPreviewHeight;
            m_nPreviewBPP = nPreviewBPP;

            m_nStillWidth = nStillWidth;
            m_nStillHeight = nStillHeight;
            m_nStillBPP = nStillBPP;
        }

        /// <summary>
        /// Writes backing fields rather than properties, so no PropertyChanged is raised even when
        /// GUID, Name or DeviceName change, and listeners must refresh themselves. IsActive is
        /// deliberately left out of the copy. A null argument throws NullReferenceException on the
        /// first read.
        /// </summary>
        public void Update(Camera newCameraValues)
        {
            m_Guid = newCameraValues.GUID;
            m_strName = newCameraValues.Name;
            m_strVID = newCameraValues.VID;
            m_strPID = newCameraValues.PID;
            m_strDeviceName = newCameraValues.DeviceName;

            m_nPreviewWidth = newCameraValues.PreviewWidth;
            m_nPreviewHeight = newCameraValues.PreviewHeight;
            m_nPreviewBPP = newCameraValues.PreviewBPP;

            m_nStillWidth = newCameraValues.StillWidth;
            m_nStillHeight = newCameraValues.StillHeight;
            m_nStillBPP = newCameraValues.StillBPP;
            m_is32BitDevice = newCameraValues.Is32BitDevice;
            m_canScaleVideoWindow = newCameraValues.CanScaleVideoWindow;
            UseAsSivision3Device = newCameraValues.UseAsSivision3Device;
        }

        /// <summary>
        /// Cameras are equal when their Name strings match, ordinally and case-sensitively; a GUID
        /// or format difference is ignored, so two devices with the same Name compare equal. Two
        /// null references are equal through ReferenceEquals, one null against a non-null is false.
        /// Equals and GetHashCode are not overridden here, so Contains, dictionaries and hash sets
        /// still compare by reference.
        /// </summary>
        public static bool operator ==(Camera a, Camera b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            return a.Name == b.Name;
        }

        public static bool operator !=(Camera left, Camera right)
        {
            // Defined through == so the two operators cannot disagree.
            return !(left == right);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot leave a null field to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
