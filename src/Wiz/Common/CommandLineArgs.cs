/*
 * Parses command-line words into switch/value pairs and reads them back with defaults. A switch
 * starts with -, -- or /. It takes its value either inline after = or :, or from the next word,
 * and a switch with no value is stored as "true". For example, {"-a", "x", "/b", "--c=1"} gives
 * A=x, B=true, C=1. Keys are upper-cased on the way in, and a repeated switch keeps its first
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

namespace TALLENEX.Wiz.Common
{
    public class CommandLineArgs
    {
        private StringDictionary Parameters;

        public CommandLineArgs(string[] Args)
        {
            Parameters = new StringDictionary();
            // Splitting with a limit of 3 gives one part for a plain word, two ("", name) for /b,
            // and three ("", name, value) for --c=1. A word holding = or : splits too, so a=b
            // gives ("a", "b").
            Regex splitter = new Regex(@"^-{1,2}|^/|=|:",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Strips at most one quote from each end, so 'abc' or "abc" becomes abc.
            Regex quoteRemover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Holds a switch still waiting for its value; it is cleared once a value is stored.
            string Param = null;
            string[] Parts;

            foreach (string Txt in Args)
            {
                // A word that starts with no switch prefix is the value of the switch before it, whole.
                Parts = (Param != null && !Regex.IsMatch(Txt, @"^(-|/)")) ? new[] { Txt } : splitter.Split(Txt, 3);
                switch (Parts.Length)
                {
                    // A plain word with no pending switch is dropped.
                    case 1:
                        if (Param != null)
                        {
                            if (!Parameters.ContainsKey(Param.ToUpper()))
                            {
                                Parts[0] =
                                    quoteRemover.Replace(Parts[0], "$1");
                                Parameters.Add(Param.ToUpper(), Parts[0]);
                            }
                            Param = null;
                        }
                        break;
                    // A switch still pending had no value, so it becomes "true" before the new
                    // switch takes its place.
                    case 2:
                        if (Param != null)
                        {
                            if (!Parameters.ContainsKey(Param.ToUpper()))
                                Parameters.Add(Param.ToUpper(), "true");
                        }
                        Param = Parts[1];
                        break;
                    case 3:
                        if (Param != null)
                        {
                            if (!Parameters.ContainsKey(Param.ToUpper()))
                                Parameters.Add(Param.ToUpper(), "true");
                        }

                        Param = Parts[1];
                        // The inline value is stored at once and nothing is left pending.
                        if (!Parameters.ContainsKey(Param.ToUpper()))
                        {
                            Parts[2] = quoteRemover.Replace(Parts[2], "$1");
                            Parameters.Add(Param.ToUpper(), Parts[2]);
                        }
                        Param = null;
                        break;
                }
            }
            // A switch given as the last word has no value, so it is stored as "true".
            if (Param != null)
            {
                if (!Parameters.ContainsKey(Param.ToUpper()))
                    Parameters.Add(Param.ToUpper(), "true");
            }
        }

        /// <summary>
        /// Looking up a missing switch returns null; the setter overwrites an existing key or adds
        /// a new one.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return (Parameters[Param.ToUpper()]);
            }

            set
            {
                foreach (string str in Parameters.Keys)
                {
                    if (str.ToUpper() == Param.ToUpper())
                    {
                        Parameters[Param.ToUpper()] = value;
                        return;
                    }
                }

                Parameters.Add(Param.ToUpper(), value);
            }
        }

        /// <summary>
        /// Returns NullValue when the switch is missing or stored as an empty string.
        /// </summary>
        public string this[string Param, string NullValue]
        {
            get
            {
                if (String.IsNullOrEmpty(Parameters[Param.ToUpper()]))
                {
                    return NullValue;
                }
                else
                {
                    return Parameters[Param.ToUpper()];
                }
            }
        }

        // StringDictionary keeps its keys lower-cased; they are handed out upper-cased as they were added.
        public ICollection Keys { get { return Parameters.Keys.Cast<string>().Select(k => k.ToUpper()).ToList(); } }

        /// <summary>
        /// Only YES or TRUE, in any letter case, give true, so a switch given with no value reads
        /// as true. A missing or empty value gives NullValue and any other text gives false.
        /// </summary>
        public bool GetBooleanValue(string Param, bool NullValue)
        {
            if (String.IsNullOrEmpty(Parameters[Param.ToUpper()]))
            {
                return NullValue;
            }
            else
            {
                switch (Parameters[Param.ToUpper()].ToUpper())
                {
                    case "YES":
                    case "TRUE":
                        return true;
                }
            }

            return false;
        }
    }
}
