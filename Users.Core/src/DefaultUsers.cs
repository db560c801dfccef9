/*
 * Builds the seed accounts: four fixed names with role lists become User objects, each with a
 * password, a fresh crypto-GUID salt, the caller's encryption of the password, and comma-joined
 * roles.
 */
using System;
using System.Linq;
using Common;
using Persistence.NHibernateDatabase.Scheme.Models.Users;

namespace Users.Core;

public class DefaultUsers
{
	public static User[] Get(Func<string, string> encryptPasswordFunc, bool randomizeDefaultUserPasswords)
	{
		return new[]
		{
			new
			{
				Name  = "admin",
				Roles = new[]
				{
					"Admin"
				}
			},
			new
			{
				Name  = "svm",
				Roles = new[]
				{
					"ValuePublisher", "BoardManager", "StatisticPublisher"
				}
			},
			new
			{
				Name  = "agent",
				Roles = new[]
				{
					"ValueConsumer", "BoardManager", "StatisticPublisher"
				}
			},
			new
			{
				Name  = "multitenancy",
				Roles = new[]
				{
					"Multitenancy"
				}
			}
		}
		.Select(
		_ =>
		{
			// With randomization off, each password equals its user name (for example "admin");
			// with it on, the password is a new crypto GUID string.
			var password = randomizeDefaultUserPasswords
				? Utils.MakeCryptoGuid()
				              .ToString()
				: _.Name;
			var salt     = Utils.MakeCryptoGuid()
			                    .ToString();

			// The hash input is the password followed by the salt, so "admin" with salt s hashes
			// "admin" + s.
			var saltedPasswordHash = string.Concat(
				password,
				salt);

			return new User
			{
				Name                 = _.Name,
				EncryptedPassword    = encryptPasswordFunc(password),
				Roles                = string.Join(",", _.Roles),
				Salt                 = salt,
				SaltedPasswordHash   = Utils.GetSha256Hash(saltedPasswordHash),
			};
		})
		.ToArray();
	}
}
