using System;
using System.Collections.Generic;
using Persistence.NHibernateDatabase.Scheme.Models.Users;

namespace Users.Interfaces
{
    public interface IUsersDataProvider
    {
        /// <summary>
        /// Raised with the provider and the name of the user that changed.
        /// </summary>
        event Action<IUsersDataProvider, string> OnUserChanged;

        User CreateUser(User user);

        User GetUser(string userName);

        List<User> GetUserList();

        void RemoveUser(string userName);

        void UpdateUser(string userName, User userData);
    }
}
