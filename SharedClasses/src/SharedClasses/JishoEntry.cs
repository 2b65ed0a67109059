/*
 * Holds one dictionary entry and renders it as text: its kanji spellings, readings, senses, a
 * frequency rank and an id. It is built either from entry XML or from a KanjiFixer_Jisho record.
 * The XML constructor first flattens the markup into one element per "|||"-separated segment via
 * SeparateLines. It then walks those segments as a small state machine: an opening line creates
 * the current kanji, reading or sense object, child lines fill it, and a closing line appends it
 * to the public lists. Each extracted value passes through GetString, which strips the tags and
 * expands whole-string entity codes with ReplaceAbbreviation. ShortDescription and Description
 * format the filled lists, and UsuallyWrittenWithKana searches the expanded misc labels.
 */
using System.Dynamic;
using WebModels;

namespace SharedClasses
{
    /// <summary>
    /// The three current* fields are parser state used only by the lambda in the XML constructor;
    /// everything else reads the public lists and numbers.
    /// </summary>
    public class JishoEntry
    {

        /// <summary>
        /// Appended in document order as each &lt;/k_ele&gt; closes, so index 0 is the entry's
        /// first spelling; both description methods show it as the headword and the rest as "alt
        /// kanji".
        /// </summary>
        public List<KanjiElement> KanjiElements = new List<KanjiElement>();
        /// <summary>
        /// Appended on each &lt;/r_ele&gt;; the first reading is shown beside the headword and
        /// later ones as "alt reading" text.
        /// </summary>
        public List<ReadingElement> ReadingElements = new List<ReadingElement>();
        /// <summary>
        /// One Sense per &lt;sense&gt; block, in order; an entry built from a record with English
        /// text holds a single hand-made sense instead.
        /// </summary>
        public List<Sense> Senses = new List<Sense>();
        /// <summary>
        /// Smallest positive nf rank seen on any ke_pri or re_pri line of the entry; it is only
        /// ever lowered, and is left untouched when no positive nf value is found.
        /// </summary>
        public int Freq;
        /// <summary>
        /// Set from &lt;ent_seq&gt; by the XML constructor, or copied from the record by the other
        /// constructor.
        /// </summary>
        public int JishoId;

        /// <summary>
        /// Element being filled between &lt;k_ele&gt; and &lt;/k_ele&gt;; reset to null on close,
        /// so the null checks below skip kanji child lines that arrive outside a block.
        /// </summary>
        KanjiElement currentKanjiElement;
        /// <summary>
        /// Same role for &lt;r_ele&gt; blocks, reset to null on &lt;/r_ele&gt;.
        /// </summary>
        ReadingElement currentReadingElement;
        /// <summary>
        /// Sense being filled; it is not reset on &lt;/sense&gt; and is only replaced when the next
        /// &lt;sense&gt; line arrives.
        /// </summary>
        Sense currentSense;

        /// <summary>
        /// Rewrites raw entry XML into the "|||"-separated form the XML constructor splits on. Each
        /// round takes the text up to the next '&gt;' as tag1 and peeks at the following chunk as
        /// tag2. An opening tag followed by text ending in a closing tag becomes one segment. E.g.
        /// "&lt;entry&gt;&lt;keb&gt;X&lt;/keb&gt;&lt;/entry&gt;" gives "&lt;entry&gt;|||". Next,
        /// "&lt;keb&gt;" joins with "X&lt;/keb&gt;" to give "&lt;keb&gt;X&lt;/keb&gt;|||". Last
        /// comes "&lt;/entry&gt;", with no separator.
        /// </summary>
        private string SeparateLines(string inString)
        {
            // Built up by repeated concatenation; each emitted segment carries its own trailing
            // separator.
            var newString = "";
            // Line breaks are removed so they do not end up inside the segments between elements.
            inString = inString.Replace("\n", "");
            while (inString.Length>0)
            {
                // The closing entry tag is matched only when it is all that remains. It is written
                // without a separator, so the later split yields no empty last segment.
                if (inString == "</entry>")
                {
                    newString += "</entry>";
                    inString = "";
                }
                else
                {
                    // GetNextTag returns everything up to and including the first '>', so after
                    // "<keb>" has been taken, the next call returns "X</keb>": the text plus its
                    // closing tag.
                    string tag1 = GetNextTag(inString);
                    inString = RemoveNextTag(inString);
                    string tag2 = GetNextTag(inString);
                    // A '/' marks a closing or self-closing tag. An opening tag whose next chunk
                    // contains one is treated as a text element and emitted as a single segment.
                    if (!tag1.Contains("/") && tag2.Contains("/"))
                    {
                        newString += tag1 + tag2 + "|||";
                        // tag2 was only peeked at by GetNextTag; it is consumed here because it
                        // has just been written out together with tag1.
                        inString = RemoveNextTag(inString);
                    }
                    else
                    {
                        // Otherwise tag1 stands alone, e.g. a container such as <k_ele>, a closing
                        // tag, or <re_nokanji/>. tag2 stays in the input to start the next round.
                        newString += tag1 + "|||";

                    }
                }
            }
            return newString;
        }
        /// <summary>
        /// Returns the prefix through the first '&gt;', or an empty string when no '&gt;' is left.
        /// </summary>
        private string GetNextTag(string inString)
        {
            int p = inString.IndexOf(">");
            if (p == -1)
            {
                // Together with RemoveNextTag returning empty, a tail with no '>' ends the
                // SeparateLines loop after one last separator is written.
                return "";
            }
            return inString.Substring(0, p + 1);
        }
        /// <summary>
        /// Counterpart of GetNextTag: returns the text after the first '&gt;', or an empty string
        /// when there is none.
        /// </summary>
        private string RemoveNextTag(string inString)
        {
            int p = inString.IndexOf(">");
            if (p == -1)
            {
                return "";
            }
            return inString.Substring(p + 1);
        }
        /// <summary>
        /// Builds an entry from a KanjiFixer_Jisho record. Each non-empty spelling field becomes
        /// the only kanji or reading element, with Frequency fixed at 1, and Freq is not set.
        /// Senses come from the record's English text or, when that is empty, from its JSON field.
        /// </summary>
        public JishoEntry(KanjiFixer_Jisho kanjiFixer_Jisho)
        {
            // Copied directly, so the id never depends on parsing.
            JishoId = kanjiFixer_Jisho.JishoId;

            if (!string.IsNullOrEmpty(kanjiFixer_Jisho.Kj_BBSV))
            {
                var kanjiElement = new KanjiElement();
                kanjiElement.Frequency = 1;
                kanjiElement.Kanji = kanjiFixer_Jisho.Kj_BBSV;
                this.KanjiElements.Add(kanjiElement);
            }
            if (!string.IsNullOrEmpty(kanjiFixer_Jisho.K_BBSV))
            {
                var readingElement = new ReadingElement();
                readingElement.Frequency = 1;
                readingElement.Reading = kanjiFixer_Jisho.K_BBSV;
                this.ReadingElements.Add(readingElement);
            }

            // MyAdd_Eng takes precedence. Only when it is null or empty and JSON has text is JSON
            // parsed with the XML string constructor, and only that temporary entry's Senses are
            // kept; its kanji, readings, id and Freq are discarded.
            if (string.IsNullOrEmpty(kanjiFixer_Jisho.MyAdd_Eng) && !string.IsNullOrEmpty(kanjiFixer_Jisho.JSON))
            {
                var s1 = new JishoEntry(kanjiFixer_Jisho.JSON);
                this.Senses.AddRange(s1.Senses);
            }
            else
            {
                // Reached when MyAdd_Eng has text, and also when both fields are empty, in which
                // case the single gloss is MyAdd_Eng's null or empty value.
                var aa = new Sense();
                aa.Glosses.Add(kanjiFixer_Jisho.MyAdd_Eng);
                this.Senses.Add(aa);

            }

        }


