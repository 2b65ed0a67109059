/*
 * Turns text into a two-characters-per-input-character code and back, using one fixed substitution
 * table shared by both directions. Encode sends each character through GetEncodedStringForChar,
 * which writes a random digit from 1 to 9 followed by the character's substitute, or writes "0"
 * followed by the character unchanged when the table has no entry for it. Decode reads the result
 * two characters at a time: a leading "0" means the second character is copied as it is, and any
 * other first character is ignored while the second is looked up in the table in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedClasses
{
    public static class EncoderRing
    {
        private static Random random = new Random();
        /// <summary>
        /// Both lookup directions search this list in order and take the first match, so Decode
        /// only returns what Encode was given while each Encoded value appears once.
        /// </summary>
        private static List<EncodedPair> pairs = new List<EncodedPair>()
        {
            new EncodedPair("a", "J"),
            new EncodedPair("b", "N"),
            new EncodedPair("c", ")"),
            new EncodedPair("d", "Q"),
            new EncodedPair("e", "K"),
            new EncodedPair("f", "y"),
            new EncodedPair("g", "M"),
            new EncodedPair("h", "E"),
            new EncodedPair("i", "k"),
            new EncodedPair("j", "P"),
            new EncodedPair("k", "F"),
            new EncodedPair("l", "o"),
            new EncodedPair("m", "j"),
            new EncodedPair("n", "t"),
            new EncodedPair("o", "s"),
            new EncodedPair("p", "v"),
            new EncodedPair("q", "$"),
            new EncodedPair("r", "7"),
            new EncodedPair("s", "B"),
            new EncodedPair("t", "z"),
            new EncodedPair("u", "V"),
            new EncodedPair("v", "c"),
            new EncodedPair("w", "R"),
            new EncodedPair("x", "!"),
            new EncodedPair("y", "@"),
            new EncodedPair("z", "."),
            new EncodedPair("A", "i"),
            new EncodedPair("B", "e"),
            new EncodedPair("C", "S"),
            new EncodedPair("D", "8"),
            new EncodedPair("E", "l"),
            new EncodedPair("F", "m"),
            new EncodedPair("G", "%"),
            new EncodedPair("H", "#"),
            new EncodedPair("I", "4"),
            new EncodedPair("J", "5"),
            new EncodedPair("K", "*"),
            new EncodedPair("L", "3"),
            new EncodedPair("M", "u"),
            new EncodedPair("N", "D"),
            new EncodedPair("O", "W"),
            new EncodedPair("P", "b"),
            new EncodedPair("Q", "f"),
            new EncodedPair("R", "I"),
            new EncodedPair("S", "^"),
            new EncodedPair("T", "1"),
            new EncodedPair("U", "H"),
            new EncodedPair("V", "r"),
            new EncodedPair("W", "("),
            new EncodedPair("X", "U"),
            new EncodedPair("Y", "0"),
            new EncodedPair("Z", "6"),
            new EncodedPair("1", "L"),
            new EncodedPair("2", "n"),
            new EncodedPair("3", "h"),
            new EncodedPair("4", "2"),
            new EncodedPair("5", "&"),
            new EncodedPair("6", "A"),
            new EncodedPair("7", "x"),
            new EncodedPair("8", "O"),
            new EncodedPair("9", "q"),
            new EncodedPair("0", "Z"),
            new EncodedPair("!", "G"),
            new EncodedPair("@", "X"),
            new EncodedPair("#", "9"),
            new EncodedPair("$", "Y"),
            new EncodedPair("%", "a"),
            new EncodedPair("^", "d"),
            new EncodedPair("&", "T"),
            new EncodedPair("*", "w"),
            new EncodedPair("(", "p"),
            new EncodedPair(")", "g"),
            new EncodedPair(".", "C"),
        };

        public static string Encode(string inString)
        {
            string returnString = "";

            // The result has exactly twice as many characters as the input, e.g. "a?" becomes
            // something like "3J0?", because "a" has an entry and "?" does not.
            inString.ToCharArray().ToList().ForEach(c =>
            {
                returnString += GetEncodedStringForChar(c.ToString());
            });

            return returnString;
        }


        public static string Decode(string inString)
        {
            // Go two at a time through inString, combining them each time

            string realString = "";

            // A single leftover character at the end cannot form a pair, so the loop stops and
            // that character is dropped.
            while (inString.Length > 1)
            {
                string encodedBit = inString.Substring(0, 2);
                inString = inString.Substring(2);

                // Only a literal "0" marks an unmapped character; the random digits Encode writes
                // are 1 to 9, so they never collide with this marker.
                if (encodedBit.StartsWith("0"))
                {
                    realString += encodedBit.Substring(1);
                    continue;
                }

                // The first character of the pair carries no meaning here; "3J" and "7J" both
                // decode to "a".
                string encodedChar = encodedBit.Substring(1);

                EncodedPair pair = pairs.Where(o => o.Encoded == encodedChar).FirstOrDefault();

                // A pair whose second character has no entry in the table adds nothing to the
                // output.
                if (pair != null)
                {
                    realString += pair.Real;
                }
            }

            return realString;
        }


        private static string GetEncodedStringForChar(string inChar)
        {
            EncodedPair pair = pairs.Where(o => o.Real == inChar).FirstOrDefault();

            if (pair != null)
            {
                // The upper bound of Next is exclusive, so the digit is 1 to 9 and never 0, and
                // the same text can encode differently on each call.
                int numberToAdd = random.Next(1, 10);
                return $"{numberToAdd}{pair.Encoded}";
            }

            return "0" + inChar;
        }
    }

    /// <summary>
    /// Holds one table entry: a plain character and the single character that replaces it in
    /// encoded text.
    /// </summary>
    class EncodedPair
    {
        public string Real;
        public string Encoded;
        
        public EncodedPair(string real, string encoded)
        {
            Real = real;
            Encoded = encoded;
        }
    }
}
