/*
 * Holds the header fields of one archive entry: the relative name and its byte length, sizes,
 * method, a flag, a 16-byte checksum buffer and two timestamps. Each timestamp is kept as a packed
 * int and is exposed both raw and as a DateTime. The DateTime properties pack and unpack the same
 * bit layout, so callers can move values to and from the archive in either form.
 */
namespace CryptionTool
{
    using System;

    public class ZipEntry
    {
        private short compressedMethod;
        private int compressedSize;
        private int createTime;
        /// <summary>
        /// Fixed at 16 bytes; SetCrc accepts only arrays of this same length.
        /// </summary>
        private byte[] crc = new byte[0x10];
        private short fdFlg;
        private short nameLength;
        private string name;
        private int size;
        private int updateTime;

        public ZipEntry()
        {
            // Both times start at the current moment, cut to whole seconds by the packed layout.
            this.CreateDateTime = DateTime.Now;
            this.UpdateDateTime = DateTime.Now;
            this.size = 0;
            this.compressedSize = 0;
        }

        public int CompressedSize
        {
            get
            {
                return this.compressedSize;
            }
            set
            {
                if (value > 0xffffffffL)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.compressedSize = value;
            }
        }

        public int CreateTime
        {
            get
            {
                return this.createTime;
            }
            set
            {
                this.createTime = value;
            }
        }

        public DateTime CreateDateTime
        {
            get
            {
                // The bit layout from low to high is: seconds 0-5, minutes 6-11, hours 12-16, day
                // 17-21, month 22-25, and the year offset from 1980 (0x7bc) in 26-31. If the raw
                // int holds an out-of-range field, such as month 0, the DateTime constructor
                // throws.
                int second = this.createTime & 0x3f;
                int minute = (this.createTime >> 6) & 0x3f;
                int hour = (this.createTime >> 12) & 0x1f;
                int day = (this.createTime >> 0x11) & 0x1f;
                int month = (this.createTime >> 0x16) & 15;
                int year = ((this.createTime >> 0x1a) & 0x3f) + 0x7bc;
                return new DateTime(year, month, day, hour, minute, second);
            }
            set
            {
                // Example: 2024-03-15 10:30:45 packs as 44<<26, 3<<22, 15<<17, 10<<12, 30<<6 and
                // 45. Only the year is masked to six bits, so 2044 wraps back to 1980. Offsets of
                // 32 and above set the sign bit, which the getter's mask undoes.
                this.CreateTime = ((((((value.Year - 0x7bc) & 0x3f) << 0x1a) | (value.Month << 0x16)) | (value.Day << 0x11)) | (value.Hour << 12)) | (value.Minute << 6) | value.Second;
            }
        }

        public short CompressedMethod
        {
            get
            {
                return this.compressedMethod;
            }
            set
            {
                this.compressedMethod = value;
            }
        }

        public short FdFlg
        {
            get
            {
                return this.fdFlg;
            }
            set
            {
                this.fdFlg = value;
            }
        }

        public short NameLength
        {
            get
            {
                return this.nameLength;
            }
            set
            {
                if ((ushort)value > 0xffff)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.nameLength = value;
            }
        }

        public string RelName
        {
            get
            {
                return this.name;
            }
            set
            {
                // Null or a string over 65535 characters throws. An empty string is ignored, which
                // leaves the previous name and length in place.
                if (value == null || value.Length > 65535L)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (value.Length != 0)
                {
                    this.name = value;
                    // The length is the byte count in the system default encoding, not the
                    // character count, so a character that encodes to two bytes counts as two.
                    this.nameLength = (short)System.Text.Encoding.Default.GetBytes(value).Length;
                }
            }
        }

        public int Size
        {
            get
            {
                return this.size;
            }
            set
            {
                if (value > 0xffffffffL)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.size = value;
            }
        }

        public int UpdateTime
        {
            get
            {
                return this.updateTime;
            }
            set
            {
                this.updateTime = value;
            }
        }

        public DateTime UpdateDateTime
        {
            get
            {
                int second = this.updateTime & 0x3f;
                int minute = (this.updateTime >> 6) & 0x3f;
                int hour = (this.updateTime >> 12) & 0x1f;
                int day = (this.updateTime >> 0x11) & 0x1f;
                int month = (this.updateTime >> 0x16) & 15;
                int year = ((this.updateTime >> 0x1a) & 0x3f) + 0x7bc;
                return new DateTime(year, month, day, hour, minute, second);
            }
            set
            {
                this.UpdateTime = ((((((value.Year - 0x7bc) & 0x3f) << 0x1a) | (value.Month << 0x16)) | (value.Day << 0x11)) | (value.Hour << 12)) | (value.Minute << 6) | value.Second;
            }
        }

        public byte[] GetCrc()
        {
            return this.crc;
        }

        public void SetCrc(byte[] value)
        {
            if (value.Length != this.crc.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            // The array is stored by reference, not copied, and GetCrc returns that same array, so
            // a later change through either side shows up in the entry.
            this.crc = value;
        }

        
    }
}
