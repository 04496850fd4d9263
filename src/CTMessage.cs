/*
 * Holds every Japanese message shown to the user, numbered by area. 0xx covers users, key files,
 * categories and file association; 1xx encryption; 2xx decryption and server authentication; 3xx
 * history and selection; 4xx context-menu install; 5xx extensions; 6xx the audit server; and 7xx
 * the busy tool and conversion formats. Callers read the fields directly, for example
 * ExeEncryptionKeyForm shows MESSAGE122 when the fixed key box is blank.
 */
using System;

namespace CryptionTool
{
	public class CTMessage
	{
		/// <summary>
		/// These are static fields, not const, so they can be reassigned at run time and every
		/// reader sees the new text.
		/// </summary>
		// ダイアログのタイトル
		public static String MainText = Constants.FORM_TITLE;

		public static String MESSAGE000 = "処理を続行しますか？";

		public static String MESSAGE001 = "プロセスはファイルにアクセスできません。別のプロセスが使用中です。";
		public static String MESSAGE002 = "アクセス権限がありません。";
		public static String MESSAGE003 = "ファイルが存在しません。";
		public static String MESSAGE004 = "出力先が不正です。";

		public static String MESSAGE005 = "ユーザを変更しますか？";
		public static String MESSAGE006 = "ユーザの変更が完了しました。";
		public static String MESSAGE007 = "ユーザＩＤもしくはパスワードが正しくありません。";

		public static String MESSAGE008 = "暗号キーファイルのインポート処理が失敗しました。";
		public static String MESSAGE009 = "暗号キーファイルのインポート処理が完了しました。";

		/// <summary>
		/// MESSAGE010 and MESSAGE108 hold the word for unused instead of a message.
		/// </summary>
		public static String MESSAGE010 = "未使用";
		
		public static String MESSAGE011 = "EXE情報の保存処理に例外が発生しました。";
		public static String MESSAGE012 = "EXE情報の設定処理に例外が発生しました。";

		public static String MESSAGE013 = "指定ディレクトリに同名のファイルが存在します。上書きしますか？";
		public static String MESSAGE014 = "出力ファイル名（フルパス付き）が長すぎます。";

		public static String MESSAGE015 = "このプログラムに拡張子HCFのファイルを関連付けします。よろしいですか？";
		public static String MESSAGE016 = "読み取り権限がありません。";

		public static String MESSAGE017 = "暗号キーファイルの取得処理が失敗しました。";
		/// <summary>
		/// Strings built with Environment.NewLine are joined when the type is first used, so the
		/// line break falls between the two sentences. This one says the client key file version is
		/// newer and asks whether to update.
		/// </summary>
		public static String MESSAGE018 = "暗号キーファイルのバージョン情報がクライアント側が新しいです。" + System.Environment.NewLine + "更新しますか？";
		public static String MESSAGE019 = "サーバの暗号キーファイルが更新されていません。";
		public static String MESSAGE020 = "権限ユーザIDが正しくありません。";
		public static String MESSAGE021 = "暗号キーファイル問合せ処理が完了しました。";

		/// <summary>
		/// 022 to 028 cover adding and deleting user categories, including duplicate names and
		/// their completion and failure notices.
		/// </summary>
		public static String MESSAGE022 = "カテゴリ名称を変更して追加してください。";
		public static String MESSAGE023 = "既に存在する追加カテゴリを削除するか、カテゴリ名称を変更して追加してください。";
		public static String MESSAGE024 = "重複する追加カテゴリを削除してください。";
		public static String MESSAGE025 = "カテゴリ追加処理に例外が発生しました。";
		public static String MESSAGE026 = "カテゴリ追加処理が完了しました。";
		public static String MESSAGE027 = "追加カテゴリを削除しますか？";
		public static String MESSAGE028 = "追加カテゴリの削除処理が完了しました。";
		public static String MESSAGE029 = "ファイルの関連付けができません。「OK」ボタンをクリックして処理を継続してください。";

