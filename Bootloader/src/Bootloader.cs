/*
 * Reads a firmware image file, checks its length and trailing checksum, takes a text description
 * and an info block from its fixed header, and turns the flash records that follow into a list of
 * eight-byte command packets in ZielBuffer. ImageLaden must succeed first, because it sets
 * privImageGeladen and the packet count that the other public methods check. A caller then
 * alternates between two methods: PaketAbholen hands out the next packet and sets how many camera
 * replies it expects, and AntwortpaketUebergeben counts those replies down. After the first
 * packet, the next one is released only when every reply for the previous packet has been passed
 * in. ImageReset rewinds to the first packet without reading the file again, and every error
 * returns a numeric code with a matching message in FehlerText.
 */
using System;
using Microsoft.VisualBasic;

namespace Bootloader
{
    /// <summary>
    /// Each instance holds one converted image and one transfer position, shared by all its
    /// methods.
    /// </summary>
    public class Bootloader
    {

        //***************************************************************************
        private string privVersion = "1.0";
        public string Version
        {
            get
            {
                return privVersion;
            }
        }

        //***************************************************************************
        private tImageInfo privImageInfo;
        /// <summary>
        /// Returns a copy of the struct, so changes a caller makes to it do not reach the loaded
        /// image.
        /// </summary>
        public tImageInfo ImageInfo
        {
            get
            {
                return privImageInfo;
            }

        }

        //***************************************************************************
        private string privFehlerText = "";
        /// <summary>
        /// Holds the message of the last failing call; ImageLaden clears it on entry, and
        /// successful calls of the other methods leave it unchanged.
        /// </summary>
        public string FehlerText
        {
            get
            {
                return privFehlerText;
            }
        }

        //***************************************************************************
        private bool privImageGeladen = false;
        /// <summary>
        /// True only after ImageLaden has returned 0; every later call to ImageLaden sets it to
        /// false before doing anything else.
        /// </summary>
        public bool ImageGeladen
        {
            get
            {
                return privImageGeladen;
            }
        }

        //***************************************************************************
        private int privAnzPaketeImBuffer = 0;
        /// <summary>
        /// Total packets built, including the reset, header, footer and end packets; the int is
        /// returned boxed, so callers must cast it.
        /// </summary>
        public object AnzPaketeImBuffer
        {
            get
            {
                return privAnzPaketeImBuffer;
            }
        }

        //***************************************************************************
        private string privImageBeschreibung = "";
        /// <summary>
        /// Bytes 0 to 980 of the file, one character per byte, returned boxed as object.
        /// </summary>
        public object ImageBeschreibung
        {
            get
            {
                return privImageBeschreibung;
            }
        }

        //Prozeduren ******************************************************************

        //********************
        private byte[] Buffer;
        /// <summary>
        /// File length in bytes; Buffer has one element more than this.
        /// </summary>
        private int AnzBuffer = 0;
        /// <summary>
        /// One row per packet, eight bytes each; ImageLaden checks that every record fits before it
        /// writes that record's rows.
        /// </summary>
        private byte[,] ZielBuffer = new byte[200001, 8];
        /// <summary>
        /// While loading, this is the next free row; once loading is done, it is the index of the
        /// next packet PaketAbholen hands out.
        /// </summary>
        private int PosZielBuffer = 0;

        /// <summary>
        /// Number of replies still expected for the packet handed out last.
        /// </summary>
        private int AntwortZaehler = 0;

        private bool PaketDebug = true;

        //***************************************************************************
        private void ZielBufferEintrag(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7)
        {
            // Writes one packet row and moves to the next row; the caller must already have
            // reserved the row through the space check in ImageLaden.
            ZielBuffer[PosZielBuffer, 0] = b0;
            ZielBuffer[PosZielBuffer, 1] = b1;
            ZielBuffer[PosZielBuffer, 2] = b2;
            ZielBuffer[PosZielBuffer, 3] = b3;
            ZielBuffer[PosZielBuffer, 4] = b4;
            ZielBuffer[PosZielBuffer, 5] = b5;
            ZielBuffer[PosZielBuffer, 6] = b6;
            ZielBuffer[PosZielBuffer, 7] = b7;
            PosZielBuffer += 1;
        }

