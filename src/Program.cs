/*
 * Reads an event trace line by line and writes a semicolon-separated table of per-second byte
 * totals sent in each direction between two given nodes. Only lines starting with 'h' add to the
 * totals, but 'r' and 'd' lines are still split and their time parsed. Totals build up in loadTo
 * and loadFrom until an 'h' event falls past the next second boundary, which writes them out along
 * with zero rows for any skipped seconds. An IO or format error stops the run with a message, and
 * rows already written stay in the output.
 */
using System;
using System.IO;
using System.Globalization;

namespace nam2line_load_csv
{
    class Program
    {
        // Input Buffer Size
        private const int INPUT_BUFFER_SIZE = 8 * 1024 + 2;
        // Output Buffer Size
        private const int OUTPUT_BUFFER_SIZE = 8 * 1024;

        static void Main(string[] args)
        {
            // Any other argument count only prints usage and touches no files.
            if (args.Length != 4) {
                Console.WriteLine("Trace.nam To Line load in CSV format");
                Console.WriteLine("Author: Jane Doe, author@mail.example");
                Console.WriteLine("Arguments format: <trace.nam> <output_file> <node_from> <node_to>");
            } else {
                string inputFile = args[0];
                string outputFile = args[1];
                // These parses run outside the try block, so their FormatException is not caught
                // by the handlers below.
                int nodeFrom = int.Parse(args[2]);
                int nodeTo = int.Parse(args[3]);
                // lastTime is the last whole second already written, and the two loads sum the
                // bytes seen since that row.
                int lastTime = 0;
                int loadFrom = 0;
                int loadTo = 0;
                int lineCounter = 0;
                try {
                    // FileShare.ReadWrite lets the trace be opened while another process still
                    // holds it open for writing.
                    using (StreamReader sr = new StreamReader(new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, INPUT_BUFFER_SIZE)))
                    using (StreamWriter sw = new StreamWriter(new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.Read, OUTPUT_BUFFER_SIZE))) {
                        // The column order matches each row: loadTo (nodeFrom to nodeTo) comes
                        // before loadFrom.
                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "Time;{0} -> {1};{1} -> {0}", nodeFrom, nodeTo));
                        string line;
                        while ((line = sr.ReadLine()) != null) {
                            lineCounter++;
                            // Empty lines and lines of other types are skipped before splitting,
                            // so they never cause parse errors.
                            if (line.Length == 0 || (line[0] != 'h' && line[0] != 'r' && line[0] != 'd'))
                                continue;
                            // Fields are split on single spaces, so the time, source, destination
                            // and size must sit at indexes 2, 4, 6 and 10; doubled spaces would
                            // shift them.
                            string[] items = line.Split(' ');
                            float time = float.Parse(items[2], CultureInfo.InvariantCulture);

                            if (line[0] == 'h') {
                                // Rows are keyed by whole seconds, while event times are
                                // fractional. For example, with lastTime 0 and an event at 3.5,
                                // second 1 gets the accumulated loads, then zero rows are written
                                // for seconds 2 and 3.
                                if (time > lastTime+1) {
                                    lastTime++;
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", lastTime, loadTo, loadFrom));
                                    loadTo = 0;
                                    loadFrom = 0;
                                    // For an event at exactly 3.0 with lastTime 0, second 1 is
                                    // flushed, 2 > 1 writes a zero row for second 2, and 1 > 1
                                    // stops, so the event counts toward second 3.
                                    while (time - lastTime > 1) {
                                        lastTime++;
                                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", lastTime, 0, 0));
                                    }
                                }
                                int from = int.Parse(items[4], CultureInfo.InvariantCulture);
                                int to = int.Parse(items[6], CultureInfo.InvariantCulture);
                                int bytes = int.Parse(items[10], CultureInfo.InvariantCulture);
                                // If nodeFrom equals nodeTo, both conditions match and the same
                                // bytes go into both totals.
                                if (from == nodeFrom && to == nodeTo)
                                    loadTo += bytes;
                                if (from == nodeTo && to == nodeFrom)
                                    loadFrom += bytes;
                            }
                        }
                        // The last partial second is written only if it carried load, so trailing
                        // idle time gives no row.
                        if (loadFrom > 0 || loadTo > 0) {
                            lastTime++;
                            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", lastTime, loadTo, loadFrom));
                        }
                    }
                }
                catch (IOException e) {
                    Console.WriteLine("Error with file: {0}", e.Message);
                }
                catch (FormatException e) {
                    // lineCounter is the 1-based number of the input line whose field failed to
                    // parse.
                    Console.WriteLine("Error on line {0} in {1}: {2}", lineCounter, inputFile, e.Message);
                }
            }
        }
    }
}
