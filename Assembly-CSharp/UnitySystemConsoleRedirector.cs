/*
 * Replaces Console output with a writer that buffers text and sends it to the Unity log one line
 * at a time.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class UnitySystemConsoleRedirector
{
    public static void Redirect()
    {
        Console.SetOut(new UnityTextWriter());
    }

    private class UnityTextWriter : TextWriter
    {
        private StringBuilder buffer = new StringBuilder();

        public override void Flush()
        {
            Debug.Log(buffer.ToString());
            buffer.Length = 0;
        }

        /// <summary>
        /// The buffer is flushed only when a write ends in a newline. Writing "a" then "b\n" logs
        /// "ab" as one entry, and text without a newline waits for a later one.
        /// </summary>
        public override void Write(string value)
        {
            buffer.Append(value);
            if (value != null)
            {
                var len = value.Length;
                if (len > 0)
                {
                    var lastChar = value[len - 1];
                    if (lastChar == '\n')
                    {
                        Flush();
                    }
                }
            }
        }

        public override void Write(char value)
        {
            buffer.Append(value);
            if (value == '\n')
            {
                Flush();
            }
        }

        /// <summary>
        /// Char-array writes go through the string overload, so they flush on a trailing newline
        /// too.
        /// </summary>
        public override void Write(char[] value, int index, int count)
        {
            Write(new string(value, index, count));
        }

        public override Encoding Encoding => Encoding.Default;
    }
}
