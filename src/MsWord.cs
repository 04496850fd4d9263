/*
 * Drives a COM automation application by late binding. The constructor creates the application
 * from a ProgID, and every other call goes through InvokeMember by name. Open must run before
 * Close, Print or Save, because they all use the document it stores in oDoc. Quit ends the
 * application, and only Print swallows its errors.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace CryptionTool
{
	public class MsWord
	{
		private Type WordType;
		private object WordApplication;
		private object oDoc;

		/// <summary>
		/// 新規作成
		/// </summary>
		public MsWord()
		{
			// ワードアプリケーションのオブジェクト取得
			WordType = Type.GetTypeFromProgID( "Word.Application" );
			// If the ProgID is not registered, GetTypeFromProgID returns null and CreateInstance
			// throws.
			WordApplication = Activator.CreateInstance( WordType);
		}

		/// <summary>
		/// ファイルを開く
		/// </summary>
		/// <param name="strFileName"></param>
		public void Open(string strFileName)
		{
			//ドキュメントオブジェクトを取得
			object oFileName = strFileName;	//ファイル名
			object oReadOnly = true;			//読み込み専用
			object oMissing = System.Reflection.Missing.Value;

			//オブジェクトを取得
			object oDocs = WordApplication.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, WordApplication, null, CultureInfo.InvariantCulture);
			Object[] para = new object[1];
			// The arguments are passed by position, so their order must match the automation
			// method's parameter order.
			para = new object[] {
				oFileName,
				false,
				oReadOnly,
			};
			//ファイルを開く
			oDoc = oDocs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, oDocs, para, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// ファイルを閉じる
		/// </summary>
		public void Close()
		{
			oDoc.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, oDoc, null, CultureInfo.InvariantCulture);

		}

		/// <summary>
		/// 印刷
		/// </summary>
		/// <param name="outputName"></param>
		public void Print(string outputName)
		{
			// ファイル印刷
			try {

				// Four positional arguments: false, Type.Missing to leave the second at its
				// default, 0, and the output name.
				oDoc.GetType().InvokeMember
					("PrintOut",BindingFlags.InvokeMethod, null, oDoc,
					new object[] { false, Type.Missing, 0, outputName}, CultureInfo.InvariantCulture);

			} catch(Exception) {

				//ファイルが壊れている時とかはスルー

			}

		}

		/// <summary>
		/// 編修モードで保存
		/// </summary>
		/// <param name="tempFile"></param>
		public void Save(string tempFile)
		{
			oDoc.GetType().InvokeMember("SaveAs",BindingFlags.InvokeMethod,null,oDoc,new object[]{tempFile},CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Wordを終了
		/// </summary>
		public void Quit()
		{
			WordApplication.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, WordApplication, null, CultureInfo.InvariantCulture);
		}
	}
}
