/*
 * Holds one parsed CSV record: its values in field order and the line it starts on, which is 1
 * unless set.
 */
using System.Collections.Generic;

namespace AlleRo
{
    public class CsvRecord
    {
        public int LineNumberStart;
        public List<string> RecordValues;

        public CsvRecord()
        {
            LineNumberStart = 1;
            RecordValues = new List<string>();
        }

        public void AddValue(string recordValue)
        {
            RecordValues.Add(recordValue);
        }
    }
}
