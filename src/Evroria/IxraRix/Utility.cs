/*
 * Shared helpers for the channel. Errors are looked up by number in one static ErrorDictionary,
 * and charset names are checked against the encoding names the runtime reported when the class was
 * first used. ExtractContentType and ExtractCharset both read a Content-Type value through
 * SplitQuotedParts. Here a ';' inside double quotes does not split, while the first part is the
 * media type and any later "charset=" part gives the charset. The byte helpers read a whole stream
 * into memory and find a multi-byte pattern in a raw body. The XML helpers report a document's
 * detected encoding and write a document as indented text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Evroria.IxraRix
{
    internal class Utility
    {
        private static ErrorDictionary _errDict = new ErrorDictionary();
        /// <summary>
        /// Holds the sorted EncodingInfo.Name values from Encoding.GetEncodings, built once when
        /// the class is first used.
        /// </summary>
        internal static string[] PermittedCharsets = GetAllCharsets();

        /// <summary>Get error message by error number</summary>
        public static Error GetError(int errorNo, params object[] errorPrm)
        {
            return _errDict.GetError(errorNo, errorPrm);
        }

        private static string[] GetAllCharsets()
        {
            List<string> charsetList = new List<string>();
            EncodingInfo[] infos = System.Text.Encoding.GetEncodings();
            foreach (EncodingInfo enc in infos)
            {
                charsetList.Add(enc.Name);
            }
            charsetList.Sort();
            return charsetList.ToArray();
        }

        /// <summary>Determine if charset is IANA (legal) character set name</summary>
        public static bool IsValidCharset(string charSet)
        {
            if (charSet == null)
                return false;
            foreach (string cs in PermittedCharsets)
            {
                // The compare ignores case, so "UTF-8" matches a listed "utf-8". A null name gives
                // false.
                if (charSet.Equals(cs, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsEmpty(string str)
        {
            // Whitespace-only strings count as empty.
            return (str == null || str.Trim() == String.Empty);
        }

        /// <summary>Special splitting procedure alows for quoted chunks, containing the split character.</summary>
        public static string[] SplitQuotedParts(string text, char splitChar)
        {
            // A null text gives null. An empty text gives one empty part.
            if (text == null)
                return null;
            List<string> retParts = new List<string>();            
            int iLastBreak = 0;
            // parse for quotes (ignore quoted split chars)
            bool bParseQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char cChar = text[i];
                if (cChar == '"')
                {
                    // The quote character itself stays in the part. It only switches splitting off
                    // until the next quote. With an unbalanced quote, everything after it ends up
                    // in the last part.
                    bParseQuotes = !bParseQuotes;
                }
                if (!bParseQuotes && cChar == splitChar)
                {
                    // For example, a;b="x;y"; c split on ';' gives a, b="x;y" and c, each one
                    // trimmed.
                    retParts.Add(text.Substring(iLastBreak, i - iLastBreak).Trim());
                    iLastBreak = i + 1;
                }
            }
            // last chunk
            retParts.Add(text.Substring(iLastBreak, text.Length - iLastBreak).Trim());
            return retParts.ToArray();
        }

        /// <summary>Efficient copying of all bytes from input stream into MemoryStream</summary>
        public static byte[] GetData(Stream input, int bufferKB)
        {
            // With bufferKB 0 the buffer is empty, so Read asks for zero bytes, returns 0 at once,
            // and the result is always empty.
            byte[] buffer = new byte[bufferKB * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>Search byte array for multi-byte pattern</summary>
        public static int IndexOfBytes(byte[] array, byte[] pattern, int startIndex)
        {
            // A startIndex at or past the end skips the loop and also gives -1.
            if (array == null || array.Length == 0 || pattern == null || pattern.Length == 0 || startIndex < 0)
            {
                return -1;
            }
            int pLen = pattern.Length;
            int arrLen = array.Length;
            int jump = 0;
            int patternIndex = 0;
            int i = startIndex;
            while (i < arrLen)
            {
                int prev = jump;
                // jump counts how many pattern bytes have matched so far. A matching byte extends
                // it, and a mismatch resets it to 0.
                patternIndex = jump = (array[i] == pattern[jump]) ? jump + 1 : 0;
                if (patternIndex == pLen)
                {
                    return i - patternIndex + 1;
                }
                if (prev > 0 && patternIndex == 0)
                {
                    // After a partial match fails, i steps back so the scan resumes one byte past
                    // where that partial match began. For example, with array "aab" and pattern
                    // "ab": i=1 fails with prev 1, i goes back to 0 and then to 1, the match
                    // restarts there, and 1 is returned.
                    i -= prev;
                    prev = 0;
                }
                i++;
            }
            return -1;
        }

        /// <summary>Extract "Content-Type" from "Content-Type" HTTP header value (if posible)</summary>
        public static string ExtractContentType(string contentType)
        {
            if (contentType == null)
                return null;
            string[] ctyps = SplitQuotedParts(contentType, ';');
            // SplitQuotedParts returns at least one part for any non-null text, so ctyps[0] always
            // exists. "text/xml; charset=utf-8" gives "text/xml", and an empty header gives ""
            // rather than null.
            return (ctyps.Length == 0 ? null : ctyps[0].Trim());
        }

        /// <summary>Extract "charset" from "Content-Type" HTTP header value (if posible)</summary>
        public static string ExtractCharset(string contentType)
        {
            if (contentType == null)
                return null;
            string[] ctyps = SplitQuotedParts(contentType, ';');
            foreach (string ctyp in ctyps)
            {
                if (ctyp.Trim().ToLower().StartsWith("charset"))
                {
                    // Only the text between the first and second '=' is kept, and its quotes are
                    // removed. So charset="utf-8" gives utf-8. A "charset" part without '=' is
                    // skipped, and the search goes on to the next part.
                    string[] csets = ctyp.Split(new char[] { '=' });
                    if (csets.Length > 1)
                    {
                        return csets[1].Trim().Replace("\"", "");
                    }
                }
            }
            return null;
        }

        /// <summary>Get XML text XML encoding</summary>
        public static string DetectXmlEncoding(byte[] contentXml)
        {
            if (contentXml == null || contentXml.Length == 0)
            {
                return null;
            }
            using (Stream ms = new MemoryStream(contentXml))
            {
                using (XmlTextReader xv = new XmlTextReader(ms))
                {
                    // With no resolver, the reader does not fetch external resources such as a
                    // referenced DTD.
                    xv.XmlResolver = null;
                    try
                    {
                        // Reading to the first content node makes the reader settle its encoding
                        // from a byte-order mark or the XML declaration. Without either it reports
                        // UTF-8, so "utf-8" is returned. Any read error gives null.
                        xv.MoveToContent();
                        return xv.Encoding.WebName;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
        } 

        /// <summary>Indented text of XML document</summary>
        public static string GetXmlText(XmlDocument xdoc)
        {
            using (StringWriter sw = new StringWriter())
            {
                XmlTextWriter xtw = new XmlTextWriter(sw) { Formatting = Formatting.Indented };
                xdoc.WriteTo(xtw);
                xtw.Flush();
                return sw.ToString();
            }
        }
    }    
}
