/*
 * Parses SimpleSh source once into commands, each an array of words, and runs them in order
 * against a script context on each Eval. A command's first word is looked up as an attribute. A
 * BoundMethod or delegate is invoked with the remaining words, while a plain value is returned
 * when no words follow. Each non-null result is written to the context's writer, and the last
 * result is returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZENVORIA.Scripting.Reflection;

namespace ZENVORIA.Scripting.SimpleSh
{
    /// <summary>
    /// A SimpleSh script split into its commands and their words (the language is described
    /// at <see cref="SimpleShScriptEngine"/>).
    /// </summary>
    public class SimpleShCompiledScript : CompiledScript
    {
        private readonly List<string[]> commands = new List<string[]>();

        /// <summary>
        /// Throws a FormatException for a quote that is not closed.
        /// </summary>
        public SimpleShCompiledScript(string script)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            int i = 0;
            while (i < script.Length)
            {
                // A quote starts or continues a word, and quotes can mix within one word. For
                // example, ab"c d" gives the single word abc d.
                char c = script[i];
                if (c == '"' || c == '\'')
                {
                    if (word == null)
                    {
                        word = new StringBuilder();
                    }
                    int open = i++;
                    while (i < script.Length && script[i] != c)
                    {
                        // Only inside double quotes does a backslash make the next character
                        // literal, so \" stays in the word. Single quotes take every character as
                        // it is.
                        if (c == '"' && script[i] == '\\' && i + 1 < script.Length)
                        {
                            i++;
                        }
                        word.Append(script[i++]);
                    }
                    if (i >= script.Length)
                    {
                        throw new FormatException("quote opened at " + open + " is not closed");
                    }
                    i++;
                }
                else if (c == '#' && word == null)
                {
                    // A # at the start of a word begins a comment up to the line end. The newline
                    // is left in place, so it still ends the command. Inside a word, as in a#b,
                    // the # is an ordinary character.
                    while (i < script.Length && script[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == ';' || c == '\n' || char.IsWhiteSpace(c))
                {
                    // Any whitespace ends the current word, but only ; and a newline also end the
                    // command.
                    if (word != null)
                    {
                        words.Add(word.ToString());
                        word = null;
                    }
                    if (c == ';' || c == '\n')
                    {
                        // Repeated separators such as ;; or blank lines make no empty command,
                        // because EndCommand ignores an empty word list.
                        EndCommand(words);
                    }
                    i++;
                }
                else
                {
                    if (word == null)
                    {
                        word = new StringBuilder();
                    }
                    word.Append(c);
                    i++;
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            EndCommand(words);
        }

        public override object Eval(IScriptContext context)
        {
            object result = null;
            foreach (string[] command in commands)
            {
                result = Run(context, command);
                if (result != null && context.Writer != null)
                {
                    context.Writer.WriteLine(result);
                }
            }
            return result;
        }

        private void EndCommand(List<string> words)
        {
            if (words.Count > 0)
            {
                // ToArray copies the words, so clearing the shared list afterwards leaves the
                // stored command intact.
                commands.Add(words.ToArray());
                words.Clear();
            }
        }

        private static object Run(IScriptContext context, string[] command)
        {
            string name = command[0];
            // The arguments are still strings here. BoundMethod converts each one to its
            // parameter's type.
            object[] args = new object[command.Length - 1];
            Array.Copy(command, 1, args, 0, args.Length);

            object bound = context.GetAttribute(name);
            BoundMethod method = bound as BoundMethod;
            Delegate function = bound as Delegate;
            // A delegate is wrapped on the spot, so it is called like a bound method on its own
            // target.
            if (method == null && function != null)
            {
                method = new BoundMethod(function.Target, function.Method);
            }
            if (method != null)
            {
                return method.Invoke(args);
            }
            if (bound == null)
            {
                throw new InvalidOperationException("unknown command: " + name);
            }
            // An attribute that is not a command acts as a variable. Its bare name gives its
            // value, which Eval then writes, while giving it arguments, as in x 1, throws.
            if (args.Length > 0)
            {
                throw new InvalidOperationException(name + " is not a command");
            }
            return bound;
        }
    }
}
