/*
 * Builds X12Content over a fresh temporary root, first with no install files and then with files
 * under BelvaRio, and checks how they change the built-in content. A valid projects.xml replaces
 * the built-in projects and links as a whole. Each language file either overrides one language or
 * adds one. A file that fails a check leaves the built-in data in place.
 */
using System.Linq;
using Xunit;

public sealed class ContentTests : TempRoot {
    [Fact]
    public void InstallFilesReplaceProjectsAndOverrideOrAddLanguages() {
        X12Content builtIn = new X12Content(Root);
        Assert.Equal(new[] { "en", "ru", "uk" }, builtIn.Languages.Select(l => l.Code));
        Assert.Equal("https://forum.example.org/", builtIn.Link("forum"));
        // The second project repeats id a and the third has none, so only the first is kept. The
        // forum link disappears because this file's links replace the built-in list.
        Write("BelvaRio/projects.xml", "<x12><links><link id='site' url='https://site.example.org/x' /></links><projects>" +
            "<project id='a' name='A' status='s' link='site' /><project id='a' name='Twice' /><project name='No id' /></projects></x12>");
        // Code RU still matches the built-in ru, so it overrides that language in place at index
        // 1. Its empty guide text and missing gameLanguage fall back to the built-in Russian
        // values.
        Write("BelvaRio/languages/ru.xml", "<language code='RU' name='Russian'><ui><play>Пуск</play><guide></guide></ui></language>");
        // de matches no built-in code, so it is appended after en, ru and uk at index 3. Whatever
        // it leaves out comes from English.
        Write("BelvaRio/languages/de.xml", "<language code='de' gameLanguage='ger'><ui><play>Spielen</play></ui></language>");
        X12Content content = new X12Content(Root);
        Assert.Equal(new[] { "A" }, content.Projects.Select(p => p.Name));
        Assert.Null(content.Link("forum"));
        Assert.Equal("https://site.example.org/x", content.Link("site"));
        Language ru = content.Languages[1], de = content.Languages[3];
        Assert.Equal(new[] { "Russian", "Пуск", "Руководство", "rus" }, new[] { ru.Name, ru.Get("ui.play"), ru.Get("ui.guide"), ru.GameCode });
        Assert.Equal(new[] { "de", "DE", "Spielen", "Guide", "ger", "README_EN.txt" }, new[] { de.Code, de.Label, de.Get("ui.play"), de.Get("ui.guide"), de.GameCode, de.GuideFile });
    }

    [Fact]
    public void BadInstallFilesAreIgnored() {
        // A document whose root is not x12 is rejected, so the built-in nlc7 project and its links
        // remain.
        Write("BelvaRio/projects.xml", "<projects />");
        // A uk file declaring code ru, a truncated file, a code with an underscore and a DOCTYPE
        // are each refused, so uk keeps its built-in text.
        Write("BelvaRio/languages/uk.xml", "<language code='ru'><ui><play>X</play></ui></language>");
        Write("BelvaRio/languages/fr.xml", "<language code='fr'><ui>");
        Write("BelvaRio/languages/x_y.xml", "<language code='x_y' />");
        Write("BelvaRio/languages/es.xml", "<!DOCTYPE language [<!ENTITY e 'x'>]><language code='es' />");
        X12Content content = new X12Content(Root);
        Assert.Equal(new[] { "nlc7" }, content.Projects.Select(p => p.Id));
        Assert.NotNull(content.Link("discord"));
        Assert.Equal(new[] { "en", "ru", "uk" }, content.Languages.Select(l => l.Code));
        Assert.Equal("Грати", content.Languages[2].Get("ui.play"));
    }
}
