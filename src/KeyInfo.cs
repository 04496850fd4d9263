/*
 * Adds key data to the entry attributes it inherits: a validity period, the key value, and start
 * and end dates. Like the base class, each property only stores and returns its string field, so
 * day counts and dates are never parsed or checked here.
 */
using System;

namespace CryptionTool
{
    /// <summary>
    /// 密钥节点的的属性值类
    /// </summary>
    public class KeyInfo : NodeInfo
    {
        /// <summary>
        /// A day count as text, e.g. "3"; nothing here converts it into dates.
        /// </summary>
        private string validPeriod;
        private string encryptionKey;
        /// <summary>
        /// Start and end are independent strings; nothing here checks that the start comes before
        /// the end.
        /// </summary>
        private string keyStartDate;
        private string keyEndDate;

        /// <summary>
        /// The key's valid days which the key file is valid from now.
        /// 3 means valid in 3 days.
        /// 0 means never invalid.
        /// </summary>
        public String ValidPeriod
        {
            get
            {
                return validPeriod;
            }
            set
            {
                validPeriod = value;
            }
        }

        /// <summary>
        /// Encryption key used for decryption and this value is shown to user as a key name.
        /// </summary>
        public String EncryptionKey
        {
            get
            {
                return encryptionKey;
            }
            set
            {
                encryptionKey = value;
            }
        }

        /// <summary>
        /// Key start date means the begin date that key file is valid.
        /// It only works if the key file is encrypted by another file using the exe encryption function.
        /// </summary>
        public String KeyStartDate
        {
            get
            {
                return keyStartDate;
            }
            set
            {
                keyStartDate = value;
            }
        }

        /// <summary>
        /// Key end date means the end date that key file is valid.
        /// It only works if the key file is encrypted by another file using the exe encryption function.
        /// </summary>
        public String KeyEndDate
        {
            get
            {
                return keyEndDate;
            }
            set
            {
                keyEndDate = value;
            }
        }
    }
}
