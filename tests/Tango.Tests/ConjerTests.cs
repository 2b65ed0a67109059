/*
 * Checks Conjer's Spanish conjugation. Each test awaits one shared Conjer whose Init runs once for
 * the class, then compares the six forms, joined by spaces, with an expected string. The cases
 * cover regular -ar, -er and -ir verbs in five tenses, preterite spelling changes, stem-changing
 * and irregular verbs, and input that is not a verb.
 */
using zSpanVerbHelper;

namespace Tango.Tests
{
    public class ConjerTests
    {
        /// <summary>
        /// Lazy makes Init run only once, even when tests start together. If Init throws, the
        /// faulted task is kept, so every test that awaits it fails the same way.
        /// </summary>
        static readonly Lazy<Task<Conjer>> LoadedConjer = new Lazy<Task<Conjer>>(async () =>
        {
            Conjer conjer = new Conjer();
            await conjer.Init();
            return conjer;
        });

        // the six forms, yo … ellos, joined by spaces
        static async Task<string> Conjugate(string verb, Tense tense)
        {
            Conjer conjer = await LoadedConjer.Value;
            return string.Join(" ", conjer.Conjugate(verb, tense));
        }

        // one case for each branch of the rules
        [Theory]
        [InlineData("hablar", Tense.Present, "hablo hablas habla hablamos habláis hablan")]
        [InlineData("comer", Tense.Present, "como comes come comemos coméis comen")]
        [InlineData("vivir", Tense.Present, "vivo vives vive vivimos vivís viven")]
        [InlineData("hablar", Tense.Preterite, "hablé hablaste habló hablamos hablasteis hablaron")]
        [InlineData("comer", Tense.Preterite, "comí comiste comió comimos comisteis comieron")]
        [InlineData("hablar", Tense.Imperfect, "hablaba hablabas hablaba hablábamos hablabais hablaban")]
        [InlineData("vivir", Tense.Imperfect, "vivía vivías vivía vivíamos vivíais vivían")]
        [InlineData("vivir", Tense.Future, "viviré vivirás vivirá viviremos viviréis vivirán")]
        [InlineData("comer", Tense.Conditional, "comería comerías comería comeríamos comeríais comerían")]
        public async Task RegularVerbsOfEachEndingFollowTheRules(string verb, Tense tense, string expected)
        {
            Assert.Equal(expected, await Conjugate(verb, tense));
        }

        /// <summary>
        /// StartsWith checks only the opening forms. For buscar and llegar it checks just the yo
        /// form (c to qu and g to gu before é). For creer the whole string is given, which checks
        /// the y in the third persons.
        /// </summary>
        [Theory]
        [InlineData("buscar", "busqué")]
        [InlineData("llegar", "llegué")]
        [InlineData("creer", "creí creíste creyó creímos creísteis creyeron")]
        public async Task ThePreteriteKeepsTheSpelling(string verb, string expectedStart)
        {
            Assert.StartsWith(expectedStart, await Conjugate(verb, Tense.Preterite));
        }

        /// <summary>
        /// pensar changes its stem only in the present, sentir changes only in the preterite third
        /// persons, and ser keeps the regular future.
        /// </summary>
        [Fact]
        public async Task StemChangingAndIrregularVerbsUseTheirOwnFormsAndTheRuleElsewhere()
        {
            Assert.Equal("pienso piensas piensa pensamos pensáis piensan", await Conjugate("pensar", Tense.Present));
            Assert.Equal("sentí sentiste sintió sentimos sentisteis sintieron", await Conjugate("sentir", Tense.Preterite));
            Assert.Equal("pensé pensaste pensó pensamos pensasteis pensaron", await Conjugate("pensar", Tense.Preterite));
            Assert.Equal("fui fuiste fue fuimos fuisteis fueron", await Conjugate("ir", Tense.Preterite));
            Assert.Equal("soy eres es somos sois son", await Conjugate("ser", Tense.Present));
            Assert.Equal("seré serás será seremos seréis serán", await Conjugate("ser", Tense.Future));
        }

        [Fact]
        public async Task AnUnknownVerbIsConjugatedByRuleAndANonVerbIsRefused()
        {
            // This expected answer means the verb is trimmed and lowercased before conjugating,
            // and z becomes c before é.
            Assert.Equal("cacé cazaste cazó cazamos cazasteis cazaron", await Conjugate(" Cazar ", Tense.Preterite));
            Conjer conjer = await LoadedConjer.Value;
            Assert.Throws<ArgumentException>(() => conjer.Conjugate("casa", Tense.Present));
        }
    }
}
