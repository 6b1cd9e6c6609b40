/*
 * Tests CompositeObjModel, which couples a CAN object model (ids and bit layouts) with a data
 * object model (typed properties). It uses a small test pair: a received object carrying
 * Temperature and Flag, and a transmitted object carrying Speed. An incoming CanMessage is split
 * into values that set the properties and raise PropertyChanged. Setting a transmitted property
 * goes the other way and raises CanMessage, which Create collects into the sent list. Further
 * tests cover answers to remote requests, counted Suspend/Resume, the unsigned encoding of dates
 * and versions, and the version model that reports the unit's version and type.
 */
namespace Evvovik.Tests.CanDatObj
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Evvovik.Can;
    using Evvovik.DentalUnitControl.CanDatObj;
    using Xunit;

    public class CompositeObjModelTests
    {
        // Indexes apart from the version model's (0, 1): data objects compare by Index.
        internal static readonly DatObj Temperature = new DatObj(110, "TEST_RX__TEMPERATURE", 0, 8, typeof(byte));
        internal static readonly DatObj Flag = new DatObj(111, "TEST_RX__FLAG", 9, 1);
        /// <summary>
        /// Speed occupies 12 bits from bit 4 of TEST_TX, so every expected Speed payload below is
        /// the value shifted left by 4 and stored little-endian.
        /// </summary>
        internal static readonly DatObj Speed = new DatObj(112, "TEST_TX__SPEED", 4, 12, typeof(ushort));
        internal static readonly CanObj RxObj = new CanObj(110, "TEST_RX", 0x310, CanDirection.Rx, 2, Temperature, Flag);
        internal static readonly CanObj TxObj = new CanObj(111, "TEST_TX", 0x320, CanDirection.Tx, 2, Speed);

        internal class TestCanObjModel : CanObjModelBase
        {
            public TestCanObjModel() : base(RxObj, TxObj) { }
        }

        internal class TestDatObjModel : DatObjModelBase
        {
            private byte? _Temperature;
            private bool? _Flag;
            private ushort? _Speed;

            /// <summary>
            /// Each setter raises the change only when the value differs, which keeps a repeated
            /// equal assignment from producing a second CAN message.
            /// </summary>
            public byte? TEST_RX__TEMPERATURE { get { return _Temperature; } set { if (value != _Temperature) { _Temperature = value; OnDatObjPropertyChanged(new DatObjPropertyChangedEventArgs<byte?>(Temperature, value)); } } }
            public bool? TEST_RX__FLAG { get { return _Flag; } set { if (value != _Flag) { _Flag = value; OnDatObjPropertyChanged(new DatObjPropertyChangedEventArgs<bool?>(Flag, value)); } } }
            public ushort? TEST_TX__SPEED { get { return _Speed; } set { if (value != _Speed) { _Speed = value; OnDatObjPropertyChanged(new DatObjPropertyChangedEventArgs<ushort?>(Speed, value)); } } }

            /// <summary>
            /// Only the received properties are reset; Speed keeps its last value.
            /// </summary>
            public override void Initialize(CancellationToken ct = default(CancellationToken))
            {
                TEST_RX__TEMPERATURE = null;
                TEST_RX__FLAG = null;
            }

            public override void ProcessDatObjMessage(IDatObjMessage message)
            {
                // Tags holds the message while the property is updated. The finally pops it even
                // when a cast throws, keeping pushes and pops paired.
                Tags.Push(message);
                try
                {
                    // Objects are matched by reference to the static definitions, and the boxed
                    // value is unboxed to the property's exact type, so a value of any other type
                    // throws InvalidCastException.
                    if (ReferenceEquals(message.Object, Temperature)) TEST_RX__TEMPERATURE = (byte)message.Value;
                    else if (ReferenceEquals(message.Object, Flag)) TEST_RX__FLAG = (bool)message.Value;
                    else if (ReferenceEquals(message.Object, Speed)) TEST_TX__SPEED = (ushort)message.Value;
                }
                finally
                {
                    Tags.Pop();
                }
            }
        }

        private static CompositeObjModel<TestCanObjModel, TestDatObjModel> Create(List<CanMessage> sent)
        {
            var model = new CompositeObjModel<TestCanObjModel, TestDatObjModel>(new TestCanObjModel(), new TestDatObjModel());
            model.CanMessage += (sender, e) => sent.Add(e.CanMessage);
            return model;
        }

        [Fact]
        public void ReceivedCanMessageUpdatesTheDataObjectsAndRaisesTheirChange()
        {
            var sent = new List<CanMessage>();
            var model = Create(sent);
            var changed = new List<string>();
            model.DatObjModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Byte 0 is 0x2A, so Temperature becomes 42. Byte 1 is 0x02, which sets bit 9 overall,
            // so Flag becomes true. Id 0x7FF belongs to no object and must change nothing.
            model.HandleCanMessage(this, new CanMessageEventArgs(new CanMessage { Id = 0x310, Data = new byte[] { 0x2A, 0x02 } }));
            model.ProcessCanMessage(new CanMessage { Id = 0x7FF, Data = new byte[] { 0x01, 0x01 } });

            Assert.Equal((byte?)0x2A, model.DatObjModel.TEST_RX__TEMPERATURE);
            Assert.Equal(true, model.DatObjModel.TEST_RX__FLAG);
            // The two changes are raised with Flag before Temperature, and this assertion pins
            // that order down.
            Assert.Equal(new[] { "TEST_RX__FLAG", "TEST_RX__TEMPERATURE" }, changed);
            Assert.Empty(sent);
        }

        [Fact]
        public void DataObjectChangeProducesTheCanMessageOnce()
        {
            var sent = new List<CanMessage>();
            var model = Create(sent);

            // 0x123 shifted by 4 is 0x1230, sent little-endian as 0x30 0x12. The second, equal
            // assignment is dropped by the setter, so only one message goes out.
            model.DatObjModel.TEST_TX__SPEED = 0x123;
            model.DatObjModel.TEST_TX__SPEED = 0x123;

            var message = Assert.Single(sent);
            Assert.Equal(0x320, message.Id);
            Assert.Equal(CanMessageType.Message, message.Type);
            Assert.Equal(new byte[] { 0x30, 0x12 }, message.Data);
        }

        [Fact]
        public void RemoteRequestIsAnsweredWithTheLastDataUnlessSwitchedOff()
        {
            var sent = new List<CanMessage>();
            var model = Create(sent);
            model.DatObjModel.TEST_TX__SPEED = 0x0FF;
            sent.Clear();

            // A remote request on 0x320 is answered with the payload for Speed 0x0FF (0xFF0, sent
            // as 0xF0 0x0F). Once RespondRtr is off, the same request gets no answer, and the
            // requests' zero data never overwrites Speed.
            model.ProcessCanMessage(new CanMessage { Id = 0x320, Type = CanMessageType.Request, Data = new byte[2] });
            model.RespondRtr = false;
            model.ProcessCanMessage(new CanMessage { Id = 0x320, Type = CanMessageType.Request, Data = new byte[2] });

            Assert.Equal(new byte[] { 0xF0, 0x0F }, Assert.Single(sent).Data);
            Assert.Equal((ushort?)0x0FF, model.DatObjModel.TEST_TX__SPEED);
        }

        [Fact]
        public void SuspendedObjectsSendNothingUntilTheLastResumePublishesThem()
        {
            var sent = new List<CanMessage>();
            var model = Create(sent);

            // Suspensions are counted: two Suspend calls need two Resume calls. A change made
            // meanwhile is published only on the last Resume, where 7 shifted by 4 gives 0x70
            // 0x00.
            model.Suspend(new[] { TxObj });
            model.Suspend(new[] { TxObj });
            model.DatObjModel.TEST_TX__SPEED = 7;
            model.Resume(new[] { TxObj });
            Assert.Empty(sent);
            model.Resume(new[] { TxObj });

            Assert.Equal(new byte[] { 0x70, 0x00 }, Assert.Single(sent).Data);
        }

        [Fact]
        public void DatesAndVersionsWithTheTopBitSetEncodeUnsigned()
        {
            // Both expected values have bit 31 set, and the assertions check they come out as
            // positive 64-bit numbers, not sign-extended. A version encodes as major shifted left
            // by 20 plus minor: 2.5 gives 0x00200005, and 2048.1 gives 0x80000000 + 1.
            Assert.Equal(0x00000000A0420000UL, new DateTime(2040, 1, 1).Encode<ulong>());
            Assert.Equal(0x0000000080000001UL, new Version(2048, 1).Encode<ulong>());
        }

        [Fact]
        public void VersionModelReportsTheUnitsVersionAndType()
        {
            var model = new NotifyVersionCompositeObjModel();
            VersionEventArgs reported = null;
            model.DatObjModel.VersionChanged += (sender, e) => reported = e;

            // 2.5 (0x00200005) at bits 1-32, unit type 2 at bits 33-38
            model.ProcessCanMessage(new CanMessage { Id = NotifyVersionCanObjModel.CanObjDefinition.AK_VERSION_DATOBJ.Id, Data = new byte[] { 0x0A, 0x00, 0x40, 0x00, 0x04 } });

            Assert.Equal(new Version(2, 5), reported.Version);
            Assert.Equal(UnitType.Sinius, reported.UnitType);
        }
    }
}
