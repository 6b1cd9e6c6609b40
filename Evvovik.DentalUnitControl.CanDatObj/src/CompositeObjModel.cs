using Evvovik.Can;
using Evvovik.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Collections.Specialized;
using System.Diagnostics.Contracts;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public partial class CompositeObjModel<TCanObjModel, TDatObjModel> : ICompositeObjModel<TCanObjModel, TDatObjModel>
        where TCanObjModel : ICanObjModel
        where TDatObjModel : IDatObjModel
    {
        /// <summary>
        /// Specifies whether found RTR's shall be responded or not, default is true
        /// </summary>
        private bool _RespondRtr;
        public bool RespondRtr
        {
            get { return _RespondRtr; }
            set
            {
                if (value != _RespondRtr)
                {
                    _RespondRtr = value;
                    OnPropertyChanged("RespondRtr");
                }
            }
        }

        /// <summary>
        /// Specifies whether RTR queries shall answer not only for received data objects, but also for pending sent data objects (default: false)
        /// </summary>
        private bool _IncludeTxInRtrQuery;
        public bool IncludeTxInRtrQuery
        {
            get { return _IncludeTxInRtrQuery; }
            set
            {
                if (value != _IncludeTxInRtrQuery)
                {
                    _IncludeTxInRtrQuery = value;
                    OnPropertyChanged("IncludeTxInRtrQuery");
                }
            }
        }

        /// <summary>
        /// Backing store for Name
        /// </summary>
        private string _Name;
        public string Name
        {
            get
            {
                // Computed lazily on first read and kept after that; InitializeName is virtual, so
                // a subclass can supply a different name.
                if (ReferenceEquals(_Name, null))
                {
                    _Name = InitializeName();
                }
                return _Name;
            }
            protected set
            {
                if (value != _Name)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Returns the name defined by the type's ObjDefinitionAttribute, or the type name if there is none
        /// </summary>
        protected virtual string InitializeName()
        {
            var definition = ObjDefinitionAttribute.FirstOrDefault(GetType());
            return definition != null ? definition.ToString() : GetType().Name;
        }

        #region Supspended
        /// <summary>
        /// Returns a flag, indicating if specified id is suspended
        /// </summary>
        protected readonly IDictionary<Int32, Int32> Suspended = new Dictionary<Int32, Int32>();
        #endregion

        public CompositeObjModel(TCanObjModel canObjModel, TDatObjModel datObjModel)
        {
            // The delay default of 500 ms applies per instance and may be changed or set to null
            // before Initialize.
            AK_VERSION_DATOBJ_DELAY = Default_AK_VERSION_DATOBJ_DELAY;
            CanObjModel = canObjModel;
            DatObjModel = datObjModel;
            InitializePerformanceCounting();
            canObjModel.RecentMessages.CollectionChanged += RecentMessages_CollectionChanged;
            datObjModel.DatObjPropertyChanged += HandleDatObjPropertyChanged;
            datObjModel.DatObjEvent += HandleDatObjEvent;
            // Set last, after the subscriptions, so PropertyChanged is raised once with handlers
            // that were attached within the constructor.
            RespondRtr = true;
        }

        private void RecentMessages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //when messages are added, if they didn't came from a dat obj message, we'll try to convert it to a dat obj message
            //ie. message adding is a proxy for message processing, but we do not process rtr's
            if (ReferenceEquals(e, null) || ReferenceEquals(e.NewItems, null) || e.NewItems.Count == 0) { return; }
            foreach (var canObjMessage in e.NewItems.OfType<ICanObjMessage>())
            {
                // Messages tagged with this instance were produced here, and converting them again
                // would loop the change back into the DatObjModel.
                if (ReferenceEquals(canObjMessage.Tag, this)) { continue; }
                // A RESET_STATUS data object in the same CAN object is decoded up front so that
                // every sibling data object can carry its value as resetStatusPreview; null when
                // the CAN object has no such data object.
                var previewResetStatusDatObj = (!ReferenceEquals(canObjMessage.Object, null) && !ReferenceEquals(canObjMessage.Object.Objects, null))
                    ? canObjMessage.Object.Objects.FirstOrDefault(row => row.Name.EndsWith("RESET_STATUS")) : null;
                var previewResetStatusDatObjMessage = !ReferenceEquals(previewResetStatusDatObj, null)
                    ? CreateDatObjMessage(tag: this, @object: previewResetStatusDatObj,
                                                    timestamp: canObjMessage.Timestamp, data: canObjMessage.Data) : null;
                var datObjMessages = ToDatObjMessages(canObjMessage, previewResetStatusDatObjMessage);
                foreach (var datObjMessage in datObjMessages)
                {
                    OnDatObjMessage(CreateDatObjMessageEventArgs(datObjMessage));
                }
            }
        }

        #region CanMessageFaulted
        /// <summary>
        /// Raised when message handling of a CanMessage fails
        /// </summary>
        public event CanMessageFaultedEventHandler CanMessageFaulted;

        /// <summary>
        /// Raises the CanMessageFaulted event
        /// </summary>
        protected virtual void OnCanMessageFaulted(CanMessageFaultedEventArgs e)
        {
            var handlers = CanMessageFaulted;

            if (handlers != null)
            {
                handlers(this, e);
            }
        }
        #endregion

        #region CanMessage
        /// <summary>
        /// Raised when a Can Message should be sent or received
        /// </summary>
        public event CanMessageEventHandler CanMessage;

        /// <summary>
        /// Raises the CanMessage event
        /// </summary>
        protected virtual void OnCanMessage(CanMessageEventArgs e)
        {
            Log.Verbose(() => "OnCanMessage: " + e);
            try
            {
                var handlers = CanMessage;
                if (handlers != null)
                {
                    // Handlers are called through CanMessageHelper with the invocation list, not
                    // as a plain delegate call.
                    CanMessageHelper.Invoke(handlers.GetInvocationList(), new object[] { this, e });
                }
            }
            catch (Exception x)
            {
                // exceptions within a message handler are disregarded by the listening thread,
                // but the listening thread provides a hremote possibility to absorb such errors, so we do...
                Log.Fatal(() => "Error in CanMessage event handler. Reason: " + x);
                // The fault event is raised inside its own try so that a failing fault handler
                // cannot throw out of the send path; its exceptions are dropped.
                try
                {
                    OnCanMessageFaulted(new CanMessageFaultedEventArgs(e.CanMessage, x));
                }
                    // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                }
            }
        }
        #endregion

        public ICanObjMessage ConvertFrom(CanMessage canMessage, object tag = null)
        {
            var canObjModel = CanObjModel;
            // Returns null for ids that the CanObjModel does not define, and callers then ignore
            // the message.
            var source = !ReferenceEquals(canObjModel, null) ? canObjModel[canMessage.Id] : null;
            if (ReferenceEquals(source, null)) { return null; }
            return new CanObjMessage(source.Object, canMessage.Data, canMessage.Timestamp) { Tag = tag };
        }

        public void HandleCanMessage(object sender, CanMessageEventArgs e)
        {
            Log.Verbose(() => "HandleCanMessage: " + e.CanMessage);
            var canObjMessage = ConvertFrom(e.CanMessage, sender);
            if (!ReferenceEquals(canObjMessage, null))
            {
                HandleCanObjMessage(sender, new CanObjMessageEventArgs(canObjMessage));
            }
        }

        /// <summary>
        /// Handles a received CanMessage, updating the activities of the affected objects and triggering events if new activity arised
        /// </summary>
        public void ProcessCanMessage(CanMessage canMessage)
        {
            Log.Verbose(() => "ProcessCanMessage: " + canMessage);
            var canObjMessage = ConvertFrom(canMessage);
            if (!ReferenceEquals(canObjMessage, null))
            {
                ProcessCanObjMessage(canObjMessage);
            }
        }

        /// <summary>
        /// Decodes a raw, numeric value into a value of the specified type. Returns NULL on errors.
        /// </summary>
        protected internal virtual object Decode(object rawValue, Type valueType)
        {
            return rawValue.Decode(valueType);
        }

        /// <summary>
        /// Creates a new DatObjMessage instance from the specified parameters
        /// </summary>
        protected virtual IDatObjMessage CreateDatObjMessage(object tag, IDatObj @object, DateTime? timestamp, Byte[] data, Boolean? resetStatusPreview = null)
        {
            var datObj = @object as DatObj;
            if (ReferenceEquals(datObj, null)) { return null; }

            var rawValueType = DatObj.GetRawValueTypeByLength(datObj.Length);
            // Constructed message types are cached per data object in a static dictionary shared
            // by all instances; access is locked on the dictionary.
            Type type;
            lock (DatObjTypes)
            {
                type = DatObjTypes.ContainsKey(@object) ? DatObjTypes[@object] : null;
                if (type == null)
                {
                    type = typeof(DatObjMessage<,,>).MakeGenericType(datObj.GetType(), datObj.Type, rawValueType);
                    DatObjTypes[@object] = type;
                }
            }

            // A null data buffer decodes as raw value 0 converted to the raw type that fits the
            // object's length.
            var rawValue = Convert.ChangeType(ReferenceEquals(data, null) ? 0UL : datObj.GetRawValue(data), rawValueType);
            var args = new[] { datObj, Decode(rawValue, datObj.Type), rawValue, timestamp, resetStatusPreview };
            // NonPublic is included so that message types with non-public constructors can still
            // be created; args must match the constructor order (object, decoded value, raw value,
            // timestamp, preview).
            var datObjMessage = (IDatObjMessage)Activator.CreateInstance(type, BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
            // Tag is set by reflection only if the concrete message type exposes a writable Tag
            // property; otherwise the tag is lost.
            var tagProperty = datObjMessage.GetType().GetProperty("Tag");
            if (!ReferenceEquals(tagProperty, null) && tagProperty.CanWrite)
            {
                tagProperty.SetValue(datObjMessage, tag, null);
            }
            return datObjMessage;
        }

        /// <summary>
        /// Creates a DatObjMessageEventArgs instance from the specified parameters
        /// </summary>
        protected virtual DatObjMessageEventArgs CreateDatObjMessageEventArgs(IDatObjMessage datObjMessage)
        {
            if (ReferenceEquals(datObjMessage, null)) { throw new ArgumentNullException("datObjMessage"); }
            var datObjMessageType = datObjMessage.GetType();
            var type = DatObjMessageTypes.ContainsKey(datObjMessageType) ? DatObjMessageTypes[datObjMessageType] : null;
            if (type == null)
            {
                type = typeof(DatObjMessageEventArgs<>).MakeGenericType(datObjMessageType);
                DatObjMessageTypes[datObjMessageType] = type;
            }
            return (DatObjMessageEventArgs)Activator.CreateInstance(type, BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { datObjMessage }, null);
        }

        /// <summary>
        /// Converts a ICanObjMessage to a CAN message
        /// </summary>
        public virtual CanMessage ToCanMessage(ICanObjMessage canObjMessage)
        {
            var source = canObjMessage.Object;
            var result = new CanMessage()
            {
                Id = canObjMessage.Object.Id,
                Data = canObjMessage.Data ?? new Byte[source.Length],
                Type = (canObjMessage.Object.Direction & CanDirection.Tx) != CanDirection.Tx ? CanMessageType.Request : CanMessageType.Message,
                Timestamp = canObjMessage.Timestamp
            };
            return result;
        }

        #region CanObjMessage
        /// <summary>
        /// Raised when a can object message occurs
        /// </summary>
        public event EventHandler<CanObjMessageEventArgs> CanObjMessage;

        /// <summary>
        /// Raises the CanObjMessage event
        /// </summary>
        protected virtual void OnCanObjMessage(CanObjMessageEventArgs e)
        {
            try
            {
                var id = e.Message.Object.Id;
                // A count above zero means at least one Suspend call has not yet been matched by
                // Resume, and the message is dropped without raising events, sending, or counting.
                var suspended = Suspended.ContainsKey(id) && Suspended[id] > 0;
                Log.Verbose(() => "OnCanObjMessage (suspended=" + suspended + "): " + e);
                if (suspended) { return; }

                var handlers = CanObjMessage;
                if (handlers != null)
                {
                    handlers(this, e);
                }
                // The CAN message is sent only after CanObjMessage handlers ran; an exception in a
                // handler skips the send and is counted as faulted before it is rethrown.
                var canMessage = ToCanMessage(e.Message);
                OnCanMessage(new CanMessageEventArgs(canMessage));
                if (!ReferenceEquals(CANObjectsTxPerSec, null))
                {
                    CANObjectsTxPerSec.Increment();
                }
                if (!ReferenceEquals(DATObjectsTxPerSec, null))
                {
                    // One DAT count per data object inside the CAN object, or 1 when it lists
                    // none. Example: a CAN object with 3 data objects adds 3.
                    DATObjectsTxPerSec.IncrementBy(!ReferenceEquals(e.Message.Object.Objects, null) ? e.Message.Object.Objects.Length : 1);
                }
            }
            catch
            {
                if (!ReferenceEquals(CANObjectsTxFaultedPerSec, null))
                {
                    CANObjectsTxFaultedPerSec.Increment();
                }
                if (!ReferenceEquals(DATObjectsTxFaultedPerSec, null))
                {
                    DATObjectsTxFaultedPerSec.IncrementBy(!ReferenceEquals(e.Message.Object.Objects, null) ? e.Message.Object.Objects.Length : 1);
                }
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Converts a ICanObjMessage to IDatObjMessage's
        /// </summary>
        public virtual IEnumerable<IDatObjMessage> ToDatObjMessages(ICanObjMessage canObjMessage, IDatObjMessage previewResetStatusDatObjMessage)
        {
            var data = canObjMessage.Data;
            var objects = (!ReferenceEquals(canObjMessage.Object, null)) ? canObjMessage.Object.Objects : null;
            // Empty or null data, or a CAN object with no data objects, yields nothing.
            if (!ReferenceEquals(data, null) && data.Length > 0 && !ReferenceEquals(objects, null) && objects.Length > 0)
            {
                //iterate backwards on objects; check out DatObjModel.ProcessDatObjMessage for details...
                for (Int32 i = objects.Length - 1; i >= 0; i--)
                {
                    var dataObject = objects[i];
                    var datObjMessage = dataObject.Name.EndsWith("RESET_STATUS") && !ReferenceEquals(previewResetStatusDatObjMessage, null)
                        ? previewResetStatusDatObjMessage : CreateDatObjMessage(tag: this, @object: dataObject,
                                                                                            timestamp: canObjMessage.Timestamp, data: data,
                                                                                            resetStatusPreview: !ReferenceEquals(previewResetStatusDatObjMessage, null) ? (Boolean?)previewResetStatusDatObjMessage.Value : null);
                    if (!ReferenceEquals(datObjMessage, null))
                    {
                        yield return datObjMessage;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Handles a received CAN object message within the API, updating the activities of the affected objects and triggering events if new activity arised
        /// </summary>
        public void ProcessCanObjMessage(ICanObjMessage canObjMessage)
        {
            if (ReferenceEquals(canObjMessage, null)) { throw new ArgumentNullException("canObjMessage"); }
            HandleCanObjMessage(null, new CanObjMessageEventArgs(canObjMessage));
        }

        #region ICanObjMessageProducer Members
        ICanObjModel ICanObjMessageProducer.CanObjModel
        {
            get { return CanObjModel; }
        }

        ICanObjModel ICompositeObjModel.CanObjModel
        {
            get { return CanObjModel; }
        }

        /// <summary>
        /// Returns the CanObjModel providing the CAN object definitions
        /// </summary>
        public TCanObjModel CanObjModel { get; private set; }
        #endregion

        #region IDatObjMessageProducer Members
        IDatObjModel IDatObjMessageProducer.DatObjModel
        {
            get { return DatObjModel; }
        }

        IDatObjModel ICompositeObjModel.DatObjModel
        {
            get { return DatObjModel; }
        }

        /// <summary>
        /// Returns the DatObjModel providing the DAT object definitions
        /// </summary>
        public TDatObjModel DatObjModel { get; private set; }

        #region DatObjMessage
        /// <summary>
        /// Raised when a data object message occurs
        /// </summary>
        public event DatObjMessageEventHandler DatObjMessage;

        /// <summary>
        /// Raises the DatObjMessage event
        /// </summary>
        protected virtual void OnDatObjMessage(DatObjMessageEventArgs e)
        {
            try
            {
                var datObjModel = DatObjModel;
                if (!ReferenceEquals(datObjModel, null))
                {
                    // The DatObjModel is updated before listeners are notified, so handlers see
                    // the new value; a failure is counted as an rx fault and rethrown.
                    datObjModel.ProcessDatObjMessage(e.Message);
                }

                var handlers = DatObjMessage;
                if (handlers != null)
                {
                    handlers(this, e);
                }
                if (!ReferenceEquals(DATObjectsRxPerSec, null))
                {
                    DATObjectsRxPerSec.Increment();
                }
            }
            catch
            {
                if (!ReferenceEquals(DATObjectsRxFaultedPerSec, null))
                {
                    DATObjectsRxFaultedPerSec.Increment();
                }
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Handles property changes to DatObj's within the DatObjModel, ie. when a "user object" is changed
        /// </summary>
        protected virtual void HandleDatObjPropertyChanged(object sender, DatObjPropertyChangedEventArgs e)
        {
            Log.Verbose(() => "HandleDatObjPropertyChanged: " + e);
            var datObjMessage = e.Tag as IDatObjMessage;
            // A change whose tag is a message created by this instance came from an incoming CAN
            // message, so sending it back out as a CAN message would echo it.
            if (!ReferenceEquals(datObjMessage, null) && ReferenceEquals(datObjMessage.Tag, this)) { return; }
            var canObjModel = CanObjModel;
            if (ReferenceEquals(canObjModel, null)) { return; }
            var datObj = e.Object as DatObj;
            if (!ReferenceEquals(datObj, null))
            {
                // The new value is encoded to a UInt64 raw value and written into the byte range
                // of this data object only; the other bytes of the CAN object keep their last
                // values.
                GenerateMessage(canObjModel, datObj, data => datObj.SetRawValue(data, e.Value.Encode<UInt64>()));
            }
        }

        /// <summary>
        /// Generates a CAN message based for the specified raw data object using the specified action to set values
        /// </summary>
        protected void GenerateMessage(TCanObjModel canObjModel, IDatObj datObj, Action<Byte[]> setValue)
        {
            if (ReferenceEquals(canObjModel, null)) { throw new ArgumentNullException("canObjModel"); }
            if (ReferenceEquals(datObj, null)) { throw new ArgumentNullException("datObj"); }
            if (ReferenceEquals(setValue, null)) { throw new ArgumentNullException("setValue"); }
            var canObjMessage = canObjModel[datObj];
            // Only objects with the Tx direction bit are sent; a change to an rx-only object
            // generates nothing.
            if (!ReferenceEquals(canObjMessage, null) && (canObjMessage.Object.Direction & CanDirection.Tx) == CanDirection.Tx)
            {
                //make a copy of the object's data and observe changes
                var data = (canObjMessage.Data != null) ? (Byte[])canObjMessage.Data.Clone() : new Byte[canObjMessage.Object.Length];
                setValue(data);
                // Equal data sends nothing, so setting a value to what it already is causes no bus
                // traffic.
                if (!data.Equal(canObjMessage.Data))
                {
                    var newCanObjMessage = new CanObjMessage(canObjMessage.Object, data, DateTime.UtcNow) { Tag = this };
                    // The CanObjModel is updated before the event is raised, so handlers and later
                    // RTR answers see the new data; the this tag lets
                    // RecentMessages_CollectionChanged skip it.
                    canObjModel.ProcessCanObjMessage(newCanObjMessage);
                    OnCanObjMessage(new CanObjMessageEventArgs(newCanObjMessage));
                }
            }
        }

        /// <summary>
        /// Handles raised events within the DatObjModel
        /// </summary>
        protected virtual void HandleDatObjEvent(object sender, DatObjEventArgs e)
        {
            Log.Verbose(() => "HandleDatObjEvent: " + e);
            var datObjMessage = e.Tag as IDatObjMessage;
            if (!ReferenceEquals(datObjMessage, null) && ReferenceEquals(datObjMessage.Tag, this)) { return; }
        }

        /// <summary>
        /// Encodes a value into a raw value of the rawValueType
        /// </summary>
        protected internal virtual object Encode(object value, Type rawValueType)
        {
            return value.Encode(rawValueType);
        }
        #endregion

        #region Reset
        public void Reset()
        {
            // Publishing on Resume happens only when tx objects are not answered from RTR queries.
            Reset(null, publish: !IncludeTxInRtrQuery);
        }

        protected void Reset(ICanObjMessage[] tx, Boolean publish, CancellationToken ct = default(CancellationToken))
        {
            //get CanObjMessages to reset
            if (ReferenceEquals(tx, null))
            {
                var canObjModel = CanObjModel;
                // With no list given, every recent message with any Tx bit is reset.
                tx = !ReferenceEquals(canObjModel, null) ? canObjModel.RecentMessages.Where(row => (row.Object.Direction & CanDirection.Tx) != 0).ToArray() : new ICanObjMessage[0];
            }
            //say TCP stack we're not interested in updates for all reset'able objects
            Suspend(tx.Select(row => row.Object));
            //clean dat obj model
            var datObjModel = DatObjModel;
            // Runs while the tx objects are suspended, so values re-set during initialization are
            // not sent on the bus.
            datObjModel.Initialize();
            //say TCP stack we're interested in all reset'able objects again and publish last received CanObjMessages
            Resume(tx.Select(row => row.Object), publish, ct);
        }
        #endregion

        #region Ready
        public virtual void Initialize(CancellationToken ct = default(CancellationToken))
        {
            var canObjModel = CanObjModel;
            var datObjModel = DatObjModel;
            ICanObjMessage[] tx = !ReferenceEquals(canObjModel, null) ? canObjModel.RecentMessages.Where(row => (row.Object.Direction & CanDirection.Tx) != 0).ToArray() : new ICanObjMessage[0];
            ICanObjMessage[] rx = !ReferenceEquals(canObjModel, null) ? canObjModel.RecentMessages.Where(row => (row.Object.Direction & CanDirection.Rx) != 0).ToArray() : new ICanObjMessage[0];
            // Reset runs first so the DatObjModel is cleared and tx objects are resumed before the
            // reset status and rx values are replayed; the note below says DatObjModel checks that
            // objects exist, so this order must be kept.
            Reset(tx, publish: !IncludeTxInRtrQuery, ct: ct);
            //init reset status
            if (!IncludeTxInRtrQuery)
            {
                // Only when tx is not included in RTR queries, each tx object that has a data
                // object named ending in RESET_STATUS gets that value set from a single 0x01 byte.
                // Objects that are null are skipped here, as elsewhere.
                foreach (var canObjMessage in tx)
                {
                    ct.ThrowIfCancellationRequested();
                    //init reset status
                    var resetStatusDatObj = !ReferenceEquals(canObjMessage.Object.Objects, null)
                        ? canObjMessage.Object.Objects.FirstOrDefault(row => row.Name.EndsWith("RESET_STATUS")) : null;
                    var resetStatusDatObjMessage = !ReferenceEquals(resetStatusDatObj, null)
                        ? CreateDatObjMessage(tag: null, @object: resetStatusDatObj, timestamp: DateTime.UtcNow,
                                                        data: new Byte[] { 0x01 }) : null;
                    if (!ReferenceEquals(datObjModel, null) && !ReferenceEquals(resetStatusDatObjMessage, null))
                    {
                        datObjModel.ProcessDatObjMessage(resetStatusDatObjMessage);
                    }
                }
            }
            //initialize obj models
            //  Note: Call order is essential, DatObjModel.HandleDatObjMessageEvent checks if objects exist
            //init versions
            var notifyVersionOrderedTx = !AK_VERSION_DATOBJ_DELAY.HasValue ? rx :
                rx.Select((e, i) => new { Item = e, Index = i }).OrderBy(e => (e.Item != null && e.Item.Object != null && e.Item.Object.Id == NotifyVersionCanObjModel.CanObjDefinition.AK_VERSION_DATOBJ.Id) ? -1 : e.Index).Select(e => e.Item);
            foreach (var rxMessage in notifyVersionOrderedTx)
            {
                ct.ThrowIfCancellationRequested();
                var canObjMessage = new CanObjMessage
                {
                    Data = rxMessage.Data,
                    Object = rxMessage.Object,
                    Timestamp = DateTime.UtcNow
                };
                OnCanObjMessage(new CanObjMessageEventArgs(canObjMessage));
                // A null or zero (or negative) delay publishes without waiting; the reordering
                // above still happens for any non-null value, including zero.
                if (AK_VERSION_DATOBJ_DELAY != null && AK_VERSION_DATOBJ_DELAY > TimeSpan.Zero)
                {
                    var delay = rxMessage.Object != null && rxMessage.Object.Id == NotifyVersionCanObjModel.CanObjDefinition.AK_VERSION_DATOBJ.Id;
                    if (delay)
                    {
                        // Waits for the delay after publishing the version object, but returns
                        // early if ct is cancelled; the next loop step then throws through
                        // ThrowIfCancellationRequested.
                        ct.WaitHandle.WaitOne(AK_VERSION_DATOBJ_DELAY.Value);
                    }
                }
            }
            //publish tx objects, ie. reset values we've updated initializing our internal state
            if (IncludeTxInRtrQuery)
            {
                foreach (var txMessage in tx)
                {
                    ct.ThrowIfCancellationRequested();
                    var canObjMessage = new CanObjMessage
                    {
                        Data = txMessage.Data,
                        Object = txMessage.Object,
                        Timestamp = DateTime.UtcNow
                    };
                    OnCanObjMessage(new CanObjMessageEventArgs(canObjMessage));
                }
            }
        }

        /// <summary>
        /// Backing store for REady property
        /// </summary>
        private bool? _IsReady;
        /// <summary>
        /// Gets/sets a value indicating whether the model is ready or not
        /// </summary>
        public bool? IsReady
        {
            get { return _IsReady; }
            set
            {
                // The ready event fires before PropertyChanged, and only when the value really
                // changes, including to or from null.
                if (value != _IsReady)
                {
                    _IsReady = value;
                    OnReady(new IsReadyEventArgs(value));
                    OnPropertyChanged("IsReady");
                }
            }
        }

        /// <summary>
        /// Defines the ready event and the event raiser
        /// </summary>
        public event ReadyEventHandler IsReadyChanged;

        /// <summary>
        /// Raises the Ready event
        /// </summary>
        protected virtual void OnReady(IsReadyEventArgs e)
        {
            Log.Info(() => "IsReady changed: " + e);
            var handlers = IsReadyChanged;
            if (handlers != null)
            {
                handlers(this, e);
            }
        }

        public TimeSpan? AK_VERSION_DATOBJ_DELAY { get; set; }
        public static readonly TimeSpan Default_AK_VERSION_DATOBJ_DELAY = TimeSpan.FromMilliseconds(500);
        #endregion

        #region Suspend/Resume
        public void Suspend(IEnumerable<ICanObj> objects)
        {
            var suspended = Suspended;
            foreach (var id in objects.Select(row => row.Id))
            {
                // Suspension is counted per id, so nested Suspend calls need the same number of
                // Resume calls; an id listed twice in one call is counted twice.
                if (suspended.ContainsKey(id))
                {
                    suspended[id]++;
                }
                else
                {
                    suspended[id] = 1;
                }
            }
        }

        public void Resume(IEnumerable<ICanObj> objects, Boolean publish = true, CancellationToken ct = default(CancellationToken))
        {
            var suspended = Suspended;
            var list = publish ? new List<ICanObjMessage>() : null;
            foreach (var id in objects.Select(row => row.Id))
            {
                if (suspended.ContainsKey(id))
                {
                    // Only the call that drops the count to zero removes the id and queues the
                    // last message for publishing; earlier calls just decrement. Ids that were
                    // never suspended are ignored.
                    if (suspended[id] > 1)
                    {
                        suspended[id]--;
                    }
                    else
                    {
                        suspended.Remove(id);
                        //we want to process last message later as it will fire events, so that the last event is not necessary of this object...
                        if (publish)
                        {
                            // Messages are collected first and published after all ids are
                            // resumed, so objects still marked suspended do not swallow them; the
                            // entry comes from CanObjModel by id and may be null if the model has
                            // none.
                            list.Add(CanObjModel[id]);
                        }
                    }
                }
            }
            if (publish)
            {
                foreach (var item in list)
                {
                    // Cancellation stops publishing the rest and then throws below; ids already
                    // removed stay resumed.
                    if (ct.IsCancellationRequested) { break; }
                    OnCanObjMessage(new CanObjMessageEventArgs(item));
                }
            }
            ct.ThrowIfCancellationRequested();
        }
        #endregion

        #region Performance Counting
        private void InitializePerformanceCounting()
        {
            try
            {
                // Counters are optional: without the CANoIP category all fields stay null, and
                // every use is guarded by a null check.
                if (!PerformanceCounterCategory.Exists("CANoIP"))
                {
                    return;
                }
                var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var assemblyProductAttribute = ((AssemblyProductAttribute[])(entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true))).Select(attribute => attribute).FirstOrDefault();
                // The instance is named after the entry assembly's product, falling back to the
                // executing assembly and then to "Default"; "[model]" is appended to every
                // instance name.
                var instanceName = !ReferenceEquals(assemblyProductAttribute, null) && !string.IsNullOrWhiteSpace(assemblyProductAttribute.Product) ? assemblyProductAttribute.Product : "Default";
                CANObjectsRxPerSec = PerformanceCounterCategory.CounterExists("CAN Objects Rx/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "CAN Objects Rx/sec", instanceName + "[model]", false) : null;
                CANObjectsRxFaultedPerSec = PerformanceCounterCategory.CounterExists("CAN Objects Rx Faulted/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "CAN Objects Rx Faulted/sec", instanceName + "[model]", false) : null;
                CANObjectsTxPerSec = PerformanceCounterCategory.CounterExists("CAN Objects Tx/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "CAN Objects Tx/sec", instanceName + "[model]", false) : null;
                CANObjectsTxFaultedPerSec = PerformanceCounterCategory.CounterExists("CAN Objects Tx Faulted/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "CAN Objects Tx Faulted/sec", instanceName + "[model]", false) : null;
                DATObjectsRxPerSec = PerformanceCounterCategory.CounterExists("DAT Objects Rx/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "DAT Objects Rx/sec", instanceName + "[model]", false) : null;
                DATObjectsRxFaultedPerSec = PerformanceCounterCategory.CounterExists("DAT Objects Rx Faulted/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "DAT Objects Rx Faulted/sec", instanceName + "[model]", false) : null;
                DATObjectsTxPerSec = PerformanceCounterCategory.CounterExists("DAT Objects Tx/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "DAT Objects Tx/sec", instanceName + "[model]", false) : null;
                DATObjectsTxFaultedPerSec = PerformanceCounterCategory.CounterExists("DAT Objects Tx Faulted/sec", "CANoIP") ? new PerformanceCounter("CANoIP", "DAT Objects Tx Faulted/sec", instanceName + "[model]", false) : null;
            }
            catch (Exception x)
            {
                // this may happen on asserts and additional instances, simply ignore...
                Log.Info(() => "Could not initialize performance counters. " + x);
            }
        }

        private PerformanceCounter CANObjectsRxPerSec;
        private PerformanceCounter CANObjectsRxFaultedPerSec;
        private PerformanceCounter CANObjectsTxPerSec;
        private PerformanceCounter CANObjectsTxFaultedPerSec;
        private PerformanceCounter DATObjectsRxPerSec;
        private PerformanceCounter DATObjectsRxFaultedPerSec;
        private PerformanceCounter DATObjectsTxPerSec;
        private PerformanceCounter DATObjectsTxFaultedPerSec;
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            var handlers = PropertyChanged;

            if (handlers != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                handlers(this, args);
            }
        }
        #endregion

        public override String ToString()
        {
            return Name + " (IsReady=" + IsReady + ")";
        }

        #region Declarations
        /// <summary>
        /// Provides access to DatObj's by their original objects DatObj definition
        /// </summary>
        protected internal readonly static IDictionary<IDatObj, Type> DatObjTypes = new Dictionary<IDatObj, Type>();
        /// <summary>
        /// Provides access to DatObjMessageEventArgs's by their original DatObjMessage's type
        /// </summary>
        protected internal readonly static IDictionary<Type, Type> DatObjMessageTypes = new Dictionary<Type, Type>();

        protected internal readonly static IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