		/// <summary>
		/// MESSAGE030 asks whether to delete the saved server user id and password from the
		/// registry.
		/// </summary>
		public static String MESSAGE030 = "保存済サーバ認証用ユーザID/パスワードをレジストリから削除しますか？";
		public static String MESSAGE031 = "ユーザID/パスワードを保存しました。";
		public static String MESSAGE032 = "次のカテゴリのVALID_PERIOD属性を省略しているため、暗号キーファイルが取り込まれられません。";

		/// <summary>
		/// The text names the registry path where the next decryption key would be kept, and says a
		/// saved key becomes the default key for the next decryption.
		/// </summary>
		public static String MESSAGE101 = "次回復号キーをレジストリに保存しますか？（HKEY_CURRENT_USER-Software-CRYPTIONTOOL）" + System.Environment.NewLine + "保存されたキーは次回暗号ファイルを復号する時にデフォルトの復号キーに採用されます。";
		public static String MESSAGE102 = "暗号化済みのファイルです。" + System.Environment.NewLine + "再度暗号化しますか？";
		public static String MESSAGE103 = "暗号処理に例外が発生しました。";

		public static String MESSAGE104 = "暗号ファイルの格納場所を指定してください。";
		public static String MESSAGE105 = "暗号処理が完了しました。";

		/// <summary>
		/// MESSAGE106, 107, 207 and 208 are count labels ending in a full-width colon, so a number
		/// can follow directly.
		/// </summary>
		public static String MESSAGE106 = "暗号化件数：";
		public static String MESSAGE107 = "未暗号化件数：";

		public static String MESSAGE108 = "未使用";
		public static String MESSAGE109 = "この形式はサポートされていません。";
		public static String MESSAGE110 = "OUTLOOK EXPRESSの起動処理に例外が発生しました。";
		public static String MESSAGE111 = "OUTLOOK EXPRESSがインストールされていません。";

		public static String MESSAGE112 = "有効な暗号キーが存在しません。";
		/// <summary>
		/// MESSAGE113 warns that the chosen scheme cannot be decrypted by the file itself, and asks
		/// whether to encrypt anyway.
		/// </summary>
		public static String MESSAGE113 = "自己復号できない暗号化方式を指定しています。暗号化しますか？";
		public static String MESSAGE115 = "暗号化時サーバ認証が失敗しました。";
		public static String MESSAGE116 = "暗号キーファイル問合せのURLを設定してください。";

		public static String MESSAGE117 = "暗号化カテゴリ、またはアイテムを変更しました";
		/// <summary>
		/// MESSAGE114 is declared after MESSAGE117 and is a template. It holds the literal tokens
		/// (category1), (item1), (category2) and (item2) for the category and item before and after
		/// a change; 117 is its heading line.
		/// </summary>
		public static String MESSAGE114 = "変更前 カテゴリ：(category1)　アイテム：(item1)" + System.Environment.NewLine + "変更後 カテゴリ：(category2)　アイテム：(item2)";

		public static String MESSAGE118 = "選択された仮想プリンタがインストールされていないため、Officeドキュメントを変換できません。処理を継続しますか？";
		public static String MESSAGE119 = "次のファイルの変換処理が失敗しました。";

		public static String MESSAGE120 = "暗号化を指定されたファイルは、同一暗号化カテゴリ・アイテムで暗号化されていますが、再暗号化しますか？";

		/// <summary>
		/// MESSAGE121 says a reserved word was set as the fixed key and cannot be used with the
		/// chosen format.
		/// </summary>
		public static String MESSAGE121 = "固定用暗号キーにリザーブドワードが設定されています。" + System.Environment.NewLine + "指定された形式の暗号化では、リザーブドワードは利用できません。";
		public static String MESSAGE122 = "有効な暗号キーを指定してください。";

		public static String MESSAGE123 = "暗号化を指定されたファイルは、固定暗号キーで暗号化されていますが、再暗号化しますか？";

		/// <summary>
		/// 201 to 204 report a file that is not a decryption target, a wrong key, an expired file
		/// and an exception; 205 offers to delete an expired file.
		/// </summary>
		public static String MESSAGE201 = "復号処理対象ではありません。";
		public static String MESSAGE202 = "復号キーの誤りです。";
		public static String MESSAGE203 = "暗号ファイルは有効期間切れです。";
		public static String MESSAGE204 = "復号処理に例外が発生しました。";

