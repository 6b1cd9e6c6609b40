/*
 * Holds a serial number with its production month and year, as decoded by SerialInputReport from
 * bytes 4–8 of a report. The values are set once in the constructor and can only be read
 * afterwards.
 */
using System;

namespace Evvovik.Camera.FendeVan.NativeControl
{
    public class SerialAttributes
    {
        private UInt32 m_SerialNumber  = 0;
        private byte m_ProductionMonth = Byte.MinValue;
        private byte m_ProductionYear = Byte.MinValue;

        public UInt32 SerialNumber
        {
            get { return m_SerialNumber; }
        }

        public Byte ProductionMonth
        {
            get { return m_ProductionMonth; }
        }

        public Byte ProductionYear
        {
            get { return m_ProductionYear; }
        }

        public SerialAttributes(UInt32 serialNo, Byte month, Byte year)
        {
            m_ProductionMonth = month;
            m_ProductionYear = year;
            m_SerialNumber = serialNo;
        }

        public override string ToString()
        {
            // e.g. serial 65538, month 3, year 15 gives "S/N:65538 [Production Month.Year:3.15]".
            return String.Concat("S/N:", m_SerialNumber, " [Production Month.Year:", m_ProductionMonth, ".",
                                 m_ProductionYear, "]");
        }
    }
}
