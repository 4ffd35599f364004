/*
 * Turns a text file of scans into BigdataScan records and hands the whole list to one
 * IBigdataScanWriter, which stores it as JSON, MGF text, a MongoDB collection or a Parquet file.
 * ExtractionOptions carries the input path, the output target and the format, read from -i, -o and
 * -t. RawFileExtractor reads and parses every line first, then calls the writer once with the
 * finished list and the output string. What that string means depends on the writer: a file path
 * for the JSON, MGF and Parquet writers, a connection URL for MongoDB.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CommandLine;
using MongoDB.Driver;
using Parquet.Serialization;
using Brimerel.RawFileExtractor.Model.Core;
using Brimerel.RawFileExtractor.Model.Util;

namespace Brimerel.RawFileExtractor.Model.Core
{
    // None first: a missing or wrong -t stays None.
    public enum TargetFileFormat { None, Json, Mgf, Mongodb, Parquet }

    public class ExtractionOptions
    {
        [Option('i')] public string InputFile { get; set; }
        [Option('o')] public string Output { get; set; }
        [Option('t')] public TargetFileFormat TargetFileFormat { get; set; }
    }

    public class BigdataScan
    {
        public int ScanNumber { get; set; }
        public double PrecursorMass { get; set; }
        public double[] Masses { get; set; }
        public double[] Intensities { get; set; }
    }

    public interface IBigdataScanWriter
    {
        void Write(IEnumerable<BigdataScan> scans, string output);
    }
}

namespace Brimerel.RawFileExtractor.Model.Util
{
    public interface ISimpleLogger
    {
        void Log(string message);
    }
}

namespace Brimerel.RawFileExtractor.Console.Util
{
    public class SimpleLogger : ISimpleLogger
    {
        public void Log(string message) => System.Console.WriteLine(message);
    }
}

namespace RawFileExtractorLibrary.Logic
{
    public class RawFileExtractor(IBigdataScanWriter writer, ISimpleLogger logger)
    {
        // A scan a line: "precursorMass mass:intensity ...", numbered from 1.
        public void Extract(ExtractionOptions options)
        {
            logger.Log($"Extracting {options.InputFile}");
            // The list is built in full before Write runs, so a bad line throws during parsing and
            // no writer is called; the zero-based index becomes ScanNumber, so the first line is
            // scan 1.
            writer.Write(File.ReadAllLines(options.InputFile).Select((line, index) =>
            {
                string[] fields = line.Split(' ');
                // For "500.2 100.1:20 101.5:7" the precursor is 500.2, Masses [100.1, 101.5] and
                // Intensities [20, 7]; a peak without a colon, or an empty field from a double
                // space, makes parsing or peak[1] throw.
                double[][] peaks = fields.Skip(1).Select(peak => peak.Split(':').Select(double.Parse).ToArray()).ToArray();
                return new BigdataScan
                {
                    ScanNumber = index + 1,
                    PrecursorMass = double.Parse(fields[0]),
                    Masses = peaks.Select(peak => peak[0]).ToArray(),
                    Intensities = peaks.Select(peak => peak[1]).ToArray()
                };
            }).ToList(), options.Output);
        }
    }
}

namespace Brimerel.RawFileExtractor.Dal.Json
{
    public class JsonBigdataScanWriter : IBigdataScanWriter
    {
        public void Write(IEnumerable<BigdataScan> scans, string output)
            => File.WriteAllText(output, JsonSerializer.Serialize(scans));
    }
}

namespace Brimerel.RawFileExtractor.Dal.Mgf
{
    public class MgfBigdataScanWriter : IBigdataScanWriter
    {
        public void Write(IEnumerable<BigdataScan> scans, string output)
            => File.WriteAllLines(output, scans.Where(scan => scan.PrecursorMass > 0).SelectMany(scan =>
                new[] { "BEGIN IONS", $"TITLE=scan={scan.ScanNumber}", $"PEPMASS={scan.PrecursorMass}" }
                    .Concat(scan.Masses.Zip(scan.Intensities, (mass, intensity) => $"{mass} {intensity}"))
                    .Append("END IONS")));
    }
}

namespace Brimerel.RawFileExtractor.Dal.Mongo
{
    public class MongoBigdataScanWriter(ISimpleLogger logger) : IBigdataScanWriter
    {
        public void Write(IEnumerable<BigdataScan> scans, string output)
        {
            MongoUrl url = new MongoUrl(output);
            // The database comes from the connection URL's path, and the collection is always
            // named scans.
            new MongoClient(url).GetDatabase(url.DatabaseName).GetCollection<BigdataScan>("scans").InsertMany(scans);
            logger.Log($"Wrote {url.DatabaseName}.scans");
        }
    }
}

namespace Brimerel.RawFileExtractor.Dal.Parquet
{
    public class ParquetBigdataScanWriter(ISimpleLogger logger) : IBigdataScanWriter
    {
        public void Write(IEnumerable<BigdataScan> scans, string output)
        {
            using FileStream stream = File.Create(output);
            // Wait blocks until serialization finishes, so the using statement disposes the stream
            // only after the data is written.
            ParquetSerializer.SerializeAsync(scans, stream).Wait();
            logger.Log($"Wrote {output}");
        }
    }
}
