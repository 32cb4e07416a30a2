/*
 * Runs the example page's host program in a separate process and checks the HTML it prints: a
 * plain GET that shows all four controls, then form posts that drive each control's Celsius and
 * Fahrenheit conversion and the last control's export. The first control converts when its own
 * button field is posted, while the other two convert through __EVENTTARGET and __EVENTARGUMENT.
 * Text that is not a number must come back untouched.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

public class DalvaTiaTests
{
    /// <summary>The HTML of the page in examples/temp from its host: a GET, or a POST of form.</summary>
    static string Page(string form = null, [CallerFilePath] string here = "")
    {
        // The host is found relative to this source file, whose path CallerFilePath fills in at
        // compile time.
        string host = Path.Combine(Path.GetDirectoryName(here), "..", "examples", "temp", "bin", "host.exe");
        Process p = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\"" + (form == null ? "" : " \"" + form + "\"")) { UseShellExecute = false, RedirectStandardOutput = true });
        // Standard output is read to its end before waiting, so a page larger than the pipe's
        // buffer cannot leave the host blocked.
        string html = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return html;
    }

    [Fact]
    public void PageRendersAllFourControls()
    {
        string html = Page();
        Assert.Contains("<h3>SimpleCtl</h3><p>A child of SimpleCtl.</p>", html);
        Assert.Contains("<input type=\"text\" value=\"0\" name=\"c1$C\"", html);
        Assert.Contains("<input type=\"text\" value=\"32\" name=\"c1$F\"", html);
        Assert.Contains("<input name='c2' value=''/><input type='button' value='C2F' onclick=\"__doPostBack('c2','C2F')\"/>", html);
        Assert.Contains("<input name='c3_F' value=''/><input type='button' value='F2C' onclick=\"__doPostBack('c3','F2C')\"/>", html);
    }

    [Fact]
    public void Ctl1ConvertsByItsButtons()
    {
        // 100 C posted with the c1$C2F field gives 212 F, and 212 F posted with c1$F2C gives 100
        // C.
        Assert.Contains("value=\"212\" name=\"c1$F\"", Page("__EVENTTARGET=&c1$C=100&c1$F=&c1$C2F=C2F"));
        Assert.Contains("value=\"100\" name=\"c1$C\"", Page("__EVENTTARGET=&c1$C=&c1$F=212&c1$F2C=F2C"));
    }

    [Fact]
    public void Ctl2AndCtl3ConvertByPostbackEventsAndCtl3Exports()
    {
        string html = Page("__EVENTTARGET=c2&__EVENTARGUMENT=C2F&c2=100&c2_F=");
        Assert.Contains("<input name='c2_F' value='212'/>", html);
        // c2's conversion leaves the export span empty; only c3's conversion fills it, as checked
        // below.
        Assert.Contains("<span id=\"exported\"></span>", html);
        html = Page("__EVENTTARGET=c3&__EVENTARGUMENT=F2C&c3=&c3_F=212");
        Assert.Contains("<input name='c3' value='100'/>", html);
        Assert.Contains("<span id=\"exported\">Exported: 100 C = 212 F</span>", html);
    }

    [Fact]
    public void TextThatIsNoNumberConvertsNothing()
    {
        // In form encoding "+" is a space, so c1$C echoes back as "a b" and c1$F keeps its 5.
        string html = Page("__EVENTTARGET=&c1$C=a+b&c1$F=5&c1$C2F=C2F");
        Assert.Contains("value=\"a b\" name=\"c1$C\"", html);
        Assert.Contains("value=\"5\" name=\"c1$F\"", html);
        html = Page("__EVENTTARGET=c3&__EVENTARGUMENT=C2F&c3=abc&c3_F=5");
        Assert.Contains("<input name='c3' value='abc'/>", html);
        Assert.Contains("<input name='c3_F' value='5'/>", html);
        Assert.Contains("<span id=\"exported\"></span>", html);
    }
}
