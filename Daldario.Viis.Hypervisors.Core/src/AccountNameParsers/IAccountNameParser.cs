/*
 * Contract for checking an account name's syntax and getting its user part, domain part or full
 * form.
 */
namespace Daldario.Viis.Hypervisors.Core.AccountNameParsers
{
    public interface IAccountNameParser
    {
        bool CheckNameSyntax(string accountName);

        string ExtractUserName(string accountName);

        string ExtractDomainName(string accountName);

        string ExtractFullyQualifiedAccountName(string accountName);
    }
}
