using TordaVel.Models;
using TordaVel.Models.Sentinel;
using SafeNet.Sentinel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace TordaVel
{
	/// <summary>
	/// Utility class to manage NorviTia admin operations
	/// </summary>
	public static class TordaVel
	{
		/// <summary>
		/// Nome del server LM per l'accesso Cloud (AWS)
		/// </summary>
		public static string CloudLMHostName { get; set; } = "license.vendor.example";

		/// <summary>
		/// Ritorna la stringa di identificazione del cliente per l'accesso Cloud tramite License Manager
		/// </summary>
		/// <returns>La stringa di identificazione o 'null' se non prevista (accesso diretto)</returns>
		public static string GetCurrentIdentityStringForCloudLicense()
		{
			var admin = GetAdmin();
			var serverAddresses = GetServerAddress(admin) ?? new List<string>();

			// The first matching address wins; if several cloud entries exist, later ones are
			// ignored.
			foreach (var serverAddress in serverAddresses)
			{
				var regex = new Regex("^(?<identityString>.+)@" + CloudLMHostName + "$");
				var match = regex.Match(serverAddress);
				if (match.Success)
				{
					return match.Groups["identityString"].Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Imposta la stringa di identificazione del cliente per l'accesso Cloud tramite License Manager
		/// </summary>
		/// <param name="clientIdentityString">Stringa di identificazione, o 'null' per rimuovere l'accesso Cloud</param>
		public static void SetClientIdentityStringForCloudLicense(string clientIdentityString)
		{
			var admin = GetAdmin();
			// A failed read yields an empty list, so the config sent below replaces all remote
			// server addresses with just the new cloud entry, or with none.
			var serverAddresses = GetServerAddress(admin) ?? new List<string>();

			// vanno rimossi tutti gli eventuali indirizzi già impostati per accesso Cloud
			var regex = new Regex("^(?<identityString>.+)@" + CloudLMHostName + "$");
			// Keeps only entries that don't match the cloud pattern, so every earlier cloud
			// identity is dropped and at most one remains after the add below.
			serverAddresses = serverAddresses.Where(s => !regex.IsMatch(s)).ToList();

			// va inserito il nuovo indirizzo di ricerca con l'identificativo del cliente
			if (!string.IsNullOrEmpty(clientIdentityString))
			{
				serverAddresses.Add($"{clientIdentityString}@{CloudLMHostName}");
			}

			// rebuild the new configuration and send it to the License Manager
			var builder = new StringBuilder();
			builder.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
			builder.AppendLine("<config>");
			// The list is cleared first and then rewritten in full, so any address not kept in
			// serverAddresses is removed from the license manager.
			builder.AppendLine("	<serveraddrs_clear/>");
			builder.AppendLine("	<accesstoremote>1</accesstoremote>");
			foreach (var serverAddress in serverAddresses)
			{
				// Escaping keeps characters such as "&" or "<" in an identity from breaking the
				// XML sent to the license manager.
				builder.AppendLine($"	<serveraddr>{SecurityElement.Escape(serverAddress)}</serveraddr>");
			}
			// Asks the license manager to search the new server list again and to persist the
			// config, so the change survives a restart.
			builder.AppendLine("	<server_rescan />");
			builder.AppendLine("	<writeconfig />");
			builder.AppendLine("</config>");
			var xmlConfig = builder.ToString();

			string strExtendedError = null;
			var status = admin.adminSet(xmlConfig, ref strExtendedError);

			if (status != AdminStatus.ADMINAPI_SUCCESS)
			{
				throw new TordaVelException(status, strExtendedError);
			}
		}

		#region Private methods

		/// <summary>
		/// Ritorna un oggetto di gestione Admin, connesso al License Manager locale
		/// </summary>
		/// <returns>L'oggetto di gestione Admin</returns>
		private static AdminApi GetAdmin()
		{
			// Always connects to the local license manager on its admin port 1947.
			var admin = new AdminApi("127.0.0.1", 1947);
			AdminStatus status = admin.connect();

			if (status != AdminStatus.ADMINAPI_SUCCESS)
			{
				throw new TordaVelException(status);
			}

			return admin;
		}

		/// <summary>
		/// Ritorna la lista di server usati per la ricerca remota delle licenze
		/// </summary>
		/// <param name="client">Client di gestione</param>
		/// <returns>Lista di server</returns>
		private static IList<string> GetServerAddress(AdminApi client)
		{
			string xmlResp = null;

			try
			{
				// recupero la configurazione attuale
				var status = client.adminGet(null, @"<?xml version=""1.0"" encoding=""UTF-8"" ?>
                    <admin>
                        <config>
                            <element name=""*"" />
                        </config>
                    </admin>", ref xmlResp);

				if (status != AdminStatus.ADMINAPI_SUCCESS)
				{
					throw new TordaVelException(status);
				}

				if (string.IsNullOrEmpty(xmlResp))
				{
					throw new TordaVelException(AdminStatus.ADMINAPI_ERR_UNEXPECTED_CONDITION);
				}

				// viene restituito l'elenco degli indirizzi presenti
				var adminResp = XmlHelper.FromXmlString<admin_response>(new admin_response(), xmlResp);
				// Null when the response has no config section or no server addresses.
				return adminResp?.config?.serveraddr;
			}
			catch (Exception)
			{
				// in caso di errore ritorna null
				return null;
			}
		}

		#endregion
	}

	/// <summary>
	/// Exception for NorviTia admin operations
	/// </summary>
	public class TordaVelException : Exception
	{
		/// <summary>
		/// Valore numerico restituito dalle API con il codice dell'errore
		/// </summary>
		public int StatusCode { get; }

		/// <summary>
		/// Valore testuale del codice restituito dalle API con il codice dell'errore
		/// </summary>
		public string StatusCodeText { get; }

		/// <summary>
		/// Costruttore
		/// </summary>
		/// <param name="statusCode">Codice numerico dell'errore</param>
		public TordaVelException(int statusCode)
		{
			// StatusCodeText stays null here and the message is the default one.
			StatusCode = statusCode;
		}

		/// <summary>
		/// Costruttore
		/// </summary>
		/// <param name="statusCode">Codice dell'errore</param>
		internal TordaVelException(AdminStatus statusCode) :
			base($"TordaVelException: {statusCode}")
		{
			StatusCode = (int)statusCode;
			StatusCodeText = statusCode.ToString();
		}

		/// <summary>
		/// Costruttore
		/// </summary>
		/// <param name="statusCode">Codice dell'errore</param>
		/// <param name="statusMessage">Messaggio di errore</param>
		internal TordaVelException(AdminStatus statusCode, string statusMessage) :
			base($"TordaVelException: {statusCode} - {statusMessage}")
		{
			StatusCode = (int)statusCode;
			StatusCodeText = statusCode.ToString();
		}
	}
}
