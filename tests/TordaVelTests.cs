/*
 * Tests how TordaVel reads and writes the cloud identity through the Admin API's server-address
 * list. AdminApi keeps that list in static fields shared by every instance, so each test first
 * resets it with SetServers, acts, then reads it back with Servers, which deserializes the XML
 * from adminGet into admin_response.
 */
using SafeNet.Sentinel;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using TordaVel.Models;
using TordaVel.Models.Sentinel;
using Xunit;

namespace TordaVel.Tests
{
	public class TordaVelTests
	{
		private static void SetServers(params string[] addresses)
		{
			string error = null;
			// serveraddrs_clear comes first so the list is emptied before the new addresses are
			// added, and escaping keeps values such as "a&b <c>" valid XML text.
			var xml = "<config><serveraddrs_clear/>" + string.Concat(addresses.Select(a => $"<serveraddr>{SecurityElement.Escape(a)}</serveraddr>")) + "</config>";
			Assert.Equal(AdminStatus.ADMINAPI_SUCCESS, new AdminApi("localhost", 1947).adminSet(xml, ref error));
		}

		private static List<string> Servers()
		{
			string xml = null;
			new AdminApi("localhost", 1947).adminGet(null, "", ref xml);
			// Every serveraddr element becomes one list entry, in document order.
			return XmlHelper.FromXmlString(new admin_response(), xml).config.serveraddr;
		}

		[Fact]
		public void Get_ReturnsCloudIdentityOrNull()
		{
			SetServers("lm.local", "ACME@" + TordaVel.CloudLMHostName);
			Assert.Equal("ACME", TordaVel.GetCurrentIdentityStringForCloudLicense());
			// A host followed by ".org" must not count as the cloud host, so no identity is
			// expected.
			SetServers("lm.local", "ACME@" + TordaVel.CloudLMHostName + ".org");
			Assert.Null(TordaVel.GetCurrentIdentityStringForCloudLicense());
		}

		[Fact]
		public void Set_ReplacesCloudIdentityAndKeepsOtherServers()
		{
			SetServers("lm.local");
			TordaVel.SetClientIdentityStringForCloudLicense("ACME");
			Assert.Equal(new[] { "lm.local", "ACME@" + TordaVel.CloudLMHostName }, Servers());
			TordaVel.SetClientIdentityStringForCloudLicense("a&b <c>");
			Assert.Equal(new[] { "lm.local", "a&b <c>@" + TordaVel.CloudLMHostName }, Servers());
			Assert.Equal("a&b <c>", TordaVel.GetCurrentIdentityStringForCloudLicense());
		}

		[Fact]
		public void Set_WithEmptyIdentityRemovesCloudAccess()
		{
			SetServers("lm.local", "ACME@" + TordaVel.CloudLMHostName);
			TordaVel.SetClientIdentityStringForCloudLicense("");
			Assert.Equal(new[] { "lm.local" }, Servers());
		}

		[Fact]
		public void Set_RefusedByLicenseManagerThrows()
		{
			SetServers("lm.local");
			// adminSet returns this status only when it cannot parse the XML, and a control
			// character is not legal XML.
			var e = Assert.Throws<TordaVelException>(() => TordaVel.SetClientIdentityStringForCloudLicense("\u0001"));
			Assert.Equal((int)AdminStatus.ADMINAPI_ERR_UNEXPECTED_CONDITION, e.StatusCode);
			Assert.Equal("ADMINAPI_ERR_UNEXPECTED_CONDITION", e.StatusCodeText);
			// A refused set must leave the list unchanged.
			Assert.Equal(new[] { "lm.local" }, Servers());
		}

		[Fact]
		public void CloudLMHostName_MovesSetAndGetToAnotherHost()
		{
			var host = TordaVel.CloudLMHostName;
			try
			{
				TordaVel.CloudLMHostName = "lm.example.org";
				SetServers("lm.local");
				TordaVel.SetClientIdentityStringForCloudLicense("ACME");
				Assert.Equal(new[] { "lm.local", "ACME@lm.example.org" }, Servers());
				Assert.Equal("ACME", TordaVel.GetCurrentIdentityStringForCloudLicense());
			}
			finally
			{
				// CloudLMHostName is static, so it is restored for later tests.
				TordaVel.CloudLMHostName = host;
			}
			Assert.Null(TordaVel.GetCurrentIdentityStringForCloudLicense());
		}
	}
}
