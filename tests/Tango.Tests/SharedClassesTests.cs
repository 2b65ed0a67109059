/*
 * Checks the shared text helpers. EncoderRing must decode its own output and pass characters it
 * does not know through. JishoEntry is built from dictionary XML and from a KanjiFixer_Jisho
 * record. N5.Load returns the packaged N5 word list.
 */
using SharedClasses;
using Tango.RawLoaders;
using WebModels;

namespace Tango.Tests
{
    public class SharedClassesTests
    {
        /// <summary>
        /// One dictionary entry with one kanji writing, one reading and one sense. The sense's misc
        /// is &amp;uk;.
        /// </summary>
        const string EntryXml =
            "<entry>\n<ent_seq>1000001</ent_seq>\n<k_ele>\n<keb>今月</keb>\n<ke_pri>nf05</ke_pri>\n</k_ele>\n" +
            "<r_ele>\n<reb>こんげつ</reb>\n<re_pri>nf05</re_pri>\n</r_ele>\n" +
            "<sense>\n<pos>&n;</pos>\n<misc>&uk;</misc>\n<gloss>this month</gloss>\n</sense>\n</entry>";

        [Fact]
        public void EncoderRingRoundTripsAndPassesUnknownCharactersThrough()
        {
            var text = "Hello, World 123 ~ 今月";
            var encoded = EncoderRing.Encode(text);
            Assert.NotEqual(text, encoded);
            Assert.Equal(text, EncoderRing.Decode(encoded));
            // characters outside the table are written as "0" + the character itself
            Assert.Contains("0~", encoded);
            Assert.Contains("0今", encoded);
        }

        [Fact]
        public void JishoEntryReadsItsXml()
        {
            var entry = new JishoEntry(EntryXml);
            Assert.Equal("今月", entry.KanjiElements.Single().Kanji);
            // The priority tag nf05 is expected to come out as Frequency 5.
            Assert.Equal(5, entry.KanjiElements.Single().Frequency);
            Assert.Equal("こんげつ", entry.ReadingElements.Single().Reading);
            Assert.Contains("this month", entry.ShortDescription());
            Assert.Contains("今月", entry.Description());
            Assert.True(entry.UsuallyWrittenWithKana());
        }

        [Fact]
        public void JishoEntryFromKanjiFixerUsesOwnEnglishElseTheStoredEntry()
        {
            // A record with MyAdd_Eng gets its single sense from that English text.
            var own = new JishoEntry(new KanjiFixer_Jisho { JishoId = 7, Kj_BBSV = "食べた", K_BBSV = "たべた", MyAdd_Eng = "ate" });
            Assert.Equal(7, own.JishoId);
            Assert.Equal("食べた", own.KanjiElements.Single().Kanji);
            Assert.Equal("ate", own.Senses.Single().Glosses.Single());

            // With no English of its own, the entry is read from the XML stored in JSON, which has
            // no kanji element here.
            var stored = new JishoEntry(new KanjiFixer_Jisho { JishoId = 8, K_BBSV = "こんげつ", JSON = EntryXml });
            Assert.Empty(stored.KanjiElements);
            Assert.Equal("this month", stored.Senses.Single().Glosses.Single());
        }

        [Fact]
        public void N5LoadsTrimmedWordsWithFurigana()
        {
            var words = N5.Load();
            // The list has 1185 words, all at level 5. The last word keeps its furigana in
            // brackets.
            Assert.Equal(1185, words.Count);
            Assert.All(words, w => Assert.Equal(5, w.Level));
            Assert.Equal("わたし", words[0].J);
            Assert.Equal("I", words[0].Eng_Tango);
            var last = words.Last();
            Assert.Equal("分[わ]かりました", last.J);
            Assert.Equal("understand", last.Eng_Tango);
        }
    }
}
