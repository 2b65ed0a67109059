using zSpanVerbHelper;

namespace Tango.Tests
{
    public class ConjerTests
    {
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

        [Theory]
        [InlineData("hablar", Tense.Present, "hablo hablas habla hablamos habláis hablan")]
        [InlineData("hablar", Tense.Preterite, "hablé hablaste habló hablamos hablasteis hablaron")]
        [InlineData("hablar", Tense.Imperfect, "hablaba hablabas hablaba hablábamos hablabais hablaban")]
        [InlineData("comer", Tense.Present, "como comes come comemos coméis comen")]
        [InlineData("comer", Tense.Preterite, "comí comiste comió comimos comisteis comieron")]
        [InlineData("comer", Tense.Imperfect, "comía comías comía comíamos comíais comían")]
        [InlineData("vivir", Tense.Present, "vivo vives vive vivimos vivís viven")]
        [InlineData("vivir", Tense.Future, "viviré vivirás vivirá viviremos viviréis vivirán")]
        [InlineData("vivir", Tense.Conditional, "viviría vivirías viviría viviríamos viviríais vivirían")]
        [InlineData("buscar", Tense.Preterite, "busqué buscaste buscó buscamos buscasteis buscaron")]
        [InlineData("llegar", Tense.Preterite, "llegué llegaste llegó llegamos llegasteis llegaron")]
        [InlineData("creer", Tense.Preterite, "creí creíste creyó creímos creísteis creyeron")]
        public async Task RegularVerbsOfEachEndingFollowTheRules(string verb, Tense tense, string expected)
        {
            Assert.Equal(expected, await Conjugate(verb, tense));
        }

        [Theory]
        [InlineData("pensar", Tense.Present, "pienso piensas piensa pensamos pensáis piensan")]
        [InlineData("volver", Tense.Present, "vuelvo vuelves vuelve volvemos volvéis vuelven")]
        [InlineData("sentir", Tense.Preterite, "sentí sentiste sintió sentimos sentisteis sintieron")]
        // tenses without a changed form fall back to the rule
        [InlineData("pensar", Tense.Preterite, "pensé pensaste pensó pensamos pensasteis pensaron")]
        [InlineData("jugar", Tense.Preterite, "jugué jugaste jugó jugamos jugasteis jugaron")]
        public async Task StemChangingVerbsChangeOnlyWhereSpanishDoes(string verb, Tense tense, string expected)
        {
            Assert.Equal(expected, await Conjugate(verb, tense));
        }

        [Theory]
        [InlineData("ser", Tense.Present, "soy eres es somos sois son")]
        [InlineData("ser", Tense.Preterite, "fui fuiste fue fuimos fuisteis fueron")]
        [InlineData("ser", Tense.Imperfect, "era eras era éramos erais eran")]
        [InlineData("ser", Tense.Future, "seré serás será seremos seréis serán")]
        [InlineData("ir", Tense.Present, "voy vas va vamos vais van")]
        [InlineData("ir", Tense.Imperfect, "iba ibas iba íbamos ibais iban")]
        [InlineData("ir", Tense.Conditional, "iría irías iría iríamos iríais irían")]
        [InlineData("tener", Tense.Future, "tendré tendrás tendrá tendremos tendréis tendrán")]
        [InlineData("ver", Tense.Imperfect, "veía veías veía veíamos veíais veían")]
        public async Task IrregularVerbsUseTheirOwnForms(string verb, Tense tense, string expected)
        {
            Assert.Equal(expected, await Conjugate(verb, tense));
        }

        [Theory]
        [InlineData("bailar", Tense.Present, "bailo bailas baila bailamos bailáis bailan")]
        [InlineData("chatear", Tense.Preterite, "chateé chateaste chateó chateamos chateasteis chatearon")]
        [InlineData("cazar", Tense.Preterite, "cacé cazaste cazó cazamos cazasteis cazaron")]
        [InlineData("leer", Tense.Preterite, "leí leíste leyó leímos leísteis leyeron")]
        [InlineData("escribir", Tense.Imperfect, "escribía escribías escribía escribíamos escribíais escribían")]
        [InlineData(" Partir ", Tense.Present, "parto partes parte partimos partís parten")]
        public async Task UnknownVerbsAreConjugatedByRule(string verb, Tense tense, string expected)
        {
            Assert.Equal(expected, await Conjugate(verb, tense));
        }

        [Theory]
        [InlineData("")]
        [InlineData("to speak")]
        [InlineData("casa")]
        public async Task AWordThatIsNotAnInfinitiveIsRefused(string word)
        {
            Conjer conjer = await LoadedConjer.Value;
            Assert.Throws<ArgumentException>(() => conjer.Conjugate(word, Tense.Present));
        }
    }
}