        //***************************************************************************
        //Parameter: DateinameUndPfad As String
        //Return Wert: 0    : kein Fehler
        //             1001 : Datei nicht gefunden
        //             1002 : Datei kann nicht gelesen werden
        //             1003 : falsches Dateiformat

        public int ImageLaden(ref string DateinameUndPfad)
        {
            System.IO.FileStream Dateistrom;
            System.IO.BinaryReader Binarystrom;
            UInt32 ReadCRCSumme;
            UInt32 CalcCRCSumme = 0;

            UInt32 ZielAdresse, Zieladresse2;
            uint Datenlange;
            int AnzPakete;

            int i;
            int Pos;

            int Pos2;

            byte[] Paketdaten1 = new byte[8];
            int Paketdaten1Pos = 0;

            // State is cleared first, so a load that fails at any point leaves ImageGeladen false
            // and no packets to hand out.
            PosZielBuffer = 0;
            privFehlerText = "";
            privImageGeladen = false;
            privAnzPaketeImBuffer = 0;
            AntwortZaehler = 0;

            privImageInfo.Version = 0;
            privImageInfo.Revision = 0;
            privImageInfo.KameraTyp = 0;
            privImageInfo.Tag = 0;
            privImageInfo.Monat = 0;
            privImageInfo.Jahr = 0;
            privImageInfo.SeriennummerKamera = 0;

            //Prüfen ob Datei vorhanden ist
            if (!System.IO.File.Exists(DateinameUndPfad))
            {
                privFehlerText = "1001: Die Image-Datei \"" + DateinameUndPfad + "\" konnte nicht gefunden werden.";
                return 1001;
            }

            //File einlesen
            try
            {
                // FileMode.Open needs an existing file; the Exists check above gives missing files
                // their own code, 1001.
                Dateistrom = new System.IO.FileStream(DateinameUndPfad, System.IO.FileMode.Open);
                Binarystrom = new System.IO.BinaryReader(Dateistrom);
                // A file that cannot be opened, or one larger than int.MaxValue bytes (Convert.ToInt32
                // throws), ends in 1002.
                Buffer = new byte[Convert.ToInt32(Dateistrom.Length) + 1];
                AnzBuffer = Convert.ToInt32(Dateistrom.Length);
                Binarystrom.Read(Buffer, 0, Convert.ToInt32(Dateistrom.Length));
                Binarystrom.Close();
                Dateistrom.Close();
                Binarystrom = null;
                Dateistrom = null;
            }
            catch (Exception ex)
            {
                privFehlerText = "1002: Die Image-Datei kann nicht eingelesen werden.";
                return 1002;
            }

            //Header analysieren
            if (AnzBuffer < 1014)
            {
                // A file under 1014 bytes cannot hold header bytes 0 to 1009 plus the four
                // checksum bytes.
                privFehlerText = "1003: Die Image-Datei ist beschädigt oder hat ein falsches Format.";
                return 1003;
            }
            ReadCRCSumme = 0;
            CalcCRCSumme = 0;
            // The checksum is the plain sum of every byte except the last four, which hold it.
            for (i = 0; i <= AnzBuffer - 5; i++)
            {
                CalcCRCSumme = CalcCRCSumme + Buffer[i];
            }
            // Trailer read big-endian; for example, data bytes 1, 2, 3 followed by 00 00 00 06
            // pass.
            ReadCRCSumme = (uint)(Buffer[AnzBuffer - 4] << 24) + (uint)(Buffer[AnzBuffer - 3] << 16) + (uint)(Buffer[AnzBuffer - 2] << 8) + Buffer[AnzBuffer - 1];
            if (CalcCRCSumme != ReadCRCSumme)
            {
                privFehlerText = "1003: Die Image-Datei ist beschädigt oder hat ein falsches Format.";
                return 1003;
            }

            //Bsehreibung auslesen
            privImageBeschreibung = "";
            for (i = 0; i <= 980; i++)
            {
                privImageBeschreibung = privImageBeschreibung + Microsoft.VisualBasic.Strings.Chr(Buffer[i]).ToString();
            }

            // Header fields come from fixed offsets; the serial number is big-endian over bytes
            // 1006 to 1009, and a value of 0 means the image is not tied to one camera.
            privImageInfo.Version = Buffer[1000];
            privImageInfo.Revision = Buffer[1001];
            privImageInfo.KameraTyp = Buffer[1002];
            privImageInfo.Tag = Buffer[1003];
            privImageInfo.Monat = Buffer[1004];
            privImageInfo.Jahr = Buffer[1005];
            privImageInfo.SeriennummerKamera = (uint)(Buffer[1006] << 24) + (uint)(Buffer[1007] << 16) + (uint)(Buffer[1008] << 8) + Buffer[1009];

            //Flashwerte in Paketbuffer umrechnen
            AnzPakete = 0;
            // Flash records start at offset 1086; bytes 1010 to 1085 are not read.
            Pos = 1086;

            PosZielBuffer = 0;
            ZielBufferEintrag(14, 0, 0, 0, 0, 0, 0, 0);     //reset
            ZielBufferEintrag(90, 1, 0, 0, 0, 0, 0, 0);     //TCP Header

            // Each record has a 4-byte address, 4 more header bytes, a 4-byte length, and then its
            // data; the loop stops when Pos reaches the checksum at AnzBuffer - 4.
            while (Pos < AnzBuffer - 4)
            {
                //Adresse und Datenanzahl auslesen
                if (Pos + 12 > AnzBuffer - 4)
                {
                    privFehlerText = "1003: Die Image-Datei ist beschädigt oder hat ein falsches Format.";
                    return 1003;
                }
                // Both values are big-endian; bytes Pos + 4 to Pos + 7 are not parsed and are sent
                // as the first write bytes.
                ZielAdresse = (uint)(Buffer[Pos + 0] << 24) + (uint)(Buffer[Pos + 1] << 16) + (uint)(Buffer[Pos + 2] << 8) + Buffer[Pos + 3];
                Datenlange = (uint)(Buffer[Pos + 8] << 24) + (uint)(Buffer[Pos + 9] << 16) + (uint)(Buffer[Pos + 10] << 8) + Buffer[Pos + 11];
                // The sum uses long, so a length near 2^32 cannot wrap before the comparison; the
                // record must end at or before the checksum.
                if ((long)Pos + 12L + Datenlange > (AnzBuffer - 4))
                {
                    privFehlerText = "1003: Die Image-Datei ist beschädigt oder hat ein falsches Format.";
                    return 1003;
                }

                //Anzahl der mitzuliefernden Löschetzpakete berechnen (aufgerundet)
                if ((Datenlange + 8.0) / 4096.0 == Microsoft.VisualBasic.Conversion.Int((Datenlange + 8.0) / 4096.0))
                {
                    // Erase count is (Datenlange + 8) / 4096 rounded up; Datenlange 4088 gives
                    // exactly 1.
                    AnzPakete = (int)Math.Round(Microsoft.VisualBasic.Conversion.Int((Datenlange + 8.0) / 4096.0));
                }
                else
                {
                    // Datenlange 4089 gives 4097 / 4096, so the count becomes 2.
                    AnzPakete = (int)Math.Round(Microsoft.VisualBasic.Conversion.Int((Datenlange + 8.0) / 4096.0) + 1.0);
                }

                //Platz im Paketbuffer prüfen (Löschpakete, Header, Programmierpakete, Footer und Ende)
                if ((long)PosZielBuffer + AnzPakete + 1L + ((long)Datenlange + 9L + 5L) / 6L + 2L > ZielBuffer.GetLength(0))
                {
                    // An image too large for ZielBuffer is also reported as 1003. The check counts
                    // the erase rows, one header row, (Datenlange + 14) / 6 write rows (never
                    // fewer than the rows actually written), and two rows for footer and end; for
                    // Datenlange 3 that is 1 + 1 + 2 + 2 = 6.
                    privFehlerText = "1003: Die Image-Datei ist beschädigt oder hat ein falsches Format.";
                    return 1003;
                }

                //Lösch-Kommandos eintragen
                Zieladresse2 = ZielAdresse;
                // There is one erase packet (command 93) per 4096-byte step from the record
                // address, with the address big-endian in bytes 2 to 5; two packets at address
                // 65536 cover 65536 and 69632.
                for (i = 1; i <= AnzPakete; i++)
                {
                    ZielBufferEintrag(93, 0, (byte)((Zieladresse2 >> 24) & 255ul), (byte)((Zieladresse2 >> 16) & 255ul), (byte)((Zieladresse2 >> 8) & 255ul), (byte)(Zieladresse2 & 255ul), 0, 0);
                    Zieladresse2 = Zieladresse2 + 4096;
                }

                // Each record gets its own header packet, which carries that record's start
                // address.
                ZielBufferEintrag(90, 1, (byte)((ZielAdresse >> 24) & 255ul), (byte)((ZielAdresse >> 16) & 255ul), (byte)((ZielAdresse >> 8) & 255ul), (byte)(ZielAdresse & 255ul), 0, 0);     //TCP Header

                //Programmierbefehle eintragen
                Pos2 = Pos + 4;
                Paketdaten1Pos = 0;
                // A fresh array per record means the first packet of a record starts from zeros.
                Paketdaten1 = new byte[7];
                // Sends bytes Pos + 4 through Pos + Datenlange + 11, the record's last byte, which
                // is Datenlange + 8 bytes at six per write packet. For example, Datenlange 3 gives
                // 11 bytes and two packets.
                while ((Pos2 < Pos + Datenlange + 12))
                {
                    Paketdaten1[Paketdaten1Pos] = Buffer[Pos2];

                    Pos2 = Pos2 + 1;
                    Paketdaten1Pos += 1;
                    if (Paketdaten1Pos == 6)
                    {
                        // Byte 1 holds the value 6, and the six collected bytes fill bytes 2 to 7.
                        ZielBufferEintrag(92, 6, Paketdaten1[0], Paketdaten1[1], Paketdaten1[2], Paketdaten1[3], Paketdaten1[4], Paketdaten1[5]);
                        Paketdaten1Pos = 0;
                    }
                }
                // A partial last group is still sent as a write packet with length field 6.
                if (Paketdaten1Pos != 0)
                {
                    ZielBufferEintrag(92, 6, Paketdaten1[0], Paketdaten1[1], Paketdaten1[2], Paketdaten1[3], Paketdaten1[4], Paketdaten1[5]);
                }


                // The next record starts after the 12 header bytes and Datenlange data bytes.
                Pos = (int)(Pos + Datenlange + 12);
            }

            ZielBufferEintrag(90, 0, 0, 0, 0, 0, 0, 0);     //TCP Footer
            ZielBufferEintrag(94, 0, 0, 0, 0, 0, 0, 0);     //Kommunikation Beenden
            AntwortZaehler = 0;

            //Arbeitsvariablen zur Verarbeitung der Pakete zurücksetzen
            privAnzPaketeImBuffer = PosZielBuffer;
            // Rewinds the cursor so PaketAbholen starts with the reset packet; one record with
            // Datenlange 3 gives 2 + 1 + 1 + 2 + 2 = 8 packets.
            PosZielBuffer = 0;
            privImageGeladen = true;

            return 0;
        }


