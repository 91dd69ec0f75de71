/*
 * Loads the NUI page from the build output in headless Chromium and drives it as FiveM would. A
 * message opens the form, Send posts the alert to the BuildEAS callback, and an alert message
 * fills the alert box.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Xunit;

public class PageTests
{
    [Fact]
    public void FormPostsEscapedEasdataAndTheAlertShows()
    {
        var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
        options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-background-networking");
        using var driver = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin"), options);
        driver.Navigate().GoToUrl("file://" + Path.Combine(AppContext.BaseDirectory, "TelleRen-EAS", "html", "index.html"));
        var page = (IJavaScriptExecutor)driver;
        // fetch and GetParentResourceName are replaced so that each post is recorded in posts as
        // URL and body instead of being sent.
        page.ExecuteScript("posts = []; fetch = (url, init) => posts.push(url + ' ' + init.body); GetParentResourceName = () => 'TelleRen-EAS';"
            + "dispatchEvent(new MessageEvent('message', { data: { action: 'showform', alertagency: 'Weather Service,Amber Alert' } }))");
        Assert.Equal(new[] { "Weather Service", "Amber Alert" }, driver.FindElements(By.TagName("option")).Select(option => option.Text));
        driver.FindElement(By.Id("type")).SendKeys("Tornado: warning");
        driver.FindElement(By.Id("text")).SendKeys("Take cover, now");
        driver.FindElement(By.Id("send")).Click();
        Assert.False(driver.FindElement(By.Id("form")).Displayed);
        // A colon or comma inside a field becomes ~colon~ or ~comma~, so only the two field
        // separators stay commas.
        Assert.Equal("https://TelleRen-EAS/BuildEAS {\"easdata\":\"Weather Service,Tornado~colon~ warning,Take cover~comma~ now\"}", page.ExecuteScript("return posts[0]"));
        page.ExecuteScript("dispatchEvent(new MessageEvent('message', { data: { action: 'alert', alertagency: 'A', alerttype: 'B', alerttext: 'C' } }))");
        Assert.Equal("A\nB\nC", driver.FindElement(By.Id("alert")).Text);
    }
}
