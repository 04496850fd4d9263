/*
 * Stand-in for WMI (System.Management), which throws under Mono. It answers the three classes the
 * program asks for from this machine: Win32_Processor.ProcessorId from /proc/cpuinfo,
 * Win32_DiskDrive.Model from /sys/block (the first disk's model, else its vendor and device ids)
 * and Win32_Printer from the CUPS printer list (Name and DriverName).
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
	public class PropertyData
	{
		public PropertyData(object value) { Value = value; }
		public object Value { get; private set; }
	}

	public class PropertyDataCollection
	{
		private readonly Dictionary<string, object> values;
		internal PropertyDataCollection(Dictionary<string, object> values) { this.values = values; }
		public PropertyData this[string name]
		{
			get
			{
				object value;
				values.TryGetValue(name, out value);
				// A property that is not set gives a PropertyData with a null Value in this stub,
				// unlike System.Management, which throws ManagementException.
				return new PropertyData(value);
			}
		}
	}

	public class ManagementObject : IDisposable
	{
		public void Dispose() { }
		internal ManagementObject(Dictionary<string, object> values) { Properties = new PropertyDataCollection(values); }
		public PropertyDataCollection Properties { get; private set; }
		public object this[string name] { get { return Properties[name].Value; } }
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		public void Dispose() { }
		private readonly List<ManagementObject> items;
		internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
		public int Count { get { return items.Count; } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public class ManagementClass : IDisposable
	{
		public void Dispose() { }
		private readonly string className;
		public ManagementClass(string path) { className = path; }

		public ManagementObjectCollection GetInstances()
		{
			List<ManagementObject> list = new List<ManagementObject>();
			// A class other than these three gives an empty collection here, unlike WMI, which
			// rejects an unknown class with ManagementException.
			switch (className)
			{
				case "Win32_Processor":
					foreach (string block in Read("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
						list.Add(Item("ProcessorId", ProcessorId(block)));
					break;
				case "Win32_DiskDrive":
					foreach (string dir in Directory.GetDirectories("/sys/block").OrderBy(d => d))
					{
						if (!Directory.Exists(Path.Combine(dir, "device"))) continue;
						string model = Read(Path.Combine(dir, "device/model")).Trim();
						if (model == "")
							model = (Read(Path.Combine(dir, "device/vendor")) + " " + Read(Path.Combine(dir, "device/device"))).Trim();
						list.Add(Item("Model", model));
					}
					break;
				case "Win32_Printer":
					Dictionary<string, object> printer = null;
					foreach (string line in Read("/etc/cups/printers.conf").Split('\n'))
					{
						string l = line.Trim();
						if (l.StartsWith("<Printer ") || l.StartsWith("<DefaultPrinter "))
							printer = new Dictionary<string, object> { { "Name", l.Substring(l.IndexOf(' ') + 1).TrimEnd('>') }, { "DriverName", "" } };
						else if (l.StartsWith("MakeModel ") && printer != null)
							printer["DriverName"] = l.Substring(10);
						else if (l.StartsWith("</") && printer != null)
						{
							list.Add(new ManagementObject(printer));
							printer = null;
						}
					}
					break;
			}
			return new ManagementObjectCollection(list);
		}

		// The CPUID signature (family, model, stepping) as WMI shows it, behind the vendor's name.
		private static string ProcessorId(string block)
		{
			Dictionary<string, string> f = new Dictionary<string, string>();
			foreach (string line in block.Split('\n'))
			{
				int i = line.IndexOf(':');
				if (i > 0) f[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
			}
			int family, model, stepping;
			int.TryParse(Get(f, "cpu family"), out family);
			int.TryParse(Get(f, "model"), out model);
			int.TryParse(Get(f, "stepping"), out stepping);
			int baseFamily = family > 15 ? 15 : family;
			int signature = ((family - baseFamily) << 20) | ((model >> 4) << 16) | (baseFamily << 8) | ((model & 15) << 4) | stepping;
			return Get(f, "vendor_id") + signature.ToString("X8");
		}

		private static string Get(Dictionary<string, string> f, string key)
		{
			string value;
			return f.TryGetValue(key, out value) ? value : "";
		}

		private static string Read(string path)
		{
			try { return File.ReadAllText(path); }
			catch (Exception) { return ""; }
		}

		private static ManagementObject Item(string name, object value)
		{
			return new ManagementObject(new Dictionary<string, object> { { name, value } });
		}
	}

	public class ManagementObjectSearcher
	{
		private readonly string className;
		public ManagementObjectSearcher(string queryString)
		{
			// Only the last word of the query is kept as the class name; a WHERE clause or a field
			// list is ignored, unlike WMI, which runs the whole WQL query.
			className = queryString.Substring(queryString.LastIndexOf(' ') + 1);
		}
		public ManagementObjectCollection Get() { return new ManagementClass(className).GetInstances(); }
	}
}
