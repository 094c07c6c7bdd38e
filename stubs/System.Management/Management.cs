// Stands in for WMI's ManagementObjectSearcher/ManagementObject: answers the Win32_OperatingSystem query from the running machine.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
	public class ManagementObjectSearcher
	{
		private readonly string m_sClass;

		public ManagementObjectSearcher(string queryString)
		{
			// WQL "SELECT ... FROM <class> [WHERE ...]": the class is the word after FROM.
			string[] words = queryString.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			int n = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
			m_sClass = n >= 0 && n + 1 < words.Length ? words[n + 1] : string.Empty;
		}

		public ManagementObjectCollection Get()
		{
			if (!m_sClass.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
			{
				throw new NotSupportedException("WMI class not available: " + m_sClass);
			}
			// ProductType: 1 workstation, 2 domain controller, 3 server. A machine running Mono is
			// neither a Windows domain controller nor a Windows Server edition, so it is a workstation.
			var os = new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
			{
				["ProductType"] = 1u,
			});
			return new ManagementObjectCollection(new[] { os });
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly ManagementObject[] m_objects;

		internal ManagementObjectCollection(ManagementObject[] objects)
		{
			m_objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return m_objects.GetEnumerator();
		}
	}

	public class ManagementObject
	{
		private readonly Dictionary<string, object> m_properties;

		internal ManagementObject(Dictionary<string, object> properties)
		{
			m_properties = properties;
		}

		public object GetPropertyValue(string propertyName)
		{
			return m_properties[propertyName];
		}
	}
}
