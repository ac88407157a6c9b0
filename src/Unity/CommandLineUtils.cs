/*
 * Turns the process command line into a key-to-value dictionary. Each argument starting with '-'
 * becomes a key without the dash, and the arguments after it are joined with single spaces as its
 * value. A value keeps taking arguments, even dash-prefixed ones, while it holds an odd number of
 * double quotes. TryGetArgsValue then reads one key from that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZENRIVAN.Common.Unity
{
    public class CommandLineUtils
    {
        public static Dictionary<string, string> GetCommandLineArgs()
        {
            var args = Environment.GetCommandLineArgs();

            var parsedArgs = new Dictionary<string, string>();
            var argsCount = args.Length;
            for (int i = 0; i < argsCount; i++)
            {
                var arg = args[i];
                if (IsKey(arg))
                {
                    var keyValue = arg.Substring(1);
                    var argValue = new StringBuilder();
                    for (int j = i + 1; j < argsCount; j++)
                    {
                        var nextArg = args[j];
                        // Example: -title, "x, -y", -z, 1 gives title = "x -y" and z = 1. One
                        // quote is odd, so -y joins the value; two quotes is even, so -z starts a
                        // new key.
                        if (IsKey(nextArg) && !IsNonCompletedPhrase(argValue.ToString()))
                        {
                            break;
                        }
                        if (argValue.Length > 0)
                        {
                            argValue.Append(" ");
                        }
                        argValue.Append(nextArg);
                        i++;
                    }

                    // A repeated key makes Add throw.
                    parsedArgs.Add(keyValue, argValue.ToString());
                }
            }

            return parsedArgs;
        }

        static bool IsKey(string arg)
        {
            return arg.StartsWith("-");
        }

        static bool IsNonCompletedPhrase(string arg)
        {
            return arg.Count(s => s == '\"') % 2 > 0;
        }

        public static string TryGetArgsValue(string key, Dictionary<string, string> args, StringBuilder errorBuilder)
        {
            string value;
            // Returns null for a missing key and an empty string for an empty value; either way
            // the message goes to errorBuilder for the caller to check.
            if (!args.TryGetValue(key, out value) || string.IsNullOrEmpty(value))
            {
                errorBuilder.AppendLine(string.Format("Missed args: '{0}' key not found in command line args or it's value is empty", key));
            }

            return value;
        }
    }
}
