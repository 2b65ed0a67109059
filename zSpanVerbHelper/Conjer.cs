/*
 * Init reads the embedded table of irregular forms into a dictionary keyed by normalized verb plus
 * tense name, and Conjugate checks that table before building forms from regular endings. Init
 * must complete first, because Conjugate throws while the dictionary is still null. Table verbs,
 * table forms and the caller's verb all pass through the same normalization, so matching ignores
 * case, surrounding spaces and composed versus decomposed accents. A table entry replaces the rule
 * result entirely.
 */
using System.Text;

namespace zSpanVerbHelper
{
    /// <summary>
    /// Conjugates Spanish verbs in the simple tenses of the indicative.
    /// Forms come in the order yo, tú, él/ella/usted, nosotros, vosotros, ellos/ellas/ustedes.
    /// Irregular and stem-changing forms come from IrregularVerbs.txt; everything else is conjugated by rule.
    /// </summary>
    public class Conjer
    {
        const string IrregularVerbsResource = "zSpanVerbHelper.IrregularVerbs.txt";

        // key: "verb tense", e.g. "ser Present"
        Dictionary<string, string[]> irregularForms;

        public Conjer()
        {
        }

        /// <summary>
        /// Lines are parsed into a local dictionary that is assigned only at the end, so a
        /// malformed line throws and leaves Conjugate still refusing. A later line for the same
        /// verb and tense replaces an earlier one.
        /// </summary>
        public async Task Init()
        {
            Dictionary<string, string[]> forms = new Dictionary<string, string[]>();

            using (Stream stream = typeof(Conjer).Assembly.GetManifestResourceStream(IrregularVerbsResource))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string text = await reader.ReadToEndAsync().ConfigureAwait(false);
                // CRLF files still parse, because the Trim below removes each line's trailing
                // '\r'.
                string[] lines = text.Split('\n');

                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();

                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }

                    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                    // There must be exactly eight fields: verb, tense, then six forms. The tense
                    // name is matched ignoring case.
                    if (parts.Length != 8 || !Enum.TryParse(parts[1], true, out Tense tense))
                    {
                        // i + 1 is the 1-based line number in the file, with blank and comment
                        // lines counted.
                        throw new InvalidDataException($"{IrregularVerbsResource} line {i + 1}: expected 'verb tense' and six forms: {line}");
                    }

                    // For example, "ser present soy eres es somos sois son" is stored under "ser
                    // Present", because Key uses the enum's own name.
                    forms[Key(Normalize(parts[0]), tense)] = parts.Skip(2).Select(Normalize).ToArray();
                }
            }

            irregularForms = forms;
        }

        /// <summary>The six forms of the verb in the tense.</summary>
        public string[] Conjugate(string verb, Tense tense)
        {
            if (irregularForms == null)
            {
                throw new InvalidOperationException("Conjer.Init() must finish before Conjugate is called.");
            }

            // A null verb becomes "", which then fails the infinitive check with an
            // ArgumentException.
            verb = Normalize(verb ?? "");

            if (irregularForms.TryGetValue(Key(verb, tense), out string[] forms))
            {
                // The table array is cloned so callers cannot alter it.
                return (string[])forms.Clone();
            }

            return ConjugateByRule(verb, tense);
        }

        static string[] ConjugateByRule(string verb, Tense tense)
        {
            // A verb shorter than two letters gets an empty ending and is rejected.
            string ending = verb.Length >= 2 ? verb.Substring(verb.Length - 2) : "";

            // Spaces, digits and hyphens are rejected, and so are reflexive forms such as lavarse,
            // which end in "se".
            if (!verb.All(char.IsLetter) || (ending != "ar" && ending != "er" && ending != "ir"))
            {
                throw new ArgumentException($"'{verb}' is not a Spanish infinitive.", nameof(verb));
            }

            string stem = verb.Substring(0, verb.Length - 2);
            bool isAr = ending == "ar";

            switch (tense)
            {
                case Tense.Present:
                    // Examples: hablar gives hablo … habláis, comer gives comemos, and vivir gives
                    // vivimos, vivís.
                    return isAr
                        ? Join(stem, "o", "as", "a", "amos", "áis", "an")
                        : ending == "er"
                            ? Join(stem, "o", "es", "e", "emos", "éis", "en")
                            : Join(stem, "o", "es", "e", "imos", "ís", "en");

                case Tense.Preterite:
                    if (isAr)
                    {
                        string[] forms = Join(stem, "é", "aste", "ó", "amos", "asteis", "aron");

                        // spelling keeps the consonant's sound before é: busqué, llegué, empecé
                        if (stem.EndsWith("c"))
                        {
                            forms[0] = stem.Substring(0, stem.Length - 1) + "qué";
                        }
                        else if (stem.EndsWith("g"))
                        {
                            forms[0] = stem + "ué";
                        }
                        else if (stem.EndsWith("z"))
                        {
                            forms[0] = stem.Substring(0, stem.Length - 1) + "cé";
                        }

                        return forms;
                    }

                    // -aer, -eer, -oer: an unstressed i between vowels becomes y (creyó, leyeron), the stressed one takes an accent
                    if (ending == "er" && (stem.EndsWith("a") || stem.EndsWith("e") || stem.EndsWith("o")))
                    {
                        // leer (stem "le") gives leí, leíste, leyó, leímos, leísteis, leyeron.
                        return Join(stem, "í", "íste", "yó", "ímos", "ísteis", "yeron");
                    }

                    // comer gives comí … comió … comieron.
                    return Join(stem, "í", "iste", "ió", "imos", "isteis", "ieron");

                case Tense.Imperfect:
                    // The -er and -ir verbs share the í endings, so vivir gives vivía.
                    return isAr
                        ? Join(stem, "aba", "abas", "aba", "ábamos", "abais", "aban")
                        : Join(stem, "ía", "ías", "ía", "íamos", "íais", "ían");

                // Endings attach to the whole infinitive (hablar gives hablaré), so irregular
                // stems such as tener need table entries, or the result would be teneré.
                case Tense.Future:
                    return Join(verb, "é", "ás", "á", "emos", "éis", "án");

                case Tense.Conditional:
                    return Join(verb, "ía", "ías", "ía", "íamos", "íais", "ían");

                default:
                    throw new ArgumentOutOfRangeException(nameof(tense));
            }
        }

        static string[] Join(string stem, params string[] endings)
        {
            // Join("habl", "o", "as") gives ["hablo", "hablas"].
            return endings.Select(e => stem + e).ToArray();
        }

        static string Key(string verb, Tense tense)
        {
            return verb + " " + tense;
        }

        static string Normalize(string word)
        {
            // FormC joins a base letter with its combining accent, so "e" plus U+0301 becomes "é".
            // This makes input match the table, and it lets char.IsLetter accept the accented
            // letter.
            return word.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormC);
        }
    }
}
