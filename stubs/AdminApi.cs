// Stand-in for the SafeNet.Sentinel Admin API, which ships only with the License Manager's SDK:
// it holds the local License Manager's configuration in memory for the process, and grants no licence.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SafeNet.Sentinel
{
	/// <summary>
	/// Esito di una chiamata Admin
	/// </summary>
	public enum AdminStatus
	{
		ADMINAPI_SUCCESS = 0,
		ADMINAPI_ERR_UNEXPECTED_CONDITION = 1,
	}

	/// <summary>
	/// Client Admin del License Manager
	/// </summary>
	public class AdminApi
	{
		private static readonly List<string> serverAddresses = new List<string>();
		private static string accessToRemote;

		/// <summary>
		/// Costruttore
		/// </summary>
		public AdminApi(string host, int port)
		{
		}

		/// <summary>
		/// Connette il client al License Manager
		/// </summary>
		public AdminStatus connect() => AdminStatus.ADMINAPI_SUCCESS;

		/// <summary>
		/// Ritorna in xml la configurazione attuale
		/// </summary>
		public AdminStatus adminGet(string scope, string query, ref string xml)
		{
			xml = new XElement("admin_response", new XElement("config",
				new XElement("accesstoremote", accessToRemote),
				serverAddresses.Select(s => new XElement("serveraddr", s)))).ToString();
			return AdminStatus.ADMINAPI_SUCCESS;
		}

		/// <summary>
		/// Applica la configurazione xml
		/// </summary>
		public AdminStatus adminSet(string xml, ref string extendedError)
		{
			XElement config;
			try
			{
				config = XElement.Parse(xml);
			}
			catch (XmlException e)
			{
				extendedError = e.Message;
				return AdminStatus.ADMINAPI_ERR_UNEXPECTED_CONDITION;
			}

			foreach (var element in config.Elements())
			{
				switch (element.Name.LocalName)
				{
					case "serveraddrs_clear": serverAddresses.Clear(); break;
					case "serveraddr": serverAddresses.Add(element.Value); break;
					case "accesstoremote": accessToRemote = element.Value; break;
				}
			}
			return AdminStatus.ADMINAPI_SUCCESS;
		}
	}
}
