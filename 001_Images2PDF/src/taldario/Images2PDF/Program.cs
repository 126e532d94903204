/*
 * Turns image files into one PDF from the command line. Main first notes whether output is
 * redirected. It then reads the switches into the static fields and the shared settings object,
 * checks the import and export paths, and builds the image list: wildcards are expanded,
 * multi-frame files become one entry per frame, and saved image lists are loaded. That list goes
 * to Convert. Every message, errors included, passes through Status, which reads verboseLevel,
 * isReDirected and isCanceled, so redirection must be known before anything is printed. Ctrl+C
 * sets stopProgram and the converter's stop flag, and the import loops check stopProgram.
 */
using System;
using System.Collections.Generic;
using System.IO;
using taldario.Tools;

namespace taldario.Images2PDF
{
    class Program
    {
        /// <summary>
        /// Set only when /? is present. Main then prints the help and exits before any file is
        /// checked or any banner is shown.
        /// </summary>
        private static bool help = false;
        /// <summary>
        /// 0 silences Status completely. 1 keeps one progress line that each new message
        /// overwrites. 2 writes every progress message on its own line. The default of 1 also
        /// governs parse errors reported before /v is processed, such as unknown switches.
        /// </summary>
        private static int verboseLevel = 1;
        /// <summary>
        /// One entry per /i value, in the order the parser returns them. An entry may be a literal
        /// image path, a wildcard pattern or an Images2PDF list file. The parser's list replaces
        /// this field as a whole.
        /// </summary>
        private static List<string> importFiles = new List<string>();
        /// <summary>
        /// Empty until /e supplies a value. CheckExportFile validates it before any image is read.
        /// </summary>
        private static string exportFile = "";
        /// <summary>
        /// Holds the /s value as typed. CheckSettingsFile resolves it and then it is passed to the
        /// importer unchanged.
        /// </summary>
        private static string settingsFile = "";
        /// <summary>
        /// Every setting switch writes into this object. A valid /s replaces the object completely.
        /// /s is handled before the setting switches, so a switch on the command line overrides the
        /// matching value from the file.
        /// </summary>
        private static Images2PDFSettingsData images2PDFSettingsData = new Images2PDFSettingsData();
        /// <summary>
        /// Passed to LoadImagesList whenever an Images2PDF list file is opened.
        /// </summary>
        private static Version listVersion = new Version(1, 0);
        /// <summary>
        /// Only the Ctrl+C handler sets this. AddImages checks it between files and frames, and
        /// Main checks it after import to skip conversion.
        /// </summary>
        private static bool stopProgram = false;
        /// <summary>
        /// Set once at the start of Main. When true, Status never moves the cursor and ends each
        /// progress message with a newline, because cursor moves throw on redirected output.
        /// </summary>
        private static bool isReDirected = false;
        /// <summary>
        /// Main resets this to true before import. Only the first cancel report in Status sets it
        /// to false. Main then uses it to choose between the statistics and the cancel path.
        /// </summary>
        private static bool convertingResult = true;
        /// <summary>
        /// Makes the cancel notice print once. Both the converter and Main may report step -1 for
        /// the same cancellation.
        /// </summary>
        private static bool isCanceled = false;

        /// <summary>
        /// Single sink for messages from Import, Convert and this program. The sign of CurrentStep
        /// selects the output: -1 is a cancel notice, any other negative value (-2, -3 and -4 here)
        /// is a whole line, and zero or more is progress text, with a percentage when MaxSteps is
        /// positive. Errors also pass through here, so /v 0 hides them as well.
        /// </summary>
        private static void Status(Object sender, ProgressEventArgs e)
        {
            // This early return also hides parse errors that are reported after /v 0 has been
            // applied.
            if (verboseLevel == 0) return;

            const string canceledMessage = "Cancelled by user!";

            // Negative steps carry finished messages rather than progress, so they are always
            // printed as complete lines.
            if (e.CurrentStep < 0)
            {
                // A step of -1 is the cancellation signal.
                if (e.CurrentStep == -1)
                {
                    // Only the first cancel report prints and clears convertingResult. Later ones
                    // just keep isCanceled set.
                    if (!isCanceled)
                    {
                        convertingResult = false;

                        // At level 1 the cursor may still be at the end of an overwritten progress
                        // line. This extra newline closes that line before the blank line and the
                        // notice.
                        if (verboseLevel == 1) System.Console.WriteLine();

                        System.Console.WriteLine();

                        System.Console.WriteLine(canceledMessage);
                    }

                    isCanceled = true;
                }
                else
                {
                    // Clears the in-place progress row before the message: back to column 0,
                    // overwrite with 79 spaces, back to column 0 again. This is skipped when
                    // redirected, because setting CursorLeft would throw.
                    if ((verboseLevel == 1) && (!isReDirected))
                    {
                        System.Console.CursorLeft = 0;

                        System.Console.Write(new string(' ', 79));

                        System.Console.CursorLeft = 0;
                    }

                    System.Console.WriteLine(e.Description);
                }
            }
            else
            {
                // Clears the row the same way before new progress text, so a shorter message does
                // not leave the tail of the previous one visible.
                if ((verboseLevel == 1) && (!isReDirected))
                {
                    System.Console.CursorLeft = 0;

                    System.Console.Write(new string(' ', 79));

                    System.Console.CursorLeft = 0;
                }

                int value;

                // The percentage is computed as a double and truncated: step 3 of 8 gives 37.5,
                // which becomes 37. A MaxSteps of zero or less yields 0, so there is no division
                // by zero.
                if (e.MaxSteps > 0) value = (int)((double)e.CurrentStep / e.MaxSteps * 100.0);
                else value = 0;


                // Step 0 of 0 is the form AddImages uses for its "Found image" notices. These are
                // printed without a percentage prefix.
                if (e.CurrentStep == 0 && e.MaxSteps == 0)
                    System.Console.Write(e.Description);
                else
                    System.Console.Write(value + "%: " + e.Description);

                // At level 2, or when redirected, each progress message keeps its own line. At
                // level 1 the cursor stays at the end so the next message overwrites it.
                if (verboseLevel == 2 || isReDirected) System.Console.WriteLine();
            }
        }


