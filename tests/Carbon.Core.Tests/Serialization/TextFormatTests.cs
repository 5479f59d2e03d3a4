/*
 * Checks the INI reader and writer, and the CSV reader that maps header names onto the
 * SerializeField members of Row. It also checks XML round trips through StreamUtils. Most CSV
 * tests go through OpenCsv, which wraps the text in a UTF-8 memory stream before Open parses the
 * header.
 */
using System;
using System.IO;
using System.Text;
using Carbon.Core.IO.Streams;
using Carbon.Core.Serialization;
using Xunit;

namespace Carbon.Core.Tests.Serialization
{
    public class TextFormatTests
    {
        public struct Row
        {
            [SerializeField] public int A;
            [SerializeField] public string B;
            [SerializeField] public double C;
        }

        public class XmlPoco { public int Count; public string Name; }

        private static CSVReader<Row> OpenCsv(string text)
        {
            var reader = new CSVReader<Row>();
            reader.Open(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            return reader;
        }

        [Fact]
        public void IniRoundTripKeepsSectionsAndKeys()
        {
            var data = new INIData();
            // The ';c' comment line is dropped, and 'y=2=3' splits at the first '=' only, which
            // keeps the value '2=3'.
            INIFormatter.ReadFrom(new StringReader("[a]\nx=1\n;c\n[b]\ny=2=3"), data);
            var text = new StringWriter();
            INIFormatter.WriteTo(text, data);
            // Carriage returns are stripped so the check holds with either platform line ending;
            // each line, the last included, ends with a newline.
            Assert.Equal("[a]\nx=1\n[b]\ny=2=3\n", text.ToString().Replace("\r", ""));
            // A repeated section name throws ArgumentException, and a line with no '=' throws
            // FormatException.
            Assert.Throws<ArgumentException>(() => INIFormatter.ReadFrom(new StringReader("[a]\n[a]"), new INIData()));
            Assert.Throws<FormatException>(() => INIFormatter.ReadFrom(new StringReader("[a]\nnoequals"), new INIData()));
        }

        [Fact]
        public void IniKeyBeforeAnySectionGoesToTheUnnamedSection()
        {
            var data = new INIData();
            INIFormatter.ReadFrom(new StringReader("x=1\n[a]\ny=2"), data);
            Assert.Equal("1", data[""]["x"]);
            Assert.Equal("2", data["a"]["y"]);
        }

        [Fact]
        public void CsvReaderBuildsRowsFromSerializeFields()
        {
            using var reader = OpenCsv("A,B,C\n1,x,0.5\n2,y,3\n3,z,4\n");
            var first = reader.Read();
            Assert.Equal((1, "x", 0.5), (first.A, first.B, first.C));
            // After the first row, ReadRange(1) takes exactly one row and the no-argument form
            // takes the remainder; reading to the end closes the reader.
            Assert.Single(reader.ReadRange(1));
            Assert.Equal(3, reader.ReadRange()[0].A);
            Assert.False(reader.IsOpen);
        }

        [Fact]
        public void CsvQuotedFieldDoesNotShiftLaterColumns()
        {
            // Header order B,A,C differs from field order, and the quoted 'y,z' must stay one
            // field.
            var rows = OpenCsv("B,A,C\n\"y,z\",2,1.5\n").ReadRange();
            Assert.Equal(("y,z", 2, 1.5), (rows[0].B, rows[0].A, rows[0].C));
        }

        [Fact]
        public void CsvEmptyColumnDoesNotKeepThePreviousRowsText()
        {
            var rows = OpenCsv("A,B\n1,x\n2,\n").ReadRange();
            // An empty last column reads as an empty string, not the previous row's 'x'.
            Assert.Equal("", rows[1].B);
        }

        [Fact]
        public void CsvReaderSplitsTheHeaderAndLinesOnTheCallersDelimiter()
        {
            // With ';' as the delimiter, the comma in 'x,y' is field data.
            using var reader = new CSVReader<Row> { ColumnDelimeter = ';' };
            reader.Open(new MemoryStream(Encoding.UTF8.GetBytes("A;B\n1;x,y\n")));
            var row = reader.Read();
            Assert.Equal((1, "x,y"), (row.A, row.B));
        }

        [Fact]
        public void CsvRejectsAHeaderWithoutASerializableField()
        {
            // Open throws because the header names a column with no matching field.
            Assert.Throws<ArgumentException>(() => OpenCsv("A,Nope\n"));
        }

        [Fact]
        public void StreamUtilsRoundTripsXml()
        {
            var stream = new MemoryStream();
            StreamUtils.WriteDataToStream(stream, new XmlPoco { Count = 2, Name = "n" });
            // Writing leaves the position at the end, so the stream is rewound before reading.
            stream.Position = 0;
            var back = new XmlPoco();
            StreamUtils.ReadDataFromStream(stream, ref back);
            Assert.Equal((2, "n"), (back.Count, back.Name));
        }
    }
}