        //***************************************************************************
        //Parameter: -
        //Return Wert: 0    : kein Fehler
        //             1004 : fehlendes Image

        public int ImageReset()
        {
            // The packet list is kept and only the cursor is rewound; any replies still expected
            // are dropped.
            if (!privImageGeladen)
            {
                privFehlerText = "1004: Es wurde kein Firmware-Image geladen. Bitte laden Sie erst ein Firmware-Image.";
                return 1004;
            }

            PosZielBuffer = 0;
            AntwortZaehler = 0;

            return 0;
        }

        //***************************************************************************
        //Parameter: ref Paket As Byte()
        //           ref VerbleibendePakete As Integer
        //           ref ErwarteteAntwortpakete As Integer
        //Return Wert: 0    : kein Fehler
        //             1004 : Image Fehlt
        //             1005 : Ende der Paketliste erreicht
        //             1006 : Antwortpaket nicht abgeholt

        //****************

        public int PaketAbholen(
            ref byte[] Paket,
            ref int VerbleibendePakete,
            ref int ErwarteteAntwortpakete)
        {
            int i;

            //Prüfen ob Image geladen ist
            if (!privImageGeladen)
            {
                privFehlerText = "1004: Es wurde kein Firmware-Image geladen. Bitte laden Sie erst ein Firmware-Image.";
                return 1004;
            }

            //Prüfen ob überhaupt noch Pakete verfügbar sind
            if (PosZielBuffer >= privAnzPaketeImBuffer)
            {
                privFehlerText = "1005: Das Ende des Image-Buffers ist erreicht. Es stehen keine weiteren Pakete zur Übertragung bereit.";
                return 1005;
            }

            //Prüfen ob das Antwortpaket der letzten Lieferung abgeholt wurde
            if ((PosZielBuffer > 0) & (AntwortZaehler > 0))
            {
                // This check is skipped for the first packet; for any later packet, every reply
                // counted in AntwortZaehler must already have been passed in.
                privFehlerText = "1006: Das Antwortpaket der Kamera wurde nach dem Abholen des letzten Pakets nicht übergeben. Bitte übergeben Sie erst das Antwortpaket bevor Sie das nächste Paket abholen.";
                return 1006;
            }

            //Die nächsten Pakete holen
            for (i = 0; i <= 7; i++)
            {
                // The caller's array is filled in place and must hold at least eight elements.
                Paket[i] = ZielBuffer[PosZielBuffer, i];
            }

            //Anzahl der nun folgenden Antwortpakete
            if (Paket[0] == 93)
            {
                // Erase packets (command 93) expect two replies; every other packet expects one.
                ErwarteteAntwortpakete = 2;
            }
            else
            {
                ErwarteteAntwortpakete = 1;
            }

            AntwortZaehler = ErwarteteAntwortpakete;

            // With 8 packets, handing out index 0 leaves 7 and the last leaves 0; the call after
            // that returns 1005.
            VerbleibendePakete = privAnzPaketeImBuffer - (PosZielBuffer + 1);

            PosZielBuffer = PosZielBuffer + 1;

            return 0;
        }

