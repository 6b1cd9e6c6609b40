/*
 * Drives a video application through a table-based state machine: Init fills a two-level
 * dictionary keyed by current state and then by event, and HandleInputEvent looks up the matching
 * Transition, runs its handler and then moves to the target state. The handlers forward to the
 * VideoApplication given to Init, so Init must run before any event is handled. The targets
 * SameState and LastState are placeholders resolved against the current and previous state, and
 * transitions stored under AllStates serve as a fallback when the current state's own table has no
 * match. A handler can queue one follow-up event with PostInputEvent, which is handled only after
 * the state change completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evvovik.SiucomPlus.ASP.SiVideo
{
    public class VideoController
    {
        /// <summary>
        /// Set by Init; the handlers below call into it.
        /// </summary>
        private VideoApplication m_VideoApplication;

        //
        // Transition object
        public class Transition
        {

            public VIDEOSTATE CurrentSate;
            public VIDEOSTATE NewState;
            /// <summary>
            /// Filled at registration but overwritten by HandleInputEvent with the event actually
            /// received, so a handler reached through ANY can see which event arrived.
            /// </summary>
            public VIDEOEVENT TriggerEvent;
            /// <summary>
            /// May be null, as for the global ERROR entry; the state then changes without any call.
            /// </summary>
            public VideoEventHandler TransitionEventHandler;

            public Transition(VIDEOSTATE currentState, VIDEOEVENT trigger, VIDEOSTATE newState, VideoEventHandler EventHandler)
            {
                CurrentSate = currentState;
                NewState = newState;
                TriggerEvent = trigger;
                TransitionEventHandler = EventHandler;
            }
        };

        //
        // TRANSITIONEVENT method
        public delegate void VideoEventHandler(Transition trans);

        //
        // VideoStates
        public enum VIDEOSTATE
        {
            OffSingle,
            OffQuad,
            Whiteimage,
            OnSingleLive,
            OnSingleFreezed,
            OnQuadLive,
            OnQuadFreezed,
            Off,
            Error,
            /// <summary>
            /// SameState and LastState are meant as transition targets that HandleInputEvent
            /// replaces with the current or previous state; AllStates is a dictionary key for
            /// transitions that serve every state.
            /// </summary>
            SameState,
            LastState,
            AllStates,
        };

        //
        // Events
        public enum VIDEOEVENT
        {
            CAMERA_ON,
            CAMERA_OFF,
            BOF_TOGGLE,
            BOF_WHITE,
            BOF_DELETE,
            FS_LEFT,
            FS_RIGHT,
            FS_PEDAL,
            FS_CURSOR_LEFT,
            FS_CURSOR_RIGHT,
            FS_CURSOR_UP,
            FS_CURSOR_DOWN,
            ERROR,
            ANY, // such events are handled in any state
            /// <summary>
            /// Marks an empty PostEvent slot.
            /// </summary>
            NONE,
        };

        // ---------------------------------------------------------------------

        // The state dictionary is an index with current video state an event
        // and a transition object (new state + 'TransitionEventHandler'
        private Dictionary<VIDEOSTATE, Dictionary<VIDEOEVENT, Transition>> StateDictionary;

        // Additional data for state machine operation
        private VIDEOSTATE currentVideoState;
        /// <summary>
        /// State before the last handled event, which a LastState target returns to; like
        /// currentVideoState it holds OffSingle, the first enum member, until assigned.
        /// </summary>
        private VIDEOSTATE lastVideoState;
        /// <summary>
        /// Holds one queued event only: a second PostInputEvent before it is handled replaces the
        /// first.
        /// </summary>
        private VIDEOEVENT PostEvent;

        // ---------------------------------------------------------------------
        // Local accessors
        // ---------------------------------------------------------------------
        public VIDEOSTATE State
        {
            get
            {
                return this.currentVideoState;
            }

            // Setting the state directly runs no handler and leaves lastVideoState unchanged.
            set
            {
                this.currentVideoState = value;
            }
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// AddTransition add a new transition to the state machine
        /// </summary>
        public void AddTransition(VIDEOSTATE currentState, VIDEOEVENT trigger, VIDEOSTATE newState, VideoEventHandler EventHandler)
        {
            /// Find the sub dictionary for the current state
            Dictionary<VIDEOEVENT, Transition> CurrentStateEvents; 
            if( !StateDictionary.ContainsKey(currentState) )
            {
                CurrentStateEvents = new Dictionary<VIDEOEVENT, Transition>();
                // A state's table exists only once a transition is added for it, so in states
                // never given one (such as Whiteimage or Off) HandleInputEvent rejects every
                // event.
                StateDictionary.Add(currentState, CurrentStateEvents);
            }
            else
            {
                CurrentStateEvents = StateDictionary[currentState];
            }

            // Store in context information
            Transition trans = new Transition(currentState, trigger, newState, EventHandler);
            // Dictionary.Add throws ArgumentException on a repeated trigger, so each state/event
            // pair can be registered only once.
            CurrentStateEvents.Add(trigger, trans);

            Trace.WriteLine("New transition: " + currentState + "->" + newState + 
                           " event:" + trigger );
        }

        // ---------------------------------------------------------------------
        // The only public calls to operate tha state machine
        // ---------------------------------------------------------------------
        public void Init(VideoApplication application)
        {
            PostEvent = VIDEOEVENT.NONE;
            m_VideoApplication = application;

            // --------------------------------

            // Build the state dictionary and transitions
            StateDictionary = new Dictionary<VIDEOSTATE, Dictionary<VIDEOEVENT, Transition>>();

            // From Off to Quad
            AddTransition(VIDEOSTATE.OffSingle, VIDEOEVENT.BOF_TOGGLE, VIDEOSTATE.OffQuad, OnOffSwitchToQuad);
            AddTransition(VIDEOSTATE.OffQuad, VIDEOEVENT.BOF_TOGGLE, VIDEOSTATE.OffSingle, OnOffSwitchToSingle);

            // From Off to run
            AddTransition(VIDEOSTATE.OffQuad, VIDEOEVENT.CAMERA_ON, VIDEOSTATE.OnSingleLive, OnCameraOn);
            AddTransition(VIDEOSTATE.OffSingle, VIDEOEVENT.CAMERA_ON, VIDEOSTATE.OnSingleLive, OnCameraOn );

            // From Running to Off
            AddTransition(VIDEOSTATE.OnSingleLive, VIDEOEVENT.CAMERA_OFF, VIDEOSTATE.OffSingle, OnCameraOff);
            AddTransition(VIDEOSTATE.OnSingleFreezed, VIDEOEVENT.CAMERA_OFF, VIDEOSTATE.OffSingle, OnCameraOff);

            // FS Pedal
            AddTransition(VIDEOSTATE.OnSingleLive, VIDEOEVENT.FS_PEDAL, VIDEOSTATE.OnSingleFreezed, OnFSPedalPressed);
            AddTransition(VIDEOSTATE.OnSingleFreezed, VIDEOEVENT.FS_PEDAL, VIDEOSTATE.OnSingleLive, OnFSPedalPressed);
          
            // FS Left
            AddTransition(VIDEOSTATE.OnSingleFreezed, VIDEOEVENT.BOF_TOGGLE, VIDEOSTATE.OnQuadFreezed, OnFSLeftPressed);
            AddTransition(VIDEOSTATE.OnQuadFreezed, VIDEOEVENT.BOF_TOGGLE, VIDEOSTATE.OnSingleFreezed, OnFSLeftPressed);
            AddTransition(VIDEOSTATE.OnSingleLive, VIDEOEVENT.BOF_TOGGLE, VIDEOSTATE.OnQuadLive, OnFSLeftPressed);
            AddTransition(VIDEOSTATE.OnQuadLive, VIDEOEVENT.BOF_TOGGLE, VIDEOSTATE.OnSingleLive, OnFSLeftPressed);

            // Switching the camera off from a quad view keeps the quad layout by landing in
            // OffQuad.
            AddTransition(VIDEOSTATE.OnQuadLive, VIDEOEVENT.CAMERA_OFF, VIDEOSTATE.OffQuad, OnCameraOff);
            AddTransition(VIDEOSTATE.OnQuadFreezed, VIDEOEVENT.CAMERA_OFF, VIDEOSTATE.OffQuad, OnCameraOff);

            // FS Pedal
            AddTransition(VIDEOSTATE.OnQuadLive, VIDEOEVENT.FS_PEDAL, VIDEOSTATE.OnQuadFreezed, OnFSPedalPressed);
            AddTransition(VIDEOSTATE.OnQuadFreezed, VIDEOEVENT.FS_PEDAL, VIDEOSTATE.OnQuadLive, OnFSPedalPressed);


            // Delete current image
            AddTransition(VIDEOSTATE.OffQuad, VIDEOEVENT.BOF_DELETE, VIDEOSTATE.SameState, OnDelete);
            // BOF_DELETE is accepted in each of the six ordinary states and never changes the
            // state.
            AddTransition(VIDEOSTATE.OffSingle, VIDEOEVENT.BOF_DELETE, VIDEOSTATE.SameState, OnDelete);
            AddTransition(VIDEOSTATE.OnQuadFreezed, VIDEOEVENT.BOF_DELETE, VIDEOSTATE.SameState, OnDelete);
            AddTransition(VIDEOSTATE.OnQuadLive, VIDEOEVENT.BOF_DELETE, VIDEOSTATE.SameState, OnDelete);
            AddTransition(VIDEOSTATE.OnSingleFreezed, VIDEOEVENT.BOF_DELETE, VIDEOSTATE.SameState, OnDelete);
            AddTransition(VIDEOSTATE.OnSingleLive, VIDEOEVENT.BOF_DELETE, VIDEOSTATE.SameState, OnDelete);

            // FS Cursor
            // Note: We need different events to allow 4 signal pedal here
            // Next image
            AddTransition(VIDEOSTATE.OnQuadFreezed, VIDEOEVENT.FS_RIGHT, VIDEOSTATE.OnQuadLive, OnFSNextImage);
            // In live views FS_RIGHT only advances the image; from OnQuadFreezed above it also
            // returns to OnQuadLive.
            AddTransition(VIDEOSTATE.OnQuadLive, VIDEOEVENT.FS_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);

            // In a frozen view FS_RIGHT also resumes live video: its handler advances the image,
            // and the application's NextImage runs the camera again.
            AddTransition(VIDEOSTATE.OnSingleFreezed, VIDEOEVENT.FS_RIGHT, VIDEOSTATE.OnSingleLive, OnFSNextImage);
            AddTransition(VIDEOSTATE.OnSingleLive, VIDEOEVENT.FS_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);

            // Next image
            AddTransition(VIDEOSTATE.OffSingle, VIDEOEVENT.FS_CURSOR_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);
            // FS_CURSOR_RIGHT advances the image in all six ordinary states without a state
            // change; FS_LEFT, BOF_WHITE and the other cursor events get no transition here, so
            // outside Error HandleInputEvent returns false for them.
            AddTransition(VIDEOSTATE.OffQuad, VIDEOEVENT.FS_CURSOR_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);
            AddTransition(VIDEOSTATE.OnSingleLive, VIDEOEVENT.FS_CURSOR_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);
            AddTransition(VIDEOSTATE.OnSingleFreezed, VIDEOEVENT.FS_CURSOR_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);
            AddTransition(VIDEOSTATE.OnQuadLive, VIDEOEVENT.FS_CURSOR_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);
            AddTransition(VIDEOSTATE.OnQuadFreezed, VIDEOEVENT.FS_CURSOR_RIGHT, VIDEOSTATE.SameState, OnFSNextImage);

            // -------------------------------------------

            AddTransition(VIDEOSTATE.AllStates, VIDEOEVENT.ERROR, VIDEOSTATE.Error, null);
            // The global ERROR entry sends the ordinary states to Error without a handler; in
            // Error every event matches ANY, and the LastState target goes back to the state held
            // before the error.
            AddTransition(VIDEOSTATE.Error, VIDEOEVENT.ANY, VIDEOSTATE.LastState, OnErrorClosed);
        }


        // ---------------------------------------------------------------------
        /// <summary>
        /// HandleInputEvent gives the applciation a possibility to trigger events.
        /// </summary>
        public bool HandleInputEvent(VIDEOEVENT trigger)
        {
            // Don't accept signals for unknown states
            if( !StateDictionary.ContainsKey(currentVideoState) )
                return false;

            // Get the transition table for the current state
            Dictionary<VIDEOEVENT, Transition> transitions = StateDictionary[currentVideoState];

            // Select the transition
            VIDEOEVENT matchedEvent;
            // Lookup order is the exact event, then ANY, then the AllStates table; since ANY wins,
            // an ERROR arriving while in Error closes the error instead of re-entering it.
            if( transitions.ContainsKey(trigger) )
                 matchedEvent = trigger;
            else if( transitions.ContainsKey(VIDEOEVENT.ANY) )
                 matchedEvent = VIDEOEVENT.ANY;
            else
            {
                 // No event for the current state found.
                 // Check global ('AllStates') events
                 if( !StateDictionary.ContainsKey(VIDEOSTATE.AllStates))
                     return false;

                 // The global table is searched for the exact event only; an ANY key there would
                 // never match.
                 transitions = StateDictionary[VIDEOSTATE.AllStates];
                 if( transitions.ContainsKey(trigger) )
                     matchedEvent = trigger;
                 else
                     return false; // event not supported 
            }

            // Get the transition by the event
            Transition transition = transitions[matchedEvent];
            VIDEOSTATE newVideoState = transition.NewState;

            // This writes into the shared Transition object, so the recorded event persists until
            // the next time this transition fires.
            transition.TriggerEvent = trigger;
            // The handler runs before the state changes, so State still reports the old state
            // during the call.
            if( transition.TransitionEventHandler != null )
                       transition.TransitionEventHandler.Invoke(transition);

            // With SameState, lastVideoState still becomes the current state below, so a later
            // LastState target returns here rather than further back.
            if( transition.NewState == VIDEOSTATE.SameState )
            {
                newVideoState = currentVideoState;
            }
            else if( transition.NewState == VIDEOSTATE.LastState )
            {
                // Example: ERROR in OnQuadLive stores OnQuadLive as lastVideoState and enters
                // Error; the next event there resolves LastState to OnQuadLive.
                newVideoState = lastVideoState;
            }

            lastVideoState = currentVideoState;
            currentVideoState = newVideoState;

            // The posted event is cleared first, then handled recursively against the new state;
            // the inner result is ignored and this call still returns true.
            if (PostEvent != VIDEOEVENT.NONE)
            {
                VIDEOEVENT localEvent = PostEvent;
                PostEvent = VIDEOEVENT.NONE;
                HandleInputEvent(localEvent);
            }

            return true;
        }

        public void PostInputEvent(VIDEOEVENT trigger)
        {
            // Outside a handler the event waits until the next HandleInputEvent has finished its
            // own transition.
            PostEvent = trigger;
        }

        // =====================================================================
        // DEFINITION OF THE FUNCTIONS TO BE CALLED
        // =====================================================================

        public void OnOffSwitchToQuad(Transition trans)
        {
            m_VideoApplication.SwitchToQuadframe();
        }

        public void OnOffSwitchToSingle(Transition trans)
        {
            m_VideoApplication.SwitchToFullframe();
        }

        public void OnCameraOn(Transition trans)
        {
            // Make sure we are in the single mode
            m_VideoApplication.SwitchToFullframe();
            m_VideoApplication.StartVideoOverlay();
        }


        public void OnCameraOff(Transition trans)
        {
            m_VideoApplication.StopVideoOverlay();
        }

        public void OnFSLeftPressed(Transition trans)
        {
            // Used by the BOF_TOGGLE transitions between single and quad in the running states.
            m_VideoApplication.ToggleDisplayMode();
        }

        /// <summary>
        /// OnFSPedalPressed
        /// </summary>
        public void OnFSPedalPressed(Transition trans)
        {
            // Implicit save (space key emulation)
            if (m_VideoApplication.State == VideoApplication.VideoState.LIVE)
            {
                m_VideoApplication.SaveImage();
            }

            // PauseRun is called on both pedal transitions, live to frozen and frozen to live; the
            // save above happens only while the application reports LIVE.
            m_VideoApplication.PauseRun();
        }

        /// <summary>
        /// OnSaveImage
        /// </summary>
        public void OnSaveImage(Transition trans)
        {
            m_VideoApplication.SaveImage();
        }

        /// <summary>
        /// OnMoveImageIndex
        /// </summary>
        public void OnMoveImageIndex(Transition trans)
        {
        }

        /// <summary>
        /// OnDelete
        /// </summary>
        public void OnDelete(Transition trans)
        {
            m_VideoApplication.DeleteImages();
        }


        /// <summary>
        /// OnFSCursorLeft
        /// </summary>
        public void OnFSCursorLeft(Transition trans)
        {
            m_VideoApplication.PrevImage();
        }

        /// <summary>
        /// OnFSCursorRight
        /// </summary>
        public void OnFSCursorRight(Transition trans)
        {
            m_VideoApplication.NextImage();
        }

        /// <summary>
        /// OnFSCursorUp
        /// </summary>
        public void OnFSCursorUp(Transition trans)
        {
            m_VideoApplication.NextImage(); // Make FS cursor up next when bi pedal installed
        }

        /// <summary>
        /// OnFSCursorDown
        /// </summary>
        public void OnFSCursorDown(Transition trans)
        {
            m_VideoApplication.PrevImage(); // Make FS cursor down prev when bi pedal installed
        }

        /// <summary>
        /// OnFSNextImage
        /// </summary>
        public void OnFSNextImage(Transition trans)
        {
            // Shared by the FS_RIGHT and FS_CURSOR_RIGHT transitions; whether the state changes is
            // decided by the table, not here.
            m_VideoApplication.NextImage();
        }

        /// <summary>
        /// OnHandleTransition
        /// </summary>
        public void OnHandleTransition(Transition trans)
        {
            m_VideoApplication.PrevImage();
        }

        public void OnErrorClosed(Transition trans)
        {
            // Runs while State is still Error, before the LastState target is resolved.
            m_VideoApplication.OnErrorClosed();

            // The closing event is reposted only for CAMERA_ON and CAMERA_OFF so it takes effect
            // in the restored state: ERROR from OffSingle, then CAMERA_ON, returns to OffSingle
            // and the posted CAMERA_ON then moves to OnSingleLive.
            if ( trans.TriggerEvent == VIDEOEVENT.CAMERA_ON )
            {
                PostInputEvent(VIDEOEVENT.CAMERA_ON);
            }

            if( trans.TriggerEvent == VIDEOEVENT.CAMERA_OFF)
            {
                PostInputEvent(VIDEOEVENT.CAMERA_OFF);
            }
        }
    } // class
}
