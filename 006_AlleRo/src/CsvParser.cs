/*
 * Splits the CSV text in UnformattedCsv into CsvRecord objects in one forward scan. At each
 * position it checks, in this order, for a line break, a text qualifier, a character inside an
 * open qualifier, a separator, and otherwise a plain character. Seperator must be set before
 * ReadFormattedCsvData is called; TextQualifier is optional. Each record keeps the line it starts
 * on, counted from 1.
 */
using System.Text;
using System.Collections.Generic;
using Exception = System.Exception;

namespace AlleRo
{
    public class CsvParser
    {
        public string UnformattedCsv;
        public string Seperator;
        public string TextQualifier;
        public bool UseBackslashEscape;
        private readonly char _escapeCharacter = '\\';
        /// <summary>
        /// "\r\n" comes before "\r", so a CRLF is consumed as one break and counts as one line.
        /// </summary>
        private readonly string[] _newRecordSeperators =
        {
            "\r\n",
            "\n",
            "\r"
        };

        /// <summary>
        /// A recordCount of 0 returns every record; a positive count stops the scan once that many
        /// records are complete.
        /// </summary>
        public virtual List<CsvRecord> ReadFormattedCsvData(int recordCount = 0)
        {
            if (string.IsNullOrEmpty(Seperator))
            {
                throw new System.ArgumentException("Seperator must be set");
            }

            //Ein Datensatz ist im CSV Dokument wie folgt aufgebaut:
            //Feld1So;Feld2San; "Feld \"3\"         
            //abc";Feld4Satz"\r\n
            //Ziel des Parsings:
            //Datensatz-Klasse
            //	int LineNumberStart
            //	List<string> RecordValues
            //Datensatz-Klasse an die List<Datensatz> recordList anhängen
            
            var recordsList = new List<CsvRecord>();
            var record = new CsvRecord();

            var textQualifierOpen = false;

            var recordValueStringBuilder = new StringBuilder();
            var recordHasValues = false;

            var currentLine = 1;
            var currentPosition = 0;

            for (; currentPosition < UnformattedCsv.Length; )
            {
                var newRecordPattern = CheckIfStartsWithNewRecord(UnformattedCsv, currentPosition);
                // Breaks are tested first, so they advance currentLine even inside an open
                // qualifier, where they are appended to the value unchanged.
                if (newRecordPattern != null)
                {
                    //Zeilen und Recordnummer erhöhen, so wie einen Zeilenumbruch anhängen
                    currentLine++;

                    if (textQualifierOpen)
                    {
                        recordValueStringBuilder.Append(newRecordPattern);
                    }

                    else
                    {
                        record.AddValue(recordValueStringBuilder.ToString());
                        recordsList.Add(record);

                        if (recordCount != 0 && recordsList.Count == recordCount)
                        {
                            return recordsList;
                        }

                        record = new CsvRecord() { LineNumberStart = currentLine };
                        recordValueStringBuilder = new StringBuilder();
                        recordHasValues = false;
                    }

                    //Aktuellen Index an das Ende des gefundenen Zeilenumbruchs verschieben
                    currentPosition += newRecordPattern.Length;
                }

                else if (!string.IsNullOrEmpty(TextQualifier) && DoesStartWithTextQualifier(UnformattedCsv,currentPosition))
                {
                    // For two qualifiers in a row, one literal qualifier is kept if the value is
                    // open or a third qualifier follows. Outside a value with exactly two, as in
                    // an empty "" field, nothing is kept and the state stays the same.
                    if (DoesStartWithTextQualifier(UnformattedCsv, currentPosition + TextQualifier.Length))
                    {
                        if (textQualifierOpen || DoesStartWithTextQualifier(UnformattedCsv, currentPosition + TextQualifier.Length * 2))
                        {
                            recordValueStringBuilder.Append(TextQualifier);
                        }

                        currentPosition += TextQualifier.Length * 2;
                    }
                    else
                    {
                        // A single qualifier toggles the state wherever it stands, so ab"c;d"e
                        // reads as the one value abc;de.
                        textQualifierOpen = !textQualifierOpen;

                        currentPosition += TextQualifier.Length;
                    }
                }

                else if (textQualifierOpen)
                {
                    var character = UnformattedCsv[currentPosition];

                    // The character after a backslash is taken literally, so a backslash before a
                    // qualifier adds the qualifier without closing the value.
                    if (UseBackslashEscape && character == _escapeCharacter)
                    {
                        character = UnformattedCsv[++currentPosition];
                    }

                    recordValueStringBuilder.Append(character);
                    currentPosition++;
                }

                else if (DoesStartWithSeperator(UnformattedCsv, currentPosition))
                {
                    record.AddValue(recordValueStringBuilder.ToString());
                    recordValueStringBuilder = new StringBuilder();
                    // This flag lets the end-of-text check keep a final empty value, so a; with no
                    // break gives [a, ""].
                    recordHasValues = true;

                    currentPosition += Seperator.Length;
                }

                else
                {
                    recordValueStringBuilder.Append(UnformattedCsv[currentPosition]);
                    currentPosition++;
                }
            }

            // A final value with no trailing break is kept if it is non-empty or its record already has values.
            if (recordHasValues || !string.IsNullOrEmpty(recordValueStringBuilder.ToString()))
            {
                record.AddValue(recordValueStringBuilder.ToString());
                recordsList.Add(record);
            }

            return recordsList;
        }

        private bool DoesStartWithSeperator(string text, int startIndex)
        {
            return DoesStartWith(text, Seperator, startIndex);
        }

        private bool DoesStartWithTextQualifier(string text, int startIndex)
        {
            return DoesStartWith(text, TextQualifier, startIndex);
        }

        private string CheckIfStartsWithNewRecord(string text, int startIndex)
        {
            foreach (var seperator in _newRecordSeperators)
            {
                if (DoesStartWith(text, seperator, startIndex))
                {
                    return seperator;
                }
            }

            return null;
        }

        private bool DoesStartWith(string text, string pattern, int textStartIndex)
        {
            // A pattern that would run past the end never matches, so looking ahead beyond the
            // last character is allowed.
            if (textStartIndex + pattern.Length > text.Length)
            {
                return false;
            }

            var substr = text.Substring(textStartIndex, pattern.Length);
            return pattern == substr;
        }
    }
}
