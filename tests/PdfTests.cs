using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using belmeto;
using PdfSharp.Pdf;
using Xunit;

public class PdfTests
{
    private const string header = ";BELMETO GROUND PLOT FILE VERSION 2";

    // Writes a PDF with one page for each array of content streams and returns its path.
    private static string makePdf(params string[][] pages)
    {
        PdfDocument document = new PdfDocument();
        foreach (string[] streams in pages)
        {
            PdfPage page = document.AddPage();
            foreach (string stream in streams)
            {
                page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(stream));
            }
        }
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        document.Save(path);
        return path;
    }

    private static string twoPagePdf()
    {
        // Page 0 has two streams and page 1 has one.
        return makePdf(new[] { "10 20 m\n30 40 l\nS\n", "15 25 m\n35 45 l\nS\n" }, new[] { "5 6 m\n7 8 l\nS\n" });
    }

    [Fact]
    public void LoadedPdfIsDescribed()
    {
        string path = twoPagePdf();
        pdf converter = new pdf();

        // A missing file returns false rather than throwing.
        Assert.False(converter.loadPDF(path + ".missing"));
        Assert.True(converter.loadPDF(path));
        Assert.Equal(2, converter.getPageCount());
        Assert.Equal(2, converter.getPageElementCount(0));
        Assert.Equal(1, converter.getPageElementCount(1));
        // Carriage returns are dropped so the line endings don't decide the result.
        Assert.Equal("PDF File: " + path + "\nPage Count: 2\nStream Count: 3\n", converter.getPDFInformation().Replace("\r", ""));
        Assert.Equal("15 25 m\n35 45 l\nS\n", converter.getStreamAsString(0, 1));
        Assert.Contains("5 6 m\n7 8 l", converter.getPDFStreamAsText());
    }

    [Fact]
    public void StreamConvertsToGpfRows()
    {
        pdf converter = new pdf();
        converter.loadPDF(twoPagePdf());

        // A point "x y" becomes "-y,x,0". The start point of a line gets "/ST". Codes read prefix,
        // page, stream, then a count that rises with each stream this converter converts, so the
        // next conversion gives 103.
        Assert.Equal(header + Environment.NewLine + "P0-O1-1,\"X012/ST\",-25,15,0\r\nP0-O1-2,\"X012\",-45,35,0\r\n",
            converter.convertStreamToGPF(0, 1, "X", true));
        Assert.Equal(new[] { header, "P1-O0-1,\"BRK103/ST\",-6,5,0", "P1-O0-2,\"BRK103\",-8,7,0" }, converter.getSinglelayer(1, 0));

        // Decimal operands read and write the same under a comma-decimal culture.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under a comma-decimal culture, operands must still parse and print with a dot.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            converter = new pdf();
            converter.loadPDF(makePdf(new[] { "10.5 20.25 m\n30 40.5 l\nS\n" }));
            Assert.Equal(header + Environment.NewLine + "P0-O0-1,\"X002/ST\",-20.25,10.5,0\r\nP0-O0-2,\"X002\",-40.5,30,0\r\n",
                converter.convertStreamToGPF(0, 0, "X", true));
        }
        finally
        {
            // The culture is restored so later tests run under the original one.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AllStreamsConvertWithFeatureCodesFromStrokeColours()
    {
        string features = Path.GetTempFileName();
        // Colours are packed as r*65536+g*256+b, so "1 0 0 RG" matches 16711680 (RED).
        File.WriteAllText(features, "RED,16711680\nGRN,65280\n");
        pdf converter = new pdf();
        converter.loadPDF(makePdf(new[] { "q 1 0 0 RG\n10 20 m\n30 40 l\nS\n" }, new[] { "0 1 0 RG 15 25 m\n35 45 l\nS\n" }));

        Assert.False(converter.loadFeatures(features + ".missing"));
        Assert.True(converter.loadFeatures(features));
        // Stream-list rows use a numbered layout with this fixed tail instead of the P-O names.
        const string tail = ",0,PDF CONVERT, \", \", \"\r\n";
        Assert.Equal(header + Environment.NewLine
            + "0  2,\"RED002/ST\",-20,10" + tail + "0  3,\"RED002\",-40,30" + tail
            + "0  4,\"GRN003/ST\",-25,15" + tail + "0  5,\"GRN003\",-45,35" + tail,
            converter.convertStreamListToGPF(0, 0, true));
    }

    [Fact]
    public void LayersExportToOneFileFilesPerStreamOrRows()
    {
        string path = twoPagePdf();
        string folder = Directory.CreateTempSubdirectory().FullName + "/";
        pdf converter = new pdf();

        // A missing PDF returns false and writes nothing.
        Assert.False(converter.combineLayersToGPF(path + ".missing", folder + "none.gpf", "features.csv", "BRK"));
        Assert.True(converter.combineLayersToGPF(path, folder + "all.gpf", "features.csv", "BRK"));
        Assert.Equal(header + "\r\n"
            + "P0-O0-1,\"BRK002/ST\",-20,10,0\r\nP0-O0-2,\"BRK002\",-40,30,0\r\n"
            + "P0-O1-1,\"BRK013/ST\",-25,15,0\r\nP0-O1-2,\"BRK013\",-45,35,0\r\n"
            + "P1-O0-1,\"BRK104/ST\",-6,5,0\r\nP1-O0-2,\"BRK104\",-8,7,0\r\n", File.ReadAllText(folder + "all.gpf"));

        // Writes one file per stream, named Page<p>-Layer<s>-<name>.
        converter.splitLayersToGPF(path, folder, "a.gpf", "features.csv");
        Assert.Equal(new[] { "Page0-Layer0-a.gpf", "Page0-Layer1-a.gpf", "Page1-Layer0-a.gpf", "all.gpf" },
            Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        Assert.EndsWith("P0-O1-1,\"BRK013/ST\",-25,15,0\r\nP0-O1-2,\"BRK013\",-45,35,0\r\n", File.ReadAllText(folder + "Page0-Layer1-a.gpf"));

        converter.loadPDF(path);
        // Only layer 0 of each page appears here.
        Assert.Equal(new[] { "P0-O0-1,\"BRK002/ST\",-20,10,0", "P0-O0-2,\"BRK002\",-40,30,0", "P1-O0-1,\"BRK103/ST\",-6,5,0", "P1-O0-2,\"BRK103\",-8,7,0" },
            converter.combineLayers());
    }
}
