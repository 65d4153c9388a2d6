/*
 * Acts as a small browser for the example site. Get fetches a page, and Post rebuilds the current
 * form's values from the last HTML, applies the caller's changes and posts them to the form's
 * action. Click and PostBack are forms of Post for buttons and __doPostBack links, and NameOf
 * finds generated field names. Every request goes through Send, which reuses one cookie container
 * so a session lasts across calls. Send also records the final URL and HTML that the next Post
 * works from, so Post needs a page fetched first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>Drives a page of the started example as a browser does: GET, then POST back its form.</summary>
public class PageClient
{
    /// <summary>
    /// EXAMPLE_URL overrides the server root. Relative paths resolve against it, so any path
    /// segment in it needs a trailing slash to survive.
    /// </summary>
    public static readonly string BaseUrl = Environment.GetEnvironmentVariable("EXAMPLE_URL") ?? "http://127.0.0.1:8080/";
    /// <summary>
    /// One container per instance, so separate clients share no cookies; the tests rely on this to
    /// act as separate sessions.
    /// </summary>
    readonly CookieContainer cookies = new CookieContainer();
    /// <summary>
    /// URL of the last response after any redirects; relative form actions resolve against it.
    /// </summary>
    Uri url;

    public string Html { get; private set; }

    public string Get(string path)
    {
        return Send((HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseUrl), path)), null);
    }

    /// <summary>Posts the form with the values a browser would send, changed by the given ones.</summary>
    public string Post(IDictionary<string, string> changes)
    {
        Dictionary<string, string> values = Fields();
        // Changes override or add to the form's values, so a radio or a button that Fields skipped
        // can be sent by naming it.
        foreach (KeyValuePair<string, string> change in changes) values[change.Key] = change.Value;
        StringBuilder body = new StringBuilder();
        foreach (KeyValuePair<string, string> value in values)
            body.Append(body.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(value.Key)).Append('=').Append(WebUtility.UrlEncode(value.Value));
        // The action is HTML-encoded in the markup (for example &amp;), so it is decoded before
        // use.
        string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url, action));
        return Send(request, body.ToString());
    }

    /// <summary>Clicks the submit button or image button whose name ends with the given id.</summary>
    public string Click(string id)
    {
        // The pattern needs type to come before name inside the tag.
        Match button = Regex.Match(Html, "<input[^>]*type=\"(submit|image)\"[^>]*name=\"([^\"]*" + Regex.Escape(id) + ")\"[^>]*>");
        Assert(button.Success, "no button " + id);
        string name = button.Groups[2].Value;
        // Image buttons post click coordinates, and submit buttons post their own value, as
        // browsers do.
        Dictionary<string, string> click = button.Groups[1].Value == "image"
            ? new Dictionary<string, string> { { name + ".x", "1" }, { name + ".y", "1" } }
            : new Dictionary<string, string> { { name, Regex.Match(button.Value, "value=\"([^\"]*)\"").Groups[1].Value } };
        return Post(click);
    }

    /// <summary>A LinkButton's or calendar's postback: __doPostBack(target, argument).</summary>
    public string PostBack(string target, string argument)
    {
        // Sets the two hidden fields that __doPostBack would fill and keeps the rest of the form.
        return Post(new Dictionary<string, string> { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", argument } });
    }

    /// <summary>The full name of the form field whose name ends with the given id.</summary>
    public string NameOf(string id)
    {
        // The first match in the page wins, and the id must be a suffix of the name.
        Match field = Regex.Match(Html, "name=\"([^\"]*" + Regex.Escape(id) + ")\"");
        Assert(field.Success, "no field " + id);
        return field.Groups[1].Value;
    }

    Dictionary<string, string> Fields()
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input([^>]*)>"))
        {
            string attributes = input.Groups[1].Value;
            string type = Attribute(attributes, "type") ?? "text", name = Attribute(attributes, "name");
            // Nameless and disabled inputs are skipped, and submit and image inputs are never
            // collected, so only a button named in the changes is sent.
            if (name == null || attributes.Contains("disabled=")) continue;
            // An input without a type counts as text; radios and checkboxes count only when
            // checked.
            if (type == "hidden" || type == "text" || ((type == "radio" || type == "checkbox") && attributes.Contains("checked")))
                values[name] = Attribute(attributes, "value") ?? "";
        }
        foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // This pattern needs selected to come before value in the option. With no selected
            // option, the first option is used, as a browser does.
            Match option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"");
            if (!option.Success) option = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
            if (option.Success) values[WebUtility.HtmlDecode(select.Groups[1].Value)] = WebUtility.HtmlDecode(option.Groups[1].Value);
        }
        foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            values[WebUtility.HtmlDecode(area.Groups[1].Value)] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
        return values;
    }

    static string Attribute(string attributes, string name)
    {
        // The \b stops a name such as type from matching at the end of a longer attribute name.
        Match match = Regex.Match(attributes, "\\b" + name + "=\"([^\"]*)\"");
        return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
    }

    string Send(HttpWebRequest request, string body)
    {
        request.CookieContainer = cookies;
        request.Proxy = null;
        request.Timeout = 120000;
        if (body != null)
        {
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
        }
        HttpWebResponse response;
        // Error statuses still yield their body so pages can be asserted on; only failures with no
        // response throw.
        try { response = (HttpWebResponse)request.GetResponse(); }
        catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            // Records the final URL so the next Post can resolve its action against it.
            url = response.ResponseUri;
            Html = reader.ReadToEnd();
        }
        return Html;
    }

    static void Assert(bool condition, string message)
    {
        if (!condition) throw new InvalidOperationException(message);
    }
}