		public static String MESSAGE205 = "暗号ファイルは有効期間切れです。削除しますか？";
		public static String MESSAGE206 = "復号処理が完了しました。";
		public static String MESSAGE207 = "復号件数：";
		public static String MESSAGE208 = "未復号件数：";

		public static String MESSAGE209 = "クリップボードの内容は復号処理対象ではありません。";
		public static String MESSAGE210 = "クリップボードの内容の復号処理に例外が発生しました。";

		public static String MESSAGE211 = "復号ファイルの格納場所を指定してください。";
		public static String MESSAGE212 = "復号対象ファイルが存在しません。";

		public static String MESSAGE221 = "復号時サーバ認証が失敗しました。";
		public static String MESSAGE222 = "認証サーバに接続できませんでした。";
		public static String MESSAGE223 = "復号時サーバ認証の設定が失敗しました。";

		/// <summary>
		/// MESSAGE232 reports a file encrypted by a newer version of the tool than the one in use.
		/// </summary>
		public static String MESSAGE231 = "ファイルフォーマット不正です。";
		public static String MESSAGE232 = "この暗号化ファイルは、使用中のツールよりも新しいバージョンのツールで暗号化されています。"+System.Environment.NewLine+"使用しているツールのバージョンをご確認下さい。";

		/// <summary>
		/// Shown when the stored key information fails, asking the user to type the key for this
		/// file.
		/// </summary>
		public static String MESSAGE240 = "ツールに記録されているキー情報では復号できませんでした。このファイルを復号するためのキーを入力してください。";

		/// <summary>
		/// 301 says the history exceeded the maximum property length, 302 that writing the history
		/// failed, and 303 asks the user to select one file.
		/// </summary>
		public static String MESSAGE301 = "プロパティへ記録可能な最大文字長を超えたため、暗号化/復号履歴が保存できませんでした。";
		public static String MESSAGE302 = "暗号化/復号履歴の記録が失敗しました。";
		public static String MESSAGE303 = "１つのファイルを選択してください。";

		/// <summary>
		/// The 4xx texts name Regasm.exe and CryptionToolMenu.dll as the files whose absence stops
		/// the menu install or uninstall.
		/// </summary>
		public static String MESSAGE401 = "暗号化ツールのメニュー機能をインストールしました。";
		public static String MESSAGE402 = "アンインストールを有効にするには、コンピュータを再起動してください。";
		public static String MESSAGE403 = "アセンブリインストールツール（Regasm.exe）が見つかっていないため、右クリックメニュー機能のインストールが失敗しました。";
		public static String MESSAGE404 = "右クリックメニュー機能のプログラム(CryptionToolMenu.dll)が見つからないため、右クリックメニュー機能のインストールに失敗しました。";
		public static String MESSAGE405 = "右クリックメニュー機能のプログラム(CryptionToolMenu.dll)が見つからないため、右クリックメニュー機能のアンインストールに失敗しました。";
		public static String MESSAGE501 = "拡張子が存在します。";

		/// <summary>
		/// From here on the fields are const. Their values are compiled into each caller, so a
		/// change takes effect only after callers are rebuilt, and they cannot be reassigned at run
		/// time.
		/// </summary>
		public const String MESSAGE601 = "監査用URLの保存処理が完了しました。";
		public const String MESSAGE602 = "監査用URLの保存処理が失敗しました。";
		public const String MESSAGE603 = "暗号ファイル情報の保存処理が失敗しました。";
		public const String MESSAGE604 = "監査用URLを設定してください。";
		public const String MESSAGE605 = "監査用サーバに接続できません。";

		/// <summary>
		/// MESSAGE701 tells the user the tool is already in use; 702 says the chosen Office
		/// document conversion format is not supported.
		/// </summary>
		public const String MESSAGE701 = "暗号化ツールは使用中です。後で実行してください。";

		public const String MESSAGE702 = "指定したOfficeドキュメント変換フォーマットをサポートしません。";

		/// <summary>
		/// Does nothing; all members are static, so no instance is needed.
		/// </summary>
		public CTMessage()
		{
		}
	}
}
