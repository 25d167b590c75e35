/*
 * Tests LauncherBrand.Load against the settings file shipped at LauncherBrand.FilePath. It checks
 * the shipped values and that a bad field is refused.
 */
namespace Garrivex.Tests;

public class LauncherBrandTests
{
    [Fact]
    public void Load_ReadsTheShippedLauncherJson()
    {
        var brand = LauncherBrand.Load();
        Assert.Equal(new Uri("https://example.com/"), brand.Website);
        Assert.Equal("localhost", brand.PortalHost);
        Assert.Equal(3724, brand.LoginPort);
        Assert.Equal("artwork.png", brand.Artwork);
    }

    [Theory]
    [InlineData("\"website\": \"https://example.com/\"", "\"website\": \"http://example.com/\"")]
    [InlineData("\"loginPort\": 3724", "\"loginPort\": 0")]
    [InlineData("\"portalHost\": \"localhost\"", "\"portalHost\": \"localhost:3724\"")]
    public void Load_RefusesABadFile(string field, string badField)
    {
        var shipped = File.ReadAllText(LauncherBrand.FilePath);
        try
        {
            // Edits the real shipped file in place. If the field text is not found, Replace
            // changes nothing and the test fails. The finally block restores the file.
            File.WriteAllText(LauncherBrand.FilePath, shipped.Replace(field, badField));
            Assert.Throws<InvalidDataException>(LauncherBrand.Load);
        }
        finally
        {
            File.WriteAllText(LauncherBrand.FilePath, shipped);
        }
    }
}
