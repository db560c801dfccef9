/*
 * Exception for a required parameter that was not given; its name goes into the message and into
 * Data under "parameter", which Parameter reads back.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public sealed class MultiTenancyMandatoryParameterNotSpecified : Exception
    {

        public MultiTenancyMandatoryParameterNotSpecified()
        {
        }

        public MultiTenancyMandatoryParameterNotSpecified(string parameter)
            : base($"Mandatory parameter \"{parameter}\" is not specified.")
        {
            Data["parameter"] = parameter;
        }

        public string Parameter
        {
            // Null after the parameterless constructor, which stores no entry.
            get { return Data["parameter"]?.ToString(); }
        }
    }
}
