/*
 * Holds one word record: a Level, a J value and an Eng_Tango value, all set by the constructor.
 */
namespace Tango.RawLoaders
{
    public class Word
    {
        public int Level { get; set; }
        public string J { get; set; }
        public string Eng_Tango { get; set; }

        public Word(int level, string j, string eng)
        {
            Level = level;
            J = j;
            Eng_Tango = eng;
        }
    }
}
