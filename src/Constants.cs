/*
 * Shared string and integer constants: key names for registered items, marker strings, file names
 * and suffixes, length limits, block sizes, form layout measures and fixed user-facing texts.
 * Nothing here runs. Because the members are const, their values are compiled into every assembly
 * that uses them, so a changed value reaches only the callers that are rebuilt.
 */
using System;

namespace CryptionTool
{
	class Constants
	{
		// 登録項目
		public const string		USER_KEYNAME				= "USER_KEYNAME";
		public const string		REGISTER_TIME				= "REGISTER_TIME";

		/// <summary>
		/// Each key name in this group is its own identifier spelled as a string, which keeps every
		/// key distinct as long as the identifiers are.
		/// </summary>
		public const string		DEFAULT_ENCRYPTION_PATH		= "DEFAULT_ENCRYPTION_PATH";
		public const string		DEFAULT_DECRYPTION_PATH		= "DEFAULT_DECRYPTION_PATH";
		public const string		OPERATION_TYPE				= "OPERATION_TYPE";

		public const string		CATEGORY_NAME				= "CATEGORY_NAME";
		public const string		RDO_ENCRYPT_SAME_PATH		= "RDO_ENCRYPT_SAME_PATH";
		public const string		RDO_ENCRYPT_DELETE			= "RDO_ENCRYPT_DELETE";
		public const string		RDO_DECRYPT_SAME_PATH		= "RDO_DECRYPT_SAME_PATH";
		public const string		RDO_DECRYPT_DELETE			= "RDO_DECRYPT_DELETE";
		public const string		FORM_WIDTH					= "FORM_WIDTH";
		public const string		FORM_HEIGHT					= "FORM_HEIGHT";
		public const string		FORM_LOCATION_X				= "FORM_LOCATION_X";
		public const string		FORM_LOCATION_Y				= "FORM_LOCATION_Y";
		public const string		RDO_EACH_ENCRYPTION			= "RDO_EACH_ENCRYPTION";
		public const string		CHK_PACK					= "CHK_PACK";
	
		/// <summary>
		/// Unlike its neighbours, this value is not its identifier. It ends in an underscore, so
		/// appending a suffix yields item names such as NEXT_ENCRYPT_KEY_1.
		/// </summary>
		public const string		ITEMNAME_PREFIX				= "NEXT_ENCRYPT_KEY_";

		public const string		CRYPTION_ALGORITHM			= "CRYPTION_ALGORITHM";

		public const string		XML_ENCRYPTED_FILENAME		= "XML_ENCRYPTED_FILENAME";

		// 暗号キーファイルのバージョン
		public const string		ENCRYPTIONKEY_FILEVERSION	= "ENCRYPTIONKEY_FILEVERSION";

		// ライブラリバージョン
		public const string		ASSEMBLY_VERSION			= "ASSEMBLY_VERSION";
	
		// URL
		public const string		HISTORY_URL					= "HISTORY_URL";

		// 暗号化日時
		public const string		KEY_FILE_DATE				= "KEY_FILE_DATE";

		// 暗号化日時
		public const string		KEY_FILE_DATE_FLG			= "KEY_FILE_DATE_FLG";

		// カテゴリ表示順
		public const string		CATEGORY_SEQUENCE			= "CATEGORY_SEQUENCE";

		// Office文書変換形式
		public const string		CONVERT_TYPE			= "CONVERT_TYPE";
		
		// ファイルバージョンの先頭タグ
		public const string		FILE_VERSION_B				= "<FILE VERSION>";

		// ファイルバージョンの終了タグ
		public const string		FILE_VERSION_E				= "</FILE VERSION>";

		// ダウンロード許可フラグ
		public const string		DOWNLOAD_AUTHORIZATION_FLAG	= "DOWNLOAD_AUTHORIZATION_FLAG";

		// ダウンロード・インポート時ユーザ情報
		public const string		IMPORT_USER_INFO			= "IMPORT_USER_INFO";
		
