using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelbeBex.Common.External.Text
{
    /// <summary>
    /// The language database: the texts by id, read from Texts.txt (UTF-8, "id&lt;TAB&gt;text" lines) beside the assembly.
    /// English is the one language shipped.
    /// </summary>
    public class TextProvider
    {
        private static readonly TextProvider instance = new TextProvider();

        private readonly Dictionary<int, string> texts = new Dictionary<int, string>();

        private TextProvider()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Texts.txt"), Encoding.UTF8))
            {
                string[] parts = line.Split(new[] { '\t' }, 2);
                int id;
                if (parts.Length == 2 && int.TryParse(parts[0], out id))
                {
                    this.texts[id] = parts[1];
                }
            }
        }

        /// <summary>
        /// The one text provider.
        /// </summary>
        public static TextProvider Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Returns the one text provider.
        /// </summary>
        public static TextProvider GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Returns the text with the given id, or an empty string where there is none.
        /// </summary>
        public string GetText(int id)
        {
            return this.GetText(id, string.Empty);
        }

        /// <summary>
        /// Returns the text with the given id, or alt where there is none.
        /// </summary>
        public string GetText(int id, string alt)
        {
            string text;
            return this.texts.TryGetValue(id, out text) ? text : alt;
        }

        /// <summary>
        /// Returns the text with the given id written as a number, or an empty string where there is none.
        /// </summary>
        public string GetText(string id)
        {
            int number;
            return int.TryParse(id, out number) ? this.GetText(number) : string.Empty;
        }

        /// <summary>
        /// Returns the English text with the given id, or an empty string where there is none.
        /// </summary>
        public string GetTextENG(int id)
        {
            return this.GetText(id);
        }
    }
}
