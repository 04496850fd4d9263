/*
 * Holds the attributes of one file or folder entry, each as a plain string in its own private
 * field. Every property just reads or writes that field, with no checks, trimming or conversion,
 * and every field is null until set. Flags such as decrypt blocking, editability and authorization
 * are text as well, so parsing them is left to whoever reads them.
 */
namespace CryptionTool
{
    /// <summary>
    /// 文件或者文件夹节点的基本属性值类
    /// </summary>
     public class NodeInfo
     {
         //item node properties
         private string category;
         private string itemName;
         /// <summary>
         /// Held verbatim, so "True", "true" and null are three different values here.
         /// </summary>
         private string disableDecrypt;
         private string isEditable;
         /// <summary>
         /// The setter takes any string, including values outside the listed set.
         /// </summary>
         private string encryptionKeyType;
         private string exeEncryptionKey;
         /// <summary>
         /// The id and its value below are two independent strings; nothing here ties one to the
         /// other.
         /// </summary>
         private string encryptedExeFileId;
         private string encryptedExeFileIdValue;
         /// <summary>
         /// Separate from itemName: setting either never updates the other.
         /// </summary>
         private string itemNameForDisplay;
         private string isAuthorization; // The key file type is whether it's used for decryption that is authorized to be stored by USB dog.

         /// <summary>
         /// Node Category
         /// </summary>
         public string Category
         {
             get
             {
                 return category;
             }
             // Assigns straight to the field; an empty or null category is stored as given.
             set
             {
                 category = value;
             }
         }

         /// <summary>
         /// Node item name
         /// </summary>
         public string ItemName
         {
             get
             {
                 return itemName;
             }
             // Nothing here compares names across entries, so duplicate names are accepted.
             set
             {
                 itemName = value;
             }
         }

         /// <summary>
         /// Node item disable decrypt value type is string to avoid the bug of XmlNode aggregate data type conversion
         /// </summary>
         public string DisableDecrypt
         {
             get
             {
                 return disableDecrypt;
             }
             set
             {
                 disableDecrypt = value;
             }
         }

         /// <summary>
         /// Encryption key type value is {data,cpid,exe,display,collect,auto}
         /// </summary>
         public string EncryptionKeyType
         {
             get
             {
                 return encryptionKeyType;
             }
             set
             {
                 encryptionKeyType = value;
             }
         }

         /// <summary>
         /// These are only for the exe browsing function.
         /// The exe file's original entryption key
         /// </summary>
         public string ExeEncryptionKey
         {
             get
             {
                 return exeEncryptionKey;
             }
             set
             {
                 exeEncryptionKey = value;
             }
         }

         /// <summary>
         /// The encryped exe file's id, used to distinguish the wrong exe file in the exe browsing function.
         /// </summary>
         public string EncrypedExeFileId
         {
             get
             {
                 return encryptedExeFileId;
             }
             set
             {
                 encryptedExeFileId = value;
             }
         }

         /// <summary>
         /// The encryped exe file's id value, used to distinguish the wrong exe file in the exe browsing function.
         /// </summary>
         public string EncrypedExeFileIdValue
         {
             get
             {
                 return encryptedExeFileIdValue;
             }
             // Writes encryptedExeFileIdValue, whose spelling differs from the property's name
             // EncrypedExeFileIdValue.
             set
             {
                 encryptedExeFileIdValue = value;
             }
         }

         /// <summary>
         /// Display name, sometimes add some extra information.
         /// </summary>
         public string ItemNameForDisplay
         {
             get
             {
                 return itemNameForDisplay;
             }
             set
             {
                 itemNameForDisplay = value;
             }
         }

         /// <summary>
         /// Used for decrypted files. If this type of files is editable
         /// after they are decrypted and opened then the final entry is encrypted
         /// to defined locations.
         /// </summary>
         public string IsEditable
         {
             get
             {
                 return isEditable;
             }
             // Stored as text like the other flags; no conversion happens on get or set.
             set
             {
                 isEditable = value;
             }
         }

         /// <summary>
         /// The key file type is whether it's used for decryption that is authorized to be stored by USB dog
         /// </summary>
         public string IsAuthorization
         {
             get
             {
                 return isAuthorization;
             }
             // Any string is kept, so callers decide which values mean authorized.
             set
             {
                 isAuthorization = value;
             }
         }
     }
}
