/*
 * Boots with no stage and checks that the main menu is active, shows the first stage, and appears
 * in the host's "show" output.
 */
using NUnit.Framework;

public class StartTests : HostFixture
{
    [Test]
    public void Start_BootsToTheMainMenu()
    {
        Boot();

        Assert.That(MainMenu.instance != null && MainMenu.instance.gameObject.activeInHierarchy);
        Assert.That(MainMenu.instance.currentStageText.text, Is.EqualTo("Chapter 1 / Level 1"));
        Assert.That(Host.Execute("show"), Does.Contain("[MainMenu]"));
    }
}
