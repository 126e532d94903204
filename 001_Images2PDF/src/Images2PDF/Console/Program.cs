/*
 * Turns image files and saved image lists into one PDF from the command line. Main first checks
 * whether output is redirected. AnalyzeCommandLineParameters then fills the static fields and a
 * settings object from the switches, and CheckImportFiles and CheckExportFile validate the paths.
 * AddImages expands every input into Image entries, and the Convert object writes them to the
 * export file. All output goes through Status, from validation errors to converter progress; it
 * reads the shared verboseLevel and isReDirected fields and clears convertingResult on a cancel
 * step. Ctrl+C only raises stop flags, so the loops and the converter must poll them to end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using taldario.Images2PDF;
using taldario.Tools;


namespace Images2PDF.Console
{
    /// <summary>
    ///  Class Program.
    /// </summary>
    class Program
    {

        #region Variables
        /// <summary>
        /// Set when the parsed command line contains the ? switch; Main then prints the help screen
        /// and returns without validating files or converting anything.
        /// </summary>
        private static bool help = false;
        /// <summary>
        /// The verboseLevel variable is the level of information during image creation.
        /// verboseLevel == 0 -> Show no information.
        /// verboseLevel == 1 -> Show minimal information.
        /// verboseLevel == 2 -> Show maximal information.
        /// </summary>
        private static int verboseLevel = 1;
        /// <summary>
        /// Exact names or wildcard patterns taken from the i switch. The i switch has no one-value
        /// limit, so this list may hold several entries, and CheckImportFiles and AddImages walk it
        /// in the same order.
        /// </summary>
        private static List<string> importFiles = new List<string>();
        /// <summary>
        /// Target PDF path from the e switch. It stays empty when the switch is absent, and
        /// CheckExportFile validates whatever value is here before any image is collected.
        /// </summary>
        private static string exportFile = "";
        /// <summary>
        /// Name or pattern from the s switch. CheckSettingsFile reads this field directly, so it
        /// must be assigned before that method is called, and it must match exactly one file.
        /// </summary>
        private static string settingsFile = "";
        /// <summary>
        /// Settings read by AddImages for page layout and by the converter for PDF output. A loaded
        /// settings file replaces this whole object, and the single switches parsed after it then
        /// overwrite individual fields.
        /// </summary>
        private static Images2PDFSettingsData images2PDFSettingsData = new Images2PDFSettingsData();
        /// <summary>
        /// List format version handed to Import.LoadImagesList whenever an .images2pdf list is read
        /// in AddImages.
        /// </summary>
        private static Version listVersion = new Version(1, 0);
        /// <summary>
        /// Raised only by the Ctrl+C handler in Main. AddImages checks it between files and between
        /// frames so that collection stops early and Main can report the cancel.
        /// </summary>
        private static bool stopProgram = false;
        /// <summary>
        /// Cached result of IsRedirected. When true, Status avoids moving the cursor and ends every
        /// progress line with a newline, because the output cannot be overwritten in place.
        /// </summary>
        private static bool isReDirected = false;
        /// <summary>
        /// Reset to true in Main before collecting images and cleared by Status on a -1 step. Main
        /// reads it after conversion to choose between the success summary and the cancel path.
        /// </summary>
        private static bool convertingResult = true;
        /// <summary>
        /// Makes sure the cancel text is printed only once, even when the converter and Main both
        /// report a -1 step.
        /// </summary>
        private static bool isCanceled = false;
        #endregion


        #region Progress
        /// <summary>
        /// Shared handler for import and converter progress events and for the program's own
        /// messages. The step number picks the output form: -1 means cancel, other negative steps
        /// print the description on a line of its own, and zero or positive steps print a progress
        /// line, with a percentage when MaxSteps is known.
        /// </summary>
        private static void Status(object sender, ProgressEventArgs e)
        {
            string strCanceled = "Canceled by user!";


            // At verbose level 0 nothing is printed. Because this return comes before the switch,
            // a -1 step at that level also leaves convertingResult and isCanceled unchanged.
            if (verboseLevel == 0) return;

            switch (e.CurrentStep)
            {
                // End of application or canceled by user.
                case -1:
                    // It is not canceled
                    if (!isCanceled)
                    {
                        // Marks the run as not completed, so Main skips both the viewer start and
                        // the size summary.
                        convertingResult = false;
                        // At level 1 the previous progress line was written without a newline, so
                        // one is added to close it before the blank line and the cancel text.
                        if (verboseLevel == 1)
                            System.Console.WriteLine();
                        System.Console.WriteLine();
                        System.Console.WriteLine(strCanceled);
                    }
                    // Set after the first report, so any later -1 step finds the flag already true
                    // and prints nothing more.
                    isCanceled = true;
                    break;

                // An other step
                default:
                    // Clean the line
                    if (verboseLevel == 1)
                        if (!isReDirected)
                        {
                            // Overwrites the single progress line in place: move to column 0,
                            // blank 79 columns, then move back. This is skipped when output is
                            // redirected, because cursor positioning only works on a real console
                            // buffer.
                            System.Console.CursorLeft = 0;
                            System.Console.Write(new string(' ', 79));
                            System.Console.CursorLeft = 0;
                        }

                    // Error or information: show only the description without % ahead.
                    if (e.CurrentStep < 0)
                    {
                        // Negative steps other than -1 cover errors and messages (-2) and the
                        // summary lines Main sends (-3, -4). They are printed whole on their own
                        // line and never carry a percentage.
                        System.Console.WriteLine(e.Description);
                        break;
                    }

                    // Integer percentage of steps done, truncated by the cast. For example, step 3
                    // of 12 gives 3 / 12 * 100 = 25, so the line reads 25%. A MaxSteps of 0 yields
                    // 0 instead of dividing by zero.
                    int percentage;
                    if (e.MaxSteps > 0)
                        percentage = (int)((double)e.CurrentStep / e.MaxSteps * 100);
                    else
                        percentage = 0;

                    // Step 0 with MaxSteps 0 is the form AddImages uses for each found image, so
                    // those lines show only the description, without a leading 0%.
                    if (e.CurrentStep == 0 && e.MaxSteps == 0)
                        System.Console.Write(e.Description);
                    else
                        System.Console.Write(percentage + "%: " + e.Description);

                    // At level 2, or when redirected, each progress line is kept. At level 1 on a
                    // console the line stays open, and the next step clears and overwrites it.
                    if (verboseLevel == 2 || isReDirected)
                        System.Console.WriteLine();
                    break;
            }
        }


        /// <summary>
        /// The method ShowIntro shows the intro with name of application
        /// and the copyright information.
        /// </summary>
        private static void ShowIntro()
        {
            if (!isReDirected)         // Only if output is goint to the console.
                System.Console.WriteLine("");

            // Main calls this only when verboseLevel is above 0, after the command line has parsed
            // without errors.
            System.Console.WriteLine("Images2PDFC: Console application of Images2PDF.");
            System.Console.WriteLine("             Copyright by taldario GbR (c) 2010, 2011");
            System.Console.WriteLine("");
        }


        /// <summary>
        /// The method ShowHelp shows the help screen of the application.
        /// </summary>
        private static void ShowHelp()
        {
            if (!isReDirected)         // Only if output is goint to the console.
                System.Console.WriteLine("");

            // Printed through Console directly rather than through Status, so the help screen
            // appears whatever the verbose level is.
            System.Console.WriteLine("Images2PDFC is a part of Images2PDF.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Images2PDF is the simple way to convert images to pdf files.");
            System.Console.WriteLine("You can import different image file types, set different output formats and");
            System.Console.WriteLine("export all as a pdf file.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Syntax:");
            System.Console.WriteLine("");
            // The switch names printed here are only accepted if they also appear as keys in the
            // permitted-parameter dictionary of AnalyzeCommandLineParameters.
            System.Console.WriteLine("Images2PDFC /i image-filename(s) /e pdf-filename [/s filename]");
            System.Console.WriteLine("            [/ps <paper size>] [/po <paper orientation>]");
            System.Console.WriteLine("            [/bo <border values>] [/cu <cut-lines values>]");
            System.Console.WriteLine("            [/title pdf-metadata title] [/author pdf-metadata author]");
            System.Console.WriteLine("            [/subject pdf-metadata subject] [/keywords pdf-metadata keywords]");
            System.Console.WriteLine("            [/jq] [/jl] [/is] [/v verbose level] [/?]");
            System.Console.WriteLine("");
            System.Console.WriteLine("Parameters:");
            System.Console.WriteLine("");
            System.Console.WriteLine("  /i        The name of image file(s) or images2pdf file(s).");
            System.Console.WriteLine("            Permitted file types: JPG, PNG, BMP, PCX,");
            System.Console.WriteLine("                                  TIF (also multipage files),");
            System.Console.WriteLine("                                  GIF (also multipage files),");
            System.Console.WriteLine("                                  Images2PDF");
            System.Console.WriteLine("            It is permitted to use this parameter more than once.");
            System.Console.WriteLine("  /e        The name of the pdf file.");
            System.Console.WriteLine("  /s        The name of an Images2PDF settings file.");
            System.Console.WriteLine("  /ps       This parameter sets the paper size.");
            System.Console.WriteLine("            Permitted values: Original, A1, A2, A3, A4, A5, A6, Letter");
            System.Console.WriteLine("            The default value is Original.");
            System.Console.WriteLine("  /po       This parameter sets the paper orientation.");
            System.Console.WriteLine("            Permitted values: Portrait, Landscape");
            System.Console.WriteLine("            The default value is Portrait.");
            System.Console.WriteLine("  /bo       This parameter sets the border values.");
            System.Console.WriteLine("            1. value: left; 2. value: top; 3. value: right; 4. value: bottom");
            System.Console.WriteLine("  /cu       This parameter sets the cut-lines value.");
            System.Console.WriteLine("            Permitted values: No, Long, Short");
            System.Console.WriteLine("            The default value is No.");
            System.Console.WriteLine("  /title    The title of the pdf file.");
            System.Console.WriteLine("  /author   The author of the pdf file.");
            System.Console.WriteLine("  /subject  The subject of the pdf file.");
            System.Console.WriteLine("  /keywords The keywords of the pdf file.");
            System.Console.WriteLine("  /jq       The jpeg quality factor. All images will recompressd as jpeg files.");
            System.Console.WriteLine("            This parameter sets the quality of these recompressed jpeg files.");
            System.Console.WriteLine("            This parameter will only has an effect for jpeg images if the");
            System.Console.WriteLine("            parameter 'jr' is set.");
            System.Console.WriteLine("  /jr       If this parameter is set, jpeg images are recompressed. Otherwise");
            System.Console.WriteLine("            jpeg images are embedded directly.");
            System.Console.WriteLine("  /is       If this parameter is set, the size of images is new calculated.");
            System.Console.WriteLine("            The value is in percent and can be between 0 and 100.");
            System.Console.WriteLine("  /v        The verbose level.");
            System.Console.WriteLine("            0 - Show no information.");
            System.Console.WriteLine("            1 - Show minimal information.");
            System.Console.WriteLine("            2 - Show maximal information.");
            System.Console.WriteLine("  /sr       If this parameter is set, the default pdf reader is opening");
            System.Console.WriteLine("            the exported pdf file.");
            System.Console.WriteLine("  /?        This help screen.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Note:");
            // This matches the parse order: the s switch is processed before the layout and PDF
            // switches, which then overwrite fields of the loaded settings.
            System.Console.WriteLine("All single settings overwrite parameters of a given settings file!");
            System.Console.WriteLine("");
            System.Console.WriteLine("Samples:");
            System.Console.WriteLine("");
            // Backslashes are doubled and quotes escaped because these are C# string literals; the
            // printed sample lines show single backslashes and plain quotes.
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\"");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /i \"D:\\My Images\\*.png\" /e \"D:\\My PDFs\\images.pdf\"");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\" /jr /jq 25 /is 50");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\" /ps A4 /bo 10 10 10 10");
        }


        /// <summary>
        /// The method IsRedirected tests if the output goes to the
        /// console or would be redirected to a file or device.
        /// </summary>
        /// <returns>
        /// Returns false if the output goes to the console and true if is
        /// redirected.
        /// </returns>
        private static bool IsRedirected()
        {
            // Assigning the cursor column to itself leaves a real console unchanged. Any exception
            // from that access is taken to mean that output goes to a file or pipe.
            try
            {
                System.Console.CursorLeft = System.Console.CursorLeft;
                return false;
            }
            catch (Exception)
            {
                // Entry if the output of C# application is going to a file.
                // And these occur if the output is redirected...!
                return true;
            }
        }
        #endregion


        #region Check command line parameters
        /// <summary>
        /// The method AnalyzeCommandLineParameters analizes the command line parameters.
        /// </summary>
        /// <param name="args">The command line parameters</param>
        /// <returns>Indicates if a error occurred</returns>
        private static bool AnalyzeCommandLineParameters(string[] args)
        {

            // Message templates. {0} receives the switch name or the value that was rejected, and
            // {1} in strOnlyNumbersForValue receives the bad number text.
            string strNoParameter =
                "A value \"{0}\" without parameter is not permitted.";
            string strIsNotValidParameter =
                "Not a valid parameter \"{0}\"!";
            string strIsUsedOnlyOnce =
                "The parameter \"{0}\" can be used only once.";
            string strOnlyVValues =
                "Permitted values for parameter \"v\" are 0, 1, 2.";
            string strNeedsValue =
                "The parameter \"{0}\" needs a value.";
            string strJpegQuality =
                "The value for parameter \"jq\" must between 0 and 100.";
            string strImageSize =
                "The value for parameter \"is\" must be greater than 0 and lower than 100.";
            string strNotPermitted =
                "A value for parameter \"{0}\" is not permitted.";
            string strIncorrectPaperSize =
                "The paper size \"{0}\" is not permitted.";
            string strIncorrectPaperOrientation =
                "The paper orientation \"{0}\" is not permitted.";
            string strIncorrectCutLines =
                "The cut-line \"{0}\" is not permitted.";
            string strNeeds4Values =
                "The parameter \"{0}\" needs 4 values.";
            string strOnlyNumbersForValue =
                "The parameter \"{0}\" accepts only number values. -> {1}";
            string strIncorrectSettingsFile =
                "Incorrect settings file \"{0}\".";
            string strUseHelp =
                "Use the parameter /? for more information.";

            // Collects failures instead of returning at the first one, so every problem on the
            // command line is reported in a single run before the help hint.
            bool isError = false;

            string key = "";


            // Holds the permitted parameters.
            Dictionary<string, string> parameter = new Dictionary<string, string>();
            // Only the keys are used, as the list of accepted switches checked in the loop below;
            // the values stay empty.
            parameter.Add("?", "");
            parameter.Add("v", "");
            parameter.Add("i", "");
            parameter.Add("e", "");
            parameter.Add("s", "");
            parameter.Add("sr", "");  // Self developed parameters

            parameter.Add("ps", "");
            parameter.Add("po", "");
            parameter.Add("bo", "");
            parameter.Add("cu", "");

            parameter.Add("title", "");
            parameter.Add("author", "");
            parameter.Add("subject", "");
            parameter.Add("keywords", "");

            parameter.Add("jq", "");
            parameter.Add("jr", "");

            parameter.Add("is", "");


            // Parse the command line for correct structure...
            Dictionary<string, List<string>> dicCommandLine =
                CommandLineParser.ParseCommandLine(args, true, true);


            // Search for errors...
            if (dicCommandLine.Count == 0) return true;         // No parameters


            // An empty parse result has already returned true, so Main can print its own hint. The
            // ? switch also returns true at once, which skips validation of every other switch
            // given with it.
            if (dicCommandLine.ContainsKey("?"))                // Help
            {
                help = true;
                return true;
            }


            // Rejects switches outside the accepted list. The empty key holds values that arrived
            // without a switch in front; its message quotes the first such value.
            foreach (KeyValuePair<string, List<string>> kVP in dicCommandLine)
            {
                if (!parameter.ContainsKey(kVP.Key))
                {
                    if (kVP.Key == "")
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strNoParameter, kVP.Value[0])));
                    else
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strIsNotValidParameter, kVP.Key)));

                    isError = true;
                }
            }


            // Check and initialise parameter "v".
            key = "v";
            // v is parsed before the other switches. A valid /v 0 therefore silences the messages
            // for later errors, because Status prints nothing at level 0, while the unknown-switch
            // messages above use the default level 1.
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                // A null list is how a switch without a value arrives. Most switches treat it as
                // an error, while jr and sr accept only this form.
                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // TryParse always overwrites this initial value and stores 0 when parsing
                    // fails, so the 1 does not act as a fallback.
                    int interimValue = 1;

                    if (Int32.TryParse(strValue[0], out interimValue))
                    {
                        // check bounds
                        if (interimValue < 0 || interimValue > 2)
                        {
                            Status(null, new ProgressEventArgs(-2, 0,
                                strOnlyVValues));

                            isError = true;
                        }

                        // Assigned even when out of range. The error flag then makes the method
                        // return false, so Main stops before the value is used for any output
                        // decision.
                        verboseLevel = interimValue;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            strOnlyVValues));

                        isError = true;
                    }
                }
            }


            // Check and initialise parameter "i".
            key = "i";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else
                {
                    // The whole value list is taken, so several files or patterns can be given
                    // after one i or across repeated i switches; each entry is checked later by
                    // CheckImportFiles.
                    importFiles = strValue;
                }
            }


            // Check and initialise parameter "e".
            key = "e";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // Only the name is stored here; the path and lock checks happen later in
                    // CheckExportFile, after the intro is shown.
                    exportFile = strValue[0];
                }
            }


            // Check and initialise parameter "s".
            key = "s";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // Assigned before CheckSettingsFile because that method reads the static field
                    // rather than taking a parameter.
                    settingsFile = strValue[0];
                    if (CheckSettingsFile())
                    {
                        Images2PDFSettings interimImages2PDFSettings;
                        Import import = new Import();

                        // On success the file's data object replaces images2PDFSettingsData
                        // entirely. Values set in Main before parsing, such as the viewer default,
                        // then come from the file, and only switches handled below can change them
                        // again.
                        bool result =
                            import.LoadImages2PDFSettingsFromFile(
                                settingsFile, out interimImages2PDFSettings);

                        if (!result)
                        {
                            Status(null, new ProgressEventArgs(-2, 0,
                                string.Format(strIncorrectSettingsFile, settingsFile)));

                            isError = true;
                        }
                        else
                        {
                            images2PDFSettingsData = interimImages2PDFSettings.Images2PDFSettingsData;
                        }
                    }
                    else
                    {
                        // CheckSettingsFile has already reported the exact reason through Status,
                        // so only the flag is set here.
                        isError = true;
                    }
                }
            }


            // Check and initialise parameter "ps".
            key = "ps";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {

                    // Matching ignores case through ToUpper, so a4 and A4 both select
                    // PaperSize.A4. The chosen size is copied onto each image in AddImages.
                    switch (strValue[0].ToUpper())
                    {
                        case "ORIGINAL":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.Original;
                            break;
                        case "A1":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A1;
                            break;
                        case "A2":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A2;
                            break;
                        case "A3":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A3;
                            break;
                        case "A4":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A4;
                            break;
                        case "A5":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A5;
                            break;
                        case "A6":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A6;
                            break;
                        case "LETTER":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.Letter;
                            break;
                        // Any other word, such as B5, is reported with the value as the user typed
                        // it, and the paper size keeps its earlier value.
                        default:
                            Status(null, new ProgressEventArgs(-2, 0,
                                string.Format(strIncorrectPaperSize, strValue[0])));

                            isError = true;
                            break;
                    }
                }
            }


            // Check and initialise parameter "po".
            key = "po";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // Upper-case
                    switch (strValue[0].ToUpper())
                    {
                        case "PORTRAIT":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation = PaperOrientation.Portrait;
                            break;
                        case "LANDSCAPE":
                            images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation = PaperOrientation.Landscape;
                            break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0,
                                string.Format(strIncorrectPaperOrientation, strValue[0])));

                            isError = true;
                            break;
                    }
                }
            }


            // Check and initialise parameter "bo".
            key = "bo";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count != 4)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeeds4Values, key)));

                    isError = true;
                }
                else
                {
                    // TryParse writes straight into the border field and stores 0 on failure, so a
                    // bad value leaves that side at 0 while the error flag ends the run. Parsing
                    // follows the current culture's decimal separator.
                    if (!float.TryParse(strValue[0], out images2PDFSettingsData.ImportSettings.ImageSettings.Borders.left))
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strOnlyNumbersForValue, key, strValue[0])));

                        isError = true;
                    }

                    if (!float.TryParse(strValue[1], out images2PDFSettingsData.ImportSettings.ImageSettings.Borders.top))
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strOnlyNumbersForValue, key, strValue[1])));

                        isError = true;
                    }

                    if (!float.TryParse(strValue[2], out images2PDFSettingsData.ImportSettings.ImageSettings.Borders.right))
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strOnlyNumbersForValue, key, strValue[2])));

                        isError = true;
                    }

                    if (!float.TryParse(strValue[3], out images2PDFSettingsData.ImportSettings.ImageSettings.Borders.bottom))
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strOnlyNumbersForValue, key, strValue[3])));

                        isError = true;
                    }
                    // Borders are switched on whenever four values were given, including when some
                    // of them failed to parse.
                    images2PDFSettingsData.ImportSettings.ImageSettings.useBorders = true;
                }
            }


            // Check and initialise parameter "cu".
            key = "cu";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // Upper-case
                    switch (strValue[0].ToUpper())
                    {
                        // Matching ignores case, so no, No and NO all select CutLines.No; the
                        // choice is copied onto each image in AddImages.
                        case "NO":
                            images2PDFSettingsData.ImportSettings.ImageSettings.cutLines = CutLines.No;
                            break;
                        case "SHORT":
                            images2PDFSettingsData.ImportSettings.ImageSettings.cutLines = CutLines.Short;
                            break;
                        case "LONG":
                            images2PDFSettingsData.ImportSettings.ImageSettings.cutLines = CutLines.Long;
                            break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0,
                                string.Format(strIncorrectCutLines, strValue[0])));

                            isError = true;
                            break;
                    }
                }
            }


            // Check and initialise parameter "title".
            key = "title";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // The metadata switches fill the export PDF settings that go to the converter,
                    // not the per-image layout settings used by AddImages.
                    images2PDFSettingsData.ExportSettings.PDFSettings.title = strValue[0];
                }
            }


            // Check and initialise parameter "author".
            key = "author";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.author = strValue[0];
                }
            }


            // Check and initialise parameter "subject".
            key = "subject";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.subject = strValue[0];
                }
            }


            // Check and initialise parameter "keywords".
            key = "keywords";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.keywords = strValue[0];
                }
            }


            // Check and initialise parameter "jq".
            key = "jq";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // The valid range is 1 to 99, because the bounds check below rejects 0 and
                    // 100. As with v, TryParse overwrites the initial 75 in every case.
                    int interimValue = 75;

                    if (Int32.TryParse(strValue[0], out interimValue))
                    {
                        // check bounds
                        if (interimValue <= 0 || interimValue >= 100)
                        {
                            Status(null, new ProgressEventArgs(-2, 0,
                                strJpegQuality));

                            isError = true;
                        }
                        // Stored even when out of range; the error flag then makes Main return
                        // before conversion.
                        images2PDFSettingsData.ExportSettings.PDFSettings.jpegQualityFactor = interimValue;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            strJpegQuality));

                        isError = true;
                    }
                }
            }


            // Check and initialise parameter "jr".
            key = "jr";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    // jr is a pure switch: given without a value it sets jpegLeaveAsOriginal to
                    // false, and any value after it is an error.
                    images2PDFSettingsData.ExportSettings.PDFSettings.jpegLeaveAsOriginal = false;
                }
                else
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNotPermitted, key)));

                    isError = true;
                }
            }


            // Check and initialise parameter "is".
            key = "is";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNeedsValue, key)));

                    isError = true;
                }
                else if (strValue.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsUsedOnlyOnce, key)));

                    isError = true;
                }
                else
                {
                    // Valid percentages are 1 to 99. For example, /is 50 turns reduceImageSize on
                    // with 50, while /is 100 or /is 0 is reported and ends the run.
                    int interimValue = 100;

                    if (Int32.TryParse(strValue[0], out interimValue))
                    {
                        // check bounds
                        if (interimValue <= 0 || interimValue >= 100)
                        {
                            Status(null, new ProgressEventArgs(-2, 0,
                                strImageSize));

                            isError = true;
                        }
                        // The on flag and the percentage are always set together, so giving this
                        // switch is what enables the reduction.
                        images2PDFSettingsData.ExportSettings.PDFSettings.reduceImageSize = true;
                        images2PDFSettingsData.ExportSettings.PDFSettings.reduceImageSizePercentage = interimValue;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            strImageSize));

                        isError = true;
                    }
                }
            }


            // Check and initialise Self developed parameter.
            key = "sr";
            if (dicCommandLine.ContainsKey(key))
            {
                List<string> strValue = dicCommandLine[key];

                if (strValue == null)
                {
                    // Like jr, sr is a pure switch. It sets the viewer flag that Main reads after
                    // a completed conversion.
                    images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport = true;
                }
                else
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNotPermitted, key)));

                    isError = true;
                }
            }


            // Show error message!
            if (isError)
            {
                // The help hint is added once, after all the individual error messages.
                Status(null, new ProgressEventArgs(-2, 0,
                    strUseHelp));
                return false;
            }
            return true;
        }


        /// <summary>
        /// The method CheckImportFiles will check the import files.
        /// </summary>
        /// <returns>Indicates if a error occurred</returns>
        private static bool CheckImportFiles()
        {
            // Templates for the three failure kinds. Each failure ends the check at once, so only
            // the first bad entry is reported.
            string strFileDoesntExist = "The file \"{0}\" doesn't exist!";
            string strNoValidFile = "The file \"{0}\" isn't a supported file type!";
            string strNotvalidPathFile = "The given path\\file \"{0}\" is not valid!";

            // Each entry may be an exact name or a wildcard pattern. The directory part is split
            // off, and the file part becomes the search pattern; for example, pics\*.jpg searches
            // the pics folder for *.jpg.
            foreach (string fileName in importFiles)
            {
                try
                {
                    string path = Path.GetDirectoryName(fileName);
                    // A bare name has no directory part, so the current directory is searched.
                    // AddImages splits names the same way, so it expands the same files this check
                    // saw.
                    if (path.Length == 0) path = Directory.GetCurrentDirectory();

                    string[] files = Directory.GetFiles(path, Path.GetFileName(fileName));


                    // A pattern that matches nothing is an error, so every entry must yield at
                    // least one file.
                    if (files.Length == 0)
                    {
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strFileDoesntExist, fileName)));

                        return false;
                    }


                    // Check if correct file types or number of files has been passed.
                    List<string> supportedTypes = new List<string>() {
                        ".JPG", ".JPE", ".PNG", ".BMP", ".PCX",
                        ".TIF", ".GIF", ".IMAGES2PDF"};

                    // Every matched file needs a listed extension, compared in upper case, so
                    // photo.jpg and PHOTO.JPG both pass. One unsupported file in a match rejects
                    // the whole run.
                    foreach (string file in files)
                    {
                        if (!supportedTypes.Contains(Path.GetExtension(file).ToUpperInvariant()))
                        {
                            Status(null, new ProgressEventArgs(-2, 0,
                                string.Format(strNoValidFile, file)));

                            return false;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // ArgumentException comes from the path methods for malformed names, such as
                    // names with invalid path characters.
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNotvalidPathFile, fileName)));

                    return false;
                }
                catch (Exception ex)
                {
                    // Other failures, such as a missing directory or denied access, are reported
                    // with the exception's own message.
                    Status(null, new ProgressEventArgs(-2, 0, ex.Message));

                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// The method CheckExportFile will check the export file.
        /// </summary>
        /// <returns>Indicates if a error occurred</returns>
        private static bool CheckExportFile()
        {
            // Templates; in strNotPermitted, {0} is the export name and {1} is the 1-based
            // position of the first forbidden character.
            string strPathDoesntExist = "The path \"{0}\" to the export file doesn't exist!";
            string strNotvalidPathFile = "The given export path\\file \"{0}\" is not valid!";
            string strIsLocked = "The export file \"{0}\" is in use!";
            string strNotPermitted = "Not permitted char({1}) in export file \"{0}\"!";

            try
            {
                // Check for forbidden characters.
                int forbiddenChar = exportFile.IndexOfAny("/*?\"<>|".ToCharArray());
                // The reported position is 1-based: in out/a.pdf the slash sits at index 3, so the
                // message shows 4. Backslash and colon are not in the set, so ordinary drive and
                // folder paths pass.
                if (forbiddenChar >= 0)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strNotPermitted, exportFile, forbiddenChar + 1)));

                    return false;
                }


                // Check if path exists.
                string path = Path.GetDirectoryName(exportFile);
                // Only the directory has to exist; the export file itself may be new.
                if (path.Length == 0) path = Directory.GetCurrentDirectory();

                if (path.Length > 0 && !Directory.Exists(path))
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strPathDoesntExist, path)));

                    return false;
                }

            }
            catch (ArgumentException)
            {
                Status(null, new ProgressEventArgs(-2, 0,
                    string.Format(strNotvalidPathFile, exportFile)));

                return false;
            }
            catch (Exception ex)
            {
                Status(null, new ProgressEventArgs(-2, 0, ex.Message));

                return false;
            }


            // An existing export file is accepted unless Tools.FileIsLocked reports it as in use.
            // A file that does not exist yet needs no lock check.
            if (File.Exists(exportFile))
                if (Tools.FileIsLocked(new FileInfo(exportFile)))
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strIsLocked, exportFile)));

                    return false;
                }

            return true;
        }


        /// <summary>
        /// The method CheckSettingsFile will check the Images2PDFSettings file.
        /// </summary>
        /// <returns>Indicates if a error occurred</returns>
        private static bool CheckSettingsFile()
        {
            // Templates for a missing file, a malformed name and a pattern that matches more than
            // one file.
            string strSettingsFileDoesntExist = "The settings file \"{0}\" doesn't exist!";
            string strNotvalidPathFile = "The given path\\file \"{0}\" is not valid!";
            string strOnlyOneSettingsFile = "Only 1 settings file \"{0}\" is permitted!";

            try
            {
                // As in the import check, a wildcard pattern is allowed here, but it must resolve
                // to exactly one file.
                string path = Path.GetDirectoryName(settingsFile);
                if (path.Length == 0) path = Directory.GetCurrentDirectory();

                string[] files = Directory.GetFiles(path, Path.GetFileName(settingsFile));


                if (files.Length == 0)
                {
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strSettingsFileDoesntExist, settingsFile)));

                    return false;
                }


                // Check if only 1 settings file has been passed.
                if (files.Length > 1)
                {
                    // For example, *.images2pdf in a folder holding two such files is rejected,
                    // because a single settings object is loaded.
                    Status(null, new ProgressEventArgs(-2, 0,
                        string.Format(strOnlyOneSettingsFile, settingsFile)));

                    return false;
                }


            }
            catch (ArgumentException)
            {
                Status(null, new ProgressEventArgs(-2, 0,
                    string.Format(strNotvalidPathFile, settingsFile)));

                return false;
            }
            catch (Exception ex)
            {
                Status(null, new ProgressEventArgs(-2, 0, ex.Message));

                return false;
            }

            return true;
        }

        #endregion


        /// <summary>
        /// The method AddImages adds import files.
        /// </summary>
        /// <returns>Returns a list of images.</returns>
        private static List<Image> AddImages(ref int fileCounter)
        {
            // {0} is the file name; in strMultipage {1} is the 1-based frame number, and in
            // strNotExists {1} is the list file the missing image came from.
            string strFound = "Found image \"{0}\"";
            string strNotExists = "Image {0} from Images2PDF list {1} doesn't exist anymore!";
            string strMultipage = "Found image \"{0}\" ({1})";

            List<Image> images = new List<Image>();

            // The importer's progress events are routed through Status, so messages from list
            // loading follow the same verbose rules as the rest.
            Import import = new Import();
            import.importEventHandler += Status;


            // Three kinds of entry are handled: an existing image file, an existing .images2pdf
            // list, and a wildcard pattern. fileCounter counts source files, not pages, and is
            // added to the caller's count through the ref argument.
            foreach (string name in importFiles)
            {
                if (stopProgram) break;

                if (File.Exists(name))                         // Is selected. (not with pattern like "abc*.jpg")
                {
                    // A plain image named exactly becomes one Image carrying only its name and the
                    // current layout. Its size and frame fields are not set here, unlike in the
                    // wildcard branch below.
                    if (Path.GetExtension(name).ToUpper() != ".IMAGES2PDF")
                    {
                        Image image = new Image();
                        image.fileName = name;
                        image.paperSize = images2PDFSettingsData.ImportSettings.ImageSettings.paperSize;
                        image.paperOrientation = images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation;

                        image.useBorders = images2PDFSettingsData.ImportSettings.ImageSettings.useBorders;
                        image.borders = images2PDFSettingsData.ImportSettings.ImageSettings.Borders;

                        image.cutLines = images2PDFSettingsData.ImportSettings.ImageSettings.cutLines;

                        images.Add(image);

                        // One file counts as one, whatever its frame count.
                        fileCounter++;

                        Status(null, new ProgressEventArgs(0, 0,
                            string.Format(strFound, image.fileName)));
                    }
                    else
                    {
                        List<string> interimFiles = new List<string>();
                        // Reads the saved list. Each entry carries its own file name and frame
                        // data, and entries for several frames of one file appear separately.
                        List<Image> interimImages = import.LoadImagesList(name, listVersion);

                        if (interimImages != null)
                        {
                            if (stopProgram) break;

                            foreach (Image interimImage in interimImages)
                            {
                                if (stopProgram) break;


                                if (File.Exists(interimImage.fileName))
                                {
                                    // Names are compared in upper case, so the frames of one
                                    // multipage file count as one file. For example, three frames
                                    // of scan.tif add 1 to fileCounter, not 3.
                                    string fileName = interimImage.fileName.ToUpper();
                                    if (!interimFiles.Contains(fileName)) interimFiles.Add(fileName);

                                    // Layout from the command line and the settings file replaces
                                    // whatever layout the list stored for this image.
                                    interimImage.paperSize = images2PDFSettingsData.ImportSettings.ImageSettings.paperSize;
                                    interimImage.paperOrientation = images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation;

                                    interimImage.useBorders = images2PDFSettingsData.ImportSettings.ImageSettings.useBorders;
                                    interimImage.borders = images2PDFSettingsData.ImportSettings.ImageSettings.Borders;

                                    interimImage.cutLines =
                                        images2PDFSettingsData.ImportSettings.ImageSettings.cutLines;

                                    images.Add(interimImage);

                                    if (interimImage.framesCount > 1)
                                    {
                                        // frameIndex is 0-based, so the message adds 1; the second
                                        // frame of a file is shown as (2).
                                        Status(null, new ProgressEventArgs(0, 0,
                                            string.Format(strMultipage,
                                            interimImage.fileName, interimImage.frameIndex + 1)));
                                    }
                                    else
                                    {
                                        Status(null, new ProgressEventArgs(0, 0,
                                            string.Format(strFound, interimImage.fileName)));
                                    }

                                    if (stopProgram) break;
                                }
                                else
                                {
                                    // The first missing image ends AddImages at once. The images
                                    // gathered so far are returned, and later entries and later
                                    // command-line inputs are skipped. This line goes straight to
                                    // the console, so it appears even at verbose level 0.
                                    System.Console.WriteLine(strNotExists,
                                        interimImage.fileName, name);

                                    return images;
                                }
                            }

                            // Distinct files from this list are added after the loop, so a break
                            // on stopProgram still counts the files found up to that point.
                            fileCounter += interimFiles.Count;

                        }
                        else
                        {
                            // A null result from LoadImagesList ends collection with the images
                            // gathered so far, skipping the remaining command-line inputs.
                            return images;
                        }
                    }
                }
                else                                            // "Search" files with *, ?...
                {
                    // Same directory split as CheckImportFiles, so the files validated there are
                    // the ones expanded here.
                    string path = Path.GetDirectoryName(name);
                    if (path.Length == 0) path = Directory.GetCurrentDirectory();

                    string[] files = Directory.GetFiles(
                        path, Path.GetFileName(name));

                    foreach (string file in files)
                    {
                        if (stopProgram) break;

                        int width = 0, height = 0, framesCount = 0;
                        // Reads the size and frame count of each file. Each frame becomes its own
                        // Image with frameIndex 0 to framesCount - 1; for example, a three-page
                        // TIFF yields frames 0, 1 and 2, shown as 1 to 3.
                        Tools.GetImageProperties(file, out width, out height, out framesCount);

                        // When the reported frame count is 0, no Image is added for the file, but
                        // the file is still counted below.
                        for (int i = 0; i < framesCount; i++)
                        {
                            Image image = new Image();

                            image.fileName = file;
                            image.width = width;
                            image.height = height;
                            image.framesCount = framesCount;
                            image.frameIndex = i;

                            image.paperSize = images2PDFSettingsData.ImportSettings.ImageSettings.paperSize;
                            image.paperOrientation = images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation;

                            image.useBorders = images2PDFSettingsData.ImportSettings.ImageSettings.useBorders;
                            image.borders = images2PDFSettingsData.ImportSettings.ImageSettings.Borders;

                            image.cutLines = images2PDFSettingsData.ImportSettings.ImageSettings.cutLines;

                            images.Add(image);

                            if (framesCount > 1)
                            {
                                Status(null, new ProgressEventArgs(0, 0,
                                    string.Format(strMultipage, file, i + 1)));
                            }
                            else
                            {
                                Status(null, new ProgressEventArgs(0, 0,
                                    string.Format(strFound, file)));
                            }

                            // This break leaves only the frame loop; the file loop and the outer
                            // loop check the flag again before going on.
                            if (stopProgram) break;
                        }

                        fileCounter++;
                    }
                }
            }

            return images;
        }



        /// <summary>
        /// The method Main reads the parameters and converts the images to a pdf file.
        /// </summary>
        /// <param name="args">The parameters</param>
        static void Main(string[] args)
        {
            string strUseHelp = "Use the parameter /? for more information.";


            // Must run first, because every later Status call and the intro read isReDirected. The
            // viewer default set next comes before parsing, so a loaded settings file or the sr
            // switch can still change it.
            isReDirected = IsRedirected();


            // Set values.
            images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport = false;


            // Check parameters.
            if (!(AnalyzeCommandLineParameters(args))) return;


            // Help is shown only after a successful parse. Since the ? check returns before any
            // validation, other switches given with ? are ignored.
            if (help)
            {
                ShowHelp();
                return;
            }


            // Show the intro if parameters have been passed.
            if (verboseLevel > 0)
                ShowIntro();


            // No files has been passed.
            if (args.Length == 0)
            {
                // With no arguments, the parse returns true and help stays false. The user
                // therefore sees the intro followed by this hint.
                Status(null, new ProgressEventArgs(-2, 0, strUseHelp));

                return;
            }


            // Check if import files has been passed.
            if (!CheckImportFiles()) return;


            // Check if export file has been passed.
            if (!CheckExportFile()) return;


            // Replaced by the result of AddImages below.
            List<Image> images = new List<Image>();


            // Created before the Ctrl+C handler because the handler captures this object to set
            // stopConverting.
            taldario.Images2PDF.Convert convert = new taldario.Images2PDF.Convert();

            // ProgramCanceled -> Strg + C -> exit program
            System.Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                // Setting e.Cancel keeps the process alive after Ctrl+C, so AddImages and the
                // converter can notice the flags and stop on their own. Without it the process
                // would end at once.
                stopProgram = true;
                convert.stopConverting = true;
                e.Cancel = true;
            };

            // Converter progress is printed by the same Status method, and a -1 step from the
            // converter clears convertingResult.
            convert.convertEventHandler += Status;



            string strFound = "Found {0} image(s) in {1} file(s).";
            string strNoFilesPassed = "There exists no image that can be converted!";
            string strExportFileNotExist = "Export file {0} doesn't exist anymore!";
            string strAdd = "Add images";
            string strStart = "Start";
            string strFinish = "Finish";
            // {0:0,0} groups digits with the current culture's separator; for example, 1234567
            // prints as 1,234,567 where the separator is a comma.
            string strInFilesSize = "Import files size: {0:0,0} bytes";
            string strExportFileSize = "Export file size: {0:0,0} bytes";
            string strCompressRate = "Compress rate: {0:0.00%}";


            // -2 steps are printed as plain lines, so Start and Add images appear as headings at
            // levels 1 and 2.
            Status(null, new ProgressEventArgs(-2, 0, strStart));

            Status(null, new ProgressEventArgs(-2, 0, strAdd));
            // Reset before work starts, so only a cancel reported during this run counts against
            // the result.
            convertingResult = true;
            int fileCounter = 0;
            images = AddImages(ref fileCounter);


            if (stopProgram)
            {
                // A cancel during collection is reported through the -1 step, which prints the
                // cancel text once and clears convertingResult.
                Status(null, new ProgressEventArgs(-1, 0, ""));
                return;
            }
            if (images.Count == 0)
            {
                // Reached when every input was skipped or expanded to no frames.
                Status(null, new ProgressEventArgs(-2, 0, strNoFilesPassed));
                return;
            }

            if (verboseLevel >= 1)
            {
                // -4 is a negative step, so Status prints it as a plain line. For example, 5
                // images from 2 files reads Found 5 image(s) in 2 file(s).
                Status(null, new ProgressEventArgs(-4, 0,
                    string.Format(strFound, images.Count, fileCounter)));
            }

            // Success is judged afterwards from convertingResult, which the converter's events can
            // clear; no return value is used here.
            convert.ConvertImages2PDF(images, images2PDFSettingsData.ExportSettings.PDFSettings, exportFile);

            if (convertingResult)
            {
                if (images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport)
                {
                    // The file is checked again before its path is handed to Process.Start; a
                    // missing file is reported instead.
                    if (File.Exists(exportFile))
                        Process.Start(exportFile);
                    else
                        Status(null, new ProgressEventArgs(-2, 0,
                            string.Format(strExportFileNotExist, exportFile)));
                }


                // Skipped if Ctrl+C was pressed, even when the converter did not report a -1 step.
                if (verboseLevel >= 1 && !stopProgram)
                {
                    Status(null, new ProgressEventArgs(-3, 0,
                        string.Format(strInFilesSize, convert.importFilesSize)));

                    Status(null, new ProgressEventArgs(-3, 0,
                        string.Format(strExportFileSize, convert.exportFileSize)));

                    // The rate is export size divided by import size: 500,000 bytes out from
                    // 2,000,000 bytes in gives 0.25, which the {0:0.00%} format prints as 25.00%.
                    if (convert.exportFileSize > 0)
                    {
                        double compressRate = (double)convert.exportFileSize /
                         convert.importFilesSize;

                        Status(null, new ProgressEventArgs(-3, 0,
                            string.Format(strCompressRate, compressRate)));
                    }

                    Status(null, new ProgressEventArgs(-3, 0, strFinish));
                }
            }
            else
            {
                Status(null, new ProgressEventArgs(-1, 0, ""));
            }
        }
    }
}