		// ファイル追加時にカテゴリーとキーを追加する
		public const string		ADD_CATEGORY_INFO			= "ADD_CATEGORY_INFO";
		
		public const string		FORM_TITLE					= "Dordavik Encryption";
		/// <summary>
		/// ENCRYPT_FLAG and ZIP_FLAG start differently, so neither is a prefix of the other and a
		/// prefix check for one cannot match the other.
		/// </summary>
		public const string		ENCRYPT_FLAG				= "ENCRYPTEDBYHNS";
		public const string		ZIP_FLAG					= "ZIPPEDBYHNS";
		public const string		MAINFORM_HANDLEKEY			= "MAINFORM_HANDLE";
		public const string		APPLICATION_NAME			= "CRYPTIONTOOL";
		public const string		DISABLE_DECRYPTED			= "(自己復号不可)";

		// バージョン自動更新
		public const string     UPDATE_UID = "UPDATE_UID";
		public const string     UPDATE_PWD = "UPDATE_PWD";
        public const string     AUTO_UPDATE_FLG = "AUTO_UPDATE_FLG";
        public const string     LAST_UPDATE_TIME = "LAST_UPDATE_TIME";

		/// <summary>
		/// int.MaxValue is the largest int. Adding any positive number to it in unchecked
		/// arithmetic wraps to a negative, and DateTime.AddDays with it throws, so it cannot be
		/// added directly to a date or another positive count.
		/// </summary>
		public const int		VALID_DAYS				= int.MaxValue;

		public const int		URL_COUNT				= 5;
		
		// 最大桁数
		public const int		CATEGORY_NAME_LENGTH	= 100;
		public const int		ITEM_NAME_LENGTH		= 100;
		public const int		INVALID_PERIOD_LENGTH	= 5;
		public const int		FILENAME_LENGTH			= 512;
		/// <summary>
		/// Ten characters fits every ServiceProviderEnum name in CryptionData; the longest,
		/// TripleDES, has nine.
		/// </summary>
		public const int		ALGORITHM_TYPE_LENGTH	= 10;
		
		// 暗号化ブロックサイズ
		public const int		ENCRYPTION_BLOCK_SIZE	= 4096;
		
		// ZIP処理ブロックサイズ
		public const int		ZIP_BLOCK_SIZE			= 4096;
		
		/// <summary>
		/// With X_LEFT_BLANK and X_RIGHT_BLANK at 25 each, the 288 minimum width leaves 238 between
		/// the blanks. Likewise Y_TOP_BLANK and Y_BOTTOM_BLANK leave 318 of the 368 minimum height.
		/// </summary>
		public const int		MIN_FORM_WIDTH			= 288;
		public const int		MIN_FORM_HEIGHT			= 368;
		public const int		X_LEFT_BLANK			= 25;
		public const int		X_RIGHT_BLANK			= 25;
		public const int		X_GAP_BLANK				= 10;
		public const int		Y_TOP_BLANK				= 25;
		public const int		Y_BOTTOM_BLANK			= 25;
		public const int		Y_GAP_BLANK				= 10;
		/// <summary>
		/// A 40 by 40 panel with its label placed at 5,5 leaves 35 by 35 to the right of and below
		/// the label's corner.
		/// </summary>
		public const int		PANEL_WIDTH				= 40;
		public const int		PANEL_HEIGHT			= 40;
		public const int		LABEL_XPOS				= 5;
		public const int		LABEL_YPOS				= 5;

		public const string		XML_CRYPTION_KEY		= "PLACEHOLDER_KEY_24_CHARS";

		/// <summary>
		/// A bare file name with no directory part.
		/// </summary>
		public const string		XML_FILENAME			= "CryptionKey.xml";

		/// <summary>
		/// The suffixes are upper case, so a case-sensitive comparison against a name such as
		/// file.exe would not match them.
		/// </summary>
		public const string		FILENAME_SUFFIX01		= ".EXE";

		public const string		FILENAME_SUFFIX02		= ".HCF";

