/*
 * Decodes a raw byte field into a serial number, normalizes it, and throws
 * InvalidSerialNoException unless it fits one of two accepted forms. The base class compares,
 * hashes and tests equality by ToString text, so serial numbers built from differently padded
 * bytes with the same characters are equal.
 */
using System;

namespace LANRONIX.Device
{
    abstract class SerialNo : IEquatable<SerialNo>
    {
        public static bool operator ==(SerialNo a, SerialNo b)
        {
            // A null left side equals only another null; otherwise Equals handles a null right
            // side.
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);

            return a.Equals(b);
        }
        public static bool operator !=(SerialNo a, SerialNo b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is SerialNo && Equals(obj as SerialNo);
        }

        public override int GetHashCode()
        {
            // Hashing the same text that Equals compares keeps equal serial numbers in one hash
            // bucket.
            return ToString().GetHashCode();
        }

        public bool Equals(SerialNo other)
        {
            return !ReferenceEquals(other, null) && ToString().Equals(other.ToString());
        }
    }

    class SerialNoNew : SerialNo
    {
        private readonly string _serialNo = "";

        public SerialNoNew(byte[] data)
        {
            string str = System.Text.Encoding.ASCII.GetString(data);
            // Only NUL padding is trimmed from the ends, but every space is removed, so "12 345
            // 6789\0\0" becomes "123456789".
            _serialNo = str.Trim(new char[] { '\0' }).Replace(" ", null);
            char[] c = _serialNo.ToCharArray();
            // Thirteen-character form: five uppercase letters or digits, a letter A to Y, a letter
            // A to L, then five letters or digits from index 8.
            if (c.Length == 13)
            {
                for (int i = 0; i < 5; i++)
                {
                    if ((c[i] < 'A' || c[i] > 'Z') && (c[i] < '0' || c[i] > '9'))
                    {
                        throw new InvalidSerialNoException();
                    }
                }
                if (c[5] < 'A' || c[5] > 'Y')
                {
                    throw new InvalidSerialNoException();
                }
                if (c[6] < 'A' || c[6] > 'L')
                {
                    throw new InvalidSerialNoException();
                }
                for (int i = 8; i < 13; i++)
                {
                    if ((c[i] < 'A' || c[i] > 'Z') && (c[i] < '0' || c[i] > '9'))
                    {
                        throw new InvalidSerialNoException();
                    }
                }
            }
            else if (c.Length == 9)
            {
                // The nine-character form must be all digits.
                for (int i = 0; i < 9; i++)
                {
                    if (c[i] < '0' || c[i] > '9')
                    {
                        throw new InvalidSerialNoException();
                    }
                }
            }
            else
            {
                // Any other length, including empty input, is rejected.
                throw new InvalidSerialNoException();
            }
        }

        public override string ToString()
        {
            return _serialNo;
        }
    }

    class SerialNoOld : SerialNo
    {
        private readonly string _serialNo;

        /// <summary>
        /// Takes the BCD year, then day/tour and number, each low byte first, as OldEolData gives
        /// them, and writes them as ten digits: year, day/tour, number.
        /// </summary>
        public SerialNoOld(byte[] data)
        {
            foreach (byte b in data)
            {
                if ((b & 0xf) > 0x9 || (b >> 4) > 0x9)
                {
                    throw new InvalidSerialNoException();
                }
            }
            _serialNo = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X2}{2:X2}{1:X2}{4:X2}{3:X2}", data[0], data[1], data[2], data[3], data[4]);
        }

        public override string ToString()
        {
            return _serialNo;
        }
    }
}
