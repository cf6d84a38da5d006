/*
 * Checks the softmanager helpers that need no database: hash digests, symbol checks on input, DES
 * round trips with default and explicit keys, the shape of registration codes and which inputs
 * they depend on, and posting to a local HTTP listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using softmanager;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// One code group is four characters, each from this set of all 26 letters and 10 digits; a
    /// full code is five groups joined by hyphens.
    /// </summary>
    const string Group = "[VW9XHR5J3CBAS4UYZ1I6TP7OF2MNKGLE8D0Q]{4}";

    [Fact]
    public void HashesGiveTheKnownDigests()
    {
        // The MD5 of "abc" as uppercase hex, which smbase and mumu must both give.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", smbase.tomd5("abc"));
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", mumu.Tomd5("abc"));
        Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", mumu.Tosha1("abc"));
    }

    [Fact]
    public void InputChecksFindTheListedSymbols()
    {
        Assert.False(smbase.fei("admin"));
        Assert.True(smbase.fei("admin' or 1"));
        Assert.False(smbase.fei(""));
        Assert.False(new mumu().cheakstr("admin"));
        Assert.True(new mumu().cheakstr("a-b"));
    }

    [Fact]
    public void DesTextComesBackWithItsKeyOnly()
    {
        var m = new mumu();
        string text = "机器码 ABC-1001";
        Assert.Equal(text, m.Decode(m.Encode(text)));
        string coded = m.Encode(text, "otherkey");
        Assert.Equal(text, m.Decode(coded, "otherkey"));
        string wrong;
        // A wrong key may throw on bad padding or yield other text, and either outcome counts as
        // not getting the text back.
        try { wrong = m.Decode(coded); } catch (CryptographicException) { wrong = null; }
        Assert.NotEqual(text, wrong);
    }

    [Theory]
    [InlineData("oldmutoudic536")]
    [InlineData("mutoudic600")]
    public void RegistrationCodeFollowsMachineCode(string softinterface)
    {
        var r = new regcode();
        // The 18-character machine code is accepted, while the 17-character one below gets an
        // error text instead of a code.
        string code = r.getcode("ABCDEF0123456789XY", softinterface, 1001);
        Assert.Matches("^" + Group + "(-" + Group + "){4}$", code);
        Assert.Equal(code, r.getcode("ABCDEF0123456789XY", softinterface, 1001));
        Assert.NotEqual(code, r.getcode("ABCDEF0123456789XZ", softinterface, 1001));
        // only mutoudic600 takes the order number into the code
        Assert.Equal(softinterface == "mutoudic600", code != r.getcode("ABCDEF0123456789XY", softinterface, 1002));
        Assert.Equal("机器码不正确", r.getcode("ABCDEF0123456789X", softinterface, 1001));
    }

    [Fact]
    public void UnknownInterfaceGetsNoCode()
    {
        // An unknown interface gets no code, only a string built from the machine code, the
        // interface and the order number.
        Assert.Equal("null标识ABCDEF0123456789XYother订单7", new regcode().getcode("ABCDEF0123456789XY", "other", 7));
    }

    [Fact]
    public async Task PostsReachTheSiteAndDesAnswersComeBackDecoded()
    {
        // Binding port 0 lets the system pick a free port, which is released again so the
        // HttpListener can take it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        var site = new HttpListener();
        site.Prefixes.Add(url);
        site.Start();
        var m = new mumu();

        // Answer is started before each post because GetContext blocks until one request arrives
        // and serves only that one.
        Task answered = Answer(site, body => "got " + body);
        Assert.Equal("got <order id=\"{1001}\">1001</order>", m.PostXmlToUrl(url, "<order id=\"{1001}\">1001</order>"));
        await answered;
        // The reply carries a trailer after a blank line, and the expected result requires
        // PoststrToUrlDes to decode only the part before it.
        answered = Answer(site, body => m.Encode("got " + m.Decode(body)) + "\r\n\r\n<!-- page end -->");
        Assert.Equal("got 机器码", m.PoststrToUrlDes(url, "机器码"));
        await answered;

        site.Close();
        // With the listener closed, the post fails and the method returns "error" rather than
        // throwing.
        Assert.Equal("error", m.PoststrToUrlDes(url, "机器码"));
    }

    static Task Answer(HttpListener site, Func<string, string> answer) => Task.Run(() =>
    {
        var context = site.GetContext();
        byte[] reply = Encoding.UTF8.GetBytes(answer(new StreamReader(context.Request.InputStream).ReadToEnd()));
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.Close();
    });
}
