using System.Collections.Generic;
using System.Xml.Serialization;

namespace TordaVel.Models.Sentinel
{
	/// <summary>
	/// Risposta del License Manager a una richiesta Admin
	/// </summary>
	public class admin_response
	{
		/// <summary>
		/// Configurazione del License Manager
		/// </summary>
		public config config { get; set; }
	}

	/// <summary>
	/// Configurazione del License Manager
	/// </summary>
	public class config
	{
		/// <summary>
		/// Server usati per la ricerca remota delle licenze
		/// </summary>
		[XmlElement]
		public List<string> serveraddr { get; set; }
	}
}
