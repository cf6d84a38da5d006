/*
 * Runs the database-backed parts of softmanager inside a hosted ASP.NET application. The Site
 * fixture starts the SQL Server stub process, builds a temporary site folder holding the
 * connection strings config and every test assembly, waits for port 1433 and creates a Host in a
 * new application domain. Each test passes the name of a public static method of SiteTests to
 * site.Run, Host invokes that method by reflection under a fake request, and the test asserts on
 * the returned object array in its own domain.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using softmanager;
using Xunit;

// Runs a job as a page of the site does: in an ASP.NET application over a copy of web/config, one
// folder below the root, against the SQL Server stand-in (stubs/sqlserver) that the config points at.
public class Site : IDisposable
{
    readonly Process stub;
    readonly string site = Path.Combine(Path.GetTempPath(), "softmanager-" + Guid.NewGuid().ToString("N"));
    readonly Host host;

    public Site()
    {
        // top is four levels above the test output folder, and the stubs and web folders are found
        // from there.
        string tests = AppDomain.CurrentDomain.BaseDirectory, top = Path.Combine(tests, "../../../..");
        stub = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(top, "stubs/sqlserver/bin/Debug/net10.0/sqlserver.dll")) { UseShellExecute = false });
        Directory.CreateDirectory(Path.Combine(site, "config"));
        Directory.CreateDirectory(Path.Combine(site, "bin"));
        File.Copy(Path.Combine(top, "web/config/ConnectionStrings.config"), Path.Combine(site, "config/ConnectionStrings.config"));
        // The hosted domain loads softmanager and this test assembly, Host included, from the
        // site's bin folder.
        foreach (string dll in Directory.GetFiles(tests, "*.dll"))
            File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)));
        // Polls the stub's port every 200 ms; once i reaches 150 the filter no longer matches and
        // the SocketException fails the fixture, after about 30 seconds.
        for (int i = 0; ; i++)
            try { using (new TcpClient("127.0.0.1", 1433)) break; }
            catch (SocketException) when (i < 150) { Thread.Sleep(200); }
        // Host derives from MarshalByRefObject, so this value is a proxy into the new domain
        // rooted at the site folder.
        host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
    }

    /// <summary>
    /// Arguments and results cross the domain boundary, so they must be serializable values such as
    /// strings, numbers, booleans and DateTime.
    /// </summary>
    public object[] Run(string job, params object[] args) => host.Call(job, args);

    public void Dispose()
    {
        if (!stub.HasExited) stub.Kill();
        Directory.Delete(site, true);
    }

    public class Host : MarshalByRefObject
    {
        public object[] Call(string job, object[] args)
        {
            // Gives the job a current HttpContext built from the fake request, as a page of the
            // site would have.
            HttpContext.Current = new HttpContext(new Page());
            // The null target means job must name a public static method of SiteTests.
            return (object[])typeof(SiteTests).GetMethod(job).Invoke(null, args);
        }
    }

    class Page : SimpleWorkerRequest
    {
        public Page() : base("admin/test.aspx", "", TextWriter.Null) { }
        public override string GetFilePath() => "/admin/test.aspx";
        public override string GetPathInfo() => "";
    }
}

public class SiteTests : IClassFixture<Site>
{
    readonly Site site;

    public SiteTests(Site site) => this.site = site;

    /// <summary>
    /// Eight hex digits of a new GUID keep names from clashing with rows left by earlier runs.
    /// </summary>
    static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);

    [Fact]
    public void AddedAdminSignsInWithItsPasswordOnly()
    {
        // run holds the add result, sign-ins with the right and the wrong case, the same two
        // sign-ins for the directly inserted admin, and then the stored values for name and for
        // old plus 2.
        object[] run = site.Run(nameof(SignIn), Unique("admin"), Unique("admin"));
        Assert.Equal(new object[] { true, true, false, true, false }, run.Take(5));
        // The stored value is not the plain MD5, and two admins with the same password store
        // different values.
        Assert.NotEqual(smbase.tomd5("secret"), run[5]);
        Assert.NotEqual(run[5], run[6]);
    }

    // An admin stored before passwords were salted, with the plain MD5 of the password, still signs in.
    public static object[] SignIn(string name, string old)
    {
        SqlConnection conn = smbase.dbconn();
        conn.Open();
        // @pass is always bound to the plain MD5 of "secret", and the select statements ignore it.
        Func<string, string, object> sql = (text, n) =>
        {
            SqlCommand cmd = new SqlCommand(text, conn);
            cmd.Parameters.AddWithValue("@name", n);
            cmd.Parameters.AddWithValue("@pass", smbase.tomd5("secret"));
            return cmd.ExecuteScalar();
        };
        sql("insert into manager (managername,managerpassword) values(@name,@pass)", old);
        manager.manageradd(old + "2", "secret");
        string stored = "select managerpassword from manager where managername=@name";
        object[] run = { manager.manageradd(name, "secret"), manager.manageryanzhen(name, "secret"), manager.manageryanzhen(name, "Secret"),
            manager.manageryanzhen(old, "secret"), manager.manageryanzhen(old, "Secret"), sql(stored, name), sql(stored, old + "2") };
        conn.Close();
        return run;
    }

    [Fact]
    public void AdminNeedsNameAndPassword()
    {
        // These calls run directly in the test process, not through site.Run.
        Assert.False(manager.manageradd("", "secret"));
        Assert.False(manager.manageradd("admin", ""));
    }

    [Fact]
    public void WritelogStoresItsText()
    {
        // The text is unique, so exactly one reglog row is expected.
        Assert.Equal(new object[] { 1 }, site.Run(nameof(Log), Unique("机器码 ABC 订单 ")));
    }

    public static object[] Log(string text)
    {
        reglog.writelog(text);
        SqlConnection conn = smbase.dbconn();
        conn.Open();
        SqlCommand cmd = new SqlCommand("select count(*) from reglog where information=@information", conn);
        cmd.Parameters.AddWithValue("@information", text);
        int count = Convert.ToInt32(cmd.ExecuteScalar());
        conn.Close();
        return new object[] { count };
    }

    [Fact]
    public void AddedSoftwareIsFoundByName()
    {
        string name = Unique("app");
        object[] found = site.Run(nameof(AddAndGet), name);
        Assert.Equal(new object[] { true, true, name, 1.2f, 30f, "http://reg", "http://down" }, found.Take(7));
        Assert.True((int)found[7] > 0);
        Assert.InRange((DateTime)found[8], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    public static object[] AddAndGet(string name)
    {
        var s = new soft();
        // softadd runs on a separate instance, so the fields of s come only from softget(name).
        return new object[] { new soft().softadd(name, 1.2f, 30f, "http://reg", "http://down"), s.softget(name), s.softname, s.softver, s.price, s.regaddess, s.downaddess, s.id, s.addtime };
    }

    [Fact]
    public void SoftwareIsUpdatedByNameAndById()
    {
        Assert.Equal(new object[] { true, true, 2f, 20f, "r2", "d2", true, true, 3f, 30f, "r3", "d3" }, site.Run(nameof(Update), Unique("app")));
    }

    public static object[] Update(string name)
    {
        var s = new soft();
        s.softadd(name, 1f, 10f, "r1", "d1");
        // Loads s.id, which the id overloads of softget and softupdate below rely on.
        s.softget(name);
        var byname = new soft();
        var byid = new soft();
        // Each update is read back into a new soft, so the checked values come from the database
        // and not from s.
        return new object[] {
            s.softupdate(name, 2f, 20f, "r2", "d2"), byname.softget(s.id), byname.softver, byname.price, byname.regaddess, byname.downaddess,
            s.softupdate(s.id, 3f, 30f, "r3", "d3"), byid.softget(s.id), byid.softver, byid.price, byid.regaddess, byid.downaddess };
    }

    [Fact]
    public void DeletedSoftwareIsGoneAndMissingSoftwareIsNotChanged()
    {
        Assert.Equal(new object[] { true, true, false, false, false, false, false, false, 0 }, site.Run(nameof(Delete), Unique("app"), Unique("app")));
    }

    public static object[] Delete(string name, string other)
    {
        var s = new soft();
        s.softadd(other, 1f, 10f, "r", "d");
        s.softget(other);
        s.softadd(name, 1f, 10f, "r", "d");
        var gone = new soft();
        // s.id was loaded by softget(other), so the id calls remove other and the name calls
        // remove name; after that every get, update and delete finds nothing, and gone.id stays 0.
        return new object[] {
            s.softdel(name), s.softdel(s.id), gone.softget(name), gone.softget(s.id),
            s.softupdate(name, 2f, 20f, "r", "d"), s.softupdate(s.id, 2f, 20f, "r", "d"), s.softdel(name), s.softdel(s.id), gone.id };
    }
}
