/*
 * Exception for a user name that already exists; the name is placed in the message and in Data
 * under "name", which UserName reads back.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public sealed class MultiTenancyUserAlreadyExistsException : Exception
    {
        public string UserName
        {
            // Null after the parameterless constructor.
            get { return Data["name"]?.ToString(); }
        }

        public MultiTenancyUserAlreadyExistsException()
        {
        }

        public MultiTenancyUserAlreadyExistsException(string name, Exception innerException = null)
            : base($"The user with name: {name} already exists", innerException)
        {
            Data["name"] = name;
        }
    }
}
