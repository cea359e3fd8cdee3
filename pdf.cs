/*
 * Turns the vector content streams of a PDF into ground plot point records written as
 * comma-separated text. loadPDF opens the document and indexes every page content stream. The
 * conversion methods split a stream's text into lines and read the trailing PDF operator on each
 * line. Path operators update the current coordinates and shape counter, and every line adds a
 * candidate point. Duplicates are then removed, the points are numbered and they are written out
 * as records. loadFeatures supplies a colour-to-code table, and convertStreamListToGPF uses it to
 * choose each point's code from the stroke colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Drawing;
using PdfStream = PdfSharp.Pdf.PdfDictionary.PdfStream;

namespace belmeto
{
	/// <summary>
	/// An instance holds one loaded document plus parse state in fields that every conversion call
	/// shares, so call loadPDF before any conversion and call loadFeatures before
	/// convertStreamListToGPF meets a colour operator.
	/// </summary>
	public class pdf
	{
		#region variables

		/// <summary>
		/// File paths for PDF and features files. 
		/// - the features file contains colour mapping and view controller visibility for layers
		/// </summary>
		private string featuresFileNamePath = "";
		/// <summary>
		/// This stays empty until a load completes, and getPDFStreamAsText treats the empty value
		/// as meaning no document is loaded.
		/// </summary>
		private string pdfImportFileNamePath = "";

		/// <summary>
		/// Rebuilt on each conversion call, with one entry for every parsed line before duplicates
		/// are removed.
		/// </summary>
		private List<gpf> gpfExportList = new List<gpf>(); // collection of GPF points for export
		private List<gpf> gpfLevelProcess = new List<gpf>(); // processing collection for inserting level data
		/// <summary>
		/// Holds the text from the last conversion; an out-of-range stream request returns this
		/// earlier text unchanged.
		/// </summary>
		private string gpfExportString = ""; // text version of generated GPF files, as CSV

		// variables to keep track of the current status of the PDF stream processing
		private string currentLayer = "";
		/// <summary>
		/// The parse-state fields here are not reset between conversion calls, so shape numbers and
		/// the last coordinates carry over from one stream into the next.
		/// </summary>
		private int currentShape = 1;
		private bool newLayer = true;
		private int currentPoint = 1;
		/// <summary>
		/// Coordinates are kept as the raw operand text, so northing is written in the PDF's own
		/// number format.
		/// </summary>
		private string currentNorthing = "";
		private string currentEasting = "";
		private string currentCode = "";
		/// <summary>
		/// "/ST" marks a point reached by a move-to operator; a line-to operator clears it.
		/// </summary>
		private string currentSuffix = "";
		private string lvl_code = "PL9X";
		private string lvl_easting = "";
		private string lvl_northing = "";
		private string lvl_level = "";
        #endregion

        #region private global variables to make this operate.
        private List<features> featuresList;
        private PdfDocument pdfDocument;
        private int pdfPageCount;
        /// <summary>
        /// Filled in the same order as streamObjectList, so index i in both lists refers to the
        /// same stream.
        /// </summary>
        private List<PdfStream> pdfStreamObjects;
        /// <summary>
        /// Here streamNumber is a running count over the whole document, unlike the per-page index
        /// that getStreamAsString and convertStreamToGPF take.
        /// </summary>
        public List<streamObjectInfo> streamObjectList = new List<streamObjectInfo>();
        private float currentWidth = 0;
        /// <summary>
        /// While this is true, every operator check in the converters is skipped; it starts as
        /// false.
        /// </summary>
        private bool processingTextBlock = false;

        #endregion

        /// <summary>
        /// Object to store tuple of page and stream object data.
        /// </summary>
        public class streamObjectInfo
        {
            public int pageNumber { get; set; }
            /// <summary>
            /// For example, if page 0 has two streams, the first stream of page 1 is recorded as
            /// page 1, stream 2.
            /// </summary>
            public int streamNumber { get; set; }
            public string streamName { get; set; }
        }

        /// <summary>
        ///      Load PDF and collect its content streams
        /// </summary>
        /// <param name="inputFileNamePath"></param>
        /// <returns></returns>
        public bool loadPDF(string inputFileNamePath)
        {
            // A missing file returns false and leaves the current state as it is.
            if (File.Exists(inputFileNamePath))
            {
                // Any exception returns false, but pdfDocument and the two lists may already hold
                // partly built new data while pdfImportFileNamePath keeps its old value.
                try
                {
                    // Open the document
                    pdfDocument = PdfReader.Open(inputFileNamePath);
                    pdfPageCount = pdfDocument.Pages.Count;
                    pdfStreamObjects = new List<PdfStream>();
                    streamObjectList = new List<streamObjectInfo>();

                    // populate streamObject List for searching
                    int countPage = 0;
                    int countStream = 0;
                    foreach (PdfPage p in pdfDocument.Pages)
                    {
                        // Each element of the page's Contents array is one content stream, and its
                        // per-page index i is what getStreamAsString and convertStreamToGPF take
                        // as streamNumber.
                        for (int i = 0; i < ((PdfArray)p.Contents).Elements.Count; i++) // content stream objects appear as objects on the pdfPage.Contents object            
                        {
                            streamObjectList.Add(new streamObjectInfo() { pageNumber = countPage, streamNumber = countStream }); // maintain list of pdf objects to allow accurate searching
                            pdfStreamObjects.Add(((PdfArray)p.Contents).Elements.GetDictionary(i).Stream);
                            countStream++;
                        }
                        countPage++;
                    }

                    // The path is set last, so it is only set once a load has fully completed.
                    pdfImportFileNamePath = inputFileNamePath;
                    return true;
                }
                catch
                {
                    return false; // probably not a valid PDF file
                }
            }
            return false;
        }

        /// <summary>
        ///  Returns number of pages
        /// </summary>
        /// <returns></returns>
        public int getPageCount()
        {
            // Returns 0 before any document is loaded.
            return pdfPageCount;
        }

        public int getLayerCount()
        {
            // Fixed at 1, so combineLayers converts only the first stream of each page.
            return 1;
        }

        /// <summary>
        ///  Return the number of streams available to convert.
        /// </summary>
        /// <param name="searchPageNumber">page number to check</param>
        /// <returns></returns>
        public int getPageElementCount(int searchPageNumber)
        {
            // Counts the entries for that zero-based page; returns 0 for an unknown page or before
            // a load.
            return streamObjectList.FindAll(x => x.pageNumber == searchPageNumber).Count;
        }

        /// <summary>
        ///  returns text representation of all streams in the PDF.
        /// </summary>
        /// <returns>string containing all streams in text</returns>
        public string getPDFStreamAsText()
        {
            if (pdfImportFileNamePath.Equals(""))
            {
                return "No PDF Loaded";
            }
            else
            {
                StringBuilder strBuilder = new StringBuilder();
                foreach (PdfStream stm in pdfStreamObjects)
                {
                    strBuilder.AppendLine(stm.ToString());
                }

                return strBuilder.ToString();
            }
        }

        public string getPDFInformation()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("PDF File: " + pdfImportFileNamePath);
            strBuilder.AppendLine("Page Count: " + pdfPageCount.ToString());
            // pdfStreamObjects is created by loadPDF, so call this only after a successful load.
            strBuilder.AppendLine("Stream Count: " + pdfStreamObjects.Count().ToString());
            return strBuilder.ToString();
        }

        /// <summary>
        /// Return stream text for a given page/stream.
        /// </summary>
        /// <param name="pageNumber">page of PDF to dump stream from</param>
        /// <param name="streamNumber">stream number to dump from</param>
        /// <returns></returns>
        public string getStreamAsString(int pageNumber, int streamNumber)
        {
            // streamNumber is the zero-based index within the page's Contents array, not the
            // running number in streamObjectList.
            return ((PdfArray)pdfDocument.Pages[pageNumber].Contents).Elements.GetDictionary(streamNumber).Stream.ToString();
        }

        /// <summary>
        ///  Convert a stream in a PDF document to GPF. Specify Prefix to ensure no level conflicts with other streams of the same page/layer.
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="streamNumber"></param>
        /// <param name="prefix"></param>
        /// <param name="returnGPFString"></param>
        /// <returns></returns>
        public string convertStreamToGPF(int pageNumber, int streamNumber, string prefix, bool returnGPFString, bool writeHeader = true)
        {
            StringBuilder strBuilder = new StringBuilder();
            // Overwritten with prefix before the first point is added, so the prefix is the code
            // in every label.
            currentCode = "BRK"; // break

            // clear export list
            gpfExportList = new List<gpf>();

            // An out-of-range stream skips parsing, so the string returned is the previous call's
            // text, or empty on the first call.
            if (streamNumber < ((PdfArray)pdfDocument.Pages[pageNumber].Contents).Elements.Count)
            {
                // Splits on any line ending and drops empty lines.
                string[] streamLines = ((PdfArray)pdfDocument.Pages[pageNumber].Contents).Elements.GetDictionary(streamNumber).Stream.ToString().Split(new string[] { "\n", "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                // The bound stops one line early, so the last line of each stream is never parsed.
                for (int i = 0; i < streamLines.Length - 1; i++)
                {
                    // PDF operators are postfix, so the operator is the last token and its
                    // operands come before it; for "10.5 20 l" the operands are 10.5 and 20.
                    string[] lineParts = streamLines[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    //line width
                    if (lineParts[lineParts.Length - 1].ToUpper().Equals("W") && !processingTextBlock)
                    {
                        currentWidth = float.Parse(lineParts[lineParts.Length - 2], CultureInfo.InvariantCulture);
                    }

                    // line start
                    if (lineParts[lineParts.Length - 1].ToUpper().Equals("L") && !processingTextBlock)
                    {
                        currentNorthing = lineParts[0];
                        currentEasting = lineParts[1];
                        currentSuffix = "";
                        currentPoint = currentPoint + 1;

                    }

                    //move to
                    if (lineParts[lineParts.Length - 1].Equals("m") && !processingTextBlock)
                    {
                        currentShape = currentShape + 1;
                        // With fewer than three tokens the shape still advances, but the
                        // coordinates from the previous point are kept.
                        if (lineParts.Length > 2)
                        {
                            currentNorthing = lineParts[lineParts.Length - 3];
                            currentEasting = lineParts[lineParts.Length - 2];
                            currentSuffix = "/ST";
                        }
                        currentPoint = currentPoint + 1;
                    }

                    // The prefix replaces the code on every line, whatever came before.
                    currentCode = prefix;

                    // generate holding object, may need to be processed if LVL code is encountered
                    gpfExportList.Add(new gpf()
                    {
                        pointNumber = 0,
                        label = currentCode + pageNumber + streamNumber + currentShape + currentSuffix,
                        easting = currentEasting,
                        northing = currentNorthing,
                        level = "0"
                    });

                    //new layer
                    if (lineParts[lineParts.Length - 1].Equals("BDC") && !processingTextBlock)
                    {
                        newLayer = true;                        
                        currentLayer = lineParts[lineParts.Length - 2].ToUpper();
                    }

                    // Close Path
                    if ((lineParts[lineParts.Length - 1].Equals("h") && !processingTextBlock) || (lineParts[lineParts.Length - 1].ToUpper().Equals("B*") && !processingTextBlock))
                    {
                        currentShape = currentShape + 1;
                    }
                }

                // Distinct keeps the first occurrence in order; points count as equal when their
                // easting, northing and label all match.
                List<gpf> distinctValues = gpfExportList.Distinct(new DistinctItemComparer()).ToList();

                // Numbering starts at 1 and includes entries with an empty easting, which are
                // skipped below, so the written numbers can have gaps.
                int count = 1;
                foreach (gpf n in distinctValues)
                {
                    n.pointNumber = count;
                    count++;
                }

                if (writeHeader)
                {
                    strBuilder.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");
                }
                
                foreach (gpf g in distinctValues)
                {
                    // An empty easting means no coordinate has been read yet.
                    if (g.easting.Length > 0)
                    {
                        // Page 2, stream 0, point 7 gives the ID "P2-O0-7".
                        strBuilder.Append("P" + pageNumber.ToString() + "-O" + streamNumber.ToString() + "-" + g.pointNumber.ToString());
                        strBuilder.Append(",\"");
                        strBuilder.Append(g.label);
                        strBuilder.Append("\",");
                        // The easting is parsed in the invariant culture and negated, so "12.5" is
                        // written as "-12.5". Northing and level are written as raw text, and an
                        // easting that is not a number throws FormatException.
                        strBuilder.Append((-1 * Double.Parse(g.easting, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture));
                        strBuilder.Append(",");
                        strBuilder.Append(g.northing);
                        strBuilder.Append(",");
                        strBuilder.Append(g.level);
                        strBuilder.Append("\r\n");
                    }
                }

                gpfExportString = strBuilder.ToString();
            }

            // When returnGPFString is false, the text is still kept in gpfExportString.
            if (returnGPFString)
            {
                return gpfExportString;
            }
            else
            {
                return "Done";
            }
        }

        /// <summary>
        /// Walks every content stream in the document in load order and ignores which page and
        /// stream are passed; those arguments only go into the labels and IDs. Each point's code
        /// comes from the most recent colour operator.
        /// </summary>
        public string convertStreamListToGPF(int pageNumber, int streamNumber, bool returnGPFString, bool writeHeader = true)
        {
            StringBuilder strBuilder = new StringBuilder();
            // The code stays "BRK" until a colour operator is found and mapped, and there is no
            // prefix override in this method.
            currentCode = "BRK"; // break

            // clear export list
            gpfExportList = new List<gpf>();


                foreach (PdfStream st in pdfStreamObjects)
                {

                    string[] streamLines = st.ToString().Split(new string[] { "\n", "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < streamLines.Length - 1; i++)
                    {
                        string[] lineParts = streamLines[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                        // NB colour markers are to the left of the command
                        if (lineParts[lineParts.Length - 1].ToUpper().Equals("RG") && !processingTextBlock)
                        {
                            RGBColor currentColour = new RGBColor();
                            currentColour.Red = (int)(float.Parse(lineParts[lineParts.Length - 4], CultureInfo.InvariantCulture) * 255);
                            currentColour.Green = (int)(float.Parse(lineParts[lineParts.Length - 3], CultureInfo.InvariantCulture) * 255);
                            currentColour.Blue = (int)(float.Parse(lineParts[lineParts.Length - 2], CultureInfo.InvariantCulture) * 255);
                            currentCode = getFeatureFromColour(currentColour);
                        }

                        //line width
                        if (lineParts[lineParts.Length - 1].ToUpper().Equals("W") && !processingTextBlock)
                        {
                            currentWidth = float.Parse(lineParts[lineParts.Length - 2], CultureInfo.InvariantCulture);
                        }

                        // line start
                        if (lineParts[lineParts.Length - 1].ToUpper().Equals("L") && !processingTextBlock)
                        {
                            currentNorthing = lineParts[0];
                            currentEasting = lineParts[1];
                            currentSuffix = "";
                            currentPoint = currentPoint + 1;

                        }

                        //move to
                        if (lineParts[lineParts.Length - 1].Equals("m") && !processingTextBlock)
                        {
                            currentShape = currentShape + 1;
                            if (lineParts.Length > 2)
                            {
                                currentNorthing = lineParts[lineParts.Length - 3];
                                currentEasting = lineParts[lineParts.Length - 2];
                                currentSuffix = "/ST";

                                // A move-to line can also carry a colour operator earlier on the
                                // same line; the three tokens before each "RG" or "rg" are used,
                                // and the last one on the line wins.
                                for (int k = 0; k < lineParts.Length; k++)
                                {
                                    if (lineParts[k].ToUpper().Equals("RG"))
                                    {
                                        RGBColor currentColour = new RGBColor();

                                        currentColour.Red = (int)(float.Parse(lineParts[k - 3], CultureInfo.InvariantCulture) * 255);
                                        currentColour.Green = (int)(float.Parse(lineParts[k - 2], CultureInfo.InvariantCulture) * 255);
                                        currentColour.Blue = (int)(float.Parse(lineParts[k - 1], CultureInfo.InvariantCulture) * 255);

                                        currentCode = getFeatureFromColour(currentColour);

                                    }

                                }


                            }


                            currentPoint = currentPoint + 1;
                        }


                        // generate holding object, may need to be processed if LVL code is encountered
                        gpfExportList.Add(new gpf()
                        {
                            pointNumber = 0,
                            label = currentCode + pageNumber + streamNumber + currentShape + currentSuffix,
                            easting = currentEasting,
                            northing = currentNorthing,
                            level = "0"
                        });


                        //new layer
                        if (lineParts[lineParts.Length - 1].Equals("BDC") && !processingTextBlock)
                        {
                            newLayer = true;
                            currentLayer = lineParts[lineParts.Length - 2].ToUpper();
                        }


                        // Close Path
                        if ((lineParts[lineParts.Length - 1].Equals("h") && !processingTextBlock) || (lineParts[lineParts.Length - 1].ToUpper().Equals("B*") && !processingTextBlock))
                        {
                            currentShape = currentShape + 1;
                        }



                    }

                }

                List<gpf> distinctValues = gpfExportList.Distinct(new DistinctItemComparer()).ToList();

                int count = 1;
                foreach (gpf n in distinctValues)
                {
                    n.pointNumber = count;
                    count++;
                }

                if (writeHeader)
                {
                    strBuilder.AppendLine(";BELMETO GROUND PLOT FILE VERSION 2");
                }
                foreach (gpf g in distinctValues)
                {
                    if (g.easting.Length > 0)
                    {
                        // pageNumber and streamNumber are added as integers before the text is
                        // joined, so page 1, stream 2, point 4 gives "3  4".
                        strBuilder.Append(pageNumber + streamNumber + "  " + g.pointNumber.ToString());
                        strBuilder.Append(",\"");
                        strBuilder.Append(g.label);
                        strBuilder.Append("\",");
                        strBuilder.Append((-1 * Double.Parse(g.easting, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture));
                        strBuilder.Append(",");
                        strBuilder.Append(g.northing);
                        strBuilder.Append(",");
                        strBuilder.Append(g.level);
                        // A fixed trailing text follows the level in every record.
                        strBuilder.Append(",PDF CONVERT, \", \", \"");
                        strBuilder.Append("\r\n");
                    }
                }

                gpfExportString = strBuilder.ToString();
            

            if (returnGPFString)
            {
                return gpfExportString;
            }
            else
            {
                return "Done";
            }
        }

        /// <summary>
        /// Loads features or colour file for the conversion.
        /// </summary>
        /// <param name="inputFileNamePath">file to load</param>
        /// <returns></returns>
        public bool loadFeatures(string inputFileNamePath)
        {
            // A missing file returns false and keeps any features already loaded.
            if (File.Exists(inputFileNamePath))
            {
                generateFeaturesList(inputFileNamePath);
                featuresFileNamePath = inputFileNamePath;
                return true;
            }
            else
            {
                return false; // no file to load
            }
        }

        /// <summary>
        ///  Create features list from the features file: one feature a line, Code,Colour
        /// </summary>
        /// <param name="inputFileNamePath"></param>
        private void generateFeaturesList(string inputFileNamePath)
        {
            // The list is replaced, then each line is read as "Code,Colour" with a decimal integer
            // colour. A line without a comma, or with a colour that is not a number, throws and
            // leaves the list partly filled.
            featuresList = new List<features>();
            foreach (string line in File.ReadAllLines(inputFileNamePath))
            {
                string[] fields = line.Split(',');
                long colour = long.Parse(fields[1]);
                featuresList.Add(new features() { Code = fields[0], Colour = colour, CodedColour = intToRGB(colour, true) });
            }
        }

        /// <summary>
        /// The value is truncated to int, and Color.FromArgb reads bits 16–23 as red, 8–15 as green
        /// and 0–7 as blue, so 16711680 gives 255, 0, 0 and 65280 gives 0, 255, 0.
        /// </summary>
        private RGBColor intToRGB(long inputColour, bool reverse)
        {
            RGBColor rgb = new RGBColor();
            rgb.Red = Color.FromArgb((int)inputColour).R;
            rgb.Green = Color.FromArgb((int)inputColour).G;
            rgb.Blue = Color.FromArgb((int)inputColour).B;
            return rgb;
        }

        /// <summary>
        /// Picks the feature with the nearest colour. The start value of 200000 is above the
        /// largest possible distance of about 441, so the first feature is always accepted; ties
        /// keep the earlier feature, and an empty list returns "BRK".
        /// </summary>
        private string getFeatureFromColour(RGBColor inputColour)
        {
            string resultFeature = "BRK";
            int lastDistance = 200000;

            foreach (features f in featuresList)
            {
                int thisDistance = (int)CompareColors(inputColour, f.CodedColour);
                if (thisDistance < lastDistance)
                {
                    lastDistance = thisDistance;
                    resultFeature = f.Code;
                }
            }

            return resultFeature;
        }

        /// <summary>
        /// Straight-line distance in RGB space, truncated to a whole number; (255,0,0) against
        /// (250,10,0) gives √125 ≈ 11.18, which becomes 11.
        /// </summary>
        private double CompareColors(RGBColor e1, RGBColor e2)
        {
            return (int)Math.Sqrt(
                (e1.Red - e2.Red) * (e1.Red - e2.Red) +
                (e1.Green - e2.Green) * (e1.Green - e2.Green) +
                (e1.Blue - e2.Blue) * (e1.Blue - e2.Blue));
        }

        private double parseTextBlockToValue(string inputString)
        {
            inputString = Double.MinValue.ToString();
            double resultValue;
            if (Double.TryParse(inputString, out resultValue))
            {
                return resultValue;
            }
            else
            {
                return -999;
            }
        }

        /// <summary>
        /// Colour is the integer read from the features file, and CodedColour is its red, green and
        /// blue split, which is used for matching.
        /// </summary>
        public class features
        {
            public string Code { get; set; }
            public long Colour { get; set; }
            public RGBColor CodedColour { get; set; }
            public long Pen { get; set; }
            public long Use { get; set; }
            public long LayerNumber { get; set; }
        }

        /// <summary>
        /// pointNumber and level play no part in equality. The XOR hash stays consistent with
        /// Equals because equal strings give equal hash codes.
        /// </summary>
        private class DistinctItemComparer : IEqualityComparer<gpf>
        {
            public bool Equals(gpf x, gpf y)
            {
                return x.easting == y.easting && x.northing == y.northing && x.label == y.label;
            }

            public int GetHashCode(gpf obj)
            {
                return obj.easting.GetHashCode() ^ obj.northing.GetHashCode() ^ obj.label.GetHashCode();
            }
        }

        /// <summary>
        /// The components run from 0 to 255, whether they come from the features file or from
        /// scaled stream operands.
        /// </summary>
        public class RGBColor
        {
            public int Red { get; set; }
            public int Green { get; set; }
            public int Blue { get; set; }
        }

        #region directExport
        /// <summary>
        /// Works on a new instance, not this one, and does not check whether the loads succeed.
        /// Each stream goes to its own file with its own header. The path is joined as plain text,
        /// so exportPath "out/" with page 0, stream 1 and "a.gpf" gives "out/Page0-Layer1-a.gpf".
        /// </summary>
        public void splitLayersToGPF(string inputPDF, string exportPath, string exportFilename, string featuresfile)
        {
            pdf thisPDF = new pdf();
            thisPDF.loadPDF(inputPDF);
            thisPDF.loadFeatures(featuresfile);


            for (int p = 0; p < thisPDF.getPageCount(); p++)
            {
                for (int l = 0; l < thisPDF.getPageElementCount(p); l++)
                {                    
                    // Because the parse state carries over within the new instance, shape numbers
                    // in the labels continue from one file to the next.
                    string gpfText = thisPDF.convertStreamToGPF(p, l, "BRK", true, true);
                    File.WriteAllText(exportPath +"Page" + p + "-Layer" +l +"-" + exportFilename, gpfText);
                }
            }
        }

        public bool combineLayersToGPF(string inputPDF, string exportPath, string featuresfile, string prefix)
        {
            bool bResult = false;
            pdf thisPDF = new pdf();
            // A failed load returns false before any file is written.
            if (!thisPDF.loadPDF(inputPDF))
            {
                return bResult;
            }
            thisPDF.loadFeatures(featuresfile);

            // The header is written once here, and each stream's text is appended without a
            // header.
            string gpfText = ";BELMETO GROUND PLOT FILE VERSION 2\r\n";

            for (int p = 0; p < thisPDF.getPageCount(); p++)
            {
                for (int l = 0; l < thisPDF.getPageElementCount(p); l++)
                {                    
                    if(l > 0 || p > 0)
                    {
                        gpfText += thisPDF.convertStreamToGPF(p, l, prefix, true, false);                        
                    }
                    else
                    {
                        gpfText += thisPDF.convertStreamToGPF(p, l, prefix, true, false);
                    }                    
                }
            }

            // Overwrites any existing file. Since the header alone makes gpfText non-empty, the
            // result is true whenever the PDF loaded.
            File.WriteAllText(exportPath, gpfText);
            if (gpfText.Length > 0)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        ///  Hack: provide option for external caller to access a string array
        /// </summary>
        /// <returns></returns>
        public string[] combineLayers()
        {
            // Uses this instance, so loadPDF must have been called on it; getLayerCount limits the
            // work to stream 0 of each page.
            List<string> gpfString = new List<string>();

            for (int p = 0; p < getPageCount(); p++)
            {
                for (int l = 0; l < getLayerCount(); l++)
                {
                    // Splitting on both CR and LF and dropping empty entries leaves one array
                    // entry per record.
                    string[] converted = convertStreamToGPF(p, l, "BRK", true, false).Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < converted.Length; i++)
                    {
                        gpfString.Add(converted[i]);
                    }
                }
            }

            return gpfString.ToArray();
        }

        

        public string[] getSinglelayer(int page, int layer)
        {
            // Includes the header line as the first element when the stream exists.
            return convertStreamToGPF(page, layer, "BRK", true, true).Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        /// <summary>
        /// One output point. Coordinates and level are kept as text until they are written, and
        /// only the easting is parsed, so it can be negated.
        /// </summary>
        public class gpf
        {
            public long pointNumber { get; set; }
            public string label { get; set; }
            public string easting { get; set; }
            public string northing { get; set; }
            public string level { get; set; }
            public string notes { get; set; }
        }
    }
}