        /// <summary>
        /// Parses one entry. Text that already contains the separator is split as is; anything else
        /// first goes through SeparateLines. Each segment is dispatched by its leading text through
        /// the if-chain. Segments that match no branch, or whose guarded branch finds no open
        /// element, end in the console message at the bottom and are otherwise ignored.
        /// </summary>
        public JishoEntry(string xml)
        {


            // The separator appearing anywhere is taken to mean the whole text is already in split
            // form.
            if (!xml.Contains("|||"))
            {
                xml = SeparateLines(xml);
            }
           

            // Split keeps empty segments; an empty one matches no branch and ends in the console
            // message.
            xml.Split("|||").ToList().ForEach(line =>
            {
                // The entry wrapper carries no data of its own.
                if (line=="<entry>" || line == "</entry>")
                {
                }
                else   if (line.StartsWith("<k_ele>"))
                {
                    // Starts a new kanji element; it is stored only when its closing line arrives.
                    currentKanjiElement = new KanjiElement();
                }
                else if (line.StartsWith("</k_ele>"))
                {
                    // Added on close, so a <k_ele> block whose closing line never comes is never
                    // stored.
                    this.KanjiElements.Add(currentKanjiElement);
                    currentKanjiElement = null;
                }
                else if (line.StartsWith("<keb>"))
                {
                    if (currentKanjiElement!=null)
                    {
                        // GetString strips <keb> and </keb>; plain spellings pass the abbreviation
                        // lookup unchanged.
                        currentKanjiElement.Kanji = GetString(line, "keb");
                    }
                }
                else if (line.StartsWith("<ke_pri>nf"))
                {
                    if (currentKanjiElement != null)
                    {
                        int g;
                        // The rank is the text after the two letters "nf". E.g. "nf07" gives 7;
                        // text that does not parse as an integer gives -1.
                        var gg = int.TryParse(GetString(line, "ke_pri").Substring(2), out g) ? g : -1;

                        // The element keeps its own rank even when it is not the smallest in the
                        // entry.
                        currentKanjiElement.Frequency = gg;

                        // Keeps the smallest positive rank. With Freq 0, nf12 sets 12, a later
                        // nf05 lowers it to 5, nf20 leaves 5, and -1 never changes it.
                        this.Freq = gg > 0 && (this.Freq <= 0 || gg < this.Freq) ? gg : this.Freq;
                    }
                }
                else if (line.StartsWith("<ke_pri>ichi"))
                {
                }
                else if (line.StartsWith("<ke_pri>spec"))
                {
                }
                else if (line.StartsWith("<ke_pri>news"))
                {
                }
                else if (line.StartsWith("<ke_pri>gai"))
                {
                }
                else if (line.StartsWith("<ke_inf>") && currentKanjiElement != null)
                {
                    // Info codes arrive expanded by ReplaceAbbreviation. With no open kanji
                    // element, this line falls through to the console message instead.
                    currentKanjiElement.Informations.Add(GetString(line, "ke_inf"));
                }
                else if (line == "<r_ele>")
                {
                    // Reading blocks are matched by exact text, unlike k_ele, so the line must be
                    // exactly the bare tag.
                    currentReadingElement = new ReadingElement();
                }
                else if (line == "</r_ele>")
                {
                    // Stored on close and the current reading cleared, as for kanji elements.
                    this.ReadingElements.Add(currentReadingElement);
                    currentReadingElement = null;
                }
                else if (line.StartsWith("<reb>"))
                {
                    // Precondition: <reb> appears only inside an open <r_ele> block, since the
                    // current reading is used here without a null check.
                    currentReadingElement.Reading = GetString(line, "reb");

                }
                else if (line.StartsWith("<re_pri>nf") && currentReadingElement != null)
                {
                    int g;
                    // Same rank parsing as for kanji: "nf" is cut off and unparsable text gives
                    // -1.
                    var gg = int.TryParse(GetString(line, "re_pri").Substring(2), out g) ? g : -1;
                    currentReadingElement.Frequency = gg;
                    // Shares Freq with the kanji branch, so the entry's rank is the smallest
                    // positive one among all its spellings and readings.
                    this.Freq = gg > 0 && (this.Freq <= 0 || gg < this.Freq) ? gg : this.Freq;
                }
                else if (line.StartsWith("<re_pri>ichi"))
                {
                }
                else if (line.StartsWith("<re_pri>spec"))
                {
                }
                else if (line.StartsWith("<re_pri>news"))
                {
                }
                else if (line.StartsWith("<re_pri>gai"))
                {
                }
                else if (line.StartsWith("<re_restr>") && currentReadingElement != null)
                {
                    // re_restr lists the spellings this reading belongs to; the descriptions print
                    // them as "specific reading".
                    currentReadingElement.SpecificKanjiReadings.Add(GetString(line, "re_restr"));
                }
                else if (line.StartsWith("<re_inf>") && currentReadingElement != null)
                {
                    currentReadingElement.Informations.Add(GetString(line, "re_inf"));
                }
                else if (line == "<re_nokanji/>" && currentReadingElement != null)
                {
                    // Matched exactly; SeparateLines emits this self-closing tag as its own
                    // segment because it contains '/'.
                    currentReadingElement.NoKanji = true;
                }
                else if (line == "<sense>")
                {
                    // A fresh Sense each time; every sense-level line that follows writes into
                    // this object until the next <sense>.
                    currentSense = new Sense();
                }
                else if (line == "</sense>")
                {
                    // Adds the sense built since the most recent <sense> line.
                    this.Senses.Add(currentSense);
                }
                else if (line.StartsWith("<ent_seq>"))
                {
                    // GetNum uses int.Parse, so a sequence number that is not a whole number
                    // throws and the whole construction fails.
                    JishoId = GetNum(line, "ent_seq");
                }
                else if (line.StartsWith("<pos>"))
                {
                    // Part-of-speech codes are entity strings, so they are stored expanded, e.g.
                    // "&v5k;" becomes "Godan verb with 'ku' ending".
                    currentSense.POS.Add(GetString(line, "pos"));
                }
                else if (line.StartsWith("<gloss>"))
                {
                    // Matches only a gloss with no attributes. A gloss carrying an xml:lang
                    // attribute matches none of the gloss branches and is dropped by the xml:lang
                    // branch further down.
                    currentSense.Glosses.Add(GetString(line, "gloss"));
                }
                else if (line.StartsWith("<gloss g_type=\"lit\">"))
                {
                    // A gloss with an attribute needs the three-argument GetString, because its
                    // start tag includes the attribute while its end tag is plain </gloss>. The
                    // gloss type is turned into a text prefix.
                    currentSense.Glosses.Add("(literaly) " + GetString(line, "gloss g_type=\"lit\"", "gloss"));
                }
                else if (line.StartsWith("<gloss g_type=\"fig\">"))
                {
                    // Same pattern as the literal gloss, with a figurative prefix.
                    currentSense.Glosses.Add("(figuratively) " + GetString(line, "gloss g_type=\"fig\"", "gloss"));
                }
                else if (line.StartsWith("<gloss g_type=\"expl\">"))
                {
                    ///<gloss g_type="expl">wallflower</gloss>
                    currentSense.Glosses.Add("(explination) " + GetString(line, "gloss g_type=\"expl\"", "gloss"));
                }
                else if (line.StartsWith("<gloss g_type=\"tm\">"))
                {
                    // Same pattern for the tm gloss type, with its own prefix.
                    currentSense.Glosses.Add("(tm???) " + GetString(line, "gloss g_type=\"tm\"", "gloss"));
                }
                else if (line.StartsWith("<xref>"))
                {
                    // Cross-references are kept as the text inside <xref>.
                    currentSense.XREF.Add(GetString(line, "xref"));
                }
                else if (line.StartsWith("<misc>"))
                {
                    // Misc codes are expanded here; UsuallyWrittenWithKana later searches these
                    // expanded strings.
                    currentSense.Misc.Add(GetString(line, "misc"));
                }
                else if (line.StartsWith("<s_inf>"))
                {
                    // Only one s_inf is kept per sense; a later one overwrites an earlier one.
                    currentSense.Info = GetString(line, "s_inf");
                }
                else if (line.StartsWith("<stagk>"))
                {
                    // stagk and stagr limit the sense to certain spellings or readings; both
                    // descriptions flag them with "!!!".
                    currentSense.RestrictedToKj.Add(GetString(line, "stagk"));
                }
                else if (line.StartsWith("<stagr>"))
                {
                    currentSense.RestrictedToReading.Add(GetString(line, "stagr"));
                }
                else if (line.StartsWith("<dial>") && currentSense != null)
                {
                    // Dialect, field and antonym lines are guarded by a null check; before any
                    // <sense> they fall through to the console message.
                    currentSense.Dialects.Add(GetString(line, "dial"));
                }
                else if (line.StartsWith("<field>") && currentSense != null)
                {
                    currentSense.Fields.Add(GetString(line, "field"));
                }
                else if (line.StartsWith("<lsource "))
                {
                    ///unused so far...
                }
                else if (line.StartsWith("<ant>") && currentSense != null)
                {
                    // Antonyms are stored as the text inside <ant>.
                    currentSense.Antonyms.Add(GetString(line, "ant"));
                }
                else if (line.Contains("xml:lang"))
                {
                }
                else
                {
                    // Parsing continues after the message; the unmatched segment leaves no trace
                    // in the entry.
                    Console.WriteLine("don't know how to parse:  " + line);
                    Console.WriteLine("don't know how to parse:  " + line);
                }
            });
        }