        /// <summary>
        /// Banner shown by Main only after parsing succeeded and only when verboseLevel is above 0.
        /// The leading blank line is written only on a real console.
        /// </summary>
        private static void ShowIntro()
        {
            if (!isReDirected) System.Console.WriteLine("");

            System.Console.WriteLine("Images2PDFC: Console application of Images2PDF.");
            System.Console.WriteLine("             Copyright by taldario GbR (c) 2010, 2011, 2012");
            System.Console.WriteLine("");

        }


        /// <summary>
        /// Writes the usage text straight to the console, bypassing Status, so it appears even with
        /// /v 0. The text is static, so any switch added to or changed in
        /// AnalyzeCommandLineParameters must be described here by hand.
        /// </summary>
        private static void ShowHelp()
        {
            if (!isReDirected) System.Console.WriteLine("");

            System.Console.WriteLine("Images2PDFC is a part of Images2PDF.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Images2PDF is the simple way to convert images to pdf files.");
            System.Console.WriteLine("You can import different image file types, set different output formats and");
            System.Console.WriteLine("export all as a pdf file.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Syntax:");
            System.Console.WriteLine("");
            System.Console.WriteLine("Images2PDFC /i image-filename(s) /e pdf-filename [/s filename]");
            System.Console.WriteLine("            [/ps <paper size>] [/po <paper orientation>]");
            System.Console.WriteLine("            [/bo <border values>] [/cu <cut-lines values>]");
            System.Console.WriteLine("            [/title pdf-metadata title] [/author pdf-metadata author]");
            System.Console.WriteLine("            [/subject pdf-metadata subject] [/keywords pdf-metadata keywords]");
            System.Console.WriteLine("            [/jq] [/jl] [/is] [/v verbose level] [/?]");
            System.Console.WriteLine("");
            System.Console.WriteLine("Parameters:");
            System.Console.WriteLine("");
            // /i is the only switch whose values are collected without a count check, which is why
            // it may be repeated.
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
            System.Console.WriteLine("  /pl       This parameter sets the page layout value.");
            System.Console.WriteLine("            Permitted values: SinglePage, OneColumn, TwoColumnLeft, TwoColumnRight, TwoPageLeft, TwoPageRight");
            System.Console.WriteLine("            The default value is SinglePage.");
            System.Console.WriteLine("  /pm       This parameter sets the page mode value.");
            System.Console.WriteLine("            Permitted values: UseNone, UseOutlines, UseThumbs, FullScreen, UseOC, UseAttachments");
            System.Console.WriteLine("            The default value is UseNone.");
            System.Console.WriteLine("  /bo       This parameter sets the border values.");
            System.Console.WriteLine("            1. value: left; 2. value: top; 3. value: right; 4. value: bottom");
            System.Console.WriteLine("  /cu       This parameter sets the cut-lines value.");
            System.Console.WriteLine("            Permitted values: No, Long, Short");
            System.Console.WriteLine("            The default value is No.");
            System.Console.WriteLine("  /bc       This parameter sets the background color value.");
            System.Console.WriteLine("            Permitted values are HTML colors.");
            System.Console.WriteLine("            The default value is #ffffff for white.");
            System.Console.WriteLine("  /r        This parameter sets the rotation value.");
            System.Console.WriteLine("            Permitted values: 90, 180, 270");
            System.Console.WriteLine("  /title    The title of the pdf file.");
            System.Console.WriteLine("  /author   The author of the pdf file.");
            System.Console.WriteLine("  /subject  The subject of the pdf file.");
            System.Console.WriteLine("  /keywords The keywords of the pdf file.");
            System.Console.WriteLine("  /jq       The jpeg quality factor. All images will recompressed as jpeg files.");
            System.Console.WriteLine("            This parameter sets the quality of these recompressed jpeg files.");
            System.Console.WriteLine("            This parameter will only has an effect for jpeg images if the");
            System.Console.WriteLine("            parameter 'jr' is set.");
            System.Console.WriteLine("            The value has to be greater 0 and lower or equal 100.");
            System.Console.WriteLine("  /jr       If this parameter is set, jpeg images will recompressed. Otherwise");
            System.Console.WriteLine("            jpeg images will embedded directly.");
            System.Console.WriteLine("  /is       If this parameter is set, the size of images is new calculated.");
            System.Console.WriteLine("            The value is in percent and can be between 0 and 100.");
            System.Console.WriteLine("  /io       If this parameter is set, each image with the same path\\filename will");
            System.Console.WriteLine("            be imported only once.");
            System.Console.WriteLine("  /v        The verbose level.");
            System.Console.WriteLine("            0 - Show no information.");
            System.Console.WriteLine("            1 - Show minimal information.");
            System.Console.WriteLine("            2 - Show maximal information.");
            System.Console.WriteLine("  /sr       If this parameter is set, the default pdf reader is opening");
            System.Console.WriteLine("            the exported pdf file.");
            System.Console.WriteLine("  /?        This help screen.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Note:");
            // This holds because /s is processed before the individual setting switches, which
            // then overwrite values loaded from the file.
            System.Console.WriteLine("All single settings overwrite parameters of a given settings file!");
            System.Console.WriteLine("");
            System.Console.WriteLine("Samples:");
            System.Console.WriteLine("");
            // An unquoted bare pattern such as *.jpg is searched in the working directory, because
            // the checks substitute it for an empty directory part.
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\"");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\" /pm FullScreen");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /i \"D:\\My Images\\*.png\" /e \"D:\\My PDFs\\images.pdf\"");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\" /jr /jq 25 /is 50");
            System.Console.WriteLine("Images2PDFC /i \"D:\\My Images\\*.jpg\" /e \"D:\\My PDFs\\images.pdf\" /ps A4 /bo 10 10 10 10 /bc #c61010");
        }

        /// <summary>
        /// Returns true when the console cursor cannot be used, which is taken to mean output goes
        /// to a file or pipe.
        /// </summary>
        private static bool IsRedirected()
        {
            try
            {
                // Assigning CursorLeft its own value changes nothing on a real console but throws
                // without one. Any exception therefore counts as redirection.
                System.Console.CursorLeft = System.Console.CursorLeft;
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Parses args and fills the static fields and shared settings. It reports every problem it
        /// finds rather than stopping at the first, then returns false if any occurred, after one
        /// closing hint. It returns true early, setting nothing, when there are no switches or when
        /// /? is given. /v is handled before the other switches so its level applies to their
        /// messages. /s is handled before the setting switches so they overwrite the file.
        /// </summary>
        private static bool AnalyzeCommandLineParameters(string[] args)
        {
            const string valueWithoutParameterMessage = "A value \"{0}\" without parameter is not permitted.";
            const string notParameterMessage = "Not a valid parameter \"{0}\"!";
            const string onlyOneParameterMessage = "The parameter \"{0}\" can be used only once.";
            const string valuesMessage = "Permitted values for parameter \"{0}\" are {1}.";
            const string parameterNeedValueMessage = "The parameter \"{0}\" needs a value.";
            const string valuePermittedRangeMessage = "The value for parameter \"jq\" has to be greater 0 and lower or equal 100.";
            const string parameterNoValueMessage = "A value for parameter \"{0}\" is not permitted.";
            const string valueNotInPermittedRangeMessage = "The {0} \"{1}\" is not permitted.";
            const string parameterNeedNValuesMessage = "The parameter \"{0}\" needs 4 values.";
            const string parameterNotNumberValueMessage = "The parameter \"{0}\" accepts only number values. -> {1}";
            const string settingsFileInvalidMessage = "Incorrect settings file \"{0}\".";
            const string showHelpMessage = "Use the parameter /? for more information.";

            bool isParameterError = false;

            string paramName = "";

            // The accepted switch names, none of them required; the values are unused.
            Dictionary<string, string> permittedParameters = new Dictionary<string, string>();
            permittedParameters.Add("?", "");
            permittedParameters.Add("v", "");
            permittedParameters.Add("i", "");
            permittedParameters.Add("e", "");
            permittedParameters.Add("s", "");
            permittedParameters.Add("sr", "");
            permittedParameters.Add("ps", "");
            permittedParameters.Add("po", "");
            permittedParameters.Add("pl", "");
            permittedParameters.Add("pm", "");
            permittedParameters.Add("bo", "");
            permittedParameters.Add("cu", "");
            permittedParameters.Add("r", "");
            permittedParameters.Add("bc", "");
            permittedParameters.Add("title", "");
            permittedParameters.Add("author", "");
            permittedParameters.Add("subject", "");
            permittedParameters.Add("keywords", "");
            permittedParameters.Add("jq", "");
            permittedParameters.Add("jr", "");
            permittedParameters.Add("io", "");
            permittedParameters.Add("is", "");

            // Each switch name maps to its list of values. Below, a null list is treated as a
            // switch given without a value, and the key "" as a value that no switch precedes.
            Dictionary<String, List<String>> parameters = taldario.Tools.CommandLineParser.ParseCommandLine(args, true, true);

            // With no switches the defaults stay and true is returned. Main then compares
            // args.Length to decide whether to print only the hint.
            if(parameters.Count == 0) return true;

            // /? takes priority over everything, including unknown switches, so "/? /x" shows the
            // help without an error.
            if (parameters.ContainsKey("?"))
            {
                help = true;
                return true;
            }

            // An unknown name is flagged but processing continues, so one run lists all the bad
            // switches.
            foreach (KeyValuePair<string, List<string>> pair in parameters)
            {
                if (!permittedParameters.ContainsKey(pair.Key))
                {
                    // A value given before any switch, such as a bare file name, ends up under the
                    // empty key. Its first value is shown in the message.
                    if (pair.Key == "")
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(valueWithoutParameterMessage, pair.Value[0])));
                    else
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(notParameterMessage, pair.Key)));

                    isParameterError = true;
                }
            }

            // verbose level

            paramName = "v";

            // Because /v is processed here, its level already applies to the messages from the
            // switches after it.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    int vbLevel=1;

                    // When TryParse fails, the initial 1 is overwritten with 0. That value is not
                    // stored, because only the error branch runs.
                    if(Int32.TryParse(values[0], out vbLevel))
                    {
                        if(vbLevel < 0 || vbLevel > 2)
                        {
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valuesMessage, "v", "0, 1, 2")));

                            isParameterError = true;
                        }

                        verboseLevel = vbLevel;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(valuesMessage, "v", "0, 1, 2")));

                        isParameterError = true;
                    }
                }
            }

            // import files

            paramName = "i";

            // All /i values arrive in one list, so "/i a.jpg /i b.png" yields two entries and
            // there is no single-value check.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    // The field now refers to the parser's own list object.
                    importFiles = values;
                }
            }

            // export file

            paramName = "e";

            // /e must carry exactly one value. Two values or none are both errors.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if(values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    exportFile = values[0];
                }
            }

            // settings file

            paramName = "s";

            // The settings file is resolved and checked for existence first. On success its data
            // replaces the whole settings object, which has not yet been changed by any other
            // switch at this point.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    settingsFile = values[0];

                    // CheckSettingsFile prints its own error message, so the failure branch only
                    // sets the flag.
                    if (CheckSettingsFile())
                    {
                        Images2PDFSettings images2PDFSettings;

                        Import import = new Import();

                        bool result = import.LoadImages2PDFSettingsFromFile(settingsFile, out images2PDFSettings);

                        if (!result)
                        {
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(settingsFileInvalidMessage, settingsFile)));

                            isParameterError = true;
                        }
                        else
                        {
                            // Values set earlier, such as startPDFReaderAfterExport from Main, are
                            // replaced by the file's values here.
                            images2PDFSettingsData = images2PDFSettings.Images2PDFSettingsData;
                        }
                    }
                    else
                    {
                        isParameterError = true;
                    }
                }
            }

            // paper size

            paramName = "ps";

            // Paper size, orientation, borders, cut lines, background and rotation go to the image
            // settings. NewImage and AddImages copy them onto each image.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    // Upper-casing makes matching case-insensitive: "a4" and "Letter" become "A4"
                    // and "LETTER". The error message still shows the text as typed.
                    string valueName = values[0].ToUpper();

                    switch (valueName)
                    {
                        case "ORIGINAL": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.Original; break;
                        case "A1": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A1; break;
                        case "A2": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A2; break;
                        case "A3": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A3; break;
                        case "A4": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A4; break;
                        case "A5": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A5; break;
                        case "A6": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.A6; break;
                        case "LETTER": images2PDFSettingsData.ImportSettings.ImageSettings.paperSize = PaperSize.Letter; break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valueNotInPermittedRangeMessage, "paper size", values[0])));

                            isParameterError = true;
                            break;
                    }
                }
            }

            // paper orientation

            paramName = "po";

            // Orientation follows the same single-value pattern: one case-insensitive name, or an
            // error naming the text as typed.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    string valueName = values[0].ToUpper();

                    switch (valueName)
                    {
                        case "PORTRAIT": images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation = PaperOrientation.Portrait; break;
                        case "LANDSCAPE": images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation = PaperOrientation.Landscape; break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valueNotInPermittedRangeMessage, "paper orientation", values[0])));

                            isParameterError = true;
                            break;
                    }
                }
            }

            // page layout

            paramName = "pl";

            // Page layout goes to the PDF export settings rather than the per-image settings,
            // because it describes how a reader shows the document.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    string valueName = values[0].ToUpper();

                    switch (valueName)
                    {
                        case "SINGLEPAGE": images2PDFSettingsData.ExportSettings.PDFSettings.pageLayout = PageLayout.SinglePage; break;
                        case "ONECOLUMN": images2PDFSettingsData.ExportSettings.PDFSettings.pageLayout = PageLayout.OneColumn; break;
                        case "TWOCOLUMNLEFT": images2PDFSettingsData.ExportSettings.PDFSettings.pageLayout = PageLayout.TwoColumnLeft; break;
                        case "TWOCOLUMNRIGHT": images2PDFSettingsData.ExportSettings.PDFSettings.pageLayout = PageLayout.TwoColumnRight; break;
                        case "TWOPAGELEFT": images2PDFSettingsData.ExportSettings.PDFSettings.pageLayout = PageLayout.TwoPageLeft; break;
                        case "TWOPAGERIGHT": images2PDFSettingsData.ExportSettings.PDFSettings.pageLayout = PageLayout.TwoPageRight; break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valueNotInPermittedRangeMessage, "page layout", values[0])));

                            isParameterError = true;
                            break;
                    }
                }
            }

            // page mode

            paramName = "pm";

            // Page mode is also an export setting and is matched against upper-cased names, so
            // "fullscreen" selects FullScreen.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    string valueName = values[0].ToUpper();

                    switch (valueName)
                    {
                        case "USENONE": images2PDFSettingsData.ExportSettings.PDFSettings.pageMode = PageMode.UseNone; break;
                        case "USEOUTLINES": images2PDFSettingsData.ExportSettings.PDFSettings.pageMode = PageMode.UseOutlines; break;
                        case "USETHUMBS": images2PDFSettingsData.ExportSettings.PDFSettings.pageMode = PageMode.UseThumbs; break;
                        case "FULLSCREEN": images2PDFSettingsData.ExportSettings.PDFSettings.pageMode = PageMode.FullScreen; break;
                        case "USEOC": images2PDFSettingsData.ExportSettings.PDFSettings.pageMode = PageMode.UseOC; break;
                        case "USEATTACHMENTS": images2PDFSettingsData.ExportSettings.PDFSettings.pageMode = PageMode.UseAttachments; break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valueNotInPermittedRangeMessage, "page mode", values[0])));

                            isParameterError = true;
                            break;
                    }
                }
            }

            // borders

            paramName = "bo";

            // /bo needs exactly four values in the order left, top, right, bottom, for example /bo
            // 10 10 10 10. Three or five values are rejected with one message.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count != 4)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedNValuesMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    // Each border value starts from the current setting only because TryParse
                    // needs an out target; the parsed numbers are written back to Borders below.
                    float left = images2PDFSettingsData.ImportSettings.ImageSettings.Borders.left;

                    // float.TryParse uses the current culture, so whether "2.5" or "2,5" parses
                    // depends on the system's decimal separator. A failed parse leaves the
                    // variable at 0.
                    if (!float.TryParse(values[0], out left))
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNotNumberValueMessage, paramName, values[0])));

                        isParameterError = true;
                    }

                    float top = images2PDFSettingsData.ImportSettings.ImageSettings.Borders.top;

                    if (!float.TryParse(values[1], out top))
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNotNumberValueMessage, paramName, values[1])));

                        isParameterError = true;
                    }

                    float right = images2PDFSettingsData.ImportSettings.ImageSettings.Borders.right;

                    if (!float.TryParse(values[2], out right))
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNotNumberValueMessage, paramName, values[2])));

                        isParameterError = true;
                    }

                    float bottom = images2PDFSettingsData.ImportSettings.ImageSettings.Borders.bottom;

                    if (!float.TryParse(values[3], out bottom))
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNotNumberValueMessage, paramName, values[3])));

                        isParameterError = true;
                    }

                    // All four values are written even if one of them failed. The error flag then
                    // makes Main stop before they are used.
                    images2PDFSettingsData.ImportSettings.ImageSettings.Borders.left = left;
                    images2PDFSettingsData.ImportSettings.ImageSettings.Borders.top = top;
                    images2PDFSettingsData.ImportSettings.ImageSettings.Borders.right = right;
                    images2PDFSettingsData.ImportSettings.ImageSettings.Borders.bottom = bottom;

                    // Any /bo switches border use on. Without /bo, useBorders keeps its value from
                    // the settings file or the default.
                    images2PDFSettingsData.ImportSettings.ImageSettings.useBorders = true;
                }
            }

            // cut lines

            paramName = "cu";

            // Cut lines accept No, Short or Long, in any letter case.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    string valueName = values[0].ToUpper();

                    switch (valueName)
                    {
                        case "NO": images2PDFSettingsData.ImportSettings.ImageSettings.cutLines = CutLines.No; break;
                        case "SHORT": images2PDFSettingsData.ImportSettings.ImageSettings.cutLines = CutLines.Short; break;
                        case "LONG": images2PDFSettingsData.ImportSettings.ImageSettings.cutLines = CutLines.Long; break;
                        default:
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valueNotInPermittedRangeMessage, "cut-lines", values[0])));

                            isParameterError = true;
                            break;
                    }
                }
            }

            // background color

            paramName = "bc";

            // The colour is parsed as HTML text, such as "#c61010" or a named colour. Text it
            // cannot read throws, and the catch turns that into an error message.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    try
                    {
                        images2PDFSettingsData.ImportSettings.ImageSettings.backgroundColor = System.Drawing.ColorTranslator.FromHtml(values[0]);
                    }
                    catch (Exception)
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(notParameterMessage, paramName)));

                        isParameterError = true;
                    }
                }
            }

            // rotation

            paramName = "r";

            // Rotation accepts only 90, 180 or 270. 0 is rejected here, but NewImage also handles
            // 0, which occurs when /r is absent.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    int rotation = 0;

                    if (Int32.TryParse(values[0], out rotation))
                    {
                        // The switch only validates the number. The assignment below runs in
                        // either case, and a rejected value stops the program through the error
                        // flag.
                        switch (rotation)
                        {
                            case 90:
                            case 180:
                            case 270:
                                break;
                            default:
                                Status(null, new ProgressEventArgs(-2, 0, String.Format(valuesMessage, "r", "90, 180, 270")));

                                isParameterError = true;
                                break;
                        }

                        // NewImage reads this rotation to decide whether width and height are
                        // swapped.
                        images2PDFSettingsData.ImportSettings.ImageSettings.rotation = rotation;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(valuesMessage, "r", "90, 180, 270")));

                        isParameterError = true;
                    }
                }
            }

            // pdf title

            paramName = "title";

            // Title, author, subject and keywords are copied verbatim into the PDF metadata. Each
            // must appear once with exactly one value.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.title = values[0];
                }
            }

            // pdf author

            paramName = "author";

            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.author = values[0];
                }
            }

            // pdf subject

            paramName = "subject";

            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.subject = values[0];
                }
            }

            // pdf keywords

            paramName = "keywords";

            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.keywords = values[0];
                }
            }

            // jpeg quality factor

            paramName = "jq";

            // The JPEG quality must be from 1 to 100. A failed TryParse overwrites the initial 75
            // with 0, and the error branch runs.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    int jpegQualityFactor = 75;

                    if (Int32.TryParse(values[0], out jpegQualityFactor))
                    {
                        if (jpegQualityFactor <= 0 || jpegQualityFactor > 100)
                        {
                            Status(null, new ProgressEventArgs(-2, 0, valuePermittedRangeMessage));

                            isParameterError = true;
                        }

                        // This is stored even when the range check failed. The error flag then
                        // stops the program before conversion.
                        images2PDFSettingsData.ExportSettings.PDFSettings.jpegQualityFactor = jpegQualityFactor;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0, valuePermittedRangeMessage));

                        isParameterError = true;
                    }
                }
            }

            // jpeg leave as original

            paramName = "jr";

            // A flag switch: presence alone sets jpegLeaveAsOriginal to false, which the help
            // describes as recompressing JPEG images. Giving it a value is an error.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    images2PDFSettingsData.ExportSettings.PDFSettings.jpegLeaveAsOriginal = false;
                }
                else
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNoValueMessage, paramName)));

                    isParameterError = true;
                }
            }

            // resize image size percentage

            paramName = "is";

            // The size percentage must lie strictly between 0 and 100: 50 passes, while 0 and 100
            // are both rejected.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNeedValueMessage, paramName)));

                    isParameterError = true;
                }
                else if (values.Count > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneParameterMessage, paramName)));

                    isParameterError = true;
                }
                else
                {
                    int isPercentage = 100;

                    if (Int32.TryParse(values[0], out isPercentage))
                    {
                        if (isPercentage <= 0 || isPercentage >= 100)
                        {
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(valuesMessage, paramName, "greater than 0 and lower than 100")));

                            isParameterError = true;
                        }

                        // Setting a percentage also turns image reduction on.
                        images2PDFSettingsData.ExportSettings.PDFSettings.reduceImageSize = true;
                        images2PDFSettingsData.ExportSettings.PDFSettings.reduceImageSizePercentage = isPercentage;
                    }
                    else
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(valuesMessage, paramName, "greater than 0 and lower than 100")));

                        isParameterError = true;
                    }
                }
            }

            // import images only once

            paramName = "io";

            // A flag switch that enables the duplicate pass at the end of AddImages.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    images2PDFSettingsData.ImportSettings.ImportCommon.importImagesOnlyOnce = true;
                }
                else
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNoValueMessage, paramName)));

                    isParameterError = true;
                }
            }

            // start pdf reader after export

            paramName = "sr";

            // A flag switch. After a successful conversion, Main opens the PDF if this is set.
            if (parameters.ContainsKey(paramName))
            {
                List<String> values = parameters[paramName];

                if (values == null)
                {
                    images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport = true;
                }
                else
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(parameterNoValueMessage, paramName)));

                    isParameterError = true;
                }
            }
            
            // One closing hint follows the individual messages, however many errors were found.
            if (isParameterError)
            {
                Status(null, new ProgressEventArgs(-2, 0, showHelpMessage));

                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Checks that every /i entry, literal or wildcard, matches at least one file with an
        /// accepted extension, and that Tools.IsValidImage accepts each image file among them. It
        /// stops at the first failure and reports it.
        /// </summary>
        private static bool CheckImportFiles()
        {
            const string fileNotFoundMessage = "The file \"{0}\" doesn't exist!";
            const string fileNotValidMessage = "The file \"{0}\" isn't a supported file type!";
            const string directoryErrorMessage = "The given path\\file \"{0}\" is not valid!";
            const string imageNotValidMessage = "The file \"{0}\" could not be recognized as an image.";

            foreach (string importFileName in importFiles)
            {
                try
                {
                    // A bare pattern such as *.jpg has no directory part, so the working directory
                    // is searched. "D:\My Images\*.jpg" searches "D:\My Images".
                    string dirName = Path.GetDirectoryName(importFileName);

                    if (dirName.Length == 0) dirName = Directory.GetCurrentDirectory();

                    // The file-name part is used as the search pattern, so literal names and
                    // wildcards are handled alike. An existing literal file simply matches itself.
                    string[] files = Directory.GetFiles(dirName, Path.GetFileName(importFileName));

                    // An entry that matches nothing fails the whole check, and the remaining
                    // entries are not examined.
                    if (files.Length == 0)
                    {
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(fileNotFoundMessage, importFileName)));

                        return false;
                    }

                    // Extensions are compared in upper case, so photo.Png passes as .PNG.
                    // Extensions missing from this list, such as .jpeg or .tiff, fail.
                    List<string> extensions = new List<string> {".JPG", ".JPE", ".PNG", ".BMP", ".PCX", ".TIF", ".GIF", ".IMAGES2PDF"};

                    foreach (string file in files)
                    {
                        if (!extensions.Contains(Path.GetExtension(file).ToUpperInvariant()))
                        {
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(fileNotValidMessage, file)));

                            return false;
                        }

                        // List files skip the image probe. Their contents are read later by
                        // Import.LoadImagesList.
                        if (Path.GetExtension(file).ToUpperInvariant() != ".IMAGES2PDF" && !Tools.IsValidImage(file))
                        {
                            Status(null, new ProgressEventArgs(-2, 0, String.Format(imageNotValidMessage, file)));

                            return false;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(directoryErrorMessage, importFileName)));

                    return false;
                }
                catch (Exception ex)
                {
                    Status(null, new ProgressEventArgs(-2, 0, ex.Message));

                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Validates the export target before any image is read. It checks for forbidden
        /// characters, an existing directory and, if the file already exists, a lock. It creates
        /// nothing, and each failure prints one message.
        /// </summary>
        private static bool CheckExportFile()
        {
            const string directoryNotExistMessage = "The path \"{0}\" to the export file doesn't exist!";
            const string destinationFileErrorMessage = "The given export path\\file \"{0}\" is not valid!";
            const string fileIsInUseMessage = "The export file \"{0}\" is in use!";
            const string invalidCharMessage = "Not permitted char({1}) in export file \"{0}\"!";

            try
            {
                // Backslash and colon are missing from this set, so drive and folder separators
                // pass. The reported position is 1-based: in "out?.pdf" the '?' sits at index 3
                // and is shown as 4.
                int index  = exportFile.IndexOfAny("/*?\"<>|".ToCharArray());

                if (index >= 0)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(invalidCharMessage, exportFile, index + 1)));

                    return false;
                }

                string dirName = Path.GetDirectoryName(exportFile);

                // With no directory part the working directory is used, and since it exists the
                // existence test below passes.
                if (dirName.Length == 0) dirName = Directory.GetCurrentDirectory();

                if (dirName.Length > 0 && !Directory.Exists(dirName))
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(directoryNotExistMessage, dirName)));

                    return false;
                }
            }
            catch (ArgumentException)
            {
                Status(null, new ProgressEventArgs(-2, 0, String.Format(destinationFileErrorMessage, exportFile)));

                return false;
            }
            catch (Exception ex)
            {
                Status(null, new ProgressEventArgs(-2, 0, ex.Message));

                return false;
            }
            
            // Only an existing file is passed to Tools.FileIsLocked. A new file name goes straight
            // through.
            if (File.Exists(exportFile) && Tools.FileIsLocked(new FileInfo(exportFile)))
            {
                Status(null, new ProgressEventArgs(-2, 0, String.Format(fileIsInUseMessage, exportFile)));

                return false;
            }

            return true;
        }


        /// <summary>
        /// Uses the same directory-plus-pattern search as the import check, but the settings path
        /// must resolve to exactly one file. "*.images2pdf" matching two files is refused.
        /// </summary>
        private static bool CheckSettingsFile()
        {
            const string fileNotFoundMessage = "The settings file \"{0}\" doesn't exist!";
            const string directoryErrorMessage = "The given path\\file \"{0}\" is not valid!";
            const string onlyOneFileMessage = "Only 1 settings file \"{0}\" is permitted!";

            try
            {
                string dirName = Path.GetDirectoryName(settingsFile);

                if (dirName.Length == 0) dirName = Directory.GetCurrentDirectory();

                string[] files = Directory.GetFiles(dirName, Path.GetFileName(settingsFile));

                if (files.Length == 0)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(fileNotFoundMessage, settingsFile)));

                    return false;
                }

                if (files.Length > 1)
                {
                    Status(null, new ProgressEventArgs(-2, 0, String.Format(onlyOneFileMessage, settingsFile)));

                    return false;
                }
            }
            catch (ArgumentException)
            {
                Status(null, new ProgressEventArgs(-2, 0, String.Format(directoryErrorMessage, settingsFile)));

                return false;
            }
            catch (Exception ex)
            {
                Status(null, new ProgressEventArgs(-2, 0, ex.Message));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one Image entry for a single frame of a file. The entry takes the frame data and
        /// the current image settings.
        /// </summary>
        private static Image NewImage(string fileName, Images2PDFSettingsData images2PDFSettingsData, int frameIndex, int framesCount, int width, int height)
        {
            taldario.Images2PDF.Image image = new taldario.Images2PDF.Image();

            image.fileName = fileName;
            image.rotation = images2PDFSettingsData.ImportSettings.ImageSettings.rotation;
            // For 90 and 270 degrees, width and height are swapped so the entry describes the
            // rotated image: 800×600 rotated 90 gives width 600, height 800.
            if ((image.rotation == 0) || (image.rotation == 180))
            {
                image.width = width;
                image.height = height;
            }
            else
            {
                image.width = height;
                image.height = width;
            }
            image.framesCount = framesCount;
            image.frameIndex = frameIndex;

            image.paperSize = images2PDFSettingsData.ImportSettings.ImageSettings.paperSize;
            image.paperOrientation = images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation;
            image.useBorders = images2PDFSettingsData.ImportSettings.ImageSettings.useBorders;
            image.borders = images2PDFSettingsData.ImportSettings.ImageSettings.Borders;
            image.cutLines = images2PDFSettingsData.ImportSettings.ImageSettings.cutLines;
            image.backgroundColor = images2PDFSettingsData.ImportSettings.ImageSettings.backgroundColor;

            return image;
        }


        /// <summary>
        /// Expands importFiles into Image entries in order, one per frame, and adds the number of
        /// source files to fileCounter. An existing file is treated as an image unless its
        /// extension is .IMAGES2PDF, which marks a list file. Any entry that is not an existing
        /// file is treated as a pattern. Importer events are routed to Status. Ctrl+C is checked
        /// between files and frames. Main discards the partial list when stopProgram is set.
        /// </summary>
        private static List<taldario.Images2PDF.Image> AddImages(ref int fileCounter)
        {
            const string addImageMessage = "Found image \"{0}\"";
            const string imageNotFoundMessage = "Image {0} from Images2PDF list {1} doesn't exist anymore!";
            const string addFrameMessage = "Found image \"{0}\" ({1})";

            List<taldario.Images2PDF.Image> imageList = new List<taldario.Images2PDF.Image>();

            Import import = new Import();

            import.importEventHandler += Status;

            foreach (string importFile in importFiles)
            {
                if (stopProgram == true) break;

                if (File.Exists(importFile))
                {
                    if (Path.GetExtension(importFile).ToUpper() != ".IMAGES2PDF")
                    {
                        if (stopProgram == true) break;

                        int width, height, framesCount;

                        // Supplies the size and frame count. A three-page TIFF yields three
                        // entries, with frameIndex 0 to 2 and the messages "(1)", "(2)" and "(3)".
                        Tools.GetImageProperties(importFile, out width, out height, out framesCount);

                        for (int frameIndex = 0; frameIndex < framesCount; frameIndex++)
                        {
                            imageList.Add(NewImage(importFile, images2PDFSettingsData, frameIndex, framesCount, width, height));

                            if (framesCount > 1)
                                Status(null, new ProgressEventArgs(0, 0, String.Format(addFrameMessage, importFile, frameIndex + 1)));
                            else
                                Status(null, new ProgressEventArgs(0, 0, String.Format(addImageMessage, importFile)));

							// This break leaves only the frame loop. The check at the top of the
							// outer loop then ends the whole walk.
							if (stopProgram == true) break;
						}

                        // One file is counted however many frames it has.
                        fileCounter++;
                    }
                    else
                    {
                        // Collects the distinct upper-cased source names in the list. fileCounter
                        // therefore grows by distinct files, not entries: two frames of a.tif plus
                        // b.jpg add 2.
                        List<string> files = new List<string>();

                        // A null result makes the function return what it has gathered so far, and
                        // later /i entries are not processed.
                        List<taldario.Images2PDF.Image> images = import.LoadImagesList(importFile, listVersion);

                        if (images != null)
                        {
                            if (stopProgram == true) break;

                            foreach (taldario.Images2PDF.Image image in images)
                            {
                                if (stopProgram == true) break;

                                if (File.Exists(image.fileName))
                                {
                                    string fileName = image.fileName.ToUpper();

                                    if (!files.Contains(fileName)) files.Add(fileName);

                                    // Settings stored in the list file are replaced by the current
                                    // settings, so the command line and the settings file take
                                    // precedence. The file name, frame and size come from the
                                    // list.
                                    image.paperSize = images2PDFSettingsData.ImportSettings.ImageSettings.paperSize;
                                    image.paperOrientation = images2PDFSettingsData.ImportSettings.ImageSettings.paperOrientation;
                                    image.useBorders = images2PDFSettingsData.ImportSettings.ImageSettings.useBorders;
                                    image.borders = images2PDFSettingsData.ImportSettings.ImageSettings.Borders;
                                    image.cutLines = images2PDFSettingsData.ImportSettings.ImageSettings.cutLines;
                                    image.rotation = images2PDFSettingsData.ImportSettings.ImageSettings.rotation;
                                    image.backgroundColor = images2PDFSettingsData.ImportSettings.ImageSettings.backgroundColor;


                                    imageList.Add(image);

                                    if (image.framesCount > 1)
                                        Status(null, new ProgressEventArgs(0, 0, String.Format(addFrameMessage, image.fileName, image.frameIndex + 1)));
                                    else
                                        Status(null, new ProgressEventArgs(0, 0, String.Format(addImageMessage, image.fileName)));

                                    if (stopProgram == true) break;
                                }
                                else
                                {
                                    // This message goes straight to the console regardless of
                                    // verbose level. The function then returns at once, so later
                                    // list entries and later /i entries are skipped and Main
                                    // converts only what was collected.
                                    System.Console.WriteLine(imageNotFoundMessage, image.fileName, importFile);

                                    return imageList;
                                }
                            }

                            fileCounter += files.Count;
                        }
                        else
                        {
                            return imageList;
                        }
                    }
                }
                else // *,?, exist not
                {
                    // Path.GetDirectoryName returns an empty string for a bare pattern such as
                    // *.jpg, so the working directory is searched instead, as in CheckImportFiles.
                    string dirName = Path.GetDirectoryName(importFile);

                    if (dirName.Length == 0) dirName = Directory.GetCurrentDirectory();

                    // Every match of a pattern is treated as an image file. List files are
                    // expanded only when they are named as a literal existing path.
                    string[] files = Directory.GetFiles(dirName, Path.GetFileName(importFile));

                    foreach (string file in files)
                    {
                        if (stopProgram == true) break;

                        int width = 0;
                        int height = 0;
                        int framesCount = 0;

                        // The three values are passed as out arguments and filled by the call. A
                        // frame count of 0 adds no entries but still counts the file.
                        Tools.GetImageProperties(file, out width, out height, out framesCount);

                        for (int frameIndex = 0; frameIndex < framesCount; frameIndex++)
                        {
                            imageList.Add(NewImage(file, images2PDFSettingsData, frameIndex, framesCount, width, height));

                            if (framesCount > 1)
                                Status(null, new ProgressEventArgs(0, 0, String.Format(addFrameMessage, file, frameIndex + 1)));
                            else
                                Status(null, new ProgressEventArgs(0, 0, String.Format(addImageMessage, file)));

                            if (stopProgram == true) break;
                        }

                        fileCounter++;
                    }
                }
            }

            // Walks from the end and compares each entry with all earlier ones. A match needs the
            // same path, ignoring case, and the same frame. For a.jpg, b.jpg, A.JPG, the third
            // entry matches the first and one of them is removed.
            if (images2PDFSettingsData.ImportSettings.ImportCommon.importImagesOnlyOnce == true)
            {
                for (int i = imageList.Count - 1; i >= 1; i--)
                {
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (imageList[i].fileName.Equals(imageList[j].fileName, StringComparison.InvariantCultureIgnoreCase) && (imageList[i].frameIndex == imageList[j].frameIndex))
                        {
                            imageList.Remove(imageList[i]);

                            break;
                        }
                    }
                }
            }

            return imageList;
        }


        /// <summary>
        /// Fixed order: detect redirection, parse switches, show help or banner, check import and
        /// export, hook Ctrl+C, gather images, convert, then open the PDF and report statistics.
        /// Each failing step prints its own reason and returns, so nothing later runs.
        /// </summary>
        static void Main(string[] args)
        {
            const string showHelpMessage = "Use the parameter /? for more information.";
            const string addImagesMessage = "Found {0} image(s) in {1} file(s).";
            const string noImagesMessage = "There exists no image that can be converted!";
            const string fileNotExistMessage = "Export file {0} doesn't exist anymore!";
            const string msgImport = "Add images";
            const string msgStart = "Start";
            const string msgFinish = "Finish";
            const string importSizeMessage = "Import files size: {0:0,0} bytes";
            const string exportSizeMessage = "Export file size: {0:0,0} bytes";
            const string compressionMessage = "Compression rate: {0:0.00%}";

            // Must run first because every later message goes through Status, which relies on this
            // flag.
            isReDirected = IsRedirected();

            // Forced off before parsing, so the PDF is opened only if /sr is given or a settings
            // file from /s sets the value, since /s replaces this data object.
            images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport = false;

            // On failure the errors and the hint have already been printed, and no banner appears.
            if (!AnalyzeCommandLineParameters(args)) return;

            if (help)
            {
                ShowHelp();

                return;
            }

            // The banner appears only after parsing succeeded. With /v 0 it is suppressed along
            // with everything else.
            if (verboseLevel > 0) ShowIntro();

            // With no arguments, parsing returned true early. The banner and a pointer to /? are
            // printed, and nothing is converted.
            if(args.Length == 0)
            {
                Status(null, new ProgressEventArgs(-2, 0, showHelpMessage));

                return;
            }

            // The import check runs before the export check, so a bad /i is reported even when /e
            // is also wrong.
            if (!CheckImportFiles()) return;

            if (!CheckExportFile()) return;


            // Created before the Ctrl+C handler so the handler's delegate can reach its stop flag.
            Convert convert = new Convert();

            // Setting e.Cancel keeps the process alive after Ctrl+C. The import loops and the
            // converter can then stop on their flags, and the cancel message is printed.
            System.Console.CancelKeyPress += new ConsoleCancelEventHandler( delegate(object sender, ConsoleCancelEventArgs e) 
            {
                stopProgram = true;

                convert.stopConverting = true;

                e.Cancel = true;
            } );

            // Converter progress and its cancel report reach the console through Status.
            convert.convertEventHandler += Status;

            List<taldario.Images2PDF.Image> images = new List<taldario.Images2PDF.Image>();


            Status(null, new ProgressEventArgs(-2, 0, msgStart));

            Status(null, new ProgressEventArgs(-2, 0, msgImport));

            // Reset just before work starts, so only a cancel reported during this run marks it as
            // failed.
            convertingResult = true;

            int fileCounter = 0;

            images = AddImages(ref fileCounter);

            // Ctrl+C during import: reports the cancel through step -1 and exits without
            // converting the partial list.
            if (stopProgram == true)
            {
                Status(null, new ProgressEventArgs(-1, 0, ""));

                return;
            }

            if (images.Count == 0)
            {
                Status(null, new ProgressEventArgs(-2, 0, noImagesMessage));

                return;
            }

            if (verboseLevel >= 1)
            {
                // Step -4 is simply another negative step, so Status prints it as one whole line,
                // for example "Found 5 image(s) in 3 file(s)."
                Status(null, new ProgressEventArgs(-4, 0, String.Format(addImagesMessage, images.Count, fileCounter)));
            }

            // Runs to completion on this thread. Cancellation reaches this method only through
            // Status clearing convertingResult on a step -1 report.
            convert.ConvertImages2PDF(images, images2PDFSettingsData.ExportSettings.PDFSettings, exportFile);

            if (convertingResult == true)
            {
                if (images2PDFSettingsData.Miscellaneous.startPDFReaderAfterExport == true)
                {
                    // Process.Start with a file path opens the PDF in the application associated
                    // with its extension.
                    if (File.Exists(exportFile))
                        System.Diagnostics.Process.Start(exportFile);
                    else
                        Status(null, new ProgressEventArgs(-2, 0, String.Format(fileNotExistMessage, exportFile)));
                }
                
                // Statistics are skipped if Ctrl+C came after the converter finished without
                // reporting a cancel.
                if (verboseLevel >= 1 && stopProgram == false)
                {
                    Status(null, new ProgressEventArgs(-3, 0, String.Format(importSizeMessage, convert.importFilesSize)));

                    Status(null, new ProgressEventArgs(-3, 0, String.Format(exportSizeMessage, convert.exportFileSize)));

                    if (convert.exportFileSize > 0)
                    {
                        // The ratio of output to input size: 2,000,000 bytes in and 500,000 out
                        // gives 0.25, which the percent format shows as "25.00%".
                        double compression = (double)convert.exportFileSize / convert.importFilesSize;

                        Status(null, new ProgressEventArgs(-3, 0, String.Format(compressionMessage, compression)));
                    }

                    Status(null, new ProgressEventArgs(-3, 0, msgFinish));
                }

                return;
            }
            else
            {
                // The first cancel report has already printed the notice and set isCanceled, so
                // this call produces no further output.
                Status(null, new ProgressEventArgs(-1, 0, ""));
            }
        }
    }
}
