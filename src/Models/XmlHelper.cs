using System.IO;
using System.Xml.Serialization;

namespace TordaVel.Models
{
	/// <summary>
	/// Utility per la conversione da XML a oggetti
	/// </summary>
	public static class XmlHelper
	{
		/// <summary>
		/// Converte la stringa XML in un oggetto del tipo di quello indicato
		/// </summary>
		/// <param name="obj">Oggetto del tipo da restituire</param>
		/// <param name="xml">Stringa XML</param>
		/// <returns>L'oggetto letto dall'XML</returns>
		public static T FromXmlString<T>(T obj, string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(obj.GetType()).Deserialize(reader);
			}
		}
	}
}
