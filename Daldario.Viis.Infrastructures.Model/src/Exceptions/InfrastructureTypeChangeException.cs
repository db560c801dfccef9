/*
 * Thrown to reject changing an existing infrastructure's type; it carries only a fixed message.
 */
using System;

namespace Daldario.Viis.Infrastructures.Model.Exceptions
{
    public class InfrastructureTypeChangeException : Exception
    {
        public InfrastructureTypeChangeException()
            : base("Changing the type of virtual infrastructure is not allowed")
        { }
    }
}
