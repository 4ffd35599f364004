/*
 * Parses command-line arguments into extraction options, picks the scan writer for the requested
 * target format, and runs the raw file extractor with that writer and a shared logger. Exceptions
 * are printed, not rethrown, and the program then waits for Enter.
 */
using RawFileExtractorLibrary.Logic;
using System;
using System.Linq;
using Brimerel.RawFileExtractor.Dal.Json;
using Brimerel.RawFileExtractor.Dal.Mgf;
using Brimerel.RawFileExtractor.Dal.Mongo;
using Brimerel.RawFileExtractor.Dal.Parquet;
using Brimerel.RawFileExtractor.Model.Core;
using Brimerel.RawFileExtractor.Model.Util;

namespace Brimerel.RawFileExtractor.Console
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                ExtractionOptions options = new ExtractionOptions();
                // The factory lambda gives the parser the options instance created above, so
                // parsed values land in that object.
                CommandLine.Parser.Default.ParseArguments(() => options, args);              

                ISimpleLogger logger = new Util.SimpleLogger();

                IBigdataScanWriter writer;
                // Only the Mongo and Parquet writers receive the logger.
                switch (options.TargetFileFormat)
                {
                    case TargetFileFormat.Json:
                        writer = new JsonBigdataScanWriter();
                        break;
                    case TargetFileFormat.Mgf:
                        writer = new MgfBigdataScanWriter();
                        break;
                    case TargetFileFormat.Mongodb:
                        writer = new MongoBigdataScanWriter(logger);
                        break;
                    case TargetFileFormat.Parquet:
                        writer = new ParquetBigdataScanWriter(logger);
                        break;
                    default:
                        // The message echoes the raw arguments so the user can see what was
                        // passed.
                        throw new Exception($"Target format '{options.TargetFileFormat}' is not supported. Make sure the -t arg is correct. your args:'{string.Join(" ", args)}'");
                }

                RawFileExtractorLibrary.Logic.RawFileExtractor extractor
                    = new RawFileExtractorLibrary.Logic.RawFileExtractor(writer, logger);

                extractor.Extract(options);
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"Error: {e}");
            }

            // Reached on success and failure alike, because the catch swallows the exception.
            System.Console.WriteLine("DONE");
            System.Console.WriteLine("Press Enter to Exit");
            // Blocks until Enter so the console output stays visible.
            System.Console.ReadLine();
        }
    }
}
