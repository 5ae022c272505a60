/*
 * Checks how CommandLineArgs parses switches into values keyed by upper-case names. Each test
 * builds a parser from a fixed argument array and reads it back through the indexer, Keys and
 * GetBooleanValue; nothing is shared between tests.
 */
using TALLENEX.Wiz.Common;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    public class CommandLineArgsTests
    {
        [Fact]
        public void Parses_EachArgumentForm()
        {
            // Covers the '/', '-' and '--' prefixes, the ':' and '=' separators, and a bare
            // switch, stored as "true". It also covers a value given as the next word, with single
            // quotes stripped, and a double-quoted value whose space is kept and whose quotes are
            // dropped.
            CommandLineArgs args = new CommandLineArgs(new[] { "/SERVER:host,1433", "/SILENT", "-Database=General", "/USER", "'sa'", "/PWD:\"p w\"", "--LOG_FILE:C:\\x.txt" });
            Assert.Equal("host,1433", args["SERVER"]);
            Assert.Equal("true", args["silent"]);
            Assert.Equal("General", args["DATABASE"]);
            Assert.Equal("sa", args["User"]);
            Assert.Equal("p w", args["PWD"]);
            Assert.Equal("C:\\x.txt", args["LOG_FILE"]);
            // Keys come back upper-cased whatever case or prefix was typed, so the sorted list
            // holds each name once.
            Assert.Equal(new[] { "DATABASE", "LOG_FILE", "PWD", "SERVER", "SILENT", "USER" }, System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Cast<string>(args.Keys), k => k));

            // A value given as the next word keeps its colon.
            args = new CommandLineArgs(new[] { "/LOG_FILE", "C:\\logs\\apor.log", "/SILENT" });
            Assert.Equal("C:\\logs\\apor.log", args["LOG_FILE"]);
            Assert.Equal(new[] { "LOG_FILE", "SILENT" }, System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Cast<string>(args.Keys), k => k));
        }

        [Fact]
        public void FirstValueWins_AndSetterReplacesWhateverTheCase()
        {
            // The second /server is ignored, but an assignment through the indexer replaces the
            // value under any casing of the key.
            CommandLineArgs args = new CommandLineArgs(new[] { "/SERVER:a", "/server:b" });
            Assert.Equal("a", args["SERVER"]);
            args["Server"] = "c";
            args["PROC_DATABASE"] = "Procedures";
            Assert.Equal("c", args["SERVER"]);
            Assert.Equal("Procedures", args["proc_database"]);
            // The two-argument indexer gives its second argument when the key is absent.
            Assert.Equal("dflt", args["DATABASE", "dflt"]);
        }

        /// <summary>
        /// Only a bare switch, yes or true in any case gives true, so 1 reads as false. A switch
        /// that is absent gives nullValue.
        /// </summary>
        [Theory]
        [InlineData("/WIN_AUTH", false, true)]
        [InlineData("/WIN_AUTH:yes", false, true)]
        [InlineData("/WIN_AUTH:TRUE", false, true)]
        [InlineData("/WIN_AUTH:NO", true, false)]
        [InlineData("/WIN_AUTH:1", true, false)]
        [InlineData("/OTHER", true, true)]
        public void GetBooleanValue(string arg, bool nullValue, bool expected)
        {
            Assert.Equal(expected, new CommandLineArgs(new[] { arg }).GetBooleanValue("WIN_AUTH", nullValue));
        }
    }
}
