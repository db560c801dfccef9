/*
 * Mutable NSX Manager connection data; Address is a raw string, not a parsed ServiceAddress.
 */
namespace Daldario.Viis.Infrastructures.Model.Nsx
{
    public class NsxConnectionSettings
    {
        public NsxType Type { get; set; }
        
        public string Address { get; set; }

        public string Username { get; set; }
        
        public string Password { get; set; }
    }
}
