/*
 * Entity row with one LDAP server's connection and bind settings, keyed by the string Id from
 * GenericEntity; Host and BaseDn are required.
 */
using System.ComponentModel.DataAnnotations;
using Core.EntityFramework.Entities;
using Identity.Models.Ldap;

namespace Identity.EntityFramework.Entities.Ldap
{
	/// <summary>
	///     Database type for <see cref="LdapServerOptions" />.
	/// </summary>
	public class LdapAuthenticationOptions : GenericEntity<string>
	{
		/// <summary>
		/// Position among the servers; the store sets it to the row count plus one on create and
		/// shifts later rows down on delete.
		/// </summary>
		public int Order { get; set; }

		[Required]
		public string Host { get; set; }

		public int Port { get; set; }

		public bool UseTls { get; set; }

		public bool UseSsl { get; set; }

		public bool FollowReferrals { get; set; }

		public string SearchFilter { get; set; }

		public string BindDn { get; set; }

		[Required]
		public string BaseDn { get; set; }

		public string Password { get; set; }

		public LdapServerType Type { get; set; }
	}
}
