/*
 * Holds a session's user and when the session was created.
 */
using System;
using Persistence.NHibernateDatabase.Scheme.Models.Users;

namespace Users.Core;

public class UserSession
{
	public User     Principal   { get; set; }
	public DateTime CreationDate { get; set; }
}
