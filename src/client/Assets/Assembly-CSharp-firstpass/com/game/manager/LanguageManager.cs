/*
 * Holds one static word table filled from XML text; lookups of absent keys, even before SetUp,
 * return the key.
 */
using System.Collections.Generic;
using System.Xml;

namespace com.game.manager
{
	public class LanguageManager
	{
		private static Dictionary<string, string> words = new Dictionary<string, string>();
		
		//<language><word key="UpdateView.NetFail">…</word>…</language>
		public static void SetUp(string text)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			// Cleared only after the text parses, so bad XML leaves the old words.
			words.Clear();
			foreach (XmlElement word in doc.GetElementsByTagName("word"))
			{
				words[word.GetAttribute("key")] = word.InnerText;
			}
		}
		
		//没有的词返回key本身
		public static string GetWord(string key)
		{
			string word;
			return words.TryGetValue(key, out word) ? word : key;
		}
	}
}