        /// <summary>
        /// True if any Misc string of any sense contains the expanded label of the "&amp;uk;" code.
        /// This depends on ReplaceAbbreviation having produced that exact phrase during parsing. A
        /// sense made from MyAdd_Eng has no misc entries and so never matches.
        /// </summary>
        public bool UsuallyWrittenWithKana()
        {
            bool foundUsuallyKana = false;

            if (Senses != null)
            {
                // The scan does not stop at the first match; the flag simply stays true.
                this.Senses.ForEach(o =>
                {
                    if (o.Misc != null)
                    {
                        o.Misc.ForEach(m =>
                        {
                            if (m.Contains("word usually written using kana alone"))
                            {
                                foundUsuallyKana = true;
                            }
                        });
                    }
                });
            }

            return foundUsuallyKana;
        }

        /// <summary>
        /// Throws a FormatException from int.Parse when the text left after stripping the tags is
        /// not an integer.
        /// </summary>
        private static int GetNum(string line, string tag)
        {
            return int.Parse(GetString(line, tag));
        }
        /// <summary>
        /// Removes every occurrence of &lt;tag&gt; and &lt;/tag&gt;, not just the outer pair, then
        /// expands the remainder if it is one whole entity. E.g.
        /// "&lt;misc&gt;&amp;uk;&lt;/misc&gt;" gives "word usually written using kana alone", while
        /// "&lt;gloss&gt;to eat&lt;/gloss&gt;" gives "to eat".
        /// </summary>
        private static string GetString(string line, string tag)
        {
            return ReplaceAbbreviation(line.Replace("<" + tag + ">", "").Replace("</" + tag + ">", ""));
        }
        /// <summary>
        /// For elements whose opening tag carries an attribute: startTag is the full inside of the
        /// opening tag and endTag the bare name, e.g. ("gloss g_type=\"fig\"", "gloss").
        /// </summary>
        private static string GetString(string line, string startTag , string endTag)
        {
            return ReplaceAbbreviation(  line.Replace("<" + startTag + ">", "").Replace("</" + endTag + ">", ""));
        }
        /// <summary>
        /// Compact text: the first kanji and first reading, a newline, then all senses on one line
        /// with each gloss preceded by " || " and annotations in parentheses, then the other forms.
        /// E.g. kanji K with nf 5, reading R whose Frequency is 0, and gloss "to eat" with pos
        /// "&amp;v1;" gives "(5) - K ==&gt; (0) - R ===&gt;\n || to eat (pos: Ichidan verb)".
        /// </summary>
        public string ShortDescription()
        {
            string descText = "";
            // With no kanji elements, the text starts directly with the reading.
            if (this.KanjiElements.Count > 0)
            {
                descText += this.KanjiElementDescription(this.KanjiElements[0],true);
            }
            if (this.ReadingElements.Count > 0)
            {
                descText += this.ReadingElementDescription(this.ReadingElements[0]);
            }
            descText += "\n";
            // Written before every gloss, including the first, so the line begins with " || ".
            string mainSep = " || ";
            this.Senses.ForEach(o =>
            {
                o.Glosses.ForEach(oo =>
                {
                    descText += mainSep + oo ;
                });
                if (!string.IsNullOrEmpty(o.Info))
                {
                    descText += " (info: " + o.Info + ")"  ;
                }
                o.POS.ForEach(oo =>
                {
                    descText += " (pos: " + oo + ")";
                });
                o.Antonyms.ForEach(oo =>
                {
                    descText += " (antonym: " + oo + ")";
                });
                o.Dialects.ForEach(oo =>
                {
                    descText += " (dialect: " + oo + ")";
                });
                o.Fields.ForEach(oo =>
                {
                    descText += " (field: " + oo + ")";
                });
                o.Misc.ForEach(oo =>
                {
                    descText += " (misc: " + oo + ")";
                });
                o.RestrictedToKj.ForEach(oo =>
                {
                    descText += " (!!! for KJ: " + oo + ")";
                });
                o.RestrictedToReading.ForEach(oo =>
                {
                    descText += " (!!! for Reading: " + oo + ")";
                });
                o.Waseis.ForEach(oo =>
                {
                    descText += " (waseis: " + oo + ")";
                });
                o.XREF.ForEach(oo =>
                {
                    descText += " (XREF: " + oo + ")";
                });
            });
            // A line break is added only when alternative forms follow.
            if (this.KanjiElements.Count > 1 || this.ReadingElements.Count > 1)
            {
                descText += "\n";
            }
            // firstTime skips index 0 of each list, since that element was already shown at the
            // top.
            bool firstTime = true;
            this.KanjiElements.ForEach(o =>
            {
                if (!firstTime)
                {
                    // Alternative kanji use the long format, which ends in a newline, so each gets
                    // its own line.
                    descText += "alt kanji: " + this.KanjiElementDescription(o,false);
                }
                firstTime = false;
            });

            firstTime = true;
            this.ReadingElements.ForEach(o =>
            {
                if (!firstTime)
                {
                    // Alternative readings use the short format, which has no newline, so several
                    // of them run together on one line.
                    descText += "alt reading: " + this.ReadingElementDescription(o);
                }
                firstTime = false;
            });
            return descText;
        }
        /// <summary>
        /// Multi-line version of ShortDescription with the same order and the same alternative
        /// lists. Each gloss gets its own "gloss:" line and each annotation its own indented line.
        /// The headword kanji uses the long format, while readings stay in the short one.
        /// </summary>
        public string Description()
        {
            string descText = "";
            if (this.KanjiElements.Count > 0)
            {
                // The long kanji format ends in a newline, so the first reading starts on the next
                // line.
                descText += this.KanjiElementDescription(this.KanjiElements[0],false);
            }
            if (this.ReadingElements.Count > 0)
            {
                descText += this.ReadingElementDescription(this.ReadingElements[0]);
            }
            descText += "\n";
            this.Senses.ForEach(o =>
            {
                o.Glosses.ForEach(oo =>
                {
                    descText += "gloss: " + oo + "\n" ;
                });
                if (!string.IsNullOrEmpty(o.Info))
                {
                    descText += "   info: " + o.Info + "\n"  ;
                }
                o.POS.ForEach(oo =>
                {
                    descText += "   pos: " + oo + "\n";
                });
                o.Antonyms.ForEach(oo =>
                {
                    descText += "      antonym: " + oo + "\n";
                });
                o.Dialects.ForEach(oo =>
                {
                    descText += "      dialect: " + oo + "\n";
                });
                o.Fields.ForEach(oo =>
                {
                    descText += "      field: " + oo + "\n";
                });
                o.Misc.ForEach(oo =>
                {
                    descText += "      misc: " + oo + "\n";
                });
                o.RestrictedToKj.ForEach(oo =>
                {
                    descText += "    !!! for KJ: " + oo + "\n";
                });
                o.RestrictedToReading.ForEach(oo =>
                {
                    descText += "    !!! for Reading: " + oo + "\n";
                });
                o.Waseis.ForEach(oo =>
                {
                    descText += "      waseis: " + oo + "\n";
                });
                o.XREF.ForEach(oo =>
                {
                    descText += "      XREF: " + oo + "\n";
                });
            });
            if (this.KanjiElements.Count > 1 || this.ReadingElements.Count > 1)
            {
                descText += "\n";
            }
            bool firstTime = true;
            this.KanjiElements.ForEach(o =>
            {
                if (!firstTime)
                {
                    descText += "alt kanji: " + this.KanjiElementDescription(o, false);
                }
                firstTime = false;
            });

            firstTime = true;
            this.ReadingElements.ForEach(o =>
            {
                if (!firstTime)
                {
                    descText += "alt reading: " + this.ReadingElementDescription(o);
                }
                firstTime = false;
            });
            return descText;
        }
        /// <summary>
        /// shortMode selects a one-line form ending in " ==&gt; ", or a multi-line form with one
        /// indented line per info and note. The number in parentheses is Frequency. It is the nf
        /// rank, -1 for unparsable nf text, or 1 for a spelling taken from a record; otherwise it
        /// keeps whatever value the element started with.
        /// </summary>
        private string KanjiElementDescription(KanjiElement kanjiElement, bool shortMode = false)
        {
            string returnString = "";
            if (shortMode)
            {
                returnString += $"({kanjiElement.Frequency}) - {kanjiElement.Kanji} ==> ";
                kanjiElement.Informations.ForEach(oo =>
                {
                    returnString += " (info: " + oo + ")";
                });
                kanjiElement.Notes.ForEach(oo =>
                {
                    returnString += $" (note: {oo})";
                });
            }
            else
            {
                returnString += $"({kanjiElement.Frequency}) - {kanjiElement.Kanji}\n";
                kanjiElement.Informations.ForEach(oo =>
                {
                    returnString += "    info: " + oo + "\n";
                });
                kanjiElement.Notes.ForEach(oo =>
                {
                    returnString += $"      note: {oo}\n";
                });
            }
            return returnString;
        }
        /// <summary>
        /// Defaults to the short form, which every call in this class uses because none passes the
        /// flag. NoKanji appends " NO KANJI" in either form.
        /// </summary>
        private string ReadingElementDescription(ReadingElement o, bool shortMode = true)
        {
            string returnString = "";
            if (shortMode)
            {
                var noKanjiStr = o.NoKanji ? " NO KANJI" : "";
                // Ends in " ===>" with no newline; the callers decide where line breaks go.
                returnString += $"({o.Frequency}) - {o.Reading}{noKanjiStr} ===>";
                o.SpecificKanjiReadings.ForEach(oo =>
                {
                    returnString += " (specific reading: " + oo + ")";
                });
                o.Informations.ForEach(oo =>
                {
                    returnString += " (info: " + oo + ")";
                });
                o.Notes.ForEach(oo =>
                {
                    returnString += $"  (note: {oo})";
                });
            }
            else
            {
                var noKanjiStr = o.NoKanji ? " NO KANJI" : "";

                returnString += $"({o.Frequency}) - {o.Reading}{noKanjiStr}\n";
                o.SpecificKanjiReadings.ForEach(oo =>
                {
                    returnString += "      specific reading: " + oo + "\n";
                });
                o.Informations.ForEach(oo =>
                {
                    returnString += "    info: " + oo + "\n";
                });
                o.Notes.ForEach(oo =>
                {
                    returnString += $"      note: {oo}\n";
                });
            }
            return returnString;
        }
        /// <summary>
        /// Maps a whole-string entity code to its English label. Only input that starts with
        /// '&amp;' and ends with ';' is looked up, so text with an entity in the middle passes
        /// through unchanged. Null and empty strings are returned as they are.
        /// </summary>
        private static string ReplaceAbbreviation(string inString)
        {
            if (!string.IsNullOrEmpty(inString) && inString.StartsWith("&") && inString.EndsWith(";"))
            {
                // Matching is exact and case-sensitive, so pairs such as "&ik;" and "&iK;", or
                // "&ok;" and "&oK;", map to different labels.
                switch (inString)
                {
                    case "&abbr;":
                        return "abbreviation";
                    case "&adj-f;":
                        return "noun or verb acting prenominally";
                    case "&adj-i;":
                        return "adjective (keiyoushi)";
                    case "&adj-ix;":
                        return "adjective (keiyoushi) - yoi/ii class";
                    case "&adj-kari;":
                        return "'kari' adjective (archaic)";
                    case "&adj-ku;":
                        return "'ku' adjective (archaic)";
                    case "&adj-na;":
                        return "adjectival nouns or quasi-adjectives (keiyodoshi)";
                    case "&adj-nari;":
                        return "archaic/formal form of na-adjective";
                    case "&adj-no;":
                        return "nouns which may take the genitive case particle 'no'";
                    case "&adj-pn;":
                        return "pre-noun adjectival (rentaishi)";
                    case "&adj-shiku;":
                        return "'shiku' adjective (archaic)";
                    case "&adj-t;":
                        return "'taru' adjective";
                    case "&adv;":
                        return "adverb (fukushi)";
                    case "&adv-to;":
                        return "adverb taking the 'to' particle";
                    case "&agric;":
                        return "agriculture";
                    case "&anat;":
                        return "anatomy";
                    case "&arch;":
                        return "archaic";
                    case "&archeol;":
                        return "archeology";
                    case "&archit;":
                        return "architecture";
                    case "&art;":
                        return "art, aesthetics";
                    case "&astron;":
                        return "astronomy";
                    case "&ateji;":
                        return "ateji (phonetic) reading";
                    case "&audvid;":
                        return "audiovisual";
                    case "&aux;":
                        return "auxiliary";
                    case "&aux-adj;":
                        return "auxiliary adjective";
                    case "&aux-v;":
                        return "auxiliary verb";
                    case "&aviat;":
                        return "aviation";
                    case "&baseb;":
                        return "baseball";
                    case "&biochem;":
                        return "biochemistry";
                    case "&biol;":
                        return "biology";
                    case "&bot;":
                        return "botany";
                    case "&bra;":
                        return "Brazilian";
                    case "&Buddh;":
                        return "Buddhism";
                    case "&bus;":
                        return "business";
                    case "&cards;":
                        return "card games";
                    case "&char;":
                        return "character";
                    case "&chem;":
                        return "chemistry";
                    case "&chn;":
                        return "children's language";
                    case "&Christn;":
                        return "Christianity";
                    case "&cloth;":
                        return "clothing";
                    case "&col;":
                        return "colloquial";
                    case "&comp;":
                        return "computing";
                    case "&company;":
                        return "company name";
                    case "&conj;":
                        return "conjunction";
                    case "&cop;":
                        return "copula";
                    case "&creat;":
                        return "creature";
                    case "&cryst;":
                        return "crystallography";
                    case "&ctr;":
                        return "counter";
                    case "&dated;":
                        return "dated term";
                    case "&dei;":
                        return "deity";
                    case "&dent;":
                        return "dentistry";
                    case "&derog;":
                        return "derogatory";
                    case "&doc;":
                        return "document";
                    case "&ecol;":
                        return "ecology";
                    case "&econ;":
                        return "economics";
                    case "&elec;":
                        return "electricity, elec. eng.";
                    case "&electr;":
                        return "electronics";
                    case "&embryo;":
                        return "embryology";
                    case "&engr;":
                        return "engineering";
                    case "&ent;":
                        return "entomology";
                    case "&euph;":
                        return "euphemistic";
                    case "&ev;":
                        return "event";
                    case "&exp;":
                        return "expressions (phrases, clauses, etc.)";
                    case "&fam;":
                        return "familiar language";
                    case "&fem;":
                        return "female term or language";
                    case "&fict;":
                        return "fiction";
                    case "&film;":
                        return "film";
                    case "&finc;":
                        return "finance";
                    case "&fish;":
                        return "fishing";
                    case "&food;":
                        return "food, cooking";
                    case "&form;":
                        return "formal or literary term";
                    case "&gardn;":
                        return "gardening, horticulture";
                    case "&genet;":
                        return "genetics";
                    case "&geogr;":
                        return "geography";
                    case "&geol;":
                        return "geology";
                    case "&geom;":
                        return "geometry";
                    case "&gikun;":
                        return "gikun (meaning as reading) or jukujikun (special kanji reading)";
                    case "&given;":
                        return "given name or forename, gender not specified";
                    case "&go;":
                        return "go (game)";
                    case "&golf;":
                        return "golf";
                    case "&gramm;":
                        return "grammar";
                    case "&grmyth;":
                        return "Greek mythology";
                    case "&group;":
                        return "group";
                    case "&hanaf;":
                        return "hanafuda";
                    case "&hist;":
                        return "historical term";
                    case "&hob;":
                        return "Hokkaido-ben";
                    case "&hon;":
                        return "honorific or respectful (sonkeigo) language";
                    case "&horse;":
                        return "horse racing";
                    case "&hum;":
                        return "humble (kenjougo) language";
                    case "&id;":
                        return "idiomatic expression";
                    case "&ik;":
                        return "word containing irregular kana usage";
                    case "&iK;":
                        return "word containing irregular kanji usage";
                    case "&int;":
                        return "interjection (kandoushi)";
                    case "&io;":
                        return "irregular okurigana usage";
                    case "&joc;":
                        return "jocular, humorous term";
                    case "&kabuki;":
                        return "kabuki";
                    case "&ksb;":
                        return "Kansai-ben";
                    case "&ktb;":
                        return "Kantou-ben";
                    case "&kyb;":
                        return "Kyoto-ben";
                    case "&kyu;":
                        return "Kyuushuu-ben";
                    case "&law;":
                        return "law";
                    case "&leg;":
                        return "legend";
                    case "&ling;":
                        return "linguistics";
                    case "&logic;":
                        return "logic";
                    case "&m-sl;":
                        return "manga slang";
                    case "&MA;":
                        return "martial arts";
                    case "&mahj;":
                        return "mahjong";
                    case "&male;":
                        return "male term or language";
                    case "&manga;":
                        return "manga";
                    case "&math;":
                        return "mathematics";
                    case "&mech;":
                        return "mechanical engineering";
                    case "&med;":
                        return "medicine";
                    case "&met;":
                        return "meteorology";
                    case "&mil;":
                        return "military";
                    case "&mining;":
                        return "mining";
                    case "&music;":
                        return "music";
                    case "&myth;":
                        return "mythology";
                    case "&n;":
                        return "noun (common) (futsuumeishi)";
                    case "&n-adv;":
                        return "adverbial noun (fukushitekimeishi)";
                    case "&n-pr;":
                        return "proper noun";
                    case "&n-pref;":
                        return "noun, used as a prefix";
                    case "&n-suf;":
                        return "noun, used as a suffix";
                    case "&n-t;":
                        return "noun (temporal) (jisoumeishi)";
                    case "&nab;":
                        return "Nagano-ben";
                    case "&net-sl;":
                        return "Internet slang";
                    case "&noh;":
                        return "noh";
                    case "&num;":
                        return "numeric";
                    case "&obj;":
                        return "object";
                    case "&obs;":
                        return "obsolete term";
                    case "&ok;":
                        return "out-dated or obsolete kana usage";
                    case "&oK;":
                        return "word containing out-dated kanji or kanji usage";
                    case "&on-mim;":
                        return "onomatopoeic or mimetic word";
                    case "&organization;":
                        return "organization name";
                    case "&ornith;":
                        return "ornithology";
                    case "&osb;":
                        return "Osaka-ben";
                    case "&oth;":
                        return "other";
                    case "&paleo;":
                        return "paleontology";
                    case "&pathol;":
                        return "pathology";
                    case "&person;":
                        return "full name of a particular person";
                    case "&pharm;":
                        return "pharmacology";
                    case "&phil;":
                        return "philosophy";
                    case "&photo;":
                        return "photography";
                    case "&physics;":
                        return "physics";
                    case "&physiol;":
                        return "physiology";
                    case "&place;":
                        return "place name";
                    case "&pn;":
                        return "pronoun";
                    case "&poet;":
                        return "poetical term";
                    case "&pol;":
                        return "polite (teineigo) language";
                    case "&politics;":
                        return "politics";
                    case "&pref;":
                        return "prefix";
                    case "&print;":
                        return "printing";
                    case "&product;":
                        return "product name";
                    case "&proverb;":
                        return "proverb";
                    case "&prt;":
                        return "particle";
                    case "&psy;":
                        return "psychiatry";
                    case "&psyanal;":
                        return "psychoanalysis";
                    case "&psych;":
                        return "psychology";
                    case "&quote;":
                        return "quotation";
                    case "&rail;":
                        return "railway";
                    case "&rare;":
                        return "rare term";
                    case "&relig;":
                        return "religion";
                    case "&rK;":
                        return "rarely-used kanji form";
                    case "&rkb;":
                        return "Ryuukyuu-ben";
                    case "&rommyth;":
                        return "Roman mythology";
                    case "&sens;":
                        return "sensitive";
                    case "&serv;":
                        return "service";
                    case "&Shinto;":
                        return "Shinto";
                    case "&ship;":
                        return "ship name";
                    case "&shogi;":
                        return "shogi";
                    case "&sk;":
                        return "search-only kana form";
                    case "&sK;":
                        return "search-only kanji form";
                    case "&ski;":
                        return "skiing";
                    case "&sl;":
                        return "slang";
                    case "&sports;":
                        return "sports";
                    case "&stat;":
                        return "statistics";
                    case "&station;":
                        return "railway station";
                    case "&stockm;":
                        return "stock market";
                    case "&suf;":
                        return "suffix";
                    case "&sumo;":
                        return "sumo";
                    case "&surname;":
                        return "family or surname";
                    case "&telec;":
                        return "telecommunications";
                    case "&thb;":
                        return "Touhoku-ben";
                    case "&tradem;":
                        return "trademark";
                    case "&tsb;":
                        return "Tosa-ben";
                    case "&tsug;":
                        return "Tsugaru-ben";
                    case "&tv;":
                        return "television";
                    // This label is the phrase UsuallyWrittenWithKana searches Misc for; changing
                    // this text changes that method's result.
                    case "&uk;":
                        return "word usually written using kana alone";
                    case "&unc;":
                        return "unclassified";
                    case "&unclass;":
                        return "unclassified name";
                    case "&v-unspec;":
                        return "verb unspecified";
                    case "&v1;":
                        return "Ichidan verb";
                    case "&v1-s;":
                        return "Ichidan verb - kureru special class";
                    case "&v2a-s;":
                        return "Nidan verb with 'u' ending (archaic)";
                    case "&v2b-k;":
                        return "Nidan verb (upper class) with 'bu' ending (archaic)";
                    case "&v2b-s;":
                        return "Nidan verb (lower class) with 'bu' ending (archaic)";
                    case "&v2d-k;":
                        return "Nidan verb (upper class) with 'dzu' ending (archaic)";
                    case "&v2d-s;":
                        return "Nidan verb (lower class) with 'dzu' ending (archaic)";
                    case "&v2g-k;":
                        return "Nidan verb (upper class) with 'gu' ending (archaic)";
                    case "&v2g-s;":
                        return "Nidan verb (lower class) with 'gu' ending (archaic)";
                    case "&v2h-k;":
                        return "Nidan verb (upper class) with 'hu/fu' ending (archaic)";
                    case "&v2h-s;":
                        return "Nidan verb (lower class) with 'hu/fu' ending (archaic)";
                    case "&v2k-k;":
                        return "Nidan verb (upper class) with 'ku' ending (archaic)";
                    case "&v2k-s;":
                        return "Nidan verb (lower class) with 'ku' ending (archaic)";
                    case "&v2m-k;":
                        return "Nidan verb (upper class) with 'mu' ending (archaic)";
                    case "&v2m-s;":
                        return "Nidan verb (lower class) with 'mu' ending (archaic)";
                    case "&v2n-s;":
                        return "Nidan verb (lower class) with 'nu' ending (archaic)";
                    case "&v2r-k;":
                        return "Nidan verb (upper class) with 'ru' ending (archaic)";
                    case "&v2r-s;":
                        return "Nidan verb (lower class) with 'ru' ending (archaic)";
                    case "&v2s-s;":
                        return "Nidan verb (lower class) with 'su' ending (archaic)";
                    case "&v2t-k;":
                        return "Nidan verb (upper class) with 'tsu' ending (archaic)";
                    case "&v2t-s;":
                        return "Nidan verb (lower class) with 'tsu' ending (archaic)";
                    case "&v2w-s;":
                        return "Nidan verb (lower class) with 'u' ending and 'we' conjugation (archaic)";
                    case "&v2y-k;":
                        return "Nidan verb (upper class) with 'yu' ending (archaic)";
                    case "&v2y-s;":
                        return "Nidan verb (lower class) with 'yu' ending (archaic)";
                    case "&v2z-s;":
                        return "Nidan verb (lower class) with 'zu' ending (archaic)";
                    case "&v4b;":
                        return "Yodan verb with 'bu' ending (archaic)";
                    case "&v4g;":
                        return "Yodan verb with 'gu' ending (archaic)";
                    case "&v4h;":
                        return "Yodan verb with 'hu/fu' ending (archaic)";
                    case "&v4k;":
                        return "Yodan verb with 'ku' ending (archaic)";
                    case "&v4m;":
                        return "Yodan verb with 'mu' ending (archaic)";
                    case "&v4n;":
                        return "Yodan verb with 'nu' ending (archaic)";
                    case "&v4r;":
                        return "Yodan verb with 'ru' ending (archaic)";
                    case "&v4s;":
                        return "Yodan verb with 'su' ending (archaic)";
                    case "&v4t;":
                        return "Yodan verb with 'tsu' ending (archaic)";
                    case "&v5aru;":
                        return "Godan verb - -aru special class";
                    case "&v5b;":
                        return "Godan verb with 'bu' ending";
                    case "&v5g;":
                        return "Godan verb with 'gu' ending";
                    case "&v5k;":
                        return "Godan verb with 'ku' ending";
                    case "&v5k-s;":
                        return "Godan verb - Iku/Yuku special class";
                    case "&v5m;":
                        return "Godan verb with 'mu' ending";
                    case "&v5n;":
                        return "Godan verb with 'nu' ending";
                    case "&v5r;":
                        return "Godan verb with 'ru' ending";
                    case "&v5r-i;":
                        return "Godan verb with 'ru' ending (irregular verb)";
                    case "&v5s;":
                        return "Godan verb with 'su' ending";
                    case "&v5t;":
                        return "Godan verb with 'tsu' ending";
                    case "&v5u;":
                        return "Godan verb with 'u' ending";
                    case "&v5u-s;":
                        return "Godan verb with 'u' ending (special class)";
                    case "&v5uru;":
                        return "Godan verb - Uru old class verb (old form of Eru)";
                    case "&vi;":
                        return "intransitive verb";
                    case "&vidg;":
                        return "video games";
                    case "&vk;":
                        return "Kuru verb - special class";
                    case "&vn;":
                        return "irregular nu verb";
                    case "&vr;":
                        return "irregular ru verb, plain form ends with -ri";
                    case "&vs;":
                        return "noun or participle which takes the aux. verb suru";
                    case "&vs-c;":
                        return "su verb - precursor to the modern suru";
                    case "&vs-i;":
                        return "suru verb - included";
                    case "&vs-s;":
                        return "suru verb - special class";
                    case "&vt;":
                        return "transitive verb";
                    case "&vulg;":
                        return "vulgar expression or word";
                    case "&vz;":
                        return "Ichidan verb - zuru verb (alternative form of -jiru verbs)";
                    case "&work;":
                        return "work of art, literature, music, etc. name";
                    case "&X;":
                        return "rude or X-rated term (not displayed in educational software)";
                    case "&yoji;":
                        return "yojijukugo";
                    case "&zool;":
                        return "zoology";

                    // Codes missing from the table come back unchanged, still in their &…; form,
                    // so they appear raw in the descriptions instead of failing.
                    default:
                        return inString;
                }
            }
            return inString;

        }
    }

}
