/*
 * Runs the built label program end to end and checks what it printed. Each test builds an argument
 * list, launches the exe under mono, waits for the printer queue to empty, then inspects the new
 * PDF with command-line PDF tools and reads log.txt in the label root. Args supplies a complete
 * default label, so each test overrides only the fields it checks. Print treats any PDF written
 * after the run started as that run's label, which is why tests must run one at a time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Every test prints on the one stand-in queue, whose PDFs overwrite each other: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LabelPrinter.Tests
{
    // Starts the built LabelPrinter.exe under mono as the point-of-sale system does, and reads the
    // PDF that the stand-in printer queue writes into ~/PDF.
    public class LabelTests
    {
        static readonly string Repo = FindRepo(AppContext.BaseDirectory);
        static readonly string Exe = Path.Combine(Repo, "src/bin/Debug/net48/LabelPrinter.exe");
        static readonly string PdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        /// <summary>
        /// Walks up one parent at a time until it reaches a folder holding setup.sh. The trailing
        /// '/' is trimmed so that GetDirectoryName moves to the parent instead of only dropping the
        /// slash.
        /// </summary>
        static string FindRepo(string dir) => File.Exists(Path.Combine(dir, "setup.sh")) ? dir : FindRepo(Path.GetDirectoryName(dir.TrimEnd('/')));

        // A new label root folder, ending in '/', with the two fonts that setup.sh fetched unless told otherwise.
        static string NewRoot(bool fonts = true)
        {
            // The trailing '/' matters because later paths are built by plain concatenation, as in
            // root + "log.txt".
            var root = Directory.CreateTempSubdirectory("label").FullName + "/";
            if (fonts)
                foreach (var font in new[] { "BEBAS___.ttf", "Oswald-Light.ttf" })
                    File.Copy(Path.Combine(Repo, "label", font), root + font);
            return root;
        }

        /// <summary>
        /// Each field packs flag#…#…#size#text. The tests below show that only a first field of 1
        /// draws the field, and that the fourth field sets its font size.
        /// </summary>
        static string[] Args(string root, string store = "1#0#0#12#My Store", string price = "1#0#55#11#Price: 20,000 L.L.",
            string discount = "1#0#75#10#25", string newPrice = "1#0#90#11#New Price: 15,000 L.L.", string copies = "1",
            string size = "1#150#0#8#SIZE: M", string colour = "1#150#15#8#COLOR: BLUE") =>
            new[] { root, "4*2", "LabelPrinter", store, "1#0#20#9#Blue T-Shirt", price, discount, newPrice, copies,
                Path.Combine(Repo, "label/5054598263625.jpg"), "150", "50", size, colour };

        static (int Exit, string Output) Run(string file, string workDir, params string[] args)
        {
            var start = new ProcessStartInfo(file) { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Stderr is read asynchronously while stdout is read to the end, so a full pipe on
            // either stream cannot stall the child. The returned output is stdout followed by
            // stderr.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        // Runs the program and waits until the queue is empty; Pdf is the label it wrote, if any.
        static (int Exit, string Output, string Pdf) Print(string workDir, params string[] args)
        {
            var start = DateTime.UtcNow;
            // The exe path goes first, so mono runs it with the test's arguments.
            var (exit, output) = Run("mono", workDir, args.Prepend(Exe).ToArray());
            // lpstat -o lists pending jobs on the queue, and empty output means it has drained.
            // Polling stops after 600 tries of 100 ms, about a minute, without failing the test.
            for (var i = 0; i < 600 && Run("lpstat", Repo, "-o", "LabelPrinter").Output != ""; i++)
                Thread.Sleep(100);
            // Any PDF written at or after start counts as this run's label. Pdf is null when none
            // appeared, which the failure test relies on.
            var pdf = Directory.Exists(PdfFolder)
                ? new DirectoryInfo(PdfFolder).GetFiles("*.pdf").FirstOrDefault(f => f.LastWriteTimeUtc >= start)?.FullName
                : null;
            return (exit, output, pdf);
        }

        /// <summary>
        /// The -layout option keeps lines together, and "-" sends the text to stdout.
        /// </summary>
        static string Text(string pdf) => Run("pdftotext", "/", "-layout", pdf, "-").Output;

        static string Info(string pdf) => Run("pdfinfo", "/", pdf).Output;

        [Fact]
        public void PrintsLabelFromArguments()
        {
            // Two copies should produce a two-page PDF.
            var label = Print(Repo, Args(NewRoot(), copies: "2"));

            Assert.Equal(0, label.Exit);
            // The queue's default label is 2*1: the "4*2" prefix picked this size.
            var info = Info(label.Pdf);
            // 288 x 144 points is 4 x 2 inches at 72 points per inch.
            Assert.Matches(@"Page size:\s+288 x 144 pts", info);
            Assert.Matches(@"Pages:\s+2\n", info);
            var text = Text(label.Pdf);
            foreach (var s in new[] { "My Store", "Blue T-Shirt", "Price: 20,000 L.L.", "Discount: 25 %", "New Price: 15,000 L.L.", "SIZE: M", "COLOR: BLUE" })
                Assert.Contains(s, text);
            // The " image " row from pdfimages -list shows that the picture was embedded.
            Assert.Contains(" image ", Run("pdfimages", "/", "-list", label.Pdf).Output);
        }

        [Fact]
        public void DrawsNewPriceInItsOwnFontSize()
        {
            // The discount is set to size 8 and the new price to size 16.
            var pdf = Print(Repo, Args(NewRoot(), discount: "1#0#75#8#25", newPrice: "1#0#90#16#New Price: 15,000 L.L.")).Pdf;
            var words = Run("pdftotext", "/", "-bbox", pdf, "-").Output;
            double Height(string word)
            {
                // The -bbox output wraps each word in its box coordinates. This captures yMin and
                // yMax for the first match of the word.
                var box = Regex.Match(words, $"yMin=\"([0-9.]+)\" xMax=\"[0-9.]+\" yMax=\"([0-9.]+)\">{word}<").Groups;
                return double.Parse(box[2].Value, CultureInfo.InvariantCulture) - double.Parse(box[1].Value, CultureInfo.InvariantCulture);
            }

            // 16 / 8 gives a height ratio of 2, and a small tolerance is allowed for font metrics.
            Assert.InRange(Height("New") / Height("Discount:"), 1.9, 2.1);
        }

        [Fact]
        public void AppendsEachNewPriceToLog()
        {
            var root = NewRoot();
            Print(Repo, Args(root));
            Print(Repo, Args(root, newPrice: "1#0#90#11#New Price: 9,000 L.L."));

            // Both runs share one root, so the log gains one line per run holding the new-price
            // text.
            Assert.Equal(new[] { "New Price: 15,000 L.L.", "New Price: 9,000 L.L." }, File.ReadAllLines(root + "log.txt"));
        }

        [Fact]
        public void PrintingFailureEndsProgramAfterLogging()
        {
            // Without the fonts, printing fails.
            var root = NewRoot(fonts: false);
            var label = Print(Repo, Args(root));

            Assert.NotEqual(0, label.Exit);
            Assert.Contains("Exception Occured While Printing", label.Output);
            Assert.Null(label.Pdf);
            // The log line is still there, so logging happens before printing.
            Assert.Equal(new[] { "New Price: 15,000 L.L." }, File.ReadAllLines(root + "log.txt"));
        }

        [Fact]
        public void PrintsSampleLabelWithNoArguments()
        {
            var folder = Path.Combine(Repo, "label");
            // With no arguments, the program prints its built-in sample, using the label folder as
            // the working directory.
            var label = Print(folder);

            Assert.Equal(0, label.Exit);
            Assert.Matches(@"Page size:\s+288 x 144 pts", Info(label.Pdf));
            var text = Text(label.Pdf);
            foreach (var s in new[] { "Item Description", "Price: 10,000 L.L.", "Discount: 10 %", "New Price: 5,000 L.L.", "COLOR: RED" })
                Assert.Contains(s, text);
            // Last is used because this folder's log keeps growing across runs.
            Assert.Equal("New Price: 5,000 L.L.", File.ReadLines(Path.Combine(folder, "log.txt")).Last());
        }

        [Fact]
        public void DrawsFieldOnlyWhenItsFlagIsOne()
        {
            // Flags 2 and 0 both hide their field.
            var text = Text(Print(Repo, Args(NewRoot(), store: "2#0#0#12#My Store", size: "0#150#0#8#SIZE: M")).Pdf);

            Assert.DoesNotContain("My Store", text);
            Assert.DoesNotContain("SIZE: M", text);
            Assert.Contains("COLOR: BLUE", text);
        }

        [Theory]
        [InlineData("0#0#75#10#25", "1#0#55#11#Price: 20,000 L.L.")]
        [InlineData("1#0#75#10#0", "1#0#55#11#Price: 20,000 L.L.")]
        [InlineData("1#0#75#10#25", "0#0#55#11#Price: 20,000 L.L.")]
        public void DrawsDiscountAndNewPriceOnlyWhenEnabledAboveZeroAndPriceShown(string discount, string price)
        {
            // The three cases are: discount flag off, discount value 0, and price hidden.
            var text = Text(Print(Repo, Args(NewRoot(), price: price, discount: discount)).Pdf);

            Assert.DoesNotContain("Discount", text);
            Assert.DoesNotContain("New Price", text);
            // The price text appears exactly when its own flag is 1.
            Assert.Equal(price.StartsWith("1#"), text.Contains("Price: 20,000 L.L."));
        }
    }
}
