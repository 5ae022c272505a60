/*
 * Names the keys that CommandLineArgs is indexed by when the updater's settings are read.
 * SettingsFactory uses them to choose between CRA and non-CRA settings, and the settings classes
 * read server, database and credential values through them.
 */
namespace TALLENEX.Wiz.APORUpdater
{
	/// <summary>
	/// Class for the CommandLine Argument constants.
	/// </summary>
	class APORConstants
    {
		public const string WIZ_COMMANDARGS_SERVER_NAME = "SERVER";
		public const string WIZ_COMMANDARGS_DATABASE_NAME = "DATABASE";
		public const string WIZ_COMMANDARGS_PROC_DATABASE = "PROC_DATABASE";
		/// <summary>
		/// When true, Windows authentication is used and the user name and password are ignored.
		/// </summary>
		public const string WIZ_COMMANDARGS_WIN_AUTH = "WIN_AUTH";
		public const string WIZ_COMMANDARGS_USER_NAME = "USER";
		public const string WIZ_COMMANDARGS_USER_PWD = "PWD";
		/// <summary>
		/// Marks PWD as EncryptString output, which NonCRASettings decrypts before use.
		/// </summary>
		public const string WIZ_COMMANDARGS_PWD_ENCRYPTED = "ENCRYPTED";
		public const string WIZ_COMMANDARGS_LOG_FILE = "LOG_FILE";
		public const string WIZ_COMMANDARGS_TIME_OUT = "TIMEOUT";
		public const string WIZ_COMMANDARGS_SILENT_MODE = "SILENT";
		public const string WIZ_COMMANDARGS_HELP_SEEK = "HELP";
	}
}
