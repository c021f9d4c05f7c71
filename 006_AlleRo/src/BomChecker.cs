/*
 * Finds a stream's text encoding from a leading byte order mark. It reads up to four bytes and
 * matches them against a fixed table of marks, and returns null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlleRo
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;

    public class BomChecker
    {
        private readonly ReadOnlyDictionary<byte[], Encoding> _allBoms;

        public BomChecker()
        {
            this._allBoms = new ReadOnlyDictionary<byte[], Encoding>(new Dictionary<byte[], Encoding>
            {
                { new byte[] { 0xEF, 0xBB, 0xBF }, new UTF8Encoding(true) },
                { new byte[] { 0xFE, 0xFF }, new UnicodeEncoding(true, true) },
                { new byte[] { 0xFF, 0xFE }, new UnicodeEncoding(false, true) },
                { new byte[] { 0x00, 0x00, 0xFE, 0xFF }, new UTF32Encoding(true, true) },
                { new byte[] { 0xFF, 0xFE, 0x00, 0x00 }, new UTF32Encoding(false, true) }
            });
        }

        public Encoding GetEncoding(Stream stream)
        {
            // Filled with 1s first, so bytes that a short stream leaves unread match no entry.
            var buffer = new byte[4] { 1, 1, 1, 1 };
            // Consumes the bytes it reads; the stream is not rewound afterwards.
            stream.Read(buffer, 0, 4);

            // Example: FF FE 00 00 starts with both FF FE keys, and the four-byte UTF32 entry
            // wins. With no match, FirstOrDefault gives a default pair whose Value is null.
            var key = this._allBoms
                       .Where(b => buffer.StartsWith(b.Key))
                       .OrderByDescending(b => b.Key.Length) // it is possible to get false positives when the BOM is not present, this way we get the longest matching BOM
                       .FirstOrDefault().Value;
            return key;
        }
    }
}
