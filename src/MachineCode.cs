/*
 * Reads machine identifiers through WMI: the model name of the first disk drive and the
 * ProcessorId of the first processor. Both methods return an empty string when a WMI call fails,
 * instead of throwing.
 */
using System;
using System.Management;

namespace CryptionTool
{
	/// <summary>
	/// 固有識別子取得クラス
	/// </summary>
	class MachineCode
	{
		/// <summary>
		/// ディスクのモデル名取得関数
		/// </summary>
		public string GetHarddiskID()
		{
			string Model = string.Empty;

			try{
				using(ManagementClass MC = new ManagementClass("Win32_DiskDrive"))
				using(ManagementObjectCollection MOC = MC.GetInstances())
				foreach(ManagementObject MO in MOC)
				using(MO)
				{
					// The raw value is cast, so a drive that reports no model yields null rather
					// than an empty string.
					Model = (string) MO.Properties["Model"].Value;
					break; //一番最初のを取得
				}
				return Model;
			}catch( System.Exception){
				return Model;
			} 
	
		}

		/// <summary>
		/// CPUのシリアル番号取得関数
		/// </summary>
		public string GetProcessorID()
		{
			string cpuInfo = string.Empty;//CPU序列号

			try{
				using(ManagementClass mc = new ManagementClass("Win32_Processor"))
				using(ManagementObjectCollection moc = mc.GetInstances())
				foreach (ManagementObject mo in moc)
				using(mo)
				{
					if (cpuInfo == string.Empty)
					{
						// A null ProcessorId throws here, and the catch then returns the empty
						// string.
						cpuInfo = mo.Properties["ProcessorId"].Value.ToString(); //一番最初のを取得
						break;
					}
				}
				return cpuInfo;
			}catch( System.Exception){
				return cpuInfo;
			} 
		}
	}
}
