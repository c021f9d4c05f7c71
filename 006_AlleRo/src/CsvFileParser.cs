/*
 * Feeds CsvParser from a file: the whole file is read into UnformattedCsv on demand, and parsing
 * then runs as in the base class. Setting a different FilePath or Encoding marks the loaded text
 * as stale. The next ReadFormattedCsvData or ReloadFileIfNeeded call then reads the file again,
 * while ReloadFile reads it every time.
 */
using System;
using System.IO;
using System.Text;

namespace AlleRo
{
    public class CsvFileParser : CsvParser
    {
        private Encoding _encoding;
        private string _filePath;
        private bool _fileLoaded;

        public Encoding Encoding
        {
            get { return this._encoding; }
            set
            {
                // Encodings are compared by EncodingName, so assigning another instance with the
                // same name keeps the loaded text.
                if (_encoding?.EncodingName == value?.EncodingName)
                {
                    return;
                }
                this._fileLoaded = false;
                this._encoding = value;
            }
        }

        public string FilePath
        {
            get { return this._filePath; }
            set
            {
                if (this._filePath == value)
                {
                    return;
                }

                this._fileLoaded = false;
                this._filePath = value;
            }
        }

        public bool IsFileLoaded => _fileLoaded;

        public CsvFileParser()
        {
        }

        public CsvFileParser(string filePath, Encoding encoding)
        {
            Encoding = encoding;
            FilePath = filePath;
        }

        public void ReloadFile()
        {
            // FilePath and Encoding must both be set before any load, or a plain Exception is
            // thrown.
            if (FilePath == null)
            {
                throw new Exception("FilePath must be set first in csv parser");
            }

            if (Encoding == null)
            {
                throw new Exception("Encoding must be set first in scv parser");
            }

            //datei mit freigabe öffnen, da excel, oder andere anwendungen beim zugriff die zu öffnende datei ansonsten blockieren und
            //beim oeffnen diese exception geworfen wird: The process cannot access the file 'c:\temp\write.csv' because it is being used by another process
            using (var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // This StreamReader constructor still lets a byte order mark in the file take
                // precedence over Encoding.
                using (var streamReader = new StreamReader(fileStream, Encoding))
                {
                    UnformattedCsv = streamReader.ReadToEnd();
                }
            }

            // Trailing characters found in Environment.NewLine are removed and exactly one NewLine
            // is appended, so the last record always ends with a break. With \r\n as NewLine,
            // a;b\r\n\r\n becomes a;b\r\n, and an empty file becomes one record holding one empty
            // value.
            UnformattedCsv = UnformattedCsv.TrimEnd(Environment.NewLine.ToCharArray()) + Environment.NewLine;
            _fileLoaded = true;
        }

        public void ReloadFileIfNeeded()
        {
            if(_fileLoaded == true)
            {
                return;
            }
            ReloadFile();
        }
        public override System.Collections.Generic.List<CsvRecord> ReadFormattedCsvData(int recordCount = 0)
        {
            if (!_fileLoaded)
            {
                ReloadFile();
            }

            return base.ReadFormattedCsvData(recordCount);
        }
    }
}
