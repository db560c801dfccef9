/*
 * Holds one IP address string and its version number, printed as key=value text.
 */
using System;

namespace OpenstackClient.Model
{
	public class Address
	{
		public string Ip { get; set; }
		public int Version { get; set; }

		public override string ToString()
		{
			return $"Ip={Ip}, Version={Version}";
		}
	}
}
