/*
 * Gives typed access to raw HID report bytes by fixed offset. Byte 1 of both input and output
 * reports holds the ProtocolCommand. Input reports also carry a 16-bit camera state in bytes 2–3,
 * so their payload starts at byte 4, while output reports start their payload at byte 2.
 * Multi-byte values are big-endian: high byte first. The subclasses only read and write the Data
 * array of the base report and add no state of their own.
 */
using System;
using System.Text;
using Evvovik.IO.Usb.Hid;

namespace Evvovik.Camera.FendeVan.NativeControl.ProtocolReports {
    using Version = System.Version;
    
    internal class OutputReport : HidOutputReport
    {
        public OutputReport(byte[] data)
            : base(data)
        {
        }


        /// <summary>
        /// The base constructor sizes the report; the command is then written to byte 1, so the
        /// length must be at least 2.
        /// </summary>
        public OutputReport(int outputReportLength, ProtocolCommand command)
            : base(outputReportLength)
        {
            this.Event = command;
        }

        public ProtocolCommand Event
        {
            get
            {
                // The byte is cast without checking, so an unknown value becomes an undefined
                // ProtocolCommand rather than an error.
                return (ProtocolCommand) this.Data[1];
            }
            set
            {
                this.Data[1] = (byte)value;
            }
        }

        public override String ToString()
        {
            var builder = new StringBuilder(this.Data.Length*2);
            foreach (var b in this.Data)
            {
                // Each byte becomes two lowercase hex digits, e.g. 0x0A becomes "0a", which is why
                // the builder's capacity is Length*2.
                builder.AppendFormat("{0:x2}", b);
            }

            return String.Format("{0} - {1}: {2}",this.GetType().Name, Event, builder);
        }
    }

    internal class FlagOutputReport : OutputReport
    {
        public FlagOutputReport(byte[] data) : base(data)
        {
        }

        public FlagOutputReport(int outputReportLength, ProtocolCommand command, bool flag) : base(outputReportLength, command)
        {
            this.Flag = flag;
        }

        public Boolean Flag
        {
            get
            {
                // Any nonzero byte reads as true, while the setter always writes exactly 0x01 or
                // 0x00.
                return this.Data[2] != 0;
            }
            set
            {
                this.Data[2] = value? (byte)0x01 : (byte)0x00;
            }
        }

    }

    internal class InputReport : HidInputReport
    {
        public InputReport(byte[] data) : base(data)
        {
        }

        public ProtocolCommand Event
        {
            get
            {
                return (ProtocolCommand) this.Data[1];
            }
            set
            {
                this.Data[1] = (byte)value;
            }
        }

        public CameraOperationState CameraState
        {
            get
            {
                UInt16 returnValue = 0;

                // Shifting the starting 0 does nothing; Data[2] ends up as the high byte and
                // Data[3] as the low byte, e.g. 0x01, 0x02 gives 0x0102 = 258.
                returnValue <<= 8;
                returnValue |= this.Data[2];
                returnValue <<= 8;
                returnValue |= this.Data[3];

                return (CameraOperationState) returnValue;
            }
            set
            {
                // Splits the value in the same high-then-low order the getter reads.
                this.Data[2] = (byte)(((UInt16)value >> 8) & 0xff);
                this.Data[3] = (byte)((UInt16)value & 0xff);
            }
        }


        public override String ToString()
        {
            var builder = new StringBuilder(this.Data.Length*2);
            foreach (var b in this.Data)
            {
                builder.AppendFormat("{0:x2}", b);
            }
            return String.Format("{0} - {1} ({2}): {3}", this.GetType().Name, Event, CameraState, builder);
        }
    }

    internal class HidVersionInputReport : InputReport
    {
        public HidVersionInputReport(byte[] data) : base(data)
        {
        }

        public Version HidVersion
        {
            get
            {
                // Byte 4 is the major version and byte 5 the minor; the private setter keeps only
                // the low 8 bits of each part.
                return new Version(this.Data[4],this.Data[5]);
            }
            private set
            {
                this.Data[4] = (byte)value.Major;
                this.Data[5] = (byte)value.Minor;
            }
        }
    }


    internal class LensPosInputReport : InputReport
    {
        public LensPosInputReport(byte[] data) : base(data)
        {
            
        }

        public UInt16 Value
        {
            get 
            {
                // Big-endian over bytes 4–5, e.g. 0x03, 0xE8 gives 1000.
                UInt16 returnValue = this.Data[4];
                returnValue <<= 8;
                returnValue |= this.Data[5];
                return returnValue;
            }
            set
            {
                this.Data[4] = (byte)((value>>8)&0xff);
                this.Data[5] = (byte)(value & 0xff);
            }
        }
    }

    internal class LensPosOutputReport : OutputReport
    {
        public LensPosOutputReport(byte[] data) : base(data)
        {
        }

        /// <summary>
        /// The command is fixed to SetLensPos, and the value goes in bytes 2–3 because output
        /// reports have no state field.
        /// </summary>
        public LensPosOutputReport(int outputReportLength, UInt16 value) : base(outputReportLength, ProtocolCommand.SetLensPos)
        {
            this.Value = value;
        }

       public UInt16 Value
        {
            get 
            {
                UInt16 returnValue = this.Data[2];
                returnValue <<= 8;
                returnValue |= this.Data[3];
                return returnValue;
            }
            set
            {
                this.Data[2] = (byte)((value>>8)&0xff);
                this.Data[3] = (byte)(value & 0xff);
            }
        }
    }

    internal class SerialInputReport : InputReport
    {
        public SerialInputReport(byte[] data) : base(data)
        {
        }

        public SerialAttributes SerialAttributes
        {
            get
            {
                // Builds a 24-bit serial from bytes 4–6, e.g. 0x01, 0x00, 0x02 gives 65538; byte 7
                // is the month and byte 8 the year.
                UInt32 serial = this.Data[4];
                serial <<= 8;
                serial |= this.Data[5];
                serial <<= 8;
                serial |= this.Data[6];
                return new SerialAttributes(serial,this.Data[7],this.Data[8]);
            }
            set
            {
                // Only the low 24 bits of SerialNumber are written; any higher bits are dropped.
                this.Data[4] = (byte)((value.SerialNumber>>16)&0xff);
                this.Data[5] = (byte)((value.SerialNumber>>8)&0xff);
                this.Data[6] = (byte)(value.SerialNumber & 0xff);
                this.Data[7] = value.ProductionMonth;
                this.Data[8] = value.ProductionYear;
            }
        }
    }
    internal class CamVersionsInputReport : InputReport
    {
        public CamVersionsInputReport(byte[] data) : base(data)
        {
        }


        /// <summary>
        /// Firmware version is in bytes 4–5, hardware version in bytes 6–7 and the camera type in
        /// byte 8.
        /// </summary>
        public Version FirmwareVersion
        {
            get
            {
                return new Version(this.Data[4],this.Data[5]);
            }
            private set
            {
                this.Data[4] = (byte)value.Major;
                this.Data[5] = (byte)value.Minor;
            }
        }

        public Version HardwareVersion
        {
            get
            {
                return new Version(this.Data[6],this.Data[7]);
            }
            private set
            {
                this.Data[6] = (byte)value.Major;
                this.Data[7] = (byte)value.Minor;
            }
        }

        public Byte CameraType
        {
            get
            {
                return this.Data[8];                
            }
            private set
            {
                this.Data[8] = value;
            }
        }

    }

}
