/*
 * Writes the users stored on a device item to a stream as an XML document. GetUsers copies the
 * device's user-rights list. Serialize turns each user into one element, whose attributes come
 * from the property definitions in UserAttributes. ExportUsers then writes the declaration and the
 * document as UTF-8 bytes. The password attribute holds HashPassword's hex digest of the password
 * and logon name, not the stored password. GetGroups is a separate helper that copies the device's
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions;
using System.IO;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using System.Security.Cryptography;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Core.Service
{
	public class UserRightsExporter
	{
		public List<PropertyDefinitionBase> UserAttributes { get; private set; }

		public UserRightsExporter()
		{
			// The order here is the order of the attributes on every user element.
			UserAttributes = new List<PropertyDefinitionBase>
			{
				NameAttribute,PasswordAttribute,
				ReadGroupsAttribute,ReadWriteGroupsAttribute,
				IsAdminAttribute,IsDefaultAttribute
			};
		}

		public void ExportUsers(Stream ms, Item device)
		{
			// Writes nothing when the device or stream is null or the stream is not writable; the
			// stream is neither rewound nor closed.
			if (device != null && ms != null && ms.CanWrite)
			{
				try
				{
					var xml = Serialize(GetUsers(device));
					// XDocument.ToString leaves out the declaration, so it is written first on its
					// own line.
					var header = xml.Declaration.ToString() + Environment.NewLine;
					var hBs = Encoding.UTF8.GetBytes(header);
					ms.Write(hBs, 0, hBs.Length);
					var bs = Encoding.UTF8.GetBytes(xml.ToString());
					ms.Write(bs, 0, bs.Length);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		private XDocument Serialize(List<UserRightsParameters> users)
		{
			var xml = new XDocument(new XDeclaration("1.0", "utf-8", "no"));
			XNamespace r = "http://schemas.example/serialization/references";
			XNamespace xmlns = "http://schemas.example/shark-hmi";
			// The root declares the r prefix and uses the second namespace as its default; each
			// user becomes a user element in that namespace with one attribute per entry of
			// UserAttributes.
			XElement root = new XElement(xmlns + "userGroups",
				new XAttribute(XNamespace.Xmlns + "r", r),
				new XAttribute("xmlns", xmlns),
				from user in users select new XElement(xmlns + "user", UserAttributes.Select(prop => new XAttribute(prop.ShortName, prop.Get(user)))));
			xml.Add(root);
			return xml;
		}

		public static List<GroupsParameters> GetGroups(Item device)
		{
			// Returns a new list, so adding or removing entries does not affect the device's
			// property value.
			return new List<GroupsParameters>(GroupsProperties.Groups.Get(device));
		}

		/// <summary>
		/// Returns an empty list rather than null when the device has no user rights.
		/// </summary>
		public static List<UserRightsParameters> GetUsers(Item device)
		{
			var users = new List<UserRightsParameters>();
			var userRights = UserRightsProperties.UserRightProperty.Get(device);
			if (userRights != null)
			{
				users.AddRange(userRights);
			}
			return users;
		}

		/// <summary>
		/// A fixed prefix, the password, the lower-cased logon name and a fixed suffix are taken as
		/// ASCII bytes and hashed with MD5. The 16-byte digest comes back as 32 upper-case hex
		/// digits. Because the name is lower-cased, names that differ only in case give the same
		/// hash.
		/// </summary>
		public static string HashPassword(string password, string logonName)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes("<hash-salt>" + password + logonName.ToLowerInvariant() + "hmiuser"));
				// Create a new Stringbuilder to collect the bytes
				// and create a string.
				StringBuilder sBuilder = new StringBuilder();
				// Loop through each byte of the hashed data
				// and format each one as a hexadecimal string.
				for (int i = 0; i < hash.Length; i++)
				{
					sBuilder.Append(hash[i].ToString("X2"));
				}
				// Return the hexadecimal string.
				return sBuilder.ToString();
			}
		}

		/// <summary>
		/// Each definition pairs a ShortName, used as the XML attribute name, with a getter that
		/// reads the value from a user; Serialize uses only the getters.
		/// </summary>
		static TemporaryPropertyDefinition<string, UserRightsParameters> NameAttribute = new TemporaryPropertyDefinition<string, UserRightsParameters>("Temporary.UserRightsExporter.name",
			x => x.Name, (x, value) => new NotImplementedException());

		/// <summary>
		/// Exports the hash of password and name instead of the password itself.
		/// </summary>
		static TemporaryPropertyDefinition<string, UserRightsParameters> PasswordAttribute = new TemporaryPropertyDefinition<string, UserRightsParameters>("Temporary.UserRightsExporter.password",
			x => HashPassword(x.Password, x.Name), (x, value) => new NotImplementedException());

		static TemporaryPropertyDefinition<string, UserRightsParameters> ReadGroupsAttribute = new TemporaryPropertyDefinition<string, UserRightsParameters>("Temporary.UserRightsExporter.rGroups",
			x => x.ReadGroups, (x, value) => new NotImplementedException());

		static TemporaryPropertyDefinition<string, UserRightsParameters> ReadWriteGroupsAttribute = new TemporaryPropertyDefinition<string, UserRightsParameters>("Temporary.UserRightsExporter.rwGroups",
			x => x.ReadWriteGroups, (x, value) => new NotImplementedException());

		static TemporaryPropertyDefinition<bool, UserRightsParameters> IsAdminAttribute = new TemporaryPropertyDefinition<bool, UserRightsParameters>("Temporary.UserRightsExporter.isAdmin",
			x => x.IsAdmin, (x, value) => new NotImplementedException());

		static TemporaryPropertyDefinition<bool, UserRightsParameters> IsDefaultAttribute = new TemporaryPropertyDefinition<bool, UserRightsParameters>("Temporary.UserRightsExporter.isDefault",
			x => x.IsDefault, (x, value) => new NotImplementedException());
	}
}
