/*
 * Lists two authentication modes, SQL_SERVER and WINDOWS.
 */
namespace TALLENEX.Wiz.Common
{
    public enum SQLAuthenticationModes
    {
        SQL_SERVER,
        WINDOWS
    }

}