		public const string		FILENAME_SUFFIX03       = ".ZIP";

		/// <summary>
		/// The begin and end markers form a pair that bounds a region of text, so changing one
		/// means changing both.
		/// </summary>
		public const string		CLIPBOARD_CRYPTIONDATA_BEGIN = "[ENCRYPTION CONTENT START FLAG]";
		public const string		CLIPBOARD_CRYPTIONDATA_END	= "[ENCRYPTION CONTENT END FLAG]";
		
		/// <summary>
		/// The string spells CATAGORY, not the identifier's CATEGORY, so use the constant rather
		/// than retyping the text, or lookups will not be equal.
		/// </summary>
		public const string		AUTH_CATEGORY_NAME	= "AUTH_CATAGORY_NAME";
		public const string		AUTH_ITEM_NAME		= "AUTH_ITEM_NAME";
		public const string		AUTH_USERNAME		= "AUTH_USERNAME";
		public const string		AUTH_FILENAMES		= "AUTH_FILENAMES";
		public const string		AUTH_RESULT			= "AUTH_RESULT";
		
		public const string		AUTH_FLAG			= "AU";
		public const string		NEED_AUTH			= "needsAuthentication";

		// Office文書変換
		public const string NOT_CONVERT = "変換しない";
		public const string CONVERTING_INFO = "ドキュメント変換中・・・";
		/// <summary>
		/// Each printer name has a matching extension below: XPS_PRINTER with XPS_EXTENSION,
		/// MDI_PRINTER with MDI_EXTENSION, PDF_PRINTER with PDF_EXTENSION.
		/// </summary>
		public const string XPS_PRINTER = "Microsoft XPS Document Writer";
		public const string MDI_PRINTER = "Microsoft Office Document Image Writer Driver";
		public const string PDF_PRINTER = "Adobe PDF Converter";
		public const string XPS_EXTENSION = ".xps";
		public const string MDI_EXTENSION = ".mdi";
		public const string PDF_EXTENSION = ".pdf";

		public const string OPEN_CHK = "OPEN_CHK";

		// ドキュメント監査追加項目
		public const string KANSA_STATUS = "KansaStatus";
		public const string LOCAL = "Local";
		public const string FLAG = "FLAG";
		public const string KANSA_URL = "KANSA_URL";
		public const string KANSA_USER = "KANSA_USER";
		public const string KANSA_PWD = "KANSA_PWD";
		public const string KANSA_ENCRYPTION_KEY = "KANSA_ENCRYPTION_KEY";
		public const string FILE_INFO = "FILE_INFO";
		public const string TOCLIENT_RESPONSE_FLAG = "RESPONSE_FLAG";
		public const string TOCLIENT_ERROR_MESSAGE = "ERROR_MESSAGE";
		/// <summary>
		/// The two flag values are two-letter codes, NG for error and OK for success.
		/// </summary>
		public const string TOCLIENT_ERROR_FLAG = "NG";
		public const string TOCLIENT_SUCCESS_FLAG = "OK";
		public const string SAVE_FILE_INFO = "savefileinfo";
		public const string CANCEL = "CANCEL";
        
		// 次回復号用パスワード入力文言
		public const string ZIP_PASSWORD_TITLE = "次回暗号化用暗号キーを指定してください";
		/// <summary>
		/// This text equals the designer default of KeyModifyForm's second label, which its
		/// constructor replaces with the title it is given.
		/// </summary>
		public const string EXE_PASSWORD_TITLE = "次回復号用暗号キーを指定してください";

		public const string MENU_REGISTER_TITLE		= "暗号化ツールのメニュー機能のインストール";
		public const string MENU_UNREGISTER_TITLE	= "暗号化ツールのメニュー機能のアンインストール";

		// ファイル一括操作
		public const string DATADRAIN_TITLE = "DataDrain";
		public const string PROG_TITLE = "DataDrainProgressBar";
		public const string CMD_LINE_PARAMETERS = "CMD_LINE_PARAMETERS";
	}
}