        //***************************************************************************
        //Parameter: ref Paket As Byte()
        //Return Wert: 0    : kein Fehler
        //             1004 : fehlendes Image (Kein Paket erwartet)

        public int AntwortpaketUebergeben(ref byte[] Paket)
        {
            //Prüfen ob Image geladen ist
            if (!privImageGeladen)
            {
                privFehlerText = "1004: Es wurde kein Firmware-Image geladen. Bitte laden Sie erst ein Firmware-Image.";
                return 1004;
            }

            //Prüfen ob ein Paket erwartet wird
            if (AntwortZaehler == 0)
            {
                privFehlerText = "1007: Es wird kein Antwortpaket erwartet. Ein Antwortpaket wird nur erwartet, wenn zuvor ein Paket zur Übertragung an die Kamera abygeholt wurde.";
                return 1007;
            }

            // The counter drops before the content check, so a reply that is rejected below still
            // counts as received.
            AntwortZaehler = AntwortZaehler - 1;

            if (Paket[0] == 14)
            {
                // A reply starting with 14 carries a 24-bit serial in bytes 3 to 5, which is
                // compared with the header serial unless that serial is 0.
                UInt32 RetSn = (uint)(Paket[3] << 16) + (uint)(Paket[4] << 8) + Paket[5];
                if ((RetSn != ImageInfo.SeriennummerKamera) & (ImageInfo.SeriennummerKamera != 0))
                {
                    // A mismatch rewinds the transfer to the first packet, but the image stays
                    // loaded.
                    PosZielBuffer = 0;
                    AntwortZaehler = 0;
                    privFehlerText = "1008: Das Firmware-Image ist an die Kamera mit der Seriennummer " + ImageInfo.SeriennummerKamera.ToString() + " gebunden und kann nichtauf die Kamera mit der Seriennummer " + RetSn.ToString() + " übertragen werden.";
                    return 1008;
                }
            }

            return 0;
        }

    }

    /// <summary>
    /// ImageLaden sets only the first seven fields; the Reserve fields keep their default value,
    /// zero.
    /// </summary>
    public struct tImageInfo
    {
        public byte Version;
        public byte Revision;
        public byte KameraTyp;
        public byte Tag;
        public byte Monat;
        public byte Jahr;
        public UInt32 SeriennummerKamera;

        public UInt64 Reserve0;
        public UInt64 Reserve1;
        public UInt64 Reserve2;
        public UInt64 Reserve3;
        public UInt64 Reserve4;
        public UInt64 Reserve5;
        public UInt64 Reserve6;
        public UInt64 Reserve7;
        public UInt64 Reserve8;
        public UInt32 Reserve9;
    }
}
