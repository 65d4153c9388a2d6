using Xunit;

public class HostTests
{
    [Fact]
    public void UserSwitchesTheCurrentUserAndTheCookieKeepsIt()
    {
        PageClient page = new PageClient();
        Assert.Contains("<span id=\"currentUser\">alice</span>", page.Get("Default.aspx"));
        Assert.Contains("<span id=\"currentUser\">zed</span>", page.Get("Default.aspx?user=zed"));
        Assert.Contains("<span id=\"currentUser\">zed</span>", page.Get("Default.aspx"));
    }
}
