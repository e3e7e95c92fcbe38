/*
 * Tests the command-line program end to end: each test writes input into its own temporary
 * directory, runs the program's entry point with console output captured, and checks what it
 * prints and the CSV it writes. xUnit builds a new instance for each test, so every test gets a
 * fresh directory, which Dispose removes.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace nam2line_load_csv.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() {
            // The recursive delete also removes the CSV files the program wrote.
            Directory.Delete(dir, true);
        }

        // Starts the program through its entry point, as a user does, and returns what it prints.
        private static string Run(params string[] args) {
            // The previous writer is restored in the finally block, so an exception from the
            // program cannot leave later tests writing into this capture.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                // Main takes a single string[] parameter, so the arguments are wrapped in a
                // one-element object array.
                Assembly.Load("nam2line_load_csv").EntryPoint.Invoke(null, new object[] { args });
            } finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ConvertsTraceToPerSecondLoadOfTheLink() {
            string trace = Path.Combine(dir, "trace.nam");
            string csv = Path.Combine(dir, "load.csv");
            File.WriteAllLines(trace, new[] {
                "V -t * -v 1.0a5 -a 0",
                "n -t * -a 0 -s 0 -S UP -v circle -c black -i black",
                "n -t * -a 1 -s 1 -S UP -v circle -c black -i black",
                "l -t * -s 0 -d 1 -S UP -r 1000000 -D 0.01 -c black -o right",
                "l -t * -s 1 -d 2 -S UP -r 1000000 -D 0.01 -c black -o right",
                "",
                "+ -t 0.1 -s 0 -d 1 -p cbr -e 500 -c 0 -i 0 -a 0 -x {0.0 2.0 0 ------- null}",
                "- -t 0.1 -s 0 -d 1 -p cbr -e 500 -c 0 -i 0 -a 0 -x {0.0 2.0 0 ------- null}",
                "h -t 0.1 -s 0 -d 1 -p cbr -e 500 -c 0 -i 0 -a 0 -x {0.0 2.0 0 ------- null}",
                "r -t 0.114 -s 0 -d 1 -p cbr -e 500 -c 0 -i 0 -a 0 -x {0.0 2.0 0 ------- null}",
                "h -t 0.114 -s 1 -d 2 -p cbr -e 500 -c 0 -i 0 -a 0 -x {0.0 2.0 0 ------- null}",
                "h -t 0.5 -s 1 -d 0 -p ack -e 40 -c 0 -i 1 -a 0 -x {2.0 0.0 0 ------- null}",
                "d -t 1.2 -s 0 -d 1 -p cbr -e 500 -c 0 -i 2 -a 0 -x {0.0 2.0 1 ------- null}",
                "h -t 1.5 -s 0 -d 1 -p cbr -e 1000 -c 0 -i 3 -a 0 -x {0.0 2.0 2 ------- null}",
                "h -t 4.5 -s 1 -d 0 -p ack -e 40 -c 0 -i 4 -a 0 -x {2.0 0.0 2 ------- null}",
            });

            // Empty output means no usage or error message was printed.
            Assert.Equal("", Run(trace, csv, "0", "1"));

            // Only "h" events between nodes 0 and 1, in either direction, are summed. The 500-byte
            // hop at 0.1 and the 40-byte ack at 0.5 fall in second 1. The 1000-byte hop at 1.5
            // falls in second 2. The ack at 4.5 falls in second 5. The empty seconds 3 and 4 still
            // get rows of zeros.
            Assert.Equal(new[] {
                "Time;0 -> 1;1 -> 0",
                "1;500;40",
                "2;1000;0",
                "3;0;0",
                "4;0;0",
                "5;0;40",
            }, File.ReadAllLines(csv));
        }

        [Fact]
        public void PrintsUsageOnWrongArgumentCount() {
            // Three arguments instead of the required four should make the program print its usage
            // text.
            Assert.Contains("Arguments format: <trace.nam> <output_file> <node_from> <node_to>", Run("trace.nam", "load.csv", "0"));
        }

        [Fact]
        public void ReportsMissingInputFile() {
            string missing = Path.Combine(dir, "missing.nam");
            Assert.StartsWith("Error with file: ", Run(missing, Path.Combine(dir, "load.csv"), "0", "1"));
        }

        [Fact]
        public void ReportsTheOneBasedNumberOfAnUnparsableLine() {
            string trace = Path.Combine(dir, "trace.nam");
            File.WriteAllLines(trace, new[] {
                "V -t * -v 1.0a5 -a 0",
                "",
                "h -t 0.1 -s 0 -d 1 -p cbr -e 500 -c 0 -i 0 -a 0 -x {0.0 1.0 0 ------- null}",
                "h -t 0.2 -s 0 -d 1 -p cbr -e many -c 0 -i 1 -a 0 -x {0.0 1.0 1 ------- null}",
            });
            Assert.StartsWith("Error on line 4 in " + trace + ": ", Run(trace, Path.Combine(dir, "load.csv"), "0", "1"));
        }
    }
}
