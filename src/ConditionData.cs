/*
 * Carries settings from one screen to another as plain strings: output target, transform type,
 * separate save paths for encryption and decryption, the delete-after-processing choice,
 * compression choices, the algorithm, and a file or resource block name.
 */
using System;

namespace CryptionTool
{
	/// <summary>
	/// 画面間の情報を退避するクラス
	/// </summary>
	class ConditionData
	{
		private String outputType;		// 出力先
		private String transformType;	// 変換
		private String encSavePath;		// 暗号化時出力ファイルの場所
		private String decSavePath;		// 復号時出力ファイルの場所
		private String deleteFile;		// 暗号化・復号後ﾌｧｲﾙの削除
		/// <summary>
		/// Like the other settings, the compression choices are strings rather than booleans, and
		/// the class does not restrict which values they may hold.
		/// </summary>
		private String compressFolder;
		private String compressFile;
		private String algorithm;
		private String filename;

		/// <summary>
		/// Every property passes straight through to its field with no checks or conversion. Fields
		/// never set read as null, so callers that compare values must allow for null.
		/// </summary>
		public String OutputType{
			set{this.outputType = value;}
			get{return this.outputType;}
		}
		public String TransformType{
			set{
				this.transformType = value;
			}
			get{
				return this.transformType;
			}
		}

		public String EncSavePath{
			set{
				this.encSavePath = value;
			}
			get{
				return this.encSavePath;
			}
		}
		public String DecSavePath{
			set{
				this.decSavePath = value;
			}
			get{
				return this.decSavePath;
			}
		}
		
		public String DeleteFile{
			set{
				this.deleteFile = value;
			}
			get{
				return this.deleteFile;
			}
		}
		
		public String CompressFolder{
			set{
				this.compressFolder = value;
			}
			get{
				return this.compressFolder;
			}
		}
		public String CompressFile{
			set{
				this.compressFile = value;
			}
			get{
				return this.compressFile;
			}
		}

		public String Algorithm{
			set{this.algorithm = value;}
			get{return this.algorithm;}
		}

		/// <summary>
		/// 暗号ファイル名またはリソースブロック名
		/// </summary>
		public String Filename{
			set{this.filename = value;}
			get{return this.filename;}
		}
	}
}
